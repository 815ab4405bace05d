using System;
using System.Security.Cryptography;

namespace BlobStorage {
	/// <summary>
	/// AES-GCM (NIST SP 800-38D) of GcmAlgorithm's encryptor and decryptor: counter-mode encryption from the
	/// block after J0 (plus the start counter) and GHASH over the additional data and the ciphertext.
	/// Data may come in pieces of any length; the final piece gives the tag (encryption) or checks it
	/// (decryption).
	/// </summary>
	internal sealed class GcmCore {
		private ICryptoTransform aes;
		private byte[] h;
		private byte[] j0;
		private byte[] counter;
		private byte[] keystream = new byte[16];
		private int keystreamUsed = 16;
		private byte[] ghash;
		private byte[] pendingHash = new byte[16];
		private int pendingHashCount;
		private long aadLength;
		private long dataLength;
		private bool encrypt;
		private int tagLength;
		private byte[] expectedTag;
		private byte[] tag = new byte[0];
		private bool resetOnFinal;
		private byte[] iv;
		private byte[] aad;
		private long startCounter;

		// start: key, nonce, additional data, the tag to check (decryption), tag bits (encryption), start counter
		public void Start(byte[] key, byte[] nonce, byte[] additionalData, byte[] checkTag, int tagSize, long start, bool forEncryption) {
			Aes cipher = Aes.Create();
			cipher.Mode = CipherMode.ECB;
			cipher.Padding = PaddingMode.None;
			aes = cipher.CreateEncryptor(key, null);
			h = EncryptBlock(new byte[16]);
			encrypt = forEncryption;
			tagLength = forEncryption ? tagSize / 8 : (checkTag != null && checkTag.Length > 0 ? checkTag.Length : 16);
			expectedTag = checkTag;
			iv = nonce;
			aad = additionalData ?? new byte[0];
			startCounter = start;
			Restart();
		}

		private void Restart() {
			if (iv.Length == 12) {
				j0 = new byte[16];
				Array.Copy(iv, 0, j0, 0, 12);
				j0[15] = 1;
			} else {
				ghash = new byte[16];
				pendingHashCount = 0;
				Hash(iv, 0, iv.Length);
				FlushHash();
				byte[] lengths = new byte[16];
				PutLong(lengths, 8, (long)iv.Length * 8);
				Hash(lengths, 0, 16);
				j0 = ghash;
			}
			counter = (byte[])j0.Clone();
			Increment(counter, startCounter + 1);
			keystreamUsed = 16;
			ghash = new byte[16];
			pendingHashCount = 0;
			Hash(aad, 0, aad.Length);
			FlushHash();
			aadLength = aad.Length;
			dataLength = 0;
		}

		public void SetResetOnFinal(bool resetIVOnReset) {
			resetOnFinal = resetIVOnReset;
		}

		// the tag to check
		public void SetExpectedTag(byte[] checkTag) {
			expectedTag = checkTag;
			if (checkTag != null && checkTag.Length > 0) tagLength = checkTag.Length;
		}

		// the tag of the last finished encryption
		public byte[] GetTag() {
			return tag;
		}

		// encrypt a piece
		public byte[] EncryptUpdate(byte[] data) {
			byte[] output = Crypt(data, 0, data.Length);
			Hash(output, 0, output.Length);
			return output;
		}

		// decrypt a piece
		public byte[] DecryptUpdate(byte[] data) {
			Hash(data, 0, data.Length);
			return Crypt(data, 0, data.Length);
		}

		// the last piece: its output, then the tag made or checked
		public byte[] Final(byte[] input, int offset, int count) {
			byte[] output;
			if (encrypt) {
				output = Crypt(input, offset, count);
				Hash(output, 0, output.Length);
			} else {
				Hash(input, offset, count);
				output = Crypt(input, offset, count);
			}
			Finish();
			if (!encrypt && !Matches()) {
				Array.Clear(output, 0, output.Length);
				throw new CryptographicException("The computed authentication tag did not match the input authentication tag.");
			}
			if (resetOnFinal) Restart();
			return output;
		}

