namespace BlobStorage
{
	/// <summary>
	/// PKCS#8 PrivateKeyInfo ::= SEQUENCE { version, privateKeyAlgorithm, privateKey OCTET STRING,
	/// attributes [0] IMPLICIT OPTIONAL, publicKey [1] IMPLICIT OPTIONAL } (RFC 5958). The key-store code
	/// names the fields t (version), g (algorithm), ixw (private key), ixx (public key).
	/// </summary>
	internal sealed class PrivateKeyInfo : Asn1Value
	{
		public IntegerField Version = new IntegerField();
		public AlgorithmId Algorithm = new AlgorithmId();
		public OctetString PrivateKey = new OctetString();
		public RequestAttributes Attributes = new RequestAttributes();
		// the encoded [1] publicKey element, or empty
		public byte[] PublicKey = new byte[0];

		public IntegerField t
		{
			get { return this.Version; }
		}

		public AlgorithmId g
		{
			get { return this.Algorithm; }
			set { this.Algorithm = value; }
		}

		public OctetString ixw
		{
			get { return this.PrivateKey; }
		}

		public byte[] ixx
		{
			get { return this.PublicKey; }
			set { this.PublicKey = value; }
		}

		public byte[] n()
		{
			return this.Encode();
		}

		public void P(byte[] data)
		{
			this.FromDer(DerValue.Decode(data));
		}

		internal override DerValue ToDer()
		{
			DerValue sequence = DerValue.Sequence(this.Version.ToDer(), this.Algorithm.ToDer(), this.PrivateKey.ToDer());
			if (this.Attributes.IsPresent && this.Attributes.Values.Count > 0)
			{
				sequence.Items.Add(this.Attributes.ToDer());
			}
			if (this.PublicKey != null && this.PublicKey.Length > 0)
			{
				sequence.Items.Add(DerValue.Decode(this.PublicKey));
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.Version.FromDer(value[0]);
			this.Algorithm = new AlgorithmId();
			this.Algorithm.FromDer(value[1]);
			this.PrivateKey.FromDer(value[2]);
			this.PublicKey = new byte[0];
			for (int index = 3; index < value.Count; index++)
			{
				if ((value[index].Tag & 0x1F) == 1)
				{
					this.PublicKey = value[index].Encode();
				}
			}
		}
	}
}
