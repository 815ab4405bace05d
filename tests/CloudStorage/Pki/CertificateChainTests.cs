using System;
using System.Diagnostics;
using System.IO;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Pki
{
	// The certificate chain check as the TLS client (TlsConnection.VerifyPeerCertificate) calls it, and the
	// certificate facts it and the OCSP/CRL checks rest on, on a root -> intermediate -> leaf chain made
	// with openssl (and a second, unrelated root).
	public class CertificateChainTests : IDisposable
	{
		private readonly string folder;

		public CertificateChainTests()
		{
			this.folder = Path.Combine(Path.GetTempPath(), "pki-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
			File.WriteAllText(Path.Combine(this.folder, "ca.ext"), "basicConstraints=critical,CA:TRUE\nkeyUsage=keyCertSign,cRLSign\n");
			File.WriteAllText(Path.Combine(this.folder, "leaf.ext"),
				"subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n" +
				"authorityInfoAccess=OCSP;URI:http://127.0.0.1:1/ocsp,caIssuers;URI:http://127.0.0.1:1/int.crt\n" +
				"crlDistributionPoints=URI:http://127.0.0.1:1/int.crl\n");
			Run("req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.pem -subj /CN=Test_Root -days 2 -addext basicConstraints=critical,CA:TRUE -addext keyUsage=keyCertSign,cRLSign");
			Run("req -x509 -newkey rsa:2048 -nodes -keyout other.key -out other.pem -subj /CN=Other_Root -days 2 -addext basicConstraints=critical,CA:TRUE");
			Run("req -newkey rsa:2048 -nodes -keyout int.key -out int.csr -subj /CN=Test_Intermediate");
			Run("x509 -req -in int.csr -CA root.pem -CAkey root.key -CAcreateserial -out int.pem -days 2 -extfile ca.ext");
			Run("req -newkey rsa:2048 -nodes -keyout leaf.key -out leaf.csr -subj /CN=localhost");
			Run("x509 -req -in leaf.csr -CA int.pem -CAkey int.key -CAcreateserial -out leaf.pem -days 2 -extfile leaf.ext");
			Run("pkcs12 -export -in leaf.pem -inkey leaf.key -certfile int.pem -passout pass:secret -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -out leaf.p12");
		}

		public void Dispose()
		{
			try { Directory.Delete(this.folder, true); } catch (IOException) { }
		}

		private void Run(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("openssl", arguments);
			start.WorkingDirectory = this.folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				process.StandardOutput.ReadToEnd();
				process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		private string Pem(string name)
		{
			return File.ReadAllText(Path.Combine(this.folder, name));
		}

		// the chain as the TLS client passes it: the peer's certificates as PEM, leaf first
		private uint Verify(string trusted, string hostName, string[] messages)
		{
			CertificateHandle leaf = new CertificateHandle(7, this.Pem("leaf.pem"), "", "*");
			ObjectList2 chain = new ObjectList2();
			chain.Add(this.Pem("leaf.pem"));
			chain.Add(this.Pem("int.pem"));
			return CertificateHelper.VerifyCertificateChain(leaf, chain, trusted, "", "", 0, hostName, "", new string[1], messages, 0, false);
		}

		[Fact]
		public void ChainToATrustedRootPassesAndIsRefusedForAnotherRootOrAnotherHost()
		{
			string[] messages = new string[1];
			Assert.Equal(HostNameMatcher.Ok, this.Verify(this.Pem("root.pem"), "localhost", messages));
			Assert.Equal("OK", messages[0]);

			uint untrusted = this.Verify(this.Pem("other.pem"), "localhost", messages);
			Assert.NotEqual(HostNameMatcher.Ok, untrusted);
			Assert.Contains("not trusted", messages[0]);

			uint wrongHost = this.Verify(this.Pem("root.pem"), "www.example.com", messages);
			Assert.NotEqual(HostNameMatcher.Ok, wrongHost);
			Assert.NotEqual(untrusted, wrongHost);
		}

		// ECDSA signatures in the chain (a P-384 root signs a P-256 intermediate, which signs the leaf)
		[Fact]
		public void EcdsaSignedChainToATrustedRootPasses()
		{
			Run("req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-384 -nodes -keyout root.key -out root.pem -subj /CN=Test_Root -days 2 -addext basicConstraints=critical,CA:TRUE -addext keyUsage=keyCertSign,cRLSign");
			Run("req -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -keyout int.key -out int.csr -subj /CN=Test_Intermediate");
			Run("x509 -req -in int.csr -CA root.pem -CAkey root.key -CAcreateserial -out int.pem -days 2 -extfile ca.ext");
			Run("x509 -req -in leaf.csr -CA int.pem -CAkey int.key -CAcreateserial -out leaf.pem -days 2 -extfile leaf.ext");
			string[] messages = new string[1];
			Assert.Equal(HostNameMatcher.Ok, this.Verify(this.Pem("root.pem"), "localhost", messages));
			Assert.Equal("OK", messages[0]);
		}

		// a DSA root (1024-bit p, 160-bit q) and a leaf it signed with SHA-1 whose r is 19 bytes long, shorter
		// than q (about one signature in 128); made once with openssl, valid 2020-2120
		internal const string DsaRoot =
			"-----BEGIN CERTIFICATE-----\n" +
			"MIICmzCCAlugAwIBAgIBATAJBgcqhkjOOAQDMBMxETAPBgNVBAMMCERzYV9Sb290\n" +
			"MCAXDTIwMDEwMTAwMDAwMFoYDzIxMjAwMTAxMDAwMDAwWjATMREwDwYDVQQDDAhE\n" +
			"c2FfUm9vdDCCAbcwggErBgcqhkjOOAQBMIIBHgKBgQC1or/pnvWM0Alj3LP9JfGQ\n" +
			"RM1kkOy3ySVGhw8sKmg5VzEx/UdzOyZtpR50SJpUgwwIRNqD3iqriVqYKG5dDIRS\n" +
			"XWXtSgdbDL62vuP7ukS5XvyTRKcG6rpOruNnqBD2xz8NpHhMbaK9qmzdkJK2tl79\n" +
			"kcqJ63ay5pzoeSjIwkrBzQIVAIPr5wfaHkrsvGYJHvkT+tI8QYwNAoGADTZysDeL\n" +
			"k4Xb/GMOMTXr6yo2TfwWbLkEs8Hnn9oobFQdKbRDHdIwElehCRfF2GOm98jDy4GO\n" +
			"IISJ8GuJ5CN9+tkZfLwOV1HKMPokzkptGKg6/kRpTVFaBYkNtirBas8YKjxNbvll\n" +
			"B4VjPo7KqaVevc5JYZs3NddH0fA4bl4YxiwDgYUAAoGBAI5E67qIZvxNm09uw1sw\n" +
			"j64wjz4OdEgg+BcHsZ8MCE1AhDAPF07GE6/8tyTe7gJrmZH2fYIPdsPjAj0YC360\n" +
			"tk1tYPEHRfnpWHl7904jyIYImKhu5GbeRMWAovA3/YrOgHX0jDQui0EYLbqaBTXa\n" +
			"NMoBzFB/A1jHvdMEYE+lHDPgoz8wPTAPBgNVHRMBAf8EBTADAQH/MAsGA1UdDwQE\n" +
			"AwICBDAdBgNVHQ4EFgQU82TQdXYURKP+XwB7z+IIfHLrCZ0wCQYHKoZIzjgEAwMv\n" +
			"ADAsAhRFX2IYK8HIQWmvGOydvUru0it1qgIUPRjmMeMKCQ/G0XfbjksSuROw1MA=\n" +
			"-----END CERTIFICATE-----\n";
		internal const string DsaLeaf =
			"-----BEGIN CERTIFICATE-----\n" +
			"MIIBVDCCARWgAwIBAgIBSDAJBgcqhkjOOAQDMBMxETAPBgNVBAMMCERzYV9Sb290\n" +
			"MCAXDTIwMDEwMTAwMDAwMFoYDzIxMjAwMTAxMDAwMDAwWjAUMRIwEAYDVQQDDAls\n" +
			"b2NhbGhvc3QwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAAR43t2PF6syBiNSUxkF\n" +
			"rCle7tJNFI3KQm0pYwgiqQT/ZKXwB5i/dJFTufC7h8mIWeYF0kuYwKbJmE2d1vqN\n" +
			"BZFLo1gwVjAUBgNVHREEDTALgglsb2NhbGhvc3QwHQYDVR0OBBYEFGIREZhceJjL\n" +
			"TfkiDJUpUADx6G9GMB8GA1UdIwQYMBaAFPNk0HV2FESj/l8Ae8/iCHxy6wmdMAkG\n" +
			"ByqGSM44BAMDLgAwKwITDMUaerS7G58Rj/BzQSWD4++LzwIUGGvypLfc8eEfNzYB\n" +
			"Fh44sTdIUEw=\n" +
			"-----END CERTIFICATE-----\n";

		[Fact]
		public void DsaSignatureWithAShortIntegerPasses()
		{
			CertificateHandle leaf = new CertificateHandle(7, DsaLeaf, "", "*");
			ObjectList2 chain = new ObjectList2();
			chain.Add(DsaLeaf);
			string[] messages = new string[1];
			Assert.Equal(HostNameMatcher.Ok, CertificateHelper.VerifyCertificateChain(leaf, chain, DsaRoot, "", "", 0, "localhost", "", new string[1], messages, 0, false));
			Assert.Equal("OK", messages[0]);
		}

		// the CA bundle file the chain check looks for the root in (as /etc/ssl/certs/ca-certificates.crt)
		[Fact]
		public void RootIsFoundByNameInACaBundleFile()
		{
			string bundle = Path.Combine(this.folder, "bundle.pem");
			File.WriteAllText(bundle, this.Pem("other.pem") + this.Pem("root.pem"));
			FileCertificateStore store = new FileCertificateStore();
			store.Open(6, ByteSlicer.ToBytes(bundle), null);
			CertMatch root = store.FindCertificate("CN=Test_Root", new byte[0]);
			Assert.Equal(new CertificateHandle(7, this.Pem("root.pem"), "", "*").GetEncoded(), root.GetEncoded());
			Assert.Equal("RSA", root.GetKeyAlgorithm());
			Assert.Null(store.FindCertificate("CN=Test_Intermediate", new byte[0]));
			Assert.Null(store.FindCertificate("CN=Test_Root", new byte[20]));
			store.Close();
		}

		// what the name, OCSP and CRL checks read from a certificate, and its chain from a PEM store
		[Fact]
		public void CertificateGivesItsNamesAccessLocationsAndChain()
		{
			CertificateHandle leaf = new CertificateHandle(File.ReadAllBytes(Path.Combine(this.folder, "leaf.pem")));
			Assert.Equal("localhost,127.0.0.1", leaf.GetSubjectAltNames());
			Assert.Equal("1.3.6.1.5.5.7.3.1", leaf.GetExtendedKeyUsage());
			Assert.Equal(new object[] { "http://127.0.0.1:1/int.crl" }, leaf.GetCrlDistributionPoints().ToArray());
			ObjectList2 access = leaf.Br();
			Assert.Equal(4, access.Count);
			Assert.Equal("1.3.6.1.5.5.7.48.1", access[0]);
			Assert.Equal("http://127.0.0.1:1/ocsp", ((UriEntry)access[1]).t);
			Assert.Equal("1.3.6.1.5.5.7.48.2", access[2]);
			Assert.Equal("http://127.0.0.1:1/int.crt", ((UriEntry)access[3]).t);
			Assert.Equal(0, leaf.CheckValidity());
			Assert.Equal("CN=Test_Intermediate", leaf.GetIssuer());

			CertificateHandle stored = new CertificateHandle(9, this.Pem("leaf.pem") + this.Pem("int.pem"), "", "localhost");
			CertificateHandle[] chain = stored.GetChain();
			Assert.Equal(2, chain.Length);
			Assert.Equal("CN=localhost", chain[0].GetSubject());
			Assert.Equal("CN=Test_Intermediate", chain[1].GetSubject());
			Assert.Throws<MailProtocolException>(() => new CertificateHandle(9, this.Pem("int.pem"), "", "nobody"));
		}

		// a PKCS#12 store gives the certificate and its keys as the signing code takes them
		[Fact]
		public void Pkcs12StoreGivesTheKeysAndRefusesAWrongPassword()
		{
			byte[] pfx = File.ReadAllBytes(Path.Combine(this.folder, "leaf.p12"));
			CertificateHandle stored = new CertificateHandle(3, pfx, "secret", "localhost");
			Assert.True(stored.HasPrivateKey());
			SigningKey privateKey = Assert.IsAssignableFrom<SigningKey>(stored.GetPrivateKey());
			Assert.IsAssignableFrom<IItemProvider>(stored.cw());
			SigningKey publicKey = Assert.IsAssignableFrom<SigningKey>(stored.GetPublicKey());
			Assert.False(publicKey.HasPrivateKey());
			Assert.Equal(publicKey.GetRsaParameters().Modulus, privateKey.GetRsaPrivateParameters().Modulus);
			Assert.Null(new CertificateHandle(7, this.Pem("leaf.pem"), "", "*").GetPrivateKey());
			Assert.ThrowsAny<Exception>(() => new CertificateHandle(3, pfx, "wrong", "*"));
		}

		// extensions change only while the certificate is open for editing
		[Fact]
		public void ExtensionsAreEditedOnlyWhenAllowed()
		{
			CertificateHandle leaf = new CertificateHandle(7, this.Pem("leaf.pem"), "", "*");
			Assert.Throws<MailProtocolException>(() => leaf.SetUsageFlags(0xA0));
			leaf.SetAllowEdit(true);
			leaf.SetUsage("Digital Signatures, Key Encryption");
			Assert.Equal("Digital Signatures, Key Encryption", CertificateHelper.FormatKeyUsage(CertificateHelper.DecodeKeyUsage(leaf.GetExtension("2.5.29.15"))));
			Assert.Equal(new byte[] { 0x03, 0x02, 0x05, 0xA0 }, leaf.GetExtension("2.5.29.15"));
			leaf.SetSubjectAltNames("a.example.com, 10.0.0.1");
			Assert.Equal("a.example.com,10.0.0.1", leaf.GetSubjectAltNames());
			leaf.SetExtendedKeyUsage("1.3.6.1.5.5.7.3.2");
			Assert.Equal("1.3.6.1.5.5.7.3.2", leaf.GetEnhancedKeyUsage());
			Assert.Contains(leaf.GetExtensions().ToArray(), e => ((ExtensionItem)e).GetOid() == "2.5.29.15");
		}

		// with no certificate loaded the certificate manager keeps the key usage names given as its own extension
		[Fact]
		public void CertUsageNamesAreKeptWithoutACertificate()
		{
			CertificateManager manager = new CertificateManager(null, new object());
			manager.SetCertificate(null);
			manager.ApplyConfig("CertUsage=Digital Signatures, Key Encryption");
			Assert.Equal("Digital Signatures, Key Encryption", manager.ApplyConfig("CertUsage"));
		}

		// the allowed signature algorithms are hash-key pairs: sha1 with RSA is not allowed by sha1-dsa and sha256-rsa
		[Fact]
		public void AllowedSignatureAlgorithmsAreMatchedAsPairs()
		{
			string[] messages = new string[1];
			CertificateHandle leaf = new CertificateHandle(7, this.Pem("leaf.pem"), "", "*");
			ObjectList2 chain = new ObjectList2();
			chain.Add(this.Pem("leaf.pem"));
			chain.Add(this.Pem("int.pem"));
			Assert.Equal(HostNameMatcher.Ok, CertificateHelper.VerifyCertificateChain(leaf, chain, this.Pem("root.pem"), "", "", 0, "localhost", "sha1-dsa,sha256-rsa", new string[1], messages, 0, false));
			Run("x509 -req -in leaf.csr -CA int.pem -CAkey int.key -CAcreateserial -out leaf.pem -days 2 -sha1 -extfile leaf.ext");
			leaf = new CertificateHandle(7, this.Pem("leaf.pem"), "", "*");
			chain[0] = this.Pem("leaf.pem");
			Assert.Equal(280u, CertificateHelper.VerifyCertificateChain(leaf, chain, this.Pem("root.pem"), "", "", 0, "localhost", "sha1-dsa,sha256-rsa", new string[1], messages, 0, false));
		}
	}
}
