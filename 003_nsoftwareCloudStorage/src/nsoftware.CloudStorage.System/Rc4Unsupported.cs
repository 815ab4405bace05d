using System;

namespace BlobStorage
{
	internal sealed class Rc4Unsupported
	{
		public static byte[] Encrypt(byte[] key, byte[] data)
		{
			throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static byte[] Decrypt(byte[] key, byte[] data)
		{
			throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
	}
}
