/*
 * Wraps RSACryptoServiceProvider and keeps the last loaded RSAParameters and a key size. Encrypt,
 * decrypt, sign and verify calls go to whichever provider instance is current.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;

namespace BlobStorage {
	internal class RsaProvider2:RsaProviderBase {
		/// <summary>
		/// Parameters pass through HashHelper.Xd before import. keySize is the modulus length in
		/// bytes times 8, so a 256-byte modulus gives 2048.
		/// </summary>
		public void LoadKey(RSAParameters parameters) {
			HashHelper.Xd(ref parameters);
			rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(parameters);
			keyParameters = parameters;
			keySize = keyParameters.Modulus.Length * 8;
		}

		public RSAParameters GetParameters() {
			return keyParameters;
		}

		/// <summary>
		/// Replaces the active provider with a new one of the given size and returns its private
		/// parameters; keyParameters and keySize stay unchanged.
		/// </summary>
		public RSAParameters GenerateParameters(int size) {
			rsa = new RSACryptoServiceProvider(size);
			return rsa.ExportParameters(true);
		}

		public void GenerateKey() {
			rsa = new RSACryptoServiceProvider(keySize);
		}

		public byte[] EncryptWithPadding(byte[] data, bool useOaep, byte[] label, String hashAlgorithm, String maskHashAlgorithm) {
			return rsa.Encrypt(data, useOaep);
		}

		public byte[] DecryptWithPadding(byte[] data, bool useOaep, byte[] label, String hashAlgorithm, String maskHashAlgorithm) {
			return rsa.Decrypt(data, useOaep);
		}

		public byte[] SignHashValue(byte[] hash, String hashAlgorithm, bool usePss, String maskHashAlgorithm, int saltLength) {
			return rsa.SignHash(hash, hashAlgorithm);
		}

		public bool VerifyHashValue(byte[] signature, byte[] hash, String hashAlgorithm, bool usePss, String maskHashAlgorithm, int saltLength, bool strict) {
			return rsa.VerifyHash(hash, hashAlgorithm, signature);
		}

		private RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
		private RSAParameters keyParameters = new RSAParameters();
		private int keySize = 0;
	}
}
