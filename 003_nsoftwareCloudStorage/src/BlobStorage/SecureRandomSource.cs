using System.Security.Cryptography;

namespace BlobStorage {
	/// <summary>
	/// Entropy source of the hash DRBG (HashRandomGenerator): bytes from the system's random generator.
	/// </summary>
	internal sealed class SecureRandomSource {
		private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

		public void NextBytes(byte[] data) {
			source.GetBytes(data);
		}
	}
}
