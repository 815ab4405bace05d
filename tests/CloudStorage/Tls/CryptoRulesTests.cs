using System;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Tls
{
	// The project's own managed crypto pieces against published test vectors.
	public class CryptoRulesTests
	{
		private static string Hex(byte[] data)
		{
			return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
		}

		[Fact]
		public void HmacProviderMatchesRfc4231InPiecesAndWithALongKey()
		{
			// RFC 4231 test case 2, fed in two pieces
			HmacProvider hmac = new HmacProvider();
			hmac.InitializeKey("HMACSHA256", Encoding.ASCII.GetBytes("Jefe"));
			hmac.ProcessData(Encoding.ASCII.GetBytes("what do ya want "), false);
			hmac.ProcessData(Encoding.ASCII.GetBytes("for nothing?"), true);
			Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", Hex(hmac.GetComputedMac()));

			// RFC 4231 test case 6: a key longer than the block is hashed first
			byte[] key = new byte[131];
			for (int i = 0; i < key.Length; i++) key[i] = 0xaa;
			hmac.InitializeKey("hmacsha256", key);
			hmac.ProcessData(Encoding.ASCII.GetBytes("Test Using Larger Than Block-Size Key - Hash Key First"), true);
			Assert.Equal("60e431591ee0b67f0d8a26aacbf5b77f8e0bc6213728c5140546040f0ee37f54", Hex(hmac.GetComputedMac()));

			Assert.Throws<System.Security.Cryptography.CryptographicException>(() => hmac.InitializeKey("hmacfoo", key));
		}
	}
}
