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
		private static byte[] FromHex(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return bytes;
		}

		[Fact]
		public void GcmMatchesSp80038dTestCase16InPiecesAndRefusesATamperedTag()
		{
			byte[] key = FromHex("feffe9928665731c6d6a8f9467308308feffe9928665731c6d6a8f9467308308");
			byte[] iv = FromHex("cafebabefacedbaddecaf888");
			byte[] aad = FromHex("feedfacedeadbeeffeedfacedeadbeefabaddad2");
			byte[] plain = FromHex("d9313225f88406e5a55909c5aff5269a86a7a9531534f7da2e4c303d8a318a721c3c0c95956809532fcf0e2449a6b525b16aedf5aa0de657ba637b39");
			GcmAlgorithm gcm = new GcmAlgorithm();
			IFinalTransform encryptor = gcm.CreateEncryptor(key, iv, aad);
			byte[] cipher = new byte[plain.Length];
			encryptor.TransformBlock(plain, 0, 21, cipher, 0);
			Array.Copy(encryptor.TransformFinalBlock(plain, 21, plain.Length - 21), 0, cipher, 21, plain.Length - 21);
			Assert.Equal("522dc1f099567d07f47f37a32a84427d643a8cdcbfe5c0c97598a2bd2555d1aa8cb08e48590dbb3da7b08b1056828838c5f61e6393ba7a0abcc9f662", Hex(cipher));
			byte[] tag = encryptor.ReadOutput();
			Assert.Equal("76fc6ece0f4e1768cddf8853bb2d551b", Hex(tag));

			Assert.Equal(plain, gcm.CreateDecryptor(key, iv, aad, tag).TransformFinalBlock(cipher, 0, cipher.Length));
			tag[0] ^= 1;
			Assert.Throws<System.Security.Cryptography.CryptographicException>(() => gcm.CreateDecryptor(key, iv, aad, tag).TransformFinalBlock(cipher, 0, cipher.Length));
		}

		[Fact]
		public void IdeaMatchesTheReferenceVectorAndPbkdf2Rfc6070()
		{
			IdeaAlgorithm idea = new IdeaAlgorithm();
			idea.Mode = System.Security.Cryptography.CipherMode.ECB;
			byte[] key = FromHex("00010002000300040005000600070008");
			byte[] cipher = idea.CreateEncryptor(key, new byte[8]).TransformFinalBlock(FromHex("0000000100020003"), 0, 8);
			Assert.Equal("11fbed2b01986de5", Hex(cipher));
			Assert.Equal("0000000100020003", Hex(idea.CreateDecryptor(key, new byte[8]).TransformFinalBlock(cipher, 0, 8)));

			Pbkdf2KeyDeriver pbkdf2 = new Pbkdf2KeyDeriver();
			Assert.Equal("4b007901b765489abead49d926f721d065a429c1", Hex(pbkdf2.ComputePbkdf2(new System.Security.Cryptography.HMACSHA1(), Encoding.ASCII.GetBytes("password"), Encoding.ASCII.GetBytes("salt"), 4096, 160)));
		}

		[Fact]
		public void ChaCha20HeaderProtectionMaskMatchesRfc9001()
		{
			// RFC 9001 A.5: counter and nonce from the sample, mask = ChaCha20 over five zero bytes
			byte[] sample = FromHex("5e5cd55c41f69080575d7999c25a5bfb");
			byte[] nonce = new byte[12];
			Array.Copy(sample, 4, nonce, 0, 12);
			WideBlockAlgorithm chacha = new WideBlockAlgorithm();
			chacha.SetStartCounter(BitConverter.ToUInt32(sample, 0));
			byte[] mask = chacha.CreateEncryptor(FromHex("25a282b9e82f06f21f488917a4fc8f1b73573685608597d0efcb076b0ab7a7a4"), nonce).TransformFinalBlock(new byte[5], 0, 5);
			Assert.Equal("aefefe7d03", Hex(mask));
		}

		[Fact]
		public void RsaEngineInteroperatesWithTheFrameworkForPkcs1AndOaepAndChecksPss()
		{
			System.Security.Cryptography.RSACryptoServiceProvider framework = new System.Security.Cryptography.RSACryptoServiceProvider(1024);
			RsaEngineWrapper rsa = new RsaEngineWrapper();
			rsa.LoadParameters(framework.ExportParameters(true));
			byte[] hash = System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("backup set"));

			byte[] signature = rsa.SignHash(hash, "SHA256", false, "", 0);
			Assert.True(framework.VerifyHash(hash, System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA256"), signature));
			Assert.True(rsa.VerifyHash(hash, signature, "SHA256", false, "", 0, false));

			byte[] secret = Encoding.ASCII.GetBytes("session key");
			Assert.Equal(secret, rsa.DecryptWithPadding(framework.Encrypt(secret, false), false, null, "SHA1", "SHA1"));
			Assert.Equal(secret, rsa.DecryptWithPadding(framework.Encrypt(secret, true), true, null, "SHA1", "SHA1"));
			Assert.Equal(secret, framework.Decrypt(rsa.EncryptWithPadding(secret, true, null, "SHA1", "SHA1"), true));

			byte[] pss = rsa.SignHash(hash, "SHA256", true, "SHA256", 32);
			Assert.True(rsa.VerifyHash(hash, pss, "SHA256", true, "SHA256", 32, false));
			pss[pss.Length - 1] ^= 1;
			Assert.False(rsa.VerifyHash(hash, pss, "SHA256", true, "SHA256", 32, false));
		}

		[Fact]
		public void BlowfishMatchesTheReferenceVectorAndRoundTripsInCbc()
		{
			BlowfishAlgorithm blowfish = new BlowfishAlgorithm();
			blowfish.Mode = System.Security.Cryptography.CipherMode.ECB;
			Assert.Equal("4ef997456198dd78", Hex(blowfish.CreateEncryptor(new byte[8], null).TransformFinalBlock(new byte[8], 0, 8)));

			blowfish.Mode = System.Security.Cryptography.CipherMode.CBC;
			blowfish.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
			byte[] key = FromHex("f0e1d2c3b4a5968778695a4b3c2d1e0f");
			byte[] iv = FromHex("fedcba9876543210");
			byte[] plain = Encoding.ASCII.GetBytes("7654321 Now is the time for ");
			byte[] cipher = blowfish.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
			Assert.Equal(32, cipher.Length);
			Assert.Equal(plain, blowfish.CreateDecryptor(key, iv).TransformFinalBlock(cipher, 0, cipher.Length));
		}

		[Fact]
		public void FipsCryptoFacadeCounterModeMatchesSp80038aAsTheTicketsUseIt()
		{
			// SP 800-38A F.5.1: AES-128 CTR, mode 6 with the IV as the initial counter
			byte[] key = FromHex("2b7e151628aed2a6abf7158809cf4f3c");
			byte[] counter = FromHex("f0f1f2f3f4f5f6f7f8f9fafbfcfdfeff");
			byte[] plain = FromHex("6bc1bee22e409f96e93d7e117393172aae2d8a571e03ac9c9eb76fac45af8e51");
			FipsCryptoFacade aes = new FipsCryptoFacade();
			aes.InitializeSymmetric("AES", key, counter, false, (System.Security.Cryptography.CipherMode)6, System.Security.Cryptography.PaddingMode.None, 0, "");
			byte[] cipher = aes.TransformSymmetric(plain, 0, plain.Length, true);
			Assert.Equal("874d6191b620e3261bef6864990db6ce9806f66b7970fdff8617187bb9fffdff", Hex(cipher));
			aes.InitializeSymmetric("AES", key, counter, false, (System.Security.Cryptography.CipherMode)6, System.Security.Cryptography.PaddingMode.None, 0, "");
			Assert.Equal(plain, aes.TransformSymmetric(cipher, 0, cipher.Length, true));
		}
	}
}
