/*
 * Computes an HMAC over a hash chosen by name. The key is turned into inner and outer pads of the
 * hash's block size. Data is streamed through the inner hash one block at a time. The final digest
 * is the outer hash of the outer pad followed by the inner digest. The constructor order matters:
 * ConfigureBlockSize allocates the pads, and a long key is hashed with the innerHash from
 * CreateHashes before SetKey fills the pads. Sealed subclasses fix the algorithm name, and their
 * parameterless constructors pass a null key, which becomes an empty key.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage
{

	internal abstract class KeyedHmacBase : KeyedHashAlgorithm
	{
		private string hashName;
		private byte[] innerPad;
		private byte[] outerPad;
		private bool hashing = false;
		private HashAlgorithm innerHash = null;
		private HashAlgorithm outerHash = null;
		private byte[] pending = null;
		private int pendingCount = 0;
		private int blockSize = 64;
		
		protected KeyedHmacBase(string algorithm, byte[] key) : base()
		{
			this.ConfigureBlockSize(algorithm);
			this.CreateHashes(algorithm);
			this.SetKey(key);
		}
		
		public void ConfigureBlockSize(string algorithm)
		{
			// Block sizes are in bytes: 64 for SHA1, SHA224, SHA256, MD5 and RIPEMD160, and 128
			// for SHA384 and SHA512; any other name throws.
			if (StringUtil.Xd(algorithm, "SHA1")) {
				blockSize = 64;
			}
			else if (StringUtil.Xd(algorithm, "SHA224")) {
				blockSize = 64;
			}
			else if (StringUtil.Xd(algorithm, "SHA256")) {
				blockSize = 64;
			}
			else if (StringUtil.Xd(algorithm, "SHA384")) {
				blockSize = 128;
			}
			else if (StringUtil.Xd(algorithm, "SHA512")) {
				blockSize = 128;
			}
			else if (StringUtil.Xd(algorithm, "MD5")) {
				blockSize = 64;
			}
			else if (StringUtil.Xd(algorithm, "RIPEMD160")) {
				blockSize = 64;
			}
			else {
				throw new CryptographicException("Keyed hash algorithm " + algorithm + " is not supported.");
			}
			
			innerPad = new byte[blockSize];
			outerPad = new byte[blockSize];
		}
		
		public void CreateHashes(string algorithm)
		{
			hashName = algorithm;
			innerHash = this.CreateHash(hashName);
			outerHash = this.CreateHash(hashName);
			hashing  = false;
			// HashSizeValue is in bits, so HashValue is sized in bytes, e.g. 256 bits → 32 bytes.
			HashSizeValue = CipherFactory.GetHashSize(outerHash);
			HashValue = new byte[HashSizeValue / 8];
		}
		
		protected virtual HashAlgorithm CreateHash(string algorithm)
		{
			return CipherFactory.CreateHash(algorithm);
		} 
	
        public override byte[] Key {
            get {
            	return base.Key;
            }
            set {
                this.SetKey(value);
            }
        }
		
		public void SetKey(byte[] key)
		{
			// Changing the key mid-message would not match the inner pad already hashed, so it is
			// refused until Initialize clears the flag.
			if (hashing) {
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
			// The pads are cleared first so that bytes from a longer previous key don't remain
			// past the new key's end.
			for (int index = 0; index < blockSize; index++) {
				innerPad[index] = outerPad[index] = 0;
			}
			Array.Copy(KeyValue, 0, innerPad, 0, KeyValue.Length);
			Array.Copy(KeyValue, 0, outerPad, 0, KeyValue.Length);
			for (int index = 0; index < blockSize; index++) {
				// XOR with 0x36 and 0x5C gives the inner and outer pads.
				innerPad[index] ^= 54;
				outerPad[index] ^= 92;
			}
		}
		
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}
		
		public override void Initialize()
		{
			hashing = false;
			pendingCount = 0;
			innerHash.Initialize();
			outerHash.Initialize();
		}
		
		protected override void HashCore(byte[] data, int offset, int count)
		{
			// The first data after Initialize starts the inner hash with the inner pad.
			if (!hashing) {
				innerHash.Initialize();
				innerHash.TransformBlock(innerPad, 0, blockSize, innerPad, 0);
				pending = new byte[blockSize];
				hashing = true;
			}

			int processed = 0;
			while (processed < count) {
				// Data is buffered so innerHash receives whole blocks; e.g. 100 bytes with a
				// 64-byte block feeds one block and leaves 36 bytes pending for the next call or
				// for HashFinal.
				int chunk = Math.Min((int) pending.Length - pendingCount, count - processed);
				Array.Copy(data, offset + processed, pending, pendingCount, chunk);
				pendingCount += chunk;
				processed += chunk;
				if (pendingCount == pending.Length) {
					innerHash.TransformBlock(pending, 0, pending.Length, pending, 0);
					pendingCount = 0;
				}
			}
		}
		
		protected override byte[] HashFinal()
		{
			// Flushes the partial block, then hashes the outer pad followed by the inner digest.
			innerHash.TransformFinalBlock(pending, 0, pendingCount);
			pendingCount = 0;
			byte[] innerResult = CipherFactory.GetHash(innerHash);
			outerHash.Initialize();
			outerHash.TransformBlock(outerPad, 0, blockSize, outerPad, 0);
			outerHash.TransformFinalBlock(innerResult, 0, innerResult.Length);
			System.Array.Copy(CipherFactory.GetHash(outerHash), 0, HashValue, 0, HashSizeValue / 8);
			return HashValue;
		}
	}

	internal sealed class HmacMd5 : KeyedHmacBase
	{
		public HmacMd5() : this(null) {}
		public HmacMd5(byte[] key) : base("MD5", key) {}
	}
	
	internal sealed class HmacRipemd160 : KeyedHmacBase
	{
		public HmacRipemd160() : this(null) {}
		public HmacRipemd160(byte[] key) : base("RIPEMD160", key) {}
	}
	 
	internal sealed class HmacSha1 : KeyedHmacBase
	{
		public HmacSha1() : this(null) {}
		public HmacSha1(byte[] key) : base("SHA1", key) {}
	}
	 
	internal sealed class HmacSha224 : KeyedHmacBase
	{
		public HmacSha224() : this(null) {}
		public HmacSha224(byte[] key) : base("SHA224", key) {}
	}
	 
	internal sealed class HmacSha256 : KeyedHmacBase
	{
		public HmacSha256() : this(null) {}
		public HmacSha256(byte[] key) : base("SHA256", key) {}
	}
	 
	internal sealed class HmacSha384 : KeyedHmacBase
	{
		public HmacSha384() : this(null) {}
		public HmacSha384(byte[] key) : base("SHA384", key) {}
	}
	 
	internal sealed class HmacSha512 : KeyedHmacBase
	{
		public HmacSha512() : this(null) {}
		public HmacSha512(byte[] key) : base("SHA512", key) {}
	}
}
