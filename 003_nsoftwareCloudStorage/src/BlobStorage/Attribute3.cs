namespace BlobStorage
{
	/// <summary>
	/// Attribute ::= SEQUENCE { type OBJECT IDENTIFIER, values SET OF ANY } (a PKCS#12 bag attribute:
	/// localKeyId, friendlyName); the key-store code names the fields b (type) and n (values).
	/// </summary>
	internal sealed class Attribute3 : Asn1Value
	{
		public ObjectIdentifier Type = new ObjectIdentifier();
		public AttributeValues Values = new AttributeValues();

		public ObjectIdentifier b
		{
			get { return this.Type; }
		}

		public AttributeValues n
		{
			get { return this.Values; }
		}

		internal override DerValue ToDer()
		{
			DerValue set = new DerValue(0x31);
			for (int index = 0; index < this.Values.Count; index++)
			{
				set.Items.Add(Of(this.Values.U(index)));
			}
			return DerValue.Sequence(this.Type.ToDer(), set);
		}

		internal override void FromDer(DerValue value)
		{
			this.Type.FromDer(value[0]);
			for (int index = 0; index < value[1].Count; index++)
			{
				Asn1Element element = new Asn1Element();
				element.Decode(value[1][index].Encode());
				this.Values.Add(element);
			}
		}
	}
}
