namespace BlobStorage
{
	/// <summary>
	/// CertificationRequest ::= SEQUENCE { certificationRequestInfo, signatureAlgorithm, signature BIT STRING }
	/// (a PKCS#10 certificate signing request).
	/// </summary>
	internal sealed class CsrResult : Asn1Value
	{
		public CertificationRequestInfo requestInfo = new CertificationRequestInfo();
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
				throw new MailException(280, "Invalid certification request: " + ex.Message);
			}
		}

		public byte[] GetEncoded()
		{
			return this.Encode();
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.requestInfo.ToDer(), this.signatureAlgorithm.ToDer(), this.signature.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.requestInfo.FromDer(value[0]);
			this.signatureAlgorithm.FromDer(value[1]);
			this.signature.FromDer(value[2]);
		}

		// ---- the names of the certificate helper's code (CertificationRequest)
		public CertificationRequestInfo b { get { return this.requestInfo; } }
		public AlgorithmId n { get { return this.signatureAlgorithm; } }
		public BitString t { get { return this.signature; } }
		public void f(byte[] data) { this.Decode(data); }
}
}
