namespace BlobStorage
{
	/// <summary>
	/// A [n] EXPLICIT tagged value (a certificate's version, a bag's value, a ContentInfo's content).
	/// </summary>
	internal sealed class ExplicitField : Asn1Value
	{
		private readonly int tagNumber;

		public object Inner = null;

		public ExplicitField(int tagNumber)
		{
			this.tagNumber = tagNumber;
		}

		// the inner value as the key-store code names it
		public object W
		{
			get { return this.Inner; }
			set { this.Inner = value; }
		}

		internal override DerValue ToDer()
		{
			return new DerValue(0xA0 | this.tagNumber, Of(this.Inner));
		}

		internal override void FromDer(DerValue value)
		{
			this.Inner = new Asn1Raw(value[0]);
		}

		public object l
		{
			get { return this.Inner; }
			set { this.Inner = value; }
		}
}
}
