using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// Byte and hash helpers of the engines.
	/// </summary>
	internal static class HashHelper
	{
		// set length bytes of data from offset to zero
		public static void a(byte[] data, int offset, int length)
		{
			Array.Clear(data, offset, length);
		}

		// the hash algorithm of a name (SHA1, SHA256, MD5, RIPEMD160 ...)
		public static HashAlgorithm k(string hashName)
		{
			string name = hashName == null ? "" : hashName.Replace("-", "").ToUpperInvariant();
			switch (name)
			{
				case "MD5": return MD5.Create();
				case "SHA1": case "SHA": return SHA1.Create();
				case "SHA256": return SHA256.Create();
				case "SHA384": return SHA384.Create();
				case "SHA512": return SHA512.Create();
				case "RIPEMD160": return new RIPEMD160Managed();
			}
			HashAlgorithm algorithm = HashAlgorithm.Create(hashName);
			if (algorithm == null) throw new CryptographicException("Hash algorithm " + hashName + " is not supported.");
			return algorithm;
		}

		// hash size in bits
		public static int Q(HashAlgorithm algorithm)
		{
			return algorithm.HashSize;
		}

		// the value of a finished hash
		public static byte[] H(HashAlgorithm algorithm)
		{
			return algorithm.Hash;
		}
	}
}
