/*
 * Encrypts 8-byte blocks with IdeaCore2.CipherBlock under the forward 52-word schedule, which is
 * expanded once in the constructor.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class IdeaEncryptor2:BlockEncryptorBase {
		internal IdeaEncryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize):base(iv, 8, 8, mode, padding, feedbackSize) {
			IdeaCore2.ExpandKey(key, subkeys);
			pkh = true;
			A = true;
		}

		private ushort[] subkeys = new ushort[52];

		protected override void pY() {
			IdeaCore2.CipherBlock(pkj, subkeys);
		}
	}
}
