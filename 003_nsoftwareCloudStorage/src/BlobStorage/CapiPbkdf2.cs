namespace BlobStorage
{
	/// <summary>
	/// PBKDF2 of FipsCryptoFacade in FIPS mode on Windows: the work of HashHelper.P with the named HMAC.
	/// </summary>
	internal static class CapiPbkdf2
	{
		public static byte[] a(int iterations, string hmacName, byte[] password, byte[] salt, int length)
		{
			return HashHelper.P(iterations, hmacName, password, salt, length);
		}
	}
}
