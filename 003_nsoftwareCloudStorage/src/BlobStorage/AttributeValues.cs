namespace BlobStorage
{
	/// <summary>
	/// The SET OF values of an Attribute3 (Asn1Element or Asn1Value items).
	/// </summary>
	internal sealed class AttributeValues
	{
		private readonly ObjectList values = new ObjectList();

		public int Count
		{
			get { return this.values.Count; }
		}

		public void Add(object value)
		{
			this.values.Add(value);
		}

		// a value read from a store, as its DER element
		public Asn1Element U(int index)
		{
			object value = this.values[index];
			if (value is Asn1Element)
			{
				return (Asn1Element)value;
			}
			Asn1Element element = new Asn1Element();
			element.Decode(Asn1Value.Of(value).Encode());
			return element;
		}

		// ---- certificate manager: a request attribute's value
		public void AddValue(object value)
		{
			this.Add(value);
		}
	}
}
