/*
 * Implements IRsaKeyProvider by passing every operation to a RsaCore instance. LoadParameters
 * replaces that instance with a new one holding the given key and records the parameters for
 * GetParameters. GenerateKeyPair changes KeySize on the current instance and returns its result,
 * but does not update the recorded parameters.
 */
using System.Security.Cryptography;

namespace BlobStorage
{
	internal sealed class RsaEngineWrapper : IRsaKeyProvider
	{
		// Private Variables

		private RsaCore Rsa = new RsaCore();

		private RSAParameters CurrentKey = new System.Security.Cryptography.RSAParameters();

		// Public Methods

		public void LoadParameters(RSAParameters RSAParams)
		{
			// A new instance is built so no state from the earlier key or generation carries over.
			Rsa = new RsaCore();
			Rsa.ImportParameters(RSAParams);
			CurrentKey = RSAParams;
		}

		/// <summary>
		/// Returns the last loaded parameters, or an empty RSAParameters if LoadParameters has not
		/// run.
		/// </summary>
		public RSAParameters GetParameters()
		{
			return CurrentKey;
		}

		public RSAParameters GenerateKeyPair(int keySize)
		{
			// This sets the size on the current instance only; CurrentKey keeps whatever
			// LoadParameters stored.
			Rsa.KeySize = keySize;

			return Rsa.j(true, false);
		}

		public void ResetKey()
		{
			Rsa.a();
		}

		public byte[] EncryptWithPadding(byte[] inData, bool bEncrypt, byte[] oAEP_Label, string HashAlgorithm, string mgfhashalg)
		{
			return Rsa.J(inData, bEncrypt, oAEP_Label, HashAlgorithm, mgfhashalg);
		}
		public byte[] DecryptWithPadding(byte[] inData, bool bEncrypt, byte[] oAEP_Label, string HashAlgorithm, string mgfhashalg)
		{
			return Rsa.P(inData, bEncrypt, oAEP_Label, (object)HashAlgorithm, mgfhashalg);
		}

		public byte[] SignHash(byte[] hashvalue, string HashAlgorithm, bool isPSS, string mgfhashalg, int sLen)
		{
			return Rsa.y(hashvalue, HashAlgorithm, isPSS, mgfhashalg, sLen);
		}

		public bool VerifyHash(byte[] hashvalue, byte[] signature, string HashAlgorithm, bool isPSS, string mgfhashalg, int sLen, bool bHybridSig)
		{
			// The call passes signature before hashvalue, so the order differs from this method's
			// parameters.
			return Rsa.l(signature, HashAlgorithm, hashvalue, isPSS, mgfhashalg, sLen, bHybridSig);
		}
	}
}
