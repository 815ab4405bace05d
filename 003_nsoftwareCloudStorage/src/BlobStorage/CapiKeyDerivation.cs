namespace BlobStorage
{
	/// <summary>
	/// Diffie-Hellman of FipsCryptoFacade in FIPS mode: a key pair of the group and the modular power.
	/// </summary>
	internal static class CapiKeyDerivation
	{
		// private exponent of keyBits random bits and its public value generator^x mod modulus
		public static BigNumber[] K(BigNumber generator, BigNumber modulus, int keyBits)
		{
			BigNumber[] pair = new BigNumber[2];
			pair[0] = new BigNumber(1, HashHelper.GetRandomBytes(keyBits / 8));
			pair[1] = generator.ModPow(pair[0], modulus);
			return pair;
		}

		// value^exponent mod modulus, unsigned big-endian
		public static byte[] N(BigNumber value, BigNumber exponent, BigNumber modulus, BigNumber auxiliary)
		{
			return value.ModPow(exponent, modulus).ToUnsignedByteArray();
		}
	}
}
