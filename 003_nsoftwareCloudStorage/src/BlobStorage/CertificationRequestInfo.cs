namespace BlobStorage
{
	/// <summary>
	/// CertificationRequestInfo ::= SEQUENCE { version INTEGER, subject Name,
	/// subjectPKInfo SubjectPublicKeyInfo, attributes [0] IMPLICIT SET OF Attribute } (RFC 2986).
	/// </summary>
	internal sealed class CertificationRequestInfo : Asn1Value
	{
		public IntegerField version = new IntegerField();
		public NameField subject = new NameField();
		public Asn1Element subjectPublicKeyInfo = new Asn1Element();
		public RequestAttributes attributes = new RequestAttributes();

		private DerValue decoded = null;

		internal override DerValue ToDer()
		{
			if (this.decoded != null)
			{
				return this.decoded;
			}
			DerValue sequence = DerValue.Sequence(this.version.ToDer(), this.subject.ToDer(), Of(this.subjectPublicKeyInfo));
			sequence.Items.Add(this.attributes.IsPresent ? this.attributes.ToDer() : new DerValue(0xA0));
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.version.FromDer(value[0]);
			this.subject.FromDer(value[1]);
			this.subjectPublicKeyInfo = new Asn1Element();
			this.subjectPublicKeyInfo.Decode(value[2].Encode());
			if (value.Count > 3)
			{
				this.attributes.FromDer(value[3]);
			}
			this.decoded = value;
		}

		// ---- the names of the certificate helper's code
		public IntegerField q { get { return this.version; } }
		public NameField K { get { return this.subject; } }
		public Asn1Element t { get { return this.subjectPublicKeyInfo; } set { this.subjectPublicKeyInfo = value; } }
		public RequestAttributes b { get { return this.attributes; } }
		public byte[] c() { return this.Encode(); }
}
}
