/*
 * Decrypts 8-byte blocks with IdeaCore2.CipherBlock. CFB and OFB keep the forward schedule because
 * those modes run the cipher forward; all other modes use InvertKey.
 */
using System.Security.Cryptography;

namespace BlobStorage {
	internal sealed class IdeaDecryptor2:BlockDecryptorBase {
		internal IdeaDecryptor2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize):base(iv, 8, 8, mode, padding, feedbackSize) {
			if (pkl == CipherMode.CFB || pkl == CipherMode.OFB) {
				IdeaCore2.ExpandKey(key, subkeys);
			}
else {
				IdeaCore2.InvertKey(key, subkeys);
			}
			pkh = true;
			A = true;
		}

		private ushort[] subkeys = new ushort[52];

		protected override void pX() {
			IdeaCore2.CipherBlock(pkj, subkeys);
		}
	}
}
