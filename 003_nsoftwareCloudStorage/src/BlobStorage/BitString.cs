namespace BlobStorage
{
	/// <summary>
	/// A BIT STRING: its content with the leading unused-bits byte.
	/// </summary>
	internal sealed class BitString : Asn1Value
	{
		public byte[] Content = new byte[] { 0 };

		internal override DerValue ToDer()
		{
			return new DerValue(0x03, this.Content);
		}

		internal override void FromDer(DerValue value)
		{
			this.Content = value.Content;
		}

		public byte[] Y
		{
			get { return this.Content; }
			set { this.Content = value; }
		}
}
}