		// a whole message at once: plain into cipher (encryption) or cipher into plain (decryption, tag checked)
		public void ProcessMessage(byte[] plain, byte[] cipher, byte[] checkTag, int count) {
			if (encrypt) {
				Array.Copy(Final(plain, 0, count), 0, cipher, 0, count);
			} else {
				if (checkTag != null) SetExpectedTag(checkTag);
				Array.Copy(Final(cipher, 0, count), 0, plain, 0, count);
			}
		}

		private bool Matches() {
			if (expectedTag == null || expectedTag.Length != tagLength) return false;
			int difference = 0;
			for (int i = 0; i < tagLength; i++) difference |= expectedTag[i] ^ tag[i];
			return difference == 0;
		}

		private void Finish() {
			FlushHash();
			byte[] lengths = new byte[16];
			PutLong(lengths, 0, aadLength * 8);
			PutLong(lengths, 8, dataLength * 8);
			Hash(lengths, 0, 16);
			byte[] s = EncryptBlock(j0);
			tag = new byte[tagLength];
			for (int i = 0; i < tagLength; i++) tag[i] = (byte)(s[i] ^ ghash[i]);
		}

		private byte[] Crypt(byte[] input, int offset, int count) {
			byte[] output = new byte[count];
			for (int i = 0; i < count; i++) {
				if (keystreamUsed == 16) {
					keystream = EncryptBlock(counter);
					Increment(counter, 1);
					keystreamUsed = 0;
				}
				output[i] = (byte)(input[offset + i] ^ keystream[keystreamUsed++]);
			}
			dataLength += count;
			return output;
		}

		private byte[] EncryptBlock(byte[] block) {
			byte[] output = new byte[16];
			aes.TransformBlock(block, 0, 16, output, 0);
			return output;
		}

		// inc32 by n: the low 32 bits of the block count up
		private static void Increment(byte[] block, long n) {
			uint low = (uint)(block[12] << 24 | block[13] << 16 | block[14] << 8 | block[15]);
			low = unchecked(low + (uint)n);
			block[12] = (byte)(low >> 24);
			block[13] = (byte)(low >> 16);
			block[14] = (byte)(low >> 8);
			block[15] = (byte)low;
		}

		private static void PutLong(byte[] block, int offset, long value) {
			for (int i = 7; i >= 0; i--) {
				block[offset + i] = (byte)value;
				value >>= 8;
			}
		}

		// GHASH over data, in whole blocks; a partial block waits for more (or for FlushHash, zero padded)
		private void Hash(byte[] data, int offset, int count) {
			for (int i = 0; i < count; i++) {
				pendingHash[pendingHashCount++] = data[offset + i];
				if (pendingHashCount == 16) {
					HashBlock(pendingHash);
					pendingHashCount = 0;
				}
			}
		}

		private void FlushHash() {
			if (pendingHashCount > 0) {
				Array.Clear(pendingHash, pendingHashCount, 16 - pendingHashCount);
				HashBlock(pendingHash);
				pendingHashCount = 0;
			}
		}

		private void HashBlock(byte[] block) {
			for (int i = 0; i < 16; i++) ghash[i] ^= block[i];
			ghash = Multiply(ghash, h);
		}

		// multiplication in GF(2^128) with the GCM bit order
		private static byte[] Multiply(byte[] x, byte[] y) {
			byte[] z = new byte[16];
			byte[] v = (byte[])y.Clone();
			for (int i = 0; i < 128; i++) {
				if ((x[i / 8] & (0x80 >> (i % 8))) != 0) {
					for (int k = 0; k < 16; k++) z[k] ^= v[k];
				}
				bool lsb = (v[15] & 1) != 0;
				for (int k = 15; k > 0; k--) v[k] = (byte)((v[k] >> 1) | (v[k - 1] << 7));
				v[0] >>= 1;
				if (lsb) v[0] ^= 0xe1;
			}
			return z;
		}
	}
}
