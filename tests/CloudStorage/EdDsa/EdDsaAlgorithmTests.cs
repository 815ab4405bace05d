using System.Security.Cryptography;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.EdDsa
{
	// EdDsaAlgorithm (BlobStorage/EdDsaAlgorithm.cs) with EcPublicParams keys as KeyStore.cs makes them (n(oid),
	// fla = private key, L() derives the public key).
	public class EdDsaAlgorithmTests
	{
		private static byte[] Bytes(string hex)
		{
			return EdwardsDsaTests.Bytes(hex);
		}

		private static EdDsaAlgorithm Signer(string oid, string privateKey, string expectedPublicKey)
		{
			EcPublicParams key = new EcPublicParams();
			key.n(oid);
			key.fla = Bytes(privateKey);
			key.L();
			Assert.Equal(Bytes(expectedPublicKey), key.fkz);
			EdDsaAlgorithm dsa = new EdDsaAlgorithm();
			dsa.ImportParameters(key);
			return dsa;
		}

		[Fact]
		public void SignsAndVerifiesRfc8032VectorsAndRefusesTamperedOnes()
		{
			// RFC 8032 7.1 TEST 2 and 7.4 1 octet
			string[][] vectors = {
				new[] { "1.3.101.112", "4ccd089b28ff96da9db6c346ec114e0f5b8a319f35aba624da8cf6ed4fb8a6fb", "3d4017c3e843895a92b70aa74d1b7ebc9c982ccf2ec4968cc0cd55f12af4660c",
					"92a009a9f0d4cab8720e820b5f642540a2b27b5416503f8fb3762223ebdb69da085ac1e43e15996e458f3613d0f11d8c387b2eaeb4302aeeb00d291612bb0c00", "72" },
				new[] { "1.3.101.113", "c4eab05d357007c632f3dbb48489924d552b08fe0c353a0d4a1f00acda2c463afbea67c5e8d2877c5e3bc397a659949ef8021e954e0a12274e", "43ba28f430cdff456ae531545f7ecd0ac834a55d9358c0372bfa0c6c6798c0866aea01eb00742802b8438ea4cb82169c235160627b4c3a9480",
					"26b8f91727bd62897af15e41eb43c377efb9c610d48f2335cb0bd0087810f4352541b143c4b981b7e18f62de8ccdf633fc1bf037ab7cd779805e0dbcc0aae1cbcee1afb2e027df36bc04dcecbf154336c19f0af7e0a6472905e799f1953d2a0ff3348ab21aa4adafd1d234441cf807c03a00", "03" } };
			foreach (string[] v in vectors)
			{
				EdDsaAlgorithm dsa = Signer(v[0], v[1], v[2]);
				byte[] signature = Bytes(v[3]);
				Assert.Equal(signature, CipherFactory.Sign(dsa.ExportParameters(true), Bytes(v[4]), null));
				Assert.True(CipherFactory.Verify(dsa.ExportParameters(false), signature, Bytes(v[4]), null));

				EdDsaAlgorithm verifier = new EdDsaAlgorithm();
				verifier.ImportParameters(dsa.ExportParameters(false));
				Assert.True(verifier.VerifyData(Bytes(v[4]), signature));
				signature[signature.Length / 2 + 1] ^= 0x40;
				Assert.False(verifier.VerifyData(Bytes(v[4]), signature));
				Assert.False(verifier.VerifyWithContext(Bytes(v[4]), Bytes(v[3]), false, Bytes("666f6f")));
			}
		}

		[Fact]
		public void EcdsaP256VerifiesADerSignatureAndItsOwn()
		{
			// P-256 key d = C9AFA9D8...; DER signature of SHA-256("sample") made by another implementation
			EcPublicParams key = new EcPublicParams();
			key.M = 0;
			key.fkx = Bytes("c9afa9d845ba75166b5c215767b1d6934e50c3db36e89b127b8a622b120f6721");
			key.E = Bytes("60fed4ba255a9d31c961eb74c6356d68c049b8923b61fa6ce669622e60f29fb6");
			key.fky = Bytes("7903fe1008b8bc99a41ae9e95628bc64f2f1b20c2d7e9f5177a3c294d4462299");
			EdDsaAlgorithm dsa = new EdDsaAlgorithm();
			dsa.ImportParameters(key);
			byte[] sample = Encoding.ASCII.GetBytes("sample");
			byte[] der = Bytes("304502201082b025d135518d891d25a45e72c4eac2837605f56266c20237308012f93f840221009b3352cf9fdcc01e542fd498d3c580b63a26d9b8924c3f19c75e5792ae24fd22");
			Assert.True(CipherFactory.Verify(key, der, sample, "SHA256"));
			der[10] ^= 0x01;
			Assert.False(CipherFactory.Verify(key, der, sample, "SHA256"));

			// signing gives r || s, as the certificate builder encodes it
			byte[] own = CipherFactory.Sign(key, sample, "SHA256");
			Assert.Equal(64, own.Length);
			byte[] hash = SHA256.Create().ComputeHash(sample);
			Assert.True(dsa.VerifyHash(hash, own));
			hash[0] ^= 0x01;
			Assert.False(dsa.VerifyHash(hash, own));

			// a point not on the curve is refused
			key.fky[31] ^= 0x01;
			Assert.Throws<CryptographicException>(() => new EdDsaAlgorithm().ImportParameters(key));
		}

		[Fact]
		public void X25519SharedSecretFollowsRfc7748()
		{
			EcPublicParams peer = new EcPublicParams();
			peer.n("1.3.101.110");
			peer.fkz = Bytes("de9edb7d7b7dc1b4d35b61c2ece435373f8343c85b78674dadfc7e146f882b4f");
			byte[] secret = EdDsaAlgorithm.EncodePublicKey(Bytes("77076d0a7318a57d3c16c17251b26645df4c2f87ebc0992ab177fba51db92c2a"), peer, false);
			Assert.Equal(Bytes("4a5d9d5ba4ce2de1728e3bf480350f25e07e21c947d19e3376f09b3c1e161742"), secret);
		}
	}
}
