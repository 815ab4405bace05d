namespace BlobStorage
{
	/// <summary>
	/// MacData ::= SEQUENCE { mac DigestInfo, macSalt OCTET STRING, iterations INTEGER DEFAULT 1 } (PKCS#12).
	/// </summary>
	internal sealed class MacData : Asn1Value
	{
		public DigestInfo Mac = new DigestInfo();
		public OctetString MacSalt = new OctetString();
		public IntegerField Iterations = new IntegerField();

		internal override DerValue ToDer()
		{
			DerValue sequence = DerValue.Sequence(this.Mac.ToDer(), this.MacSalt.ToDer());
			if (this.Iterations.IsPresent)
			{
				sequence.Items.Add(this.Iterations.ToDer());
			}
			return sequence;
		}
	}
}
