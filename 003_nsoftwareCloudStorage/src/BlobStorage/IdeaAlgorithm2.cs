/*
 * An IDEA SymmetricCipherBase with a fixed 128-bit key and 64-bit block, defaulting to CBC mode
 * and no padding. CreateEncryptor and CreateDecryptor pass the current mode, padding and feedback
 * size to IdeaEncryptor2 and IdeaDecryptor2.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal class IdeaAlgorithm2:SymmetricCipherBase {
		public IdeaAlgorithm2() {
			LegalKeySizesValue = new KeySizes[]{new KeySizes(128, 128, 0)};
			LegalBlockSizesValue = new KeySizes[]{new KeySizes(64, 64, 0)};
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
			return new IdeaDecryptor2(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}

		public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
			return new IdeaEncryptor2(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
		}

		/// <summary>
		/// Request sizes are KeySizeValue / 8 = 16 bytes for the key and BlockSizeValue / 8 = 8
		/// bytes for the IV.
		/// </summary>
		public override void GenerateKey() {
			pM(HashHelper.XB(KeySizeValue / 8));
		}

		public override void GenerateIV() {
			pu(HashHelper.XB(BlockSizeValue / 8));
		}

		public override void pM(byte[] key) {
			base.pM(key);
		}
	}
}
