namespace BlobStorage
{
	/// <summary>
	/// The data of a PKCS#7 ContentInfo of type data (an OCTET STRING).
	/// </summary>
	internal sealed class OctetStringHolder : Asn1Value
	{
		public byte[] Content = new byte[0];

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
