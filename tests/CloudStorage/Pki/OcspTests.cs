using System;
using System.Diagnostics;
using System.IO;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Pki
{
	// The OCSP client of the chain check (CertificateHelper.CheckOcspStatus) and the async code's OCSP client
	// (OcspRequestor, which the key store's and the certificate builder's revocation checks use): their
	// requests as openssl reads them, and openssl's answers (good, revoked) read back, the responder being the
	// issuing CA.
	public class OcspTests : IDisposable
	{
		private readonly string folder;
		private readonly DateTime revokedTime = DateTime.UtcNow.AddHours(-1);

		public OcspTests()
		{
			this.folder = Path.Combine(Path.GetTempPath(), "ocsp-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(this.folder);
			Run("req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -subj /CN=Ocsp_CA -days 2 -addext basicConstraints=critical,CA:TRUE");
			Run("req -newkey rsa:2048 -nodes -keyout leaf.key -out leaf.csr -subj /CN=leaf");
			Run("x509 -req -in leaf.csr -CA ca.pem -CAkey ca.key -set_serial 0x1234 -out leaf.pem -days 2");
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

		// the responder's index: the leaf valid, or revoked
		private void WriteIndex(bool revoked)
		{
			string expiry = DateTime.UtcNow.AddDays(2).ToString("yyMMddHHmmss") + "Z";
			string revokedAt = revoked ? this.revokedTime.ToString("yyMMddHHmmss") + "Z" : "";
			File.WriteAllText(Path.Combine(this.folder, "index.txt"), (revoked ? "R" : "V") + "\t" + expiry + "\t" + revokedAt + "\t1234\tunknown\t/CN=leaf\n");
		}

		private SingleResponse2 Ask(bool revoked)
		{
			this.WriteIndex(revoked);
			OcspClient client = new OcspClient();
			client.SetIssuerKeyHash(this.Der("ca.pem"));
			client.AddRequestCertificate(this.Der("leaf.pem"));
			File.WriteAllBytes(Path.Combine(this.folder, "req.der"), client.EncodeRequest());
			string request = Run("ocsp -reqin req.der -req_text");
			Assert.Contains("Serial Number: 1234", request);
			Assert.Contains("Hash Algorithm: sha1", request);

			Run("ocsp -index index.txt -rsigner ca.pem -rkey ca.key -CA ca.pem -reqin req.der -respout resp.der -ndays 1");
			client.ParseResponse(File.ReadAllBytes(Path.Combine(this.folder, "resp.der")));
			Assert.Equal(1, client.GetResponses().Count);
			return (SingleResponse2)client.GetResponses()[0];
		}

		[Fact]
		public void GoodAndRevokedAnswersOfOpensslAreRead()
		{
			Assert.Equal(OcspCertStatus.Good, this.Ask(false).CertStatus);
			SingleResponse2 revoked = this.Ask(true);
			Assert.Equal(OcspCertStatus.Revoked, revoked.CertStatus);
			Assert.Equal(this.revokedTime.ToString("yyyy-MM-dd HH:mm:ss"), revoked.RevocationTime);
		}

		private SingleResponse AskRequestor(bool revoked, string signer = "ca")
		{
			this.WriteIndex(revoked);
			OcspRequestor requestor = new OcspRequestor();
			requestor.SetIssuerCertificate(this.Der("ca.pem"));
			requestor.AddSerialNumber(this.Der("leaf.pem"));
			File.WriteAllBytes(Path.Combine(this.folder, "req.der"), requestor.CreateRequest());
			Assert.Contains("Serial Number: 1234", Run("ocsp -reqin req.der -req_text"));

			Run("ocsp -index index.txt -rsigner " + signer + ".pem -rkey " + signer + ".key -CA ca.pem -reqin req.der -respout resp.der -ndays 1");
			requestor.ParseResponse(File.ReadAllBytes(Path.Combine(this.folder, "resp.der")));
			Assert.Equal(1, requestor.GetResponses().Count);
			return (SingleResponse)requestor.GetResponses()[0];
		}

		[Fact]
		public void OcspRequestorReadsGoodAndRevokedAnswersOfOpenssl()
		{
			Assert.Equal(0, this.AskRequestor(false).Status);
			SingleResponse revoked = this.AskRequestor(true);
			Assert.Equal(1, revoked.Status);
			Assert.Equal(this.revokedTime.ToString("yyyy-MM-dd HH:mm:ss"), revoked.RevocationTime);
		}

		// a responder for OCSP signing that the CA signed is trusted; one with the CA's name (as subject or as
		// issuer) that the CA's key never signed is not
		[Fact]
		public void OcspRequestorTrustsOnlyRespondersTheCaSigned()
		{
			Run("req -x509 -newkey rsa:2048 -nodes -keyout responder.key -out responder.pem -subj /CN=responder -days 2 -CA ca.pem -CAkey ca.key -addext extendedKeyUsage=OCSPSigning");
			Assert.Equal(0, this.AskRequestor(false, "responder").Status);

			Run("req -x509 -newkey rsa:2048 -nodes -keyout other.key -out other.pem -subj /CN=Ocsp_CA -days 2 -addext basicConstraints=critical,CA:TRUE");
			Run("req -x509 -newkey rsa:2048 -nodes -keyout forged.key -out forged.pem -subj /CN=responder -days 2 -CA other.pem -CAkey other.key -addext extendedKeyUsage=OCSPSigning");
			foreach (string signer in new string[] { "forged", "other" })
			{
				MailException refused = Assert.Throws<MailException>(() => this.AskRequestor(false, signer));
				Assert.Contains("signing certificate", refused.Message);
			}
		}

		// an answer about another certificate than the one asked for is refused
		[Fact]
		public void AnswerForAnotherCertificateIsRefused()
		{
			this.Ask(false);
			OcspClient other = new OcspClient();
			other.SetIssuerKeyHash(this.Der("ca.pem"));
			other.AddRequestCertificate(this.Der("ca.pem"));
			other.EncodeRequest();
			MailProtocolException refused = Assert.Throws<MailProtocolException>(() => other.ParseResponse(File.ReadAllBytes(Path.Combine(this.folder, "resp.der"))));
			Assert.Contains("Invalid response", refused.Message);
		}
	}
}
