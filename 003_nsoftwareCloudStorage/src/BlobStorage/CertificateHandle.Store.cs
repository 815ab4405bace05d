using System;

namespace BlobStorage
{
	/// <summary>
	/// The certificate and its key as the async certificate store manager (CertStoreManager) keeps them (a
	/// KeyStore): the chain's certificates, then the private key when the certificate has one.
	/// </summary>
	internal sealed partial class CertificateHandle
	{
		public KeyStore GetKeyStore()
		{
			KeyStore store = new KeyStore();
			foreach (CertificateHandle item in this.GetChain())
			{
				StoreEntry2 entry = new StoreEntry2();
				entry.certificate = new Certificate2(item.GetEncoded());
				entry.rawData = item.GetEncoded();
				store.AddEntry(entry);
			}
			SigningKey key = (SigningKey)this.GetPrivateKey();
			if (key != null)
			{
				store.AddKey(AsymmetricKeyPair.FromKey(key));
				store.LinkPrivateKeys();
			}
			return store;
		}
	}
}
