namespace BlobStorage
{
	/// <summary>
	/// ECDSA-Sig-Value ::= SEQUENCE { r INTEGER, s INTEGER } (an ECDSA signature).
	/// </summary>
	internal sealed class EcdsaSignatureSequence : Asn1Value
	{
		public IntegerField r = new IntegerField();
		public IntegerField s = new IntegerField();

		// reads the sequence from data at offset (after a BIT STRING's unused-bits byte)
		public void DecodeAt(byte[] data, int offset)
		{
			byte[] element = new byte[data.Length - offset];
			System.Array.Copy(data, offset, element, 0, element.Length);
			this.FromDer(DerValue.Decode(element));
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(DerValue.Integer(this.r.Content), DerValue.Integer(this.s.Content));
		}

		internal override void FromDer(DerValue value)
		{
			this.r.Content = value[0].UnsignedValue();
			this.s.Content = value[1].UnsignedValue();
		}

		// ---- the names of the certificate helper's code (EcdsaSignatureEncoder)
		public IntegerField Y { get { return this.r; } }
		public IntegerField o { get { return this.s; } }
		public byte[] c() { return this.Encode(); }
		public void gp(byte[] data, int offset) { this.DecodeAt(data, offset); }
}
}
