using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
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
		// RFC 2409 group 1 (768-bit MODP prime), generator 2
		private const string Modp768 = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A63A3620FFFFFFFFFFFFFFFF";

		private static BigInteger Unsigned(byte[] bigEndian)
		{
			byte[] little = new byte[bigEndian.Length + 1];
			for (int i = 0; i < bigEndian.Length; i++) little[i] = bigEndian[bigEndian.Length - 1 - i];
			return new BigInteger(little);
		}

		private static byte[] BigEndian(BigInteger value)
		{
			byte[] little = value.ToByteArray();
			int length = little.Length;
			while (length > 1 && little[length - 1] == 0) length--;
			byte[] result = new byte[length];
			for (int i = 0; i < length; i++) result[i] = little[length - 1 - i];
			return result;
		}

		[Fact]
		public void ElGamalDecryptsTheTextbookCiphertextAndEncryptsWithPkcs1Padding()
		{
			BigInteger p = BigInteger.Parse("0" + Modp768, NumberStyles.HexNumber);
			BigInteger g = 2;
			BigInteger x = BigInteger.Parse("0123456789ABCDEF0123456789ABCDEF0123456789ABCDEF", NumberStyles.HexNumber);
			BigInteger y = BigInteger.ModPow(g, x, p);
			ElGamalKeyParameters key = new ElGamalKeyParameters();
			key.Prime = BigEndian(p);
			key.Generator = BigEndian(g);
			key.PublicValue = BigEndian(y);
			key.PrivateValue = BigEndian(x);
			ElGamalAlgorithm elGamal = new ElGamalAlgorithm(true);
			elGamal.ImportKey(key);
			byte[] message = Encoding.ASCII.GetBytes("backup key");

			// c1 = g^k, c2 = m * y^k of a PKCS#1 type 2 block, made here
			byte[] block = new byte[96];
			block[1] = 2;
			for (int i = 2; i < block.Length - message.Length - 1; i++) block[i] = 0x5a;
			Array.Copy(message, 0, block, block.Length - message.Length, message.Length);
			BigInteger k = 987654321;
			byte[][] cipher = { BigEndian(BigInteger.ModPow(g, k, p)), BigEndian(Unsigned(block) * BigInteger.ModPow(y, k, p) % p) };
			Assert.Equal(message, elGamal.DecryptData(cipher));

			// the code's own ciphertext opens with the private key into the padded block
			byte[][] encrypted = elGamal.EncryptData(message);
			BigInteger shared = BigInteger.ModPow(Unsigned(encrypted[0]), x, p);
			byte[] opened = BigEndian(Unsigned(encrypted[1]) * BigInteger.ModPow(shared, p - 2, p) % p);
			Assert.Equal(95, opened.Length);
			Assert.Equal(2, opened[0]);
			Assert.Equal(message, opened.Skip(opened.Length - message.Length).ToArray());
			Assert.Equal(0, opened[opened.Length - message.Length - 1]);
			Assert.Equal(message, elGamal.DecryptData(encrypted));

			// a key of an illegal size is refused
			key.Prime = BigEndian(BigInteger.Parse("0FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF61", NumberStyles.HexNumber));
			Assert.Throws<System.Security.Cryptography.CryptographicException>(() => elGamal.ImportKey(key));
		}
	}
}
