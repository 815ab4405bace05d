// Built once CertStoreManager.cs and CertificateChainChecker.cs are in the build (they wait for KeyStore, in
// BlobStorage/KeyStore.cs: see 003_nsoftwareCloudStorage/certstore.items.props); then take out this #if and its #endif.
using System;
using System.Diagnostics;
using System.IO;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.CertStore
{
	// The async chain check as the certificate code calls it (CertificateBuilder.ParseAndVerify.cs's chain verification): a
	// CertificateChainChecker runs a CertStoreManager's EvaluateChain over the chain (the peer's PEM
	// certificates, leaf first) and the CA bundle files given, on a root -> intermediate -> leaf chain
	// made with openssl and a second, unrelated root.
	public class CertificateChainCheckerTests : IDisposable
	{
		private readonly string folder;

		public CertificateChainCheckerTests()
		{
			this.folder = Path.Combine(Path.GetTempPath(), "certstore-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
			File.WriteAllText(Path.Combine(this.folder, "ca.ext"), "basicConstraints=critical,CA:TRUE\nkeyUsage=keyCertSign,cRLSign\n");
			Run("req -x509 -newkey rsa:2048 -nodes -keyout root.key -out root.pem -subj /CN=Test_Root -days 2 -addext basicConstraints=critical,CA:TRUE");
			Run("req -x509 -newkey rsa:2048 -nodes -keyout other.key -out other.pem -subj /CN=Other_Root -days 2 -addext basicConstraints=critical,CA:TRUE");
			Run("req -newkey rsa:2048 -nodes -keyout int.key -out int.csr -subj /CN=Test_Intermediate");
			Run("x509 -req -in int.csr -CA root.pem -CAkey root.key -CAcreateserial -out int.pem -days 2 -extfile ca.ext");
			Run("req -newkey rsa:2048 -nodes -keyout leaf.key -out leaf.csr -subj /CN=localhost");
			Run("x509 -req -in leaf.csr -CA int.pem -CAkey int.key -CAcreateserial -out leaf.pem -days 2");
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

		private string Bundle(string name, string pem)
		{
			string path = Path.Combine(this.folder, name);
			File.WriteAllText(path, pem);
			return path;
		}

		// the chain as the caller builds it: the PEM certificates in one store, selected by the leaf's subject
		private CertificateHandle Chain()
		{
			return new CertificateHandle(9, this.Pem("leaf.pem") + this.Pem("int.pem"), "", "CN=localhost");
		}

		[Fact]
		public void ChainEndingInARootOfTheCaBundleIsTrustedAndOneEndingElsewhereIsNot()
		{
			string trusted = this.Bundle("trusted.pem", this.Pem("other.pem") + this.Pem("root.pem"));
			string untrusted = this.Bundle("untrusted.pem", this.Pem("other.pem"));

			CertificateChainChecker checker = new CertificateChainChecker();
			checker.SetSearchMachineStore(false);
			Assert.Equal(0, checker.CheckChainWithFlags(this.Chain(), Path.Combine(this.folder, "missing.pem") + ";" + trusted, 0));

			checker = new CertificateChainChecker();
			checker.SetSearchMachineStore(false);
			Assert.Equal(32, checker.CheckChainWithFlags(this.Chain(), untrusted, 0) & 32);
		}

		// with no current certificate the store manager keeps the key usage names given as its own extension
		[Fact]
		public void CertUsageNamesAreKeptWithoutACurrentCertificate()
		{
			CertStoreManager manager = new CertStoreManager(null, new object());
			manager.SetCurrentCert(null);
			manager.ConfigureAsync("CertUsage=Digital Signatures, Key Encryption").Wait();
			Assert.Equal("Digital Signatures, Key Encryption", manager.ConfigureAsync("CertUsage").Result);
		}

		// the trusted certificates the caller gives (SetCertList) complete a chain the bundles don't; flag 16
		// lets a self-signed certificate stand as its own root
		[Fact]
		public void GivenTrustedRootsAndTheSelfSignedFlagAcceptWhatTheBundleLacks()
		{
			string untrusted = this.Bundle("untrusted.pem", this.Pem("other.pem"));
			CertificateChainChecker checker = new CertificateChainChecker();
			checker.SetSearchMachineStore(false);
			ObjectList roots = new ObjectList();
			roots.Add(new CertificateHandle(7, this.Pem("root.pem"), "", "*"));
			checker.SetCertList(roots);
			Assert.Equal(0, checker.CheckChainWithFlags(this.Chain(), untrusted, 0));

			CertificateHandle selfSigned = new CertificateHandle(9, this.Pem("root.pem"), "", "CN=Test_Root");
			checker = new CertificateChainChecker();
			checker.SetSearchMachineStore(false);
			Assert.Equal(32, checker.CheckChainWithFlags(selfSigned, untrusted, 0) & 32);
			checker = new CertificateChainChecker();
			checker.SetSearchMachineStore(false);
			Assert.Equal(0, checker.CheckChainWithFlags(selfSigned, untrusted, 16) & 32);
		}
	}
}
