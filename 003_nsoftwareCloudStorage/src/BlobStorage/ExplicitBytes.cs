namespace BlobStorage
{
	/// <summary>
	/// A [n] EXPLICIT tagged value given by its encoding (a certificate's extensions).
	/// </summary>
	internal sealed class ExplicitBytes : Asn1Value
	{
		private readonly int tagNumber;

		public byte[] Content = new byte[0];

		public ExplicitBytes(int tagNumber)
		{
			this.tagNumber = tagNumber;
			this.IsPresent = false;
		}

		internal override DerValue ToDer()
		{
			return new DerValue(0xA0 | this.tagNumber, DerValue.Decode(this.Content));
		}

		internal override void FromDer(DerValue value)
		{
			this.IsPresent = true;
			this.Content = value[0].Encode();
		}

		public bool p
		{
			get { return this.IsPresent; }
			set { this.IsPresent = value; }
		}

		public byte[] Y
		{
			get { return this.Content; }
			set { this.Content = value; }
		}
}
}
