namespace BlobStorage
{
	/// <summary>
	/// pkcs-12PbeParams ::= SEQUENCE { salt OCTET STRING, iterations INTEGER } (PKCS#12 PBE); the
	/// key-store code names the fields M (salt) and N (iterations).
	/// </summary>
	internal sealed class AlgorithmIdentifier2 : Asn1Value
	{
		public OctetString Salt = new OctetString();
		public IntegerField Iterations = new IntegerField();

		public OctetString M
		{
			get { return this.Salt; }
		}

		public IntegerField N
		{
			get { return this.Iterations; }
		}

		public void P(byte[] data)
		{
			this.FromDer(DerValue.Decode(data));
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.Salt.ToDer(), this.Iterations.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.Salt.FromDer(value[0]);
			this.Iterations.FromDer(value[1]);
		}
	}
}
