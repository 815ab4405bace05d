using System.Security.Cryptography;

namespace BlobStorage {
	/// <summary>
	/// Entropy source of the DRBGs (HmacRandomGenerator; HashRandomGenerator through SecureRandomSource):
	/// bytes from the system's random generator.
	/// </summary>
	internal class RandomSource {
		private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

		public void NextBytes(byte[] data) {
			source.GetBytes(data);
		}
	}
}
