namespace BlobStorage
{
	/// <summary>
	/// ContentInfo ::= SEQUENCE { contentType OBJECT IDENTIFIER, content [0] EXPLICIT } of a PKCS#12 file:
	/// data (OctetStringHolder) or encryptedData (EncryptedDataHolder); the key-store code names the
	/// content R.
	/// </summary>
	internal sealed class SafeBagEntry : Asn1Value
	{
		public ObjectIdentifier ContentType = new ObjectIdentifier();
		public ExplicitField ContentValue = new ExplicitField(0);

		public ExplicitField R
		{
			get { return this.ContentValue; }
		}

		internal override DerValue ToDer()
		{
			return DerValue.Sequence(this.ContentType.ToDer(), this.ContentValue.ToDer());
		}

		internal override void FromDer(DerValue value)
		{
			this.ContentType.FromDer(value[0]);
			if (value.Count < 2)
			{
				return;
			}
			DerValue content = value[1][0];
			if (this.ContentType.Value.Equals("1.2.840.113549.1.7.1"))
			{
				OctetStringHolder data = new OctetStringHolder();
				data.FromDer(content);
				this.ContentValue.Inner = data;
			}
			else if (this.ContentType.Value.Equals("1.2.840.113549.1.7.6"))
			{
				EncryptedDataHolder encrypted = new EncryptedDataHolder();
				encrypted.FromDer(content);
				this.ContentValue.Inner = encrypted;
			}
			else
			{
				this.ContentValue.Inner = new Asn1Raw(content);
			}
		}
	}
}
