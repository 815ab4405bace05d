using System;
using System.Diagnostics;
using System.IO;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Pkcs
{
	// The certificate store's collection (BlobStorage.CertificateCollection) as a component imports a
	// store: a PFX store or PEM text that openssl makes, the certificate chosen by subject, its private key.
	public class CertificateCollectionTests : IDisposable
	{
		private readonly string folder;

		public CertificateCollectionTests()
		{
			this.folder = Path.Combine(Path.GetTempPath(), "collection-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
			Run("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=first.example -keyout first.key -out first.pem");
			Run("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=second.example -keyout second.key -out second.pem");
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

		private byte[] Read(string name)
		{
			return File.ReadAllBytes(Path.Combine(this.folder, name));
		}

		[Fact]
		public void PfxStoreGivesTheCertificateOfTheSubjectAndItsKey()
		{
			Run("pkcs12 -export -in first.pem -inkey first.key -certfile second.pem -passout pass:secret -out store.pfx");
			CertificateCollection collection = new CertificateCollection();
			collection.ImportWithPassword(Read("store.pfx"), "secret");

			Assert.True(collection.HasBag());
			collection.SelectBySubject("CN=second.example");
			Assert.Contains("CN=second.example", collection.GetCertificate().t.Subject);
			collection.SelectBySubject("first.example");
			Assert.Contains("CN=first.example", collection.GetCertificate().t.Subject);
			Assert.True(collection.HasRsaKey());
			Assert.True(collection.GetCertificate().K.HasSamePublicKey(collection.GetPrivateKey().GetPublicKey()));
			Assert.Equal(collection.GetCertificate().K.GetRsaParameters().Modulus, collection.ExportRsaPrivateParameters().Modulus);

			MailProtocolException error = Assert.Throws<MailProtocolException>(() => collection.SelectBySubject("CN=other.example"));
			Assert.Contains("No certificate in the store matches the given subject.", error.Message);
		}

		[Fact]
		public void PemKeyAndCertificateAreJoined()
		{
			File.WriteAllText(Path.Combine(this.folder, "both.pem"), File.ReadAllText(Path.Combine(this.folder, "first.key")) + File.ReadAllText(Path.Combine(this.folder, "first.pem")));
			CertificateCollection collection = new CertificateCollection();
			collection.ImportRaw(Read("both.pem"));

			Assert.Contains("CN=first.example", collection.GetCertificate().t.Subject);
			Assert.True(collection.HasRsaKey());
			Assert.True(collection.GetCertificate().K.HasSamePublicKey(collection.GetPrivateKey().GetPublicKey()));
		}
	}
}
