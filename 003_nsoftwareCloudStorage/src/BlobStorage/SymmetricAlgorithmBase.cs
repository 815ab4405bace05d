using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The managed symmetric engine: picks the algorithm by name (AES, DES, TripleDES, RC2, IDEA), sets key,
	/// IV, mode and padding and makes the encryptor or decryptor, then runs data through it.
	/// SymmetricCipherTransform narrows it to the FIPS algorithms, AesCipherProvider to the platform's AES.
	/// </summary>
	internal class SymmetricAlgorithmBase : ICipherEngine
	{
		// the AES implementation of the managed engines (the framework's FIPS-validated one)
		public static Type a = typeof(AesCryptoServiceProvider);

		protected SymmetricAlgorithm q = null;
		protected ICryptoTransform b = null;
		protected bool M = false;

		public SymmetricAlgorithmBase() {}

		public virtual void Configure(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, string options)
		{
			string name = algorithm.ToLower();
			if (name.Equals("aes"))
			{
				q = (SymmetricAlgorithm)Activator.CreateInstance(a);
			}
			else if (name.Equals("des"))
			{
				q = DES.Create();
			}
			else if (name.Equals("3des") || name.Equals("tripledes"))
			{
				q = TripleDES.Create();
			}
			else if (name.Equals("rc2"))
			{
				q = new Rc2Algorithm();
			}
			else if (name.Equals("idea"))
			{
				q = new IdeaAlgorithm();
			}
			else
			{
				throw new CryptographicException("Could not create symmetric algorithm: \"" + algorithm + "\" not supported.");
			}
			if (q is CipherBase)
			{
				((CipherBase)q).SetKey(key);
				if (iv.Length != 0) ((CipherBase)q).CO(iv);
			}
			else
			{
				q.Key = key;
				if (iv.Length != 0) q.IV = iv;
			}
			if (0 < (int)mode) q.Mode = mode;
			if (0 < (int)padding) q.Padding = padding;
			M = decrypt;
			b = decrypt ? q.CreateDecryptor() : q.CreateEncryptor();
		}

		// set up (as FipsCryptoFacade calls it): name, key, IV, decrypt, mode, padding, options
		public void g(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, string options)
		{
			Configure(algorithm, key, iv, decrypt, mode, padding, options);
		}

		// run count bytes from offset through the transform; final: the last ones (with padding)
		public byte[] w(byte[] data, int offset, int count, bool final)
		{
			return Run(data, offset, count, final);
		}

		void ICipherEngine.Initialize(string algorithm, byte[] key, byte[] iv, bool encrypt, CipherMode mode, PaddingMode padding, string options)
		{
			Configure(algorithm, key, iv, !encrypt, mode, padding, options);
		}

		public byte[] Encrypt(byte[] data, int offset, int count, bool final)
		{
			if (M) throw new CryptographicException("The engine is set up to decrypt.");
			return Run(data, offset, count, final);
		}

		public byte[] Decrypt(byte[] data, int offset, int count, bool final)
		{
			if (!M) throw new CryptographicException("The engine is set up to encrypt.");
			return Run(data, offset, count, final);
		}

		public void SetAuthentication(byte[] nonce, int tagLength, byte[] associatedData)
		{
			throw new CryptographicException("Authenticated encryption is not supported by this engine.");
		}

		public byte[] EncryptAuthenticated(byte[] data, int offset, int count, bool final)
		{
			throw new CryptographicException("Authenticated encryption is not supported by this engine.");
		}

		public byte[] DecryptAuthenticated(byte[] data, int offset, int count, bool final)
		{
			throw new CryptographicException("Authenticated encryption is not supported by this engine.");
		}

		protected virtual byte[] Run(byte[] data, int offset, int count, bool final)
		{
			if (final)
			{
				return b.TransformFinalBlock(data, offset, count);
			}
			byte[] output = new byte[count + b.OutputBlockSize];
			int written = b.TransformBlock(data, offset, count, output, 0);
			byte[] result = new byte[written];
			Array.Copy(output, result, written);
			return result;
		}
	}
}
