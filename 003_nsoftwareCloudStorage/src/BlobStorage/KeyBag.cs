namespace BlobStorage
{
	/// <summary>
	/// EncryptedPrivateKeyInfo ::= SEQUENCE { encryptionAlgorithm, encryptedData OCTET STRING } (a PKCS#12
	/// pkcs8ShroudedKeyBag); the key-store code names the fields T (algorithm) and t (data).
	/// </summary>
	internal sealed class KeyBag : Asn1Value
	{
		public AlgorithmId Algorithm = new AlgorithmId();
		public OctetString EncryptedData = new OctetString();

		public AlgorithmId T
		{
			get { return this.Algorithm; }
		}

		public OctetString t
		{
			get { return this.EncryptedData; }
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.Algorithm.ToDer(), this.EncryptedData.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.Algorithm.FromDer(value[0]);
			this.EncryptedData.FromDer(value[1]);
		}
	}
}
