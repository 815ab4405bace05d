using System;
using System.Diagnostics;
using System.IO;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Pkcs
{
	// The certificate store's PKCS#12 reader (BlobStorage.Pkcs12Archive) on files that openssl makes:
	// the certificate and the private key come out, as the store reads them.
	public class Pkcs12ArchiveTests : IDisposable
	{
		private readonly string folder;

		public Pkcs12ArchiveTests()
		{
			this.folder = Path.Combine(Path.GetTempPath(), "pkcs-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
			Run("req -x509 -newkey rsa:2048 -nodes -sha256 -days 2 -subj /CN=pkcs.example/O=Back\\ end -keyout key.pem -out cert.pem");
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
				string error = process.StandardError.ReadToEnd();
				process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, "openssl " + arguments + ": " + error);
			}
		}

		private byte[] MakePfx(string options)
		{
			Run("pkcs12 -export -in cert.pem -inkey key.pem -name store-key -passout pass:secret -out store.pfx " + options);
			return File.ReadAllBytes(Path.Combine(this.folder, "store.pfx"));
		}

		[Theory]
		[InlineData("")]          // PBES2: PBKDF2 with HMAC-SHA256, AES-256-CBC
		[InlineData("-legacy")]   // PKCS#12 PBE: RC2-40 certificates, 3DES key
		public void ReadsCertificateAndKeyOfOpensslPfx(string options)
		{
			Pkcs12Archive archive = new Pkcs12Archive();
			archive.LoadPkcs12(MakePfx(options), "secret");

			Assert.Contains("CN=pkcs.example", archive.Certificate.t.Subject);
			Assert.Equal("store-key", (string)archive.friendlyNames[0]);
			Assert.NotNull(archive.PrivateKey);
			Assert.True(archive.PrivateKey.IsRsa());
			Assert.True(archive.PrivateKey.HasPrivateKey());
			Assert.True(archive.Certificate.K.HasSamePublicKey(archive.PrivateKey.GetPublicKey()));

			// the key is the one openssl made: it signs what the certificate's key verifies
			System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create();
			rsa.ImportParameters(archive.PrivateKey.GetRsaPrivateParameters());
			byte[] data = System.Text.Encoding.ASCII.GetBytes("signed by the store's key");
			byte[] signature = rsa.SignData(data, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
			System.Security.Cryptography.RSA verifier = System.Security.Cryptography.RSA.Create();
			verifier.ImportParameters(archive.Certificate.K.GetRsaParameters());
			Assert.True(verifier.VerifyData(data, signature, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1));
		}

		[Theory]
		[InlineData("ec -pkeyopt ec_paramgen_curve:P-256", 3)]
		[InlineData("ed25519", 4)]   // openssl's Ed25519 PKCS#8 holds no public key: the archive derives it
		public void ReadsEllipticCurveKeysWithTheirCertificate(string keyOption, int keyType)
		{
			Run("req -x509 -newkey " + keyOption + " -nodes -days 2 -subj /CN=curve.example -keyout key.pem -out cert.pem");
			Pkcs12Archive archive = new Pkcs12Archive();
			archive.LoadPkcs12(MakePfx(""), "secret");

			Assert.Contains("CN=curve.example", archive.Certificate.t.Subject);
			Assert.Equal(keyType, archive.PrivateKey.KeyType);
			Assert.True(archive.PrivateKey.HasPrivateKey());
			Assert.True(archive.Certificate.K.HasSamePublicKey(archive.PrivateKey.GetPublicKey()));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			byte[] pfx = MakePfx("-legacy");
			MailProtocolException error = Assert.Throws<MailProtocolException>(() => new Pkcs12Archive().LoadPkcs12(pfx, "not the password"));
			Assert.Contains("password is not correct", error.Message);
		}

		[Fact]
		public void Base64TextOfPfxIsRead()
		{
			byte[] pfx = MakePfx("");
			Pkcs12Archive archive = new Pkcs12Archive();
			archive.LoadPkcs12(System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(pfx)), "secret");
			Assert.Contains("CN=pkcs.example", archive.Certificate.t.Subject);
		}
	}
}
