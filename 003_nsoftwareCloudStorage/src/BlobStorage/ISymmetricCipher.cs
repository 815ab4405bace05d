/*
 * Initialize fixes the algorithm, key, IV, direction, CipherMode and PaddingMode.
 * SetAuthentication takes a nonce, tag length and associated data. The Authenticated methods take
 * the same offset, count and final parameters as plain Encrypt and Decrypt.
 */
namespace BlobStorage
{
	using System.Security.Cryptography;

	internal interface ISymmetricCipher
	{
		void Initialize(string algorithm, byte[] key, byte[] iv, bool encrypt, CipherMode mode, PaddingMode padding, string options);
		byte[] Encrypt(byte[] data, int offset, int count, bool final);
		byte[] Decrypt(byte[] data, int offset, int count, bool final);
		void SetAuthentication(byte[] nonce, int tagLength, byte[] associatedData);
		byte[] EncryptAuthenticated(byte[] data, int offset, int count, bool final);
		byte[] DecryptAuthenticated(byte[] data, int offset, int count, bool final);
	}
}
