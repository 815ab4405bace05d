namespace BlobStorage
{
	/// <summary>
	/// The private value x INTEGER of a DSA key (the privateKey of its PrivateKeyInfo).
	/// </summary>
	internal sealed class DsaParameters : Asn1Value
	{
		public byte[] Content = new byte[] { 0 };

		internal override DerValue ToDer()
		{
			return new DerValue(0x02, this.Content);
		}
	}
}
