namespace BlobStorage
{
	/// <summary>
	/// AttributeTypeAndValue ::= SEQUENCE { type OBJECT IDENTIFIER, value ANY } (one part of a name).
	/// </summary>
	internal sealed class AttributeTypeAndValue : Asn1Value
	{
		public ObjectIdentifier Type = new ObjectIdentifier();
		public Asn1Element Value = new Asn1Element();

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.Type.ToDer(), Of(this.Value));
		}

		internal override void FromDer(DerValue value)
		{
			this.Type.FromDer(value[0]);
			this.Value = new Asn1Element();
			this.Value.Decode(value[1].Encode());
		}
	}
}
