namespace BlobStorage
{
	/// <summary>
	/// A UTCTime (tag 23) or GeneralizedTime (tag 24) of a certificate's validity.
	/// </summary>
	internal sealed class ValidityTime : Asn1Value
	{
		public string Encoded = "";
		public int TimeType = 23;

		internal override DerValue ToDer()
		{
			return new DerValue(this.TimeType, System.Text.Encoding.ASCII.GetBytes(this.Encoded));
		}

		internal override void FromDer(DerValue value)
		{
			this.TimeType = value.Tag;
			this.Encoded = System.Text.Encoding.ASCII.GetString(value.Content);
		}

		public string b
		{
			get { return this.Encoded; }
			set { this.Encoded = value; }
		}

		public int N
		{
			get { return this.TimeType; }
			set { this.TimeType = value; }
		}

		// ---- OcspRequestor.cs: read from its encoding, and as text
		public void Decode(byte[] data)
		{
			this.FromDer(DerValue.Decode(data));
		}

		public string ToText()
		{
			DateValue value = new DateValue();
			value.Decode(this.Encode());
			return value.Format();
		}
}
}
