namespace BlobStorage
{
	/// <summary>
	/// EdDsaAlgorithm's SHAKE256: ShakeDigest (EdwardsDsa's) with the output length set by x(bits).
	/// </summary>
	internal sealed class hi : ShakeDigest
	{
		// output length in bits
		public void x(int bits)
		{
			a(bits);
		}
	}
}
