using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The key derivation of OpenSSL's encrypted PEM keys (EVP_BytesToKey, PBKDF1-like): key bytes from
	/// the password and an eight-byte salt by repeated hashing (MD5 unless set).
	/// </summary>
	internal sealed class PbkdfDeriver
	{
		private string hashName = "MD5";
		private byte[] password = new byte[0];
		private byte[] salt = new byte[0];

		public void SetHashAlgorithm(string name) { this.hashName = name; }
		public void SetPassword(string value) { this.password = System.Text.Encoding.UTF8.GetBytes(value ?? ""); }
		public void SetSalt(byte[] value) { this.salt = value ?? new byte[0]; }

		// fills key, then iv when given and deriveIv, with derived bytes (iterations hashes per block)
		public void DeriveKey(int iterations, byte[] key, byte[] iv, bool deriveIv)
		{
			int total = key.Length + (deriveIv && iv != null ? iv.Length : 0);
			byte[] output = new byte[total];
			byte[] previous = new byte[0];
			int produced = 0;
			using (HashAlgorithm hash = HashHelper.CreateHash(this.hashName))
			{
				while (produced < total)
				{
					byte[] input = new byte[previous.Length + this.password.Length + this.salt.Length];
					Buffer.BlockCopy(previous, 0, input, 0, previous.Length);
					Buffer.BlockCopy(this.password, 0, input, previous.Length, this.password.Length);
					Buffer.BlockCopy(this.salt, 0, input, previous.Length + this.password.Length, this.salt.Length);
					byte[] block = hash.ComputeHash(input);
					for (int i = 1; i < iterations; i++) block = hash.ComputeHash(block);
					int count = Math.Min(block.Length, total - produced);
					Buffer.BlockCopy(block, 0, output, produced, count);
					produced += count;
					previous = block;
				}
			}
			Buffer.BlockCopy(output, 0, key, 0, key.Length);
			if (deriveIv && iv != null) Buffer.BlockCopy(output, key.Length, iv, 0, iv.Length);
		}
	}
}
