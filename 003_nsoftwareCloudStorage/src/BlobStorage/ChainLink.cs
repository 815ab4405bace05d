namespace BlobStorage
{
	/// <summary>
	/// A certificate of the key store read from its DER encoding, with its structure (the twin of
	/// CertificateReader in the key-store code).
	/// </summary>
	internal sealed class ChainLink
	{
		public CertificateStructure Certificate = new CertificateStructure();

		public byte[] Encoded = new byte[0];

		public void Decode(byte[] data)
		{
			this.Certificate = new CertificateStructure();
			this.Certificate.Decode(data);
			this.Encoded = data;
		}

		public void P(byte[] data)
		{
			this.Decode(data);
		}

		// the structure as the key-store code names it
		public CertificateStructure K
		{
			get { return this.Certificate; }
		}

		// the subject name
		public string Subject
		{
			get { return CertificateBuilder.ToDistinguishedNameString(this.Certificate.TBSCertificate.subject.RdnSequence); }
		}
}
}
