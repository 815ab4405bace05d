using System;
using System.Diagnostics;
using System.IO;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Pki
{
	// The async code's OCSP client (OcspRequestor, which the key store's and the certificate builder's revocation
	// checks use): its request as openssl reads it, and openssl's answers (good, revoked) read back and verified.
	public class OcspRequestorTests : IDisposable
	{
		private readonly string folder;
		private readonly DateTime revokedTime = DateTime.UtcNow.AddHours(-1);

		public OcspRequestorTests()
		{
			this.folder = Path.Combine(Path.GetTempPath(), "ocsp-requestor-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
			Run("req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -subj /CN=Requestor_CA -days 2 -addext basicConstraints=critical,CA:TRUE");
			Run("req -newkey rsa:2048 -nodes -keyout leaf.key -out leaf.csr -subj /CN=leaf");
			Run("x509 -req -in leaf.csr -CA ca.pem -CAkey ca.key -set_serial 0x4321 -out leaf.pem -days 2");
		}

		public void Dispose()
		{
			try { Directory.Delete(this.folder, true); } catch (IOException) { }
		}

		private string Run(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("openssl", arguments);
			start.WorkingDirectory = this.folder;
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
				return output;
			}
		}

		private byte[] Der(string pem)
		{
			return new CertificateHandle(File.ReadAllBytes(Path.Combine(this.folder, pem))).GetEncoded();
		}

		private SingleResponse Ask(bool revoked)
		{
			string expiry = DateTime.UtcNow.AddDays(2).ToString("yyMMddHHmmss") + "Z";
			string revokedAt = revoked ? this.revokedTime.ToString("yyMMddHHmmss") + "Z" : "";
			File.WriteAllText(Path.Combine(this.folder, "index.txt"), (revoked ? "R" : "V") + "\t" + expiry + "\t" + revokedAt + "\t4321\tunknown\t/CN=leaf\n");

			OcspRequestor requestor = new OcspRequestor();
			requestor.SetIssuerCertificate(this.Der("ca.pem"));
			requestor.AddSerialNumber(this.Der("leaf.pem"));
			File.WriteAllBytes(Path.Combine(this.folder, "req.der"), requestor.CreateRequest());
			Assert.Contains("Serial Number: 4321", Run("ocsp -reqin req.der -req_text"));

			Run("ocsp -index index.txt -rsigner ca.pem -rkey ca.key -CA ca.pem -reqin req.der -respout resp.der -ndays 1");
			requestor.ParseResponse(File.ReadAllBytes(Path.Combine(this.folder, "resp.der")));
			Assert.Equal(1, requestor.GetResponses().Count);
			return (SingleResponse)requestor.GetResponses()[0];
		}

		[Fact]
		public void GoodAndRevokedAnswersOfOpensslAreRead()
		{
			Assert.Equal(0, this.Ask(false).Status);
			SingleResponse revoked = this.Ask(true);
			Assert.Equal(1, revoked.Status);
			Assert.Equal(this.revokedTime.ToString("yyyy-MM-dd HH:mm:ss"), revoked.RevocationTime);
		}
	}
}
