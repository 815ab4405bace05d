namespace BlobStorage
{
	/// <summary>
	/// An OCTET STRING.
	/// </summary>
	internal sealed class OctetString : Asn1Value
	{
		public byte[] Content = new byte[0];

		public OctetString()
		{
		}

		public OctetString(byte[] content)
		{
			this.Content = content ?? new byte[0];
		}

		public byte[] Value
		{
			get { return this.Content; }
		}

		// the content as the key-store code names it
		public byte[] fpj
		{
			get { return this.Content; }
			set { this.Content = value; }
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
