using System.Security.Cryptography;

namespace BlobStorage
{
	/// <summary>
	/// RC2 of Rc2Encryptor (PKCS#12 RC2-40/128): the framework's RC2, with the effective key length the caller
	/// sets through KeySize.
	/// </summary>
	internal sealed class Rc2Algorithm : RC2
	{
		private RC2 Configure()
		{
			RC2 rc2 = RC2.Create();
			rc2.KeySize = KeySizeValue;
			rc2.Mode = ModeValue;
			rc2.Padding = PaddingValue;
			return rc2;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return Configure().CreateEncryptor(rgbKey, rgbIV);
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return Configure().CreateDecryptor(rgbKey, rgbIV);
		}

		public override void GenerateKey()
		{
			KeyValue = HashHelper.GetRandomBytes(KeySizeValue / 8);
		}

		public override void GenerateIV()
		{
			IVValue = HashHelper.GetRandomBytes(BlockSizeValue / 8);
		}
	}
}
