namespace BlobStorage
{
	/// <summary>
	/// Certificate ::= SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue BIT STRING }
	/// </summary>
	internal class CertificateStructure : Asn1Value
	{
		public TbsCertificate TBSCertificate = new TbsCertificate();
		public AlgorithmId signatureAlgorithm = new AlgorithmId();
		public BitString signature = new BitString();

		public void Decode(byte[] data)
		{
			try
			{
				this.FromDer(DerValue.Decode(data));
			}
			catch (System.Exception ex)
			{
				if (ex is MailException) throw;
				throw new MailException(280, "Invalid certificate: " + ex.Message);
			}
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.TBSCertificate.ToDer(), this.signatureAlgorithm.ToDer(), this.signature.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.TBSCertificate.FromDer(value[0]);
			this.signatureAlgorithm.FromDer(value[1]);
			this.signature.FromDer(value[2]);
		}

		// the TBSCertificate as the key-store code names it
		public TbsCertificate N { get { return this.TBSCertificate; } }

		// ---- OCSP client: the signed body and its TBSCertificate
		public CertificateStructure Body { get { return this; } }
		public TbsCertificate Tbs { get { return this.TBSCertificate; } }

		// ---- OcspRequestor.cs: the signed body
		public CertificateStructure Signed { get { return this; } }
	}
}
