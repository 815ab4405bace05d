/*
 * Derives a key with PBKDF2 over an HMAC. Callers set the hash name, password, salt, iteration
 * count and key length in bits; DeriveKey then builds the HMAC through CipherFactory and runs
 * ComputePbkdf2. ComputePbkdf2 splits the output into hash-sized blocks, fills each one through F,
 * and trims the concatenation to the requested length.
 */
using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	internal sealed class Pbkdf2KeyDeriver
	{
		#region Internal Vars
		/// <summary>
		/// Defaults are HMACSHA1 with an empty password and salt. Iterations and key length stay 0
		/// until set, and a key length of 0 yields an empty key.
		/// </summary>
		private string sHashAlgorithm = "HMACSHA1";
		private byte[] pPassword = new byte[0];
		private byte[] pbytesSalt = new byte[0];
		private int nIterations;
		/// <summary>
		/// Length in bits; ComputePbkdf2 divides it by 8 and drops any remainder.
		/// </summary>
		private int nKeyLength;
		/// <summary>
		/// Holds the last derived key; ComputePbkdf2 returns this same array.
		/// </summary>
		private byte[] pDerivedKey;
		private static byte[] pEmpty = new byte[0];
		#endregion

		public string GetHashAlgorithmName()
		{
			return sHashAlgorithm;
		}

		public void SetHashAlgorithmName(string HashAlgo)
		{
			sHashAlgorithm = HashAlgo;
		}

		public byte[] GetPassword()
		{
			return pPassword;
		}

		public void SetPassword(byte[] pPwd)
		{
			pPassword = pPwd;
		}

		public byte[] GetSalt()
		{
			return pbytesSalt;
		}

		public void SetSalt(byte[] pSalt)
		{
			pbytesSalt = pSalt;
		}

		public int GetIterationCount()
		{
			return nIterations;
		}

		public void SetIterationCount(int nIt)
		{
			nIterations = nIt;
		}

		public int GetKeyLength()
		{
			return nKeyLength;
		}

		public void SetKeyLength(int nBits)
		{
			nKeyLength = nBits;
		}

		public byte[] DeriveKey()
		{
			return ComputePbkdf2(CipherFactory.CreateHmac(GetHashAlgorithmName()), GetPassword(), GetSalt(), GetIterationCount(), GetKeyLength());
		}

		public byte[] ComputePbkdf2(KeyedHashAlgorithm hmac, byte[] password, byte[] salt, int iterations, int keyBits)
		{
			int dklen = keyBits / 8;
			int hlen = CipherFactory.GetHashSize((HashAlgorithm)hmac) / 8;
			pDerivedKey = new byte[dklen];
			if (dklen > (Math.Pow(2d, 32d) - 1d) * hlen)
			{
				throw new MailException(200, "derived key too long");
			}
			if (password == null)
			{
				password = pEmpty;
			}
			if (salt == null)
			{
				salt = pEmpty;
			}

			// Example: 256 bits gives dklen 32. With SHA-1 (hlen 20), BlockCount gives 2, so 40
			// bytes are computed and the first 32 are kept.
			int reps = BlockCount(dklen, hlen);
			byte[] tmp = new byte[reps * hlen];
			int offset = 0;
			for (int i = 0; i < reps; i++)
			{
				F(hmac, password, salt, iterations, i, tmp, offset);
				offset += hlen;
			}

			ThreadUtil.CopyBytes(tmp, 0, pDerivedKey, 0, dklen);
			return pDerivedKey;
		}

		#region Private Functions

		private static void F(KeyedHashAlgorithm hmac, byte[] password, byte[] salt, int c, int i, byte[] dest, int destOffset)
		{
			// PBKDF2 numbers blocks from 1, so the loop's 0-based index is incremented and then
			// appended to the salt as four big-endian bytes.
			i++;
			byte[] u = new byte[salt.Length + 4];
			ThreadUtil.CopyBytes(salt, 0, u, 0, salt.Length);
			u[salt.Length] = (byte)((i & 0xff000000L) >> 24);
			u[salt.Length + 1] = (byte)((i & 0x00ff0000) >> 16);
			u[salt.Length + 2] = (byte)((i & 0x0000ff00) >> 8);
			u[salt.Length + 3] = (byte)(i & 0x000000ff);

			byte[] uc = new byte[CipherFactory.GetHashSize((HashAlgorithm)hmac) / 8];
			// Each round resets the HMAC, rekeys it with the password, hashes the previous U
			// (initially salt plus the block index) and XORs the result into uc, which starts at
			// zero. With c = 0 the block stays all zero.
			for (int j = 0; j < c; j++)
			{
				hmac.Initialize();
				CipherFactory.SetHmacKey(hmac, password);
				hmac.TransformFinalBlock(u, 0, u.Length);
				u = CipherFactory.GetHash(hmac);
				Xor(uc, u);
			}
			ThreadUtil.CopyBytes(uc, 0, dest, destOffset, uc.Length);
		}

		private static void Xor(byte[] target, byte[] source)
		{
			for (int k = 0; k < target.Length; k++)
			{
				target[k] ^= source[k];
			}
		}

		private int BlockCount(int length, int blockSize)
		{
			return length / blockSize + (length % blockSize > 0 ? 1 : 0);
		}

		#endregion
	}
}
