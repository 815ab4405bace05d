using System.Security.Cryptography;

namespace BlobStorage {
	/// <summary>
	/// Base of the AEAD ciphers (GCM): a SymmetricAlgorithm with legal nonce sizes, a tag size and
	/// encryptors/decryptors that take the additional authenticated data and the tag.
	/// </summary>
	internal abstract class AeadAlgorithmBase : SymmetricAlgorithm {
		// legal nonce sizes (bits)
		protected KeySizes[] fjk = new KeySizes[0];
		private int tagBits = 128;

		public abstract IFinalTransform CreateEncryptor(byte[] key, byte[] iv, byte[] aad);

		public abstract IFinalTransform CreateDecryptor(byte[] key, byte[] iv, byte[] aad, byte[] tag);

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
			return CreateEncryptor(rgbKey, rgbIV, null);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
			return CreateDecryptor(rgbKey, rgbIV, null, null);
		}

		protected virtual bool IsValidNonceSize(int bits) {
			foreach (KeySizes range in fjk) {
				if (bits >= range.MinSize && bits <= range.MaxSize && (range.SkipSize == 0 ? bits == range.MinSize : (bits - range.MinSize) % range.SkipSize == 0)) {
					return true;
				}
			}
			return false;
		}

		// tag size in bits
		public void U(int bits) {
			tagBits = bits;
		}

		public int r() {
			return tagBits;
		}

		public virtual void SetKey(byte[] key) {
			Key = key;
		}

		public void p(byte[] key) {
			SetKey(key);
		}

		// the nonce: any of the legal nonce sizes, not only the block size
		public virtual void SetIV(byte[] iv) {
			if (!IsValidNonceSize(iv.Length * 8)) {
				throw new CryptographicException("Specified initialization vector (IV) does not match the nonce size for this algorithm.");
			}
			IVValue = (byte[])iv.Clone();
		}

		private byte[] associatedData = new byte[0];
		private byte[] tag = new byte[0];

		// the nonce
		public void CO(byte[] iv) {
			SetIV(iv);
		}

		// the additional authenticated data
		public void B(byte[] aad) {
			associatedData = aad;
		}

		public byte[] I() {
			return associatedData;
		}

		// the tag to check when decrypting
		public void n(byte[] expectedTag) {
			tag = expectedTag;
		}

		public byte[] V() {
			return tag;
		}
	}
}
