namespace BlobStorage
{
	/// <summary>
	/// PBKDF2 of FipsCryptoFacade in FIPS mode on Windows: the work of HashHelper.Pbkdf2 with the named HMAC.
	/// </summary>
	internal static class CapiPbkdf2
	{
		public static byte[] a(int iterations, string hmacName, byte[] password, byte[] salt, int length)
		{
			return HashHelper.Pbkdf2(iterations, hmacName, password, salt, length);
		}
	}
}
