namespace BlobStorage
{
	/// <summary>
	/// A DER value kept as read (parameters or content of a type the structures do not name).
	/// </summary>
	internal sealed class Asn1Raw : Asn1Value
	{
		public DerValue Value;

		public Asn1Raw(DerValue value)
		{
			this.Value = value;
		}

		internal override DerValue ToDer()
		{
			return this.Value;
		}
	}
}
