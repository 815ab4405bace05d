namespace BlobStorage
{
	/// <summary>
	/// CertBag ::= SEQUENCE { certId OBJECT IDENTIFIER, certValue [0] EXPLICIT } (PKCS#12); the
	/// key-store code names the fields b (certId) and t (certValue).
	/// </summary>
	internal sealed class AttributeTypeValue : Asn1Value
	{
		public ObjectIdentifier certId = new ObjectIdentifier();
		public ExplicitField certValue = new ExplicitField(0);

		public ObjectIdentifier b
		{
			get { return this.certId; }
		}

		public ExplicitField t
		{
			get { return this.certValue; }
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.certId.ToDer(), this.certValue.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.certId.FromDer(value[0]);
			CertificateData certificate = new CertificateData();
			certificate.FromDer(value[1][0]);
			this.certValue.Inner = certificate;
		}
	}
}
