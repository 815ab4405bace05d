/*
 * Wraps RSACryptoServiceProvider behind IRsaKeyProvider. The provider is replaced on each key
 * load, key generation or reset, and encryption, decryption, signing and verification are
 * forwarded to it.
 */
using System.Security.Cryptography;

namespace BlobStorage
{
	internal class RsaAlgorithm : IRsaKeyProvider
	{
		public RsaAlgorithm() : base() {}
		
		private RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
		private RSAParameters parameters = new RSAParameters();
		private int keySize = 0;

		public void LoadParameters(RSAParameters rsaParameters)
		{
			CipherFactory.NormalizeRsaParameters(ref rsaParameters);
			rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(rsaParameters);
			this.parameters = rsaParameters;
			// parameters and keySize are updated only here; GenerateKeyPair and ResetKey replace
			// the provider without touching them.
			keySize = rsa.KeySize;
		}
		
		public RSAParameters GetParameters()
		{
		 	return this.parameters;
		 } 

		public RSAParameters GenerateKeyPair(int size)
		{
			rsa = new RSACryptoServiceProvider(size);
			return rsa.ExportParameters(true);
		}
		
		public void ResetKey()
		{
			// A new provider of the stored size holds a fresh random key, not the loaded one.
			rsa = new RSACryptoServiceProvider(keySize);
		}
		
		public byte[] EncryptWithPadding(byte[] data, bool useOaep, byte[] label, string hashAlgorithm, string mgfAlgorithm) {
            // Only useOaep reaches the provider, where it chooses between OAEP and PKCS#1 v1.5
            // padding; the label, hash and MGF arguments are not passed on.
            return rsa.Encrypt(data, useOaep);
        }

        public byte[] DecryptWithPadding(byte[] data, bool useOaep, byte[] label, string hashAlgorithm, string mgfAlgorithm) {
            return rsa.Decrypt(data, useOaep);
        }

        public byte[] SignHash(byte[] hash, string hashAlgorithm, bool usePss, string mgfAlgorithm, int saltLength) {
            // The digest and the hash name go to the provider; the PSS, MGF and salt arguments,
            // and strict in VerifyHash, are not passed on.
            return rsa.SignHash(hash, hashAlgorithm);
        }
		    
		public bool VerifyHash(byte[] signature, byte[] hash, string hashAlgorithm, bool usePss, string mgfAlgorithm, int saltLength,
			bool strict)
		{
			return rsa.VerifyHash(hash, hashAlgorithm, signature);
		}
	}

}
