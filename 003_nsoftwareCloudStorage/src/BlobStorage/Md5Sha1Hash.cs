using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// The handshake hash of TLS 1.0 / 1.1 (CipherFactory.e("MD5SHA1")): the MD5 and the SHA-1 of the same data
	/// side by side (36 bytes).
	/// </summary>
	internal sealed class Md5Sha1Hash : HashAlgorithm
	{
		private MD5 md5 = MD5.Create();
		private SHA1 sha1 = SHA1.Create();

		public Md5Sha1Hash()
		{
			HashSizeValue = 288;
		}

		public override void Initialize()
		{
			md5.Initialize();
			sha1.Initialize();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			md5.TransformBlock(array, ibStart, cbSize, null, 0);
			sha1.TransformBlock(array, ibStart, cbSize, null, 0);
		}

		protected override byte[] HashFinal()
		{
			md5.TransformFinalBlock(new byte[0], 0, 0);
			sha1.TransformFinalBlock(new byte[0], 0, 0);
			byte[] result = new byte[36];
			System.Array.Copy(md5.Hash, 0, result, 0, 16);
			System.Array.Copy(sha1.Hash, 0, result, 16, 20);
			return result;
		}
	}
}
