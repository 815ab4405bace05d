using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The platform's AES as FipsCryptoFacade's provider 0, with counter mode (mode 6: the IV is the
	/// initial counter, encrypted with ECB and XORed over the data).
	/// </summary>
	internal sealed class AesCipherProvider : SymmetricAlgorithmBase
	{
		private const CipherMode CounterMode = (CipherMode)6;
		private byte[] counter;
		private byte[] keystream = new byte[16];
		private int used = 16;

		public override void Configure(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, string options)
		{
			if (!algorithm.ToLower().Equals("aes"))
			{
				throw new CryptographicException("Could not create symmetric algorithm: \"" + algorithm + "\" not supported.");
			}
			if (mode != CounterMode)
			{
				base.Configure(algorithm, key, iv, decrypt, mode, padding, options);
				counter = null;
				return;
			}
			q = Aes.Create();
			q.Mode = CipherMode.ECB;
			q.Padding = PaddingMode.None;
			M = decrypt;
			b = q.CreateEncryptor(key, null);
			counter = (byte[])iv.Clone();
			used = 16;
		}

		protected override byte[] Run(byte[] data, int offset, int count, bool final)
		{
			if (counter == null)
			{
				return base.Run(data, offset, count, final);
			}
			byte[] output = new byte[count];
			for (int i = 0; i < count; i++)
			{
				if (used == 16)
				{
					b.TransformBlock(counter, 0, 16, keystream, 0);
					for (int k = 15; k >= 0 && ++counter[k] == 0; k--)
					{
					}
					used = 0;
				}
				output[i] = (byte)(data[offset + i] ^ keystream[used++]);
			}
			return output;
		}
	}
}
