using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Pkcs
{
	// The certificate builder (BlobStorage.CertificateBuilder) as the certificate manager calls it: a new
	// key and self-signed certificate in a PKCS#12 store, a certificate signing request; openssl reads
	// what it wrote.
	public class CertificateBuilderTests : IDisposable
	{
		private readonly string folder;

		public CertificateBuilderTests()
		{
			this.folder = Path.Combine(Path.GetTempPath(), "certbuilder-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
		}

		public void Dispose()
		{
			try { Directory.Delete(this.folder, true); } catch (IOException) { }
		}

		private string Openssl(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("openssl", arguments);
			start.WorkingDirectory = this.folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, "openssl " + arguments + ": " + error + output);
				return output + error;
			}
		}

		private static ObjectList Extensions()
		{
			ObjectList extensions = new ObjectList();
			// basicConstraints CA:TRUE, critical
			extensions.Add(new ExtensionItem("2.5.29.19", new byte[] { 0x30, 0x03, 0x01, 0x01, 0xFF }, true));
			return extensions;
		}

		[Theory]
		[InlineData("RSA", 2048)]
		[InlineData("ECDSA_P256", 0)]
		public void NewKeyAndSelfSignedCertificateInPfxStore(string keyAlgorithm, int keySize)
		{
			byte[] pfx = CertificateBuilder.CreateEncryptedKeyBlob("CN=builder.example, O=Back end", 4660, "secret", 0, 30, null, null, Extensions(), keySize, "sha256", keyAlgorithm);
			File.WriteAllBytes(Path.Combine(this.folder, "store.pfx"), pfx);

			// openssl opens the store (RC2-40 certificate bag: the legacy provider), the key matches
			Openssl("pkcs12 -legacy -in store.pfx -passin pass:secret -nokeys -out cert.pem");
			Openssl("pkcs12 -legacy -in store.pfx -passin pass:secret -nocerts -nodes -out key.pem");
			string text = Openssl("x509 -in cert.pem -noout -text");
			Assert.Contains("CN = builder.example, O = Back end", text);
			Assert.Contains("Serial Number: 4660", text);
			Assert.Contains("CA:TRUE", text);
			Assert.Contains("OK", Openssl("verify -CAfile cert.pem cert.pem"));
			string certificateKey = Openssl("x509 -in cert.pem -noout -pubkey");
			string storeKey = Openssl("pkey -in key.pem -pubout");
			Assert.Equal(certificateKey, storeKey);

			// and the store's own PKCS#12 reader reads it back
			Pkcs12Archive archive = new Pkcs12Archive();
			archive.LoadPkcs12(pfx, "secret");
			Assert.True(archive.Certificate.K.HasSamePublicKey(archive.PrivateKey.GetPublicKey()));
		}

		[Fact]
		public void CertificateSigningRequestVerifiedByOpenssl()
		{
			AsymmetricKeyPair key = CertificateBuilder.GenerateKeyPair("RSA", 2048);
			CsrResult request = CertificateBuilder.BuildSignedResponse(key, "CN=request.example, OU=\"Backup, Restore\"", "sha256", Extensions());
			File.WriteAllBytes(Path.Combine(this.folder, "request.pem"), StringUtil.ToPem(request.Encode(), "CERTIFICATE REQUEST"));

			string text = Openssl("req -in request.pem -verify -noout -text");
			Assert.Contains("verify OK", text);
			Assert.Contains("CN = request.example, OU = \"Backup, Restore\"", text);
			Assert.Contains("CA:TRUE", text);

			// the request read back: its subject and key
			CsrResult read = new CsrResult();
			read.Decode(request.Encode());
			Assert.Equal("CN=request.example, OU=\"Backup, Restore\"", CertificateBuilder.ToDistinguishedNameString(read.requestInfo.subject.RdnSequence));
		}

		[Fact]
		public void RequestSignedByIssuerInPfxStore()
		{
			Openssl("req -x509 -newkey rsa:2048 -nodes -days 5 -subj /CN=BackupCA -addext basicConstraints=critical,CA:TRUE -addext keyUsage=keyCertSign -keyout ca.key -out ca.pem");
			Openssl("pkcs12 -export -legacy -in ca.pem -inkey ca.key -passout pass:capass -out ca.pfx");
			Openssl("req -new -newkey rsa:2048 -nodes -subj /CN=leaf.example -addext subjectAltName=DNS:leaf.example -keyout leaf.key -out leaf.csr");
			CertificateHandle issuer = new CertificateHandle(2, Path.Combine(this.folder, "ca.pfx"), "capass", "*");

			string leaf = CertificateBuilder.SignCertificateRequest(File.ReadAllBytes(Path.Combine(this.folder, "leaf.csr")), 77, 0, 10, issuer, "sha256");
			File.WriteAllText(Path.Combine(this.folder, "leaf.pem"), leaf);

			Assert.Contains("leaf.pem: OK", Openssl("verify -CAfile ca.pem leaf.pem"));
			string text = Openssl("x509 -in leaf.pem -noout -text");
			Assert.Contains("Issuer: CN = BackupCA", text);
			Assert.Contains("DNS:leaf.example", text);

			// the signature checks against the issuer, not against another key
			CertificateStructure certificate = new CertificateStructure();
			certificate.Decode(CertificateHelperPem(leaf));
			Assert.True(CertificateBuilder.VerifyCertificateSignature(certificate, issuer));
			CertificateStructure other = CertificateBuilder.BuildCertificate(CertificateBuilder.GenerateKeyPair("RSA", 1024), "CN=BackupCA", 1, 0, 1, null, null, "sha256");
			Assert.False(CertificateBuilder.VerifyCertificateSignature(certificate, new CertificateHandle(other.Encode())));
		}

		[Fact]
		public void RevocationListReadAndItsSignatureCheckedAgainstTheIssuer()
		{
			File.WriteAllText(Path.Combine(this.folder, "index.txt"), "");
			File.WriteAllText(Path.Combine(this.folder, "crlnumber"), "01\n");
			File.WriteAllText(Path.Combine(this.folder, "ca.cnf"), "[ ca ]\ndefault_ca = CA_default\n[ CA_default ]\ndatabase = index.txt\ncrlnumber = crlnumber\ndefault_md = sha256\ndefault_crl_days = 30\n");
			Openssl("req -x509 -newkey rsa:2048 -nodes -days 5 -subj /CN=CrlCA/O=Backend -keyout ca.key -out ca.pem");
			Openssl("req -new -newkey rsa:2048 -nodes -subj /CN=revoked -keyout r.key -out r.csr");
			Openssl("x509 -req -in r.csr -CA ca.pem -CAkey ca.key -set_serial 0x1234 -days 2 -out r.pem");
			Openssl("ca -config ca.cnf -cert ca.pem -keyfile ca.key -revoke r.pem");
			Openssl("ca -config ca.cnf -cert ca.pem -keyfile ca.key -gencrl -out crl.pem");

			CrlInfo crl = new CrlInfo();
			crl.o(File.ReadAllBytes(Path.Combine(this.folder, "crl.pem")));
			CertificateHandle issuer = new CertificateHandle(CertificateHelperPem(File.ReadAllText(Path.Combine(this.folder, "ca.pem"))));
			Assert.Equal(CertificateBuilder.NormalizeDistinguishedName(issuer.Certificate.Subject), crl.a);
			Assert.True(CertificateBuilder.VerifySignatureData(crl.ftd, crl.M, crl.K, issuer));
			Assert.Equal(new byte[] { 0x12, 0x34 }, (byte[])crl.t[0]);

			// a list changed after signing is refused
			byte[] altered = (byte[])crl.M.Clone();
			altered[altered.Length - 1] ^= 1;
			Assert.False(CertificateBuilder.VerifySignatureData(crl.ftd, altered, crl.K, issuer));
		}

		[Fact]
		public void EcdsaSignedCertificateCheckedAgainstItsIssuer()
		{
			Openssl("req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -days 5 -subj /CN=EcCA -keyout ca.key -out ca.pem");
			Openssl("req -new -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -subj /CN=ecleaf -keyout leaf.key -out leaf.csr");
			Openssl("x509 -req -in leaf.csr -CA ca.pem -CAkey ca.key -set_serial 5 -days 2 -sha256 -out leaf.pem");
			CertificateHandle issuer = new CertificateHandle(CertificateHelperPem(File.ReadAllText(Path.Combine(this.folder, "ca.pem"))));
			CertificateStructure leaf = new CertificateStructure();
			leaf.Decode(CertificateHelperPem(File.ReadAllText(Path.Combine(this.folder, "leaf.pem"))));
			Assert.True(CertificateBuilder.VerifyCertificateSignature(leaf, issuer));
			CertificateHandle self = new CertificateHandle(CertificateHelperPem(File.ReadAllText(Path.Combine(this.folder, "leaf.pem"))));
			Assert.False(CertificateBuilder.VerifyCertificateSignature(leaf, self));
		}

		// a DSA signature whose r is shorter than q (the chain tests' DSA leaf)
		[Fact]
		public void DsaSignedCertificateCheckedAgainstItsIssuer()
		{
			CertificateStructure leaf = new CertificateStructure();
			leaf.Decode(CertificateHelperPem(Pki.CertificateChainTests.DsaLeaf));
			Assert.True(CertificateBuilder.VerifyCertificateSignature(leaf, new CertificateHandle(CertificateHelperPem(Pki.CertificateChainTests.DsaRoot))));
		}

		private static byte[] CertificateHelperPem(string pem)
		{
			string body = pem.Substring(pem.IndexOf("-----BEGIN CERTIFICATE-----") + 27);
			body = body.Substring(0, body.IndexOf("-----END"));
			return Convert.FromBase64String(body.Replace("\r", "").Replace("\n", ""));
		}

		[Fact]
		public void CertificateTimesAreUtcTimeBefore2050AndGeneralizedTimeFrom2050()
		{
			int[] tag = new int[1];
			Assert.Equal("491231235959Z", CertificateBuilder.EncodeCertificateTime(new DateTime(2049, 12, 31, 23, 59, 59), tag));
			Assert.Equal(23, tag[0]);
			Assert.Equal("20500101000000Z", CertificateBuilder.EncodeCertificateTime(new DateTime(2050, 1, 1), tag));
			Assert.Equal(24, tag[0]);
			Assert.Equal(new DateTime(2049, 12, 31, 23, 59, 59), CertificateBuilder.ParseAsn1Time(23, "491231235959Z").ToUniversalTime());
			Assert.Equal(new DateTime(1950, 1, 1), CertificateBuilder.ParseAsn1Time(23, "500101000000Z").ToUniversalTime());
		}

		[Fact]
		public void DistinguishedNamesParseFormatAndNormalize()
		{
			DistinguishedName name = CertificateBuilder.ParseDistinguishedName("CN=Name, O=\"Org, Inc\", E=a@b.example");
			Assert.Equal(3, name.Items.Count);
			Assert.Equal("CN=Name, O=\"Org, Inc\", E=a@b.example", CertificateBuilder.ToDistinguishedNameString(name));
			Assert.Equal("E=a@b.example, O=\"Org, Inc\", CN=Name", CertificateBuilder.FormatDistinguishedName(name, true));
			// the email and state aliases, sorted by type
			Assert.Equal("CN=Name,E=x@y,ST=State", CertificateBuilder.NormalizeDistinguishedName("S=State, EMAIL=x@y, CN=Name"));
			Assert.True(CertificateBuilder.DistinguishedNameContains("EMAIL=x@y, CN=Name", "EMAILADDRESS=x@y, CN=Name, S=State"));
		}
	}
}
