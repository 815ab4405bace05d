namespace BlobStorage
{
	/// <summary>
	/// RelativeDistinguishedName ::= SET OF AttributeTypeAndValue
	/// </summary>
	internal sealed class RelativeDistinguishedName : Asn1Value
	{
		private readonly ObjectList items = new ObjectList();

		public ObjectList Items
		{
			get { return this.items; }
		}

		public void Add(AttributeTypeAndValue attribute)
		{
			this.items.Add(attribute);
		}

		internal override DerValue ToDer()
		{
			DerValue set = new DerValue(0x31);
			for (int index = 0; index < this.items.Count; index++)
			{
				set.Items.Add(((AttributeTypeAndValue)this.items[index]).ToDer());
			}
			return set;
		}

		internal override void FromDer(DerValue value)
		{
			this.items.Clear();
			for (int index = 0; index < value.Count; index++)
			{
				AttributeTypeAndValue attribute = new AttributeTypeAndValue();
				attribute.FromDer(value[index]);
				this.items.Add(attribute);
			}
		}
	}
}
