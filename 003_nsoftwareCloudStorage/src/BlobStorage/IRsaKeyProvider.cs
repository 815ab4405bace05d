/*
 * Holds a key as RSAParameters: load, reset, read, or generate by key size; encrypt and decrypt
 * with or without OAEP; and sign or verify a hash with or without PSS, given hash and mask hash
 * names.
 */
namespace BlobStorage
{
	using System.Security.Cryptography;

	internal interface IRsaKeyProvider
	{
		void LoadParameters(RSAParameters parameters);
		void ResetKey();
		RSAParameters GetParameters();
		RSAParameters GenerateKeyPair(int keySize);
		byte[] EncryptWithPadding(byte[] data, bool useOaep, byte[] label, string hashAlgorithm, string mgfHashAlgorithm);
		byte[] DecryptWithPadding(byte[] data, bool useOaep, byte[] label, string hashAlgorithm, string mgfHashAlgorithm);
		byte[] SignHash(byte[] hash, string hashAlgorithm, bool usePss, string mgfHashAlgorithm, int saltLength);
		/// <summary>
		/// strict is an extra flag on verify only and has no counterpart in SignHash.
		/// </summary>
		bool VerifyHash(byte[] hash, byte[] signature, string hashAlgorithm, bool usePss, string mgfHashAlgorithm, int saltLength, bool strict);
	}
}
