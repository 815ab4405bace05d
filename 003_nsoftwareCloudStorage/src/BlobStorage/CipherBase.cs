using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// Base of the project's own block ciphers (IDEA, AES over CNG...): a SymmetricAlgorithm whose key and IV
	/// the ciphers set through SetKey/p and CO.
	/// </summary>
	internal abstract class CipherBase : SymmetricAlgorithm
	{
		public virtual void SetKey(byte[] key)
		{
			base.Key = key;
		}

		public void p(byte[] key)
		{
			SetKey(key);
		}

		public void CO(byte[] iv)
		{
			base.IV = iv;
		}

		public virtual void SetIV(byte[] iv)
		{
			base.IV = iv;
		}

		public virtual byte[] GetIV()
		{
			return base.IV;
		}

		// block size in bits
		public int P()
		{
			return BlockSizeValue;
		}
	}
}
