/*
 * Implements HMAC for a named hash as a KeyedHashAlgorithm. The constructor sets the block size,
 * creates the inner and outer hashes, and then derives the padded keys. That order matters because
 * the pads are sized by the block and long keys are hashed with the inner hash. HashCore starts
 * the inner hash with the inner pad on first use and feeds data in block-sized chunks, and
 * HashFinal closes it and wraps the digest in the outer hash over the outer pad.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage {
	internal abstract class HmacBase:KeyedHashAlgorithm {
		private String algorithmName;
		private byte[] innerPad;
		private byte[] outerPad;
		private bool started = false;
		private HashAlgorithm innerHash = null;
		private HashAlgorithm outerHash = null;
		private byte[] block = null;
		private int blockOffset = 0;
		private int blockSize = 64;

		protected HmacBase(String hashName, byte[] key) {
			ConfigureBlockSize(hashName);
			ConfigureHashes(hashName);
			this.SetKey(key);
		}

		/// <summary>
		/// SHA384 and SHA512 use 128-byte blocks, the other accepted names use 64, and unknown
		/// names throw. Both pads are reallocated as zeros, so SetKey must follow.
		/// </summary>
		public void ConfigureBlockSize(String hashName) {
			if (ByteSlicer.EqualsIgnoreCase(hashName, "SHA1")) {
				blockSize = 64;
			}
else if (ByteSlicer.EqualsIgnoreCase(hashName, "SHA224")) {
				blockSize = 64;
			}
else if (ByteSlicer.EqualsIgnoreCase(hashName, "SHA256")) {
				blockSize = 64;
			}
else if (ByteSlicer.EqualsIgnoreCase(hashName, "SHA384")) {
				blockSize = 128;
			}
else if (ByteSlicer.EqualsIgnoreCase(hashName, "SHA512")) {
				blockSize = 128;
			}
else if (ByteSlicer.EqualsIgnoreCase(hashName, "MD5")) {
				blockSize = 64;
			}
else if (ByteSlicer.EqualsIgnoreCase(hashName, "RIPEMD160")) {
				blockSize = 64;
			}
else {
				throw new CryptographicException("Keyed hash algorithm " + hashName + " is not supported.");
			}
			innerPad = new byte[blockSize];
			this.outerPad = new byte[blockSize];
		}

		public void ConfigureHashes(String hashName) {
			this.algorithmName = hashName;
			innerHash = CreateHashAlgorithm(this.algorithmName);
			outerHash = CreateHashAlgorithm(this.algorithmName);
			this.started = false;
			// The digest length in bits comes from the outer hash and sizes HashValue; 256 gives
			// 32 bytes.
			HashSizeValue = HashHelper.GetHashSize(outerHash);
			HashValue = new byte[HashSizeValue / 8];
		}

		protected virtual HashAlgorithm CreateHashAlgorithm(String hashName) {
			return HashHelper.CreateHash(hashName);
		}

		public override byte[] Key {
			get {
				return base.Key;
			}
			set {
				this.SetKey(value);
			}
		}

		/// <summary>
		/// Rejected once data has been hashed, until Initialize clears started. A null key becomes
		/// empty, and a key longer than the block is replaced by its inner-hash digest. The key is
		/// then zero-padded to the block and XORed with 54 for the inner pad and 92 for the outer
		/// pad.
		/// </summary>
		public void SetKey(byte[] key) {
			if (this.started) {
				throw new CryptographicException("Cannot set key once hashing has begun.");
			}
			if (key == null) {
				KeyValue = new byte[0];
			}
else if (key.Length > blockSize) {
				KeyValue = innerHash.ComputeHash(key);
			}
else {
				KeyValue = (byte[])key.Clone();
			}
			for (int index = 0; index < blockSize; index++) {
				innerPad[index] = 0;
				this.outerPad[index] = 0;
			}
			Array.Copy(KeyValue, 0, innerPad, 0, KeyValue.Length);
			Array.Copy(KeyValue, 0, this.outerPad, 0, KeyValue.Length);
			for (int index = 0; index < blockSize; index++) {
				innerPad[index] ^= 54;
				this.outerPad[index] ^= 92;
			}
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}

		public override void Initialize() {
			this.started = false;
			blockOffset = 0;
			innerHash.Initialize();
			outerHash.Initialize();
		}

		/// <summary>
		/// The first call after Initialize sends the inner pad and allocates a fresh block buffer.
		/// Full blocks are passed on at once, and a partial tail stays buffered for the next call
		/// or for HashFinal.
		/// </summary>
		protected override void HashCore(byte[] data, int offset, int count) {
			if (!this.started) {
				innerHash.Initialize();
				innerHash.TransformBlock(innerPad, 0, blockSize, innerPad, 0);
				block = new byte[blockSize];
				this.started = true;
			}
			int processed = 0;
			while (processed < count) {
				int chunk = Math.Min(block.Length - blockOffset, count - processed);
				Array.Copy(data, offset + processed, block, blockOffset, chunk);
				blockOffset += chunk;
				processed += chunk;
				if (blockOffset == block.Length) {
					innerHash.TransformBlock(block, 0, block.Length, block, 0);
					blockOffset = 0;
				}
			}
		}

		/// <summary>
		/// Flushes the buffered tail, then hashes the outer pad followed by the inner digest into
		/// HashValue.
		/// </summary>
		protected override byte[] HashFinal() {
			innerHash.TransformFinalBlock(block, 0, blockOffset);
			blockOffset = 0;
			byte[] innerResult = HashHelper.GetHashValue(innerHash);
			outerHash.Initialize();
			outerHash.TransformBlock(this.outerPad, 0, blockSize, this.outerPad, 0);
			outerHash.TransformFinalBlock(innerResult, 0, innerResult.Length);
			Array.Copy(HashHelper.GetHashValue(outerHash), 0, HashValue, 0, HashSizeValue / 8);
			return HashValue;
		}
	}
}
