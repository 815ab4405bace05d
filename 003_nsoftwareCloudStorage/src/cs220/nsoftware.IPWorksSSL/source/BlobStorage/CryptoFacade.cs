using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// HMAC, AES and random bytes of the TLS connection (PSK binders and session tickets).
	/// Takes the names TlsConnection calls; FipsCryptoFacade (nsoftware.CloudStorage.System) holds the
	/// fuller provider-switching version under other member names, not yet in the build.
	/// </summary>
	internal sealed class CryptoFacade
	{
		private HMAC hmac;
		private ICryptoTransform transform;
		private byte[] counter;
		private CipherMode mode;
		private byte[] hash;
		private const CipherMode CounterMode = (CipherMode)6;

		public static byte[] GenerateRandomBytes(int length)
		{
			byte[] bytes = new byte[length];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return bytes;
		}

		public void StartHmac(string algorithm, byte[] key)
		{
			this.hmac = HMAC.Create(algorithm.ToUpperInvariant());
			if (this.hmac == null)
			{
				throw new CryptographicException("Could not create keyed hash algorithm: \"" + algorithm + "\" not supported.");
			}
			this.hmac.Key = key;
			this.hash = null;
		}

		public void ProcessHashBlock(byte[] data, bool final)
		{
			if (final)
			{
				this.hmac.TransformFinalBlock(data, 0, data.Length);
				this.hash = this.hmac.Hash;
			}
			else
			{
				this.hmac.TransformBlock(data, 0, data.Length, null, 0);
			}
		}

		public byte[] GetHash()
		{
			return this.hash;
		}

		// mode 6 is counter mode (AES-CTR with the IV as the initial counter)
		public void InitializeSymmetric(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, int provider, string options)
		{
			if (!"AES".Equals(algorithm, StringComparison.OrdinalIgnoreCase))
			{
				throw new CryptographicException("Unsupported algorithm: " + algorithm);
			}
			Aes aes = Aes.Create();
			aes.Padding = padding;
			this.mode = mode;
			if (mode == CounterMode)
			{
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				this.counter = (byte[])iv.Clone();
				this.transform = aes.CreateEncryptor(key, null);
			}
			else
			{
				aes.Mode = mode;
				this.transform = decrypt ? aes.CreateDecryptor(key, iv) : aes.CreateEncryptor(key, iv);
			}
		}

		public byte[] TransformCipherBlock(byte[] data, int offset, int count, bool final)
		{
			if (this.mode != CounterMode)
			{
				return final ? this.transform.TransformFinalBlock(data, offset, count) : Transform(data, offset, count);
			}
			byte[] output = new byte[count];
			byte[] stream = new byte[16];
			for (int done = 0; done < count; done += 16)
			{
				this.transform.TransformBlock(this.counter, 0, 16, stream, 0);
				for (int i = 15; i >= 0 && ++this.counter[i] == 0; i--)
				{
				}
				int n = Math.Min(16, count - done);
				for (int i = 0; i < n; i++) output[done + i] = (byte)(data[offset + done + i] ^ stream[i]);
			}
			return output;
		}

		private byte[] Transform(byte[] data, int offset, int count)
		{
			byte[] output = new byte[count];
			int written = this.transform.TransformBlock(data, offset, count, output, 0);
			return ByteSlicer.T(output, 0, written);
		}
	}
}
