namespace BlobStorage
{
	/// <summary>
	/// A Name field (issuer, subject) holding its RDNSequence.
	/// </summary>
	internal sealed class NameField : Asn1Value
	{
		public DistinguishedName RdnSequence = new DistinguishedName();

		internal override DerValue ToDer()
		{
			return this.RdnSequence.ToDer();
		}

		internal override void FromDer(DerValue value)
		{
			this.RdnSequence = new DistinguishedName();
			this.RdnSequence.FromDer(value);
		}

		public DistinguishedName K
		{
			get { return this.RdnSequence; }
			set { this.RdnSequence = value; }
		}

		public DistinguishedName ixc { get { return this.RdnSequence; } }

		// ---- OCSP client: the issuer's name and its DER, hashed in a CertID
		public DistinguishedName Name { get { return this.RdnSequence; } }
		public byte[] Encoded { get { return this.Encode(); } }
	}
}
