namespace BlobStorage
{
	/// <summary>
	/// TBSCertificate ::= SEQUENCE { version [0] EXPLICIT, serialNumber, signature, issuer, validity,
	/// subject, subjectPublicKeyInfo, extensions [3] EXPLICIT OPTIONAL } (RFC 5280). A certificate read
	/// from its encoding encodes back to the same bytes (its signature stays valid).
	/// </summary>
	internal sealed class TbsCertificate : Asn1Value
	{
		public ExplicitField version = new ExplicitField(0);
		public IntegerField serialNumber = new IntegerField();
		public AlgorithmId signature = new AlgorithmId();
		public NameField issuer = new NameField();
		public Validity validity = new Validity();
		public NameField subject = new NameField();
		public Asn1Element subjectPublicKeyInfo = new Asn1Element();
		public ExplicitBytes extensions = new ExplicitBytes(3);

		private DerValue decoded = null;

		internal override DerValue ToDer()
		{
			if (this.decoded != null)
			{
				return this.decoded;
			}
			DerValue sequence = DerValue.Sequence();
			if (this.version.Inner != null)
			{
				sequence.Items.Add(this.version.ToDer());
			}
			sequence.Items.Add(this.serialNumber.ToDer());
			sequence.Items.Add(this.signature.ToDer());
			sequence.Items.Add(this.issuer.ToDer());
			sequence.Items.Add(this.validity.ToDer());
			sequence.Items.Add(this.subject.ToDer());
			sequence.Items.Add(Of(this.subjectPublicKeyInfo));
			if (this.extensions.IsPresent)
			{
				sequence.Items.Add(this.extensions.ToDer());
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			int index = 0;
			if (value[0].Tag == 0xA0)
			{
				this.version.FromDer(value[0]);
				index = 1;
			}
			this.serialNumber.FromDer(value[index]);
			this.signature.FromDer(value[index + 1]);
			this.issuer.FromDer(value[index + 2]);
			this.validity.FromDer(value[index + 3]);
			this.subject.FromDer(value[index + 4]);
			this.subjectPublicKeyInfo = new Asn1Element();
			this.subjectPublicKeyInfo.Decode(value[index + 5].Encode());
			for (int i = index + 6; i < value.Count; i++)
			{
				if (value[i].Tag == 0xA3)
				{
					this.extensions.FromDer(value[i]);
				}
			}
			this.decoded = value;
		}

		// ---- the names of the certificate helper's code
		public ExplicitField t { get { return this.version; } }
		public IntegerField a { get { return this.serialNumber; } }
		public NameField N { get { return this.issuer; } }
		public Validity qak { get { return this.validity; } }
		public NameField B { get { return this.subject; } }
		public Asn1Element qal { get { return this.subjectPublicKeyInfo; } set { this.subjectPublicKeyInfo = value; } }
		public AlgorithmId qaj { get { return this.signature; } }
		public ExplicitBytes Extensions { get { return this.extensions; } }
		public byte[] c() { return this.Encode(); }

		public NameField ixf { get { return this.issuer; } }

		// ---- OCSP client: a CertID's issuer name, key and serial number
		public NameField Subject { get { return this.subject; } }
		public IntegerField Serial { get { return this.serialNumber; } }
		public SubjectKeyInfo PublicKeyInfo { get { return new SubjectKeyInfo(this.subjectPublicKeyInfo); } }

		// ---- OcspRequestor.cs
		public IntegerField SerialNumber { get { return this.serialNumber; } }

		// the subjectPublicKey BIT STRING of a SubjectPublicKeyInfo: KeyData the element, KeyBits its bits
		internal sealed class SubjectKeyInfo
		{
			private readonly Asn1Element keyBits = new Asn1Element();

			public SubjectKeyInfo(Asn1Element info)
			{
				Asn1Detector reader = new Asn1Detector(info.Encode());
				reader.Decode();
				this.keyBits.Decode(reader.GetChild(1).Encoded);
			}

			public Asn1Element KeyData { get { return this.keyBits; } }

			// ---- OcspRequestor.cs: BitString the element, Key its bits
			public Asn1Element BitString { get { return this.keyBits; } }
			public Asn1Element Key { get { return this.KeyBits; } }

			public Asn1Element KeyBits
			{
				get
				{
					Asn1Element bits = new Asn1Element();
					bits.SetTag(3);
					bits.Content = ByteSlicer.T(this.keyBits.Content, 1, this.keyBits.Content.Length - 1);
					return bits;
				}
			}
		}
	}
}
