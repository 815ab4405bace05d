/*
 * Each RC4 entry point throws System.Exception, with a message tying RC4 support to UseCryptoAPI.
 * EncryptRc4 only reorders its arguments for Encrypt, so it throws as well.
 */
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

		// ---- CertificateHelper: PKCS#12 RC4 bags; called as Rc4Stub
		public static byte[] EncryptRc4(byte[] data, byte[] key)
		{
			// The arguments are swapped to match Encrypt(key, data).
			return Encrypt(key, data);
		}
	}
}
