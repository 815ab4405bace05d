namespace BlobStorage
{
	/// <summary>
	/// An OBJECT IDENTIFIER in dotted form.
	/// </summary>
	internal sealed class ObjectIdentifier : Asn1Value
	{
		public string Value = "";

		// the value as the key-store code names it
		public string M
		{
			get { return this.Value; }
			set { this.Value = value; }
		}

		internal override DerValue ToDer()
		{
			return DerValue.Oid(this.Value);
		}

		internal override void FromDer(DerValue value)
		{
			this.Value = value.OidValue();
		}

		public string K
		{
			get { return this.Value; }
			set { this.Value = value; }
		}

		// ---- certificate manager: a request attribute's type
		public string Oid
		{
			get { return this.Value; }
			set { this.Value = value; }
		}
	}
}
