namespace BlobStorage
{
	/// <summary>
	/// The plain (not encrypted) key bag of a PKCS#12 store entry: a PrivateKeyInfo (Pkcs12Store's
	/// StoreEntry keeps it beside the shrouded KeyBag).
	/// </summary>
	internal sealed class CertBag : PrivateKeyInfo
	{
	}
}
