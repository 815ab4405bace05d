namespace BlobStorage
{
	/// <summary>
	/// The bagAttributes of a SafeBag2 (Attribute3 items in fpp).
	/// </summary>
	internal sealed class BagAttributes
	{
		public ObjectList fpp = new ObjectList();

		public void Add(Attribute3 attribute)
		{
			this.fpp.Add(attribute);
		}
	}
}
