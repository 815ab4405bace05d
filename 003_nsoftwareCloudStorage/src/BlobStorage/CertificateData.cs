namespace BlobStorage
{
	/// <summary>
	/// The x509Certificate OCTET STRING of a PKCS#12 CertBag (the DER certificate).
	/// </summary>
	internal sealed class CertificateData : Asn1Value
	{
		public byte[] Content = new byte[0];

		public byte[] Data
		{
			get { return this.Content; }
		}

		public byte[] fpj
		{
			get { return this.Content; }
		}

		internal override DerValue ToDer()
		{
			return DerValue.OctetString(this.Content);
		}

		internal override void FromDer(DerValue value)
		{
			this.Content = value.Content;
		}
	}
}
