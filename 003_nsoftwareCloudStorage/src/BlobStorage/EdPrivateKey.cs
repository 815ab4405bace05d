using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// An EdDSA private key (RFC 8032): the 32 (Ed25519) or 57 (Ed448) bytes of the secret of a curve.
	/// </summary>
	internal sealed class EdPrivateKey : PrivateKeyResult
	{
		private readonly EdCurve curve;
		private readonly byte[] keyBytes;

		public EdPrivateKey(EdCurve curve, byte[] keyBytes)
		{
			if (curve == null || keyBytes == null || keyBytes.Length != curve.GetKeyLength())
			{
				throw new CryptographicException("Bad key parameter length");
			}
			this.curve = curve;
			this.keyBytes = (byte[])keyBytes.Clone();
		}

		public EdCurve GetCurve()
		{
			return this.curve;
		}

		public byte[] GetKeyBytes()
		{
			return (byte[])this.keyBytes.Clone();
		}
	}
}
