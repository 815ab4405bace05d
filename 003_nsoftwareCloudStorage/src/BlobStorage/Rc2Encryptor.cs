/*
 * Encrypts a buffer with RC2 in one call, using the given key, IV and effective key length with
 * PKCS7 padding, unless Defaults.bce is set.
 */
using BlobStorage;
using System.Security.Cryptography;

namespace BlobStorage
{
	internal sealed class Rc2Encryptor
	{
		public static byte[] EncryptRc2(byte[] rgbIn, byte[] rgbKey, byte[] rgbIV, int effective_keylength_in)
		{
			// When Defaults.bce is set, RC2 is refused before any transform is built.
			if (Defaults.bce)
			{
				throw new System.Security.Cryptography.CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			ICryptoTransform iCryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = new Rc2Algorithm();
			((Rc2Algorithm)symmetricAlgorithm).KeySize = effective_keylength_in;
			symmetricAlgorithm.Padding = PaddingMode.PKCS7;
			iCryptoTransform = symmetricAlgorithm.CreateEncryptor(rgbKey, rgbIV);
			// With PKCS7 padding, input whose length is already a whole number of blocks still
			// gains one full padding block.
			return iCryptoTransform.TransformFinalBlock(rgbIn, 0, rgbIn.Length);
		}
	}
}
