namespace BlobStorage {
	/// <summary>
	/// Entropy source of the hash DRBG (HashRandomGenerator): the RandomSource of the HMAC DRBG under the name
	/// this code gives it.
	/// </summary>
	internal sealed class SecureRandomSource : RandomSource {
	}
}
