namespace BlobStorage
{
	/// <summary>
	/// A BCFKS (Bouncy Castle FIPS key store) store of the key store: the twin of BcfksStore.
	/// </summary>
	internal sealed class BcfksData
	{
		// ChainLink items
		public ObjectList b = new ObjectList();

		// the PEM key text of each certificate ("" when none)
		public ObjectList T = new ObjectList();

		// the chosen certificate
		public Certificate2 fta = null;

		// the chosen key
		public AsymmetricKeyPair t = new AsymmetricKeyPair();

		public void d(byte[] data, string password)
		{
			new BcfksStore().Load(data, password);
		}
	}
}
