namespace BlobStorage
{
	/// <summary>
	/// The certificates of a PKCS#7 (P7B) SignedData in the key store: the twin of Pkcs7Data.
	/// </summary>
	internal sealed class DsaEntry
	{
		// ChainLink items
		public ObjectList g = new ObjectList();

		// the chosen certificate
		public Certificate2 n = null;

		public void x(byte[] data)
		{
			DerValue contentInfo = DerValue.Decode(data);
			if (!contentInfo[0].OidValue().Equals("1.2.840.113549.1.7.2"))
			{
				throw new MailException(271, "Cannot open certificate store: not a PKCS#7 SignedData.");
			}
			DerValue signedData = contentInfo[1][0];
			this.g.Clear();
			for (int i = 0; i < signedData.Count; i++)
			{
				if (signedData[i].Tag == 0xA0)
				{
					foreach (DerValue certificate in signedData[i].Items)
					{
						ChainLink link = new ChainLink();
						link.Decode(certificate.Encode());
						this.g.Add(link);
					}
				}
			}
			this.n = this.g.Count == 0 ? null : new Certificate2((ChainLink)this.g[0]);
		}
	}
}
