namespace BlobStorage
{
	/// <summary>
	/// PFX ::= SEQUENCE { version INTEGER, authSafe ContentInfo, macData MacData OPTIONAL } (PKCS#12);
	/// the key-store code names the authSafe b.
	/// </summary>
	internal sealed class AuthenticatedSafe : Asn1Value
	{
		public IntegerField Version = new IntegerField();
		public SafeBagEntry AuthSafe = new SafeBagEntry();
		public MacData MacData = null;

		public SafeBagEntry b
		{
			get { return this.AuthSafe; }
		}

		public void P(byte[] data)
		{
			this.FromDer(DerValue.Decode(data));
		}

		internal override DerValue ToDer()
		{
			DerValue sequence = DerValue.Sequence(this.Version.ToDer(), this.AuthSafe.ToDer());
			if (this.MacData != null)
			{
				sequence.Items.Add(this.MacData.ToDer());
			}
			return sequence;
		}

		internal override void FromDer(DerValue value)
		{
			this.Version.FromDer(value[0]);
			this.AuthSafe.FromDer(value[1]);
		}
	}
}
