namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's SHAKE256: ShakeDigest (EdwardsDsa's) with the output length set by SetOutputBits(bits).
	/// </summary>
	internal sealed class Shake256Digest : ShakeDigest
	{
		// output length in bits
		public void SetOutputBits(int bits)
		{
			a(bits);
		}
	}
}
