namespace BlobStorage
{
	/// <summary>
	/// A "SECURITY KEY" PEM package of the key store: the certificate and private key it holds as PEM
	/// blocks (the twin of SecurityKeyData).
	/// </summary>
	internal sealed class EcdsaEntry
	{
		// the certificate
		public Certificate2 K = null;

		// the private key
		public AsymmetricKeyPair t = null;

		public void f(string text, string password)
		{
			SecurityKeyData package = new SecurityKeyData();
			package.Load(text, password);
			if (package.b != null)
			{
				this.K = new Certificate2(package.b.T());
			}
			if (package.t != null)
			{
				this.t = new AsymmetricKeyPair();
				this.t.Key.CopyFrom(package.t);
			}
		}
	}
}
