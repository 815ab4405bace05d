using System;
using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The managed symmetric engine: picks the algorithm by name (AES, DES, TripleDES, RC2, IDEA), sets key,
	/// IV, mode and padding and makes the encryptor or decryptor. SymmetricCipherTransform narrows it to the
	/// FIPS algorithms.
	/// </summary>
	internal class SymmetricAlgorithmBase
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
	}
}
