namespace BlobStorage
{
	/// <summary>
	/// An INTEGER: its content bytes, or its value when small (a version, an iteration count).
	/// </summary>
	internal class IntegerField : Asn1Value
	{
		public byte[] Content = new byte[] { 0 };

		public int Value
		{
			get { DerValue value = new DerValue(0x02, this.Content); return this.Content.Length == 0 ? 0 : value.IntValue(); }
			set { this.Content = DerValue.Integer(value).Content; }
		}

		// the value as the key-store code names it
		public int M
		{
			get { return this.Value; }
			set { this.Value = value; }
		}

		internal override DerValue ToDer()
		{
			byte[] content = this.Content == null || this.Content.Length == 0 ? new byte[] { 0 } : this.Content;
			return new DerValue(0x02, content);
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

		// ---- OCSP client: a CertID's serial number, the INTEGER's content
		public byte[] Data { get { return this.Content; } }
	}
}
