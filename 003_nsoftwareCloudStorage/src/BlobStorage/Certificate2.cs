namespace BlobStorage
{
	/// <summary>
	/// A certificate of the key store (KeyStore, Pkcs12Archive2) with its public key: the twin of
	/// X509CertificateData in the key-store code.
	/// </summary>
	internal sealed class Certificate2
	{
		private readonly ChainLink link;
		private AsymmetricKeyPair publicKey = null;

		public Certificate2(ChainLink link)
		{
			this.link = link;
		}

		public Certificate2(byte[] der)
		{
			this.link = new ChainLink();
			this.link.Decode(der);
		}

		// the certificate as read
		public ChainLink M
		{
			get { return this.link; }
		}

		// the certificate's public key
		public AsymmetricKeyPair v
		{
			get
			{
				if (this.publicKey == null)
				{
					this.publicKey = new AsymmetricKeyPair();
					this.publicKey.LoadDer(this.link.Certificate.TBSCertificate.subjectPublicKeyInfo.Encode());
				}
				return this.publicKey;
			}
		}

		// the DER encoding
		public byte[] B()
		{
			return this.link.Encoded;
		}

		// ---- OcspRequestor.cs: the certificate's structure
		public CertificateStructure Structure
		{
			get { return this.link.Certificate; }
		}
	}
}
