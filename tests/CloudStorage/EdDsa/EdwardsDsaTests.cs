using System;
using System.Linq;
using System.Security.Cryptography;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.EdDsa
{
	// EdwardsDsa (BlobStorage/EdwardsDsa.cs) with keys made as Pkcs12Archive makes them
	// (EdKeyParameters.I(oid), s = private key, G() derives the public key), against RFC 8032's vectors.
	public class EdwardsDsaTests
	{
		internal static byte[] Bytes(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
		}

		private static EdwardsDsa Signer(string oid, string privateKey, string expectedPublicKey)
		{
			EdKeyParameters key = new EdKeyParameters();
			key.SetCurve(oid);
			key.PrivateKey = Bytes(privateKey);
			key.ComputePublicKey();
			Assert.Equal(Bytes(expectedPublicKey), key.PublicKey);
			EdwardsDsa dsa = new EdwardsDsa();
			dsa.ImportKeyParameters(key);
			return dsa;
		}

		[Theory]
		// RFC 8032 7.1 TEST 1, TEST 2; 7.4 blank, 1 octet
		[InlineData("1.3.101.112", "9d61b19deffd5a60ba844af492ec2cc44449c5697b326919703bac031cae7f60", "d75a980182b10ab7d54bfed3c964073a0ee172f3daa62325af021a68f707511a", "",
			"e5564300c360ac729086e2cc806e828a84877f1eb8e5d974d873e065224901555fb8821590a33bacc61e39701cf9b46bd25bf5f0595bbe24655141438e7a100b")]
		[InlineData("1.3.101.112", "4ccd089b28ff96da9db6c346ec114e0f5b8a319f35aba624da8cf6ed4fb8a6fb", "3d4017c3e843895a92b70aa74d1b7ebc9c982ccf2ec4968cc0cd55f12af4660c", "72",
			"92a009a9f0d4cab8720e820b5f642540a2b27b5416503f8fb3762223ebdb69da085ac1e43e15996e458f3613d0f11d8c387b2eaeb4302aeeb00d291612bb0c00")]
		[InlineData("1.3.101.113", "6c82a562cb808d10d632be89c8513ebf6c929f34ddfa8c9f63c9960ef6e348a3528c8a3fcc2f044e39a3fc5b94492f8f032e7549a20098f95b", "5fd7449b59b461fd2ce787ec616ad46a1da1342485a70e1f8a0ea75d80e96778edf124769b46c7061bd6783df1e50f6cd1fa1abeafe8256180", "",
			"533a37f6bbe457251f023c0d88f976ae2dfb504a843e34d2074fd823d41a591f2b233f034f628281f2fd7a22ddd47d7828c59bd0a21bfd3980ff0d2028d4b18a9df63e006c5d1c2d345b925d8dc00b4104852db99ac5c7cdda8530a113a0f4dbb61149f05a7363268c71d95808ff2e652600")]
		[InlineData("1.3.101.113", "c4eab05d357007c632f3dbb48489924d552b08fe0c353a0d4a1f00acda2c463afbea67c5e8d2877c5e3bc397a659949ef8021e954e0a12274e", "43ba28f430cdff456ae531545f7ecd0ac834a55d9358c0372bfa0c6c6798c0866aea01eb00742802b8438ea4cb82169c235160627b4c3a9480", "03",
			"26b8f91727bd62897af15e41eb43c377efb9c610d48f2335cb0bd0087810f4352541b143c4b981b7e18f62de8ccdf633fc1bf037ab7cd779805e0dbcc0aae1cbcee1afb2e027df36bc04dcecbf154336c19f0af7e0a6472905e799f1953d2a0ff3348ab21aa4adafd1d234441cf807c03a00")]
		public void SignsAndVerifiesRfc8032Vectors(string oid, string privateKey, string publicKey, string message, string signature)
		{
			EdwardsDsa dsa = Signer(oid, privateKey, publicKey);
			Assert.Equal(Bytes(signature), dsa.SignData(Bytes(message)));

			// a certificate's public key only, verified as CertificateHelper.VerifySignature does
			Assert.True(HashHelper.Verify((object)dsa.ExportKeyParameters(false), Bytes(signature), Bytes(message), (string)null));
		}

		[Fact]
		public void ContextAndPrehashVariantsFollowRfc8032()
		{
			// RFC 8032 7.2 Ed25519ctx, context "foo"
			EdwardsDsa ctx = Signer("1.3.101.112", "0305334e381af78f141cb666f6199f57bc3495335a256a95bd2a55bf546663f6", "dfc9425e4f968f7f0c29f0259cf5f9aed6851c2bb4ad8bfb860cfee0ab248292");
			byte[] expected = Bytes("55a4cc2f70a54e04288c5f4cd1e45a7bb520b36292911876cada7323198dd87a8b36950b95130022907a7fb7c4e9b2d5f6cca685a587b4b21f4b888e4e7edb0d");
			Assert.Equal(expected, ctx.SignCore(Bytes("f726936d19c800494e3fdaff20b276a8"), false, Bytes("666f6f")));
			Assert.True(ctx.VerifyCore(Bytes("f726936d19c800494e3fdaff20b276a8"), expected, false, Bytes("666f6f")));
			Assert.False(ctx.VerifyCore(Bytes("f726936d19c800494e3fdaff20b276a8"), expected, false, Bytes("626172")));

			// RFC 8032 7.3 Ed25519ph of "abc", through SignHash with the SHA-512 prehash
			EdwardsDsa ph = Signer("1.3.101.112", "833fe62409237b9d62ec77587520911e9a759cec1d19755b7da901b96dca3d42", "ec172b93ad5e563bf4932c70e1245034c35467ef2efd4d64ebf819683467e2bf");
			byte[] prehash = SHA512.Create().ComputeHash(Bytes("616263"));
			expected = Bytes("98a70222f0b8121aa9d30f813d683f809e462b469c7ff87639499bb94e6dae4131f85042463c2a355a2003d062adf5aaa10b8c61e636062aaad11c2a26083406");
			Assert.Equal(expected, ph.SignHash(prehash));
			Assert.True(ph.VerifyHash(prehash, expected));

			// RFC 8032 7.4 Ed448 1 octet with context "foo"
			EdwardsDsa ed448 = Signer("1.3.101.113", "c4eab05d357007c632f3dbb48489924d552b08fe0c353a0d4a1f00acda2c463afbea67c5e8d2877c5e3bc397a659949ef8021e954e0a12274e", "43ba28f430cdff456ae531545f7ecd0ac834a55d9358c0372bfa0c6c6798c0866aea01eb00742802b8438ea4cb82169c235160627b4c3a9480");
			expected = Bytes("d4f8f6131770dd46f40867d6fd5d5055de43541f8c5e35abbcd001b32a89f7d2151f7647f11d8ca2ae279fb842d607217fce6e042f6815ea000c85741de5c8da1144a6a1aba7f96de42505d7a7298524fda538fccbbb754f578c1cad10d54d0d5428407e85dcbc98a49155c13764e66c3c00");
			Assert.Equal(expected, ed448.SignCore(Bytes("03"), false, Bytes("666f6f")));
			Assert.True(ed448.VerifyCore(Bytes("03"), expected, false, Bytes("666f6f")));
		}

		[Fact]
		public void TamperedSignaturesAndMessagesAreRefused()
		{
			foreach (string[] v in new[] {
				new[] { "1.3.101.112", "4ccd089b28ff96da9db6c346ec114e0f5b8a319f35aba624da8cf6ed4fb8a6fb", "3d4017c3e843895a92b70aa74d1b7ebc9c982ccf2ec4968cc0cd55f12af4660c" },
				new[] { "1.3.101.113", "c4eab05d357007c632f3dbb48489924d552b08fe0c353a0d4a1f00acda2c463afbea67c5e8d2877c5e3bc397a659949ef8021e954e0a12274e", "43ba28f430cdff456ae531545f7ecd0ac834a55d9358c0372bfa0c6c6798c0866aea01eb00742802b8438ea4cb82169c235160627b4c3a9480" } })
			{
				EdwardsDsa dsa = Signer(v[0], v[1], v[2]);
				byte[] message = Bytes("72");
				byte[] signature = dsa.SignData(message);
				Assert.True(dsa.VerifyData(message, signature));

				byte[] badR = (byte[])signature.Clone();
				badR[3] ^= 0x01;
				Assert.False(dsa.VerifyData(message, badR));
				byte[] badS = (byte[])signature.Clone();
				badS[signature.Length / 2 + 3] ^= 0x01;
				Assert.False(dsa.VerifyData(message, badS));
				Assert.False(dsa.VerifyData(Bytes("73"), signature));
				Assert.False(dsa.VerifyData(message, signature.Take(signature.Length - 1).ToArray()));
				byte[] highS = (byte[])signature.Clone();
				highS[signature.Length - 1] |= 0x80;
				Assert.False(dsa.VerifyData(message, highS));
			}
		}

		[Fact]
		public void KeysThatAreNoCurveKeysAreRefused()
		{
			EdKeyParameters key = new EdKeyParameters();
			key.SetCurve("1.3.101.112");
			key.PrivateKey = Bytes("9d61b19deffd5a60ba844af492ec2cc44449c5697b326919703bac031cae7f60");
			key.PublicKey = new byte[31];
			Assert.Throws<CryptographicException>(() => new EdwardsDsa().ImportKeyParameters(key));

			// a public key only: verifying works, signing is refused
			key.ComputePublicKey();
			EdKeyParameters publicOnly = new EdKeyParameters();
			publicOnly.CopyFrom(key, false);
			EdwardsDsa verifier = new EdwardsDsa();
			verifier.ImportKeyParameters(publicOnly);
			CryptographicException error = Assert.Throws<CryptographicException>(() => verifier.SignData(Bytes("72")));
			Assert.Equal("Bad key material.", error.Message);
		}
	}
}
