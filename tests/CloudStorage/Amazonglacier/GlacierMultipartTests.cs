using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BlobStorage;
using BackEnd.Tests.CloudStorage.Hadoopdfs;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Amazonglacier
{
	// Multipart uploads (which moto's Glacier lacks) through the engine, against the Glacier stand-in
	// (stubs/cloud-apis GlacierApi), which checks each request's SigV4 signature and the SHA-256 tree hashes.
	public class GlacierMultipartTests
	{
		private static CloudApisServer StartServer()
		{
			return new CloudApisServer("GlacierApi", folder => File.WriteAllText(Path.Combine(folder, "credentials.txt"),
				"AKIAIOSFODNN7EXAMPLE wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY\n"));
		}

		[Fact]
		public void UploadsAnArchiveInParts()
		{
			using (CloudApisServer server = StartServer())
			{
				AmazonglacierJobsTests.Owner owner = new AmazonglacierJobsTests.Owner();
				GlacierRequest obj = AmazonglacierJobsTests.NewEngine(owner, server.BaseUrl);
				obj.InitiateDeleteVault("archive");                                    // CreateVault
				string uploadId = obj.StartMultipartUpload("archive", "big backup");    // StartMultipartUpload (1 MB parts)

				obj.SetArchiveData(Encoding.ASCII.GetBytes(new string('a', 1024 * 1024)));
				obj.UploadPart("archive", uploadId, 0);                               // UploadPart
				obj.SetArchiveData(Encoding.ASCII.GetBytes("and the rest"));
				obj.UploadPart("archive", uploadId, 1);

				obj.ListParts("archive", uploadId);                                    // ListParts
				Assert.Equal(new[] { "0|1048576", "1048576|12" }, owner.Parts.Select(p => string.Join("|", p.Split('|').Skip(2).Take(2))));

				string archiveId = obj.SetCookie("archive", uploadId);                  // CompleteMultipartUpload
				Assert.NotEqual("", archiveId);
				obj.GetMultipartUploadStatus("archive");                               // ListMultipartUploads
				Assert.Empty(owner.Uploads);
			}
		}

		// the SHA-256 tree hash over an odd number of 1 MB chunks (the last hash is carried up a level)
		[Fact]
		public void APartOfSeveralMegabytes_CarriesItsTreeHash()
		{
			using (CloudApisServer server = StartServer())
			{
				GlacierRequest obj = AmazonglacierJobsTests.NewEngine(new AmazonglacierJobsTests.Owner(), server.BaseUrl);
				obj.ApplyConfig("PartSize=4");
				obj.InitiateDeleteVault("archive");
				string uploadId = obj.StartMultipartUpload("archive", "three chunks");
				obj.SetArchiveData(Encoding.ASCII.GetBytes(new string('x', 2 * 1024 * 1024) + "tail"));

				obj.UploadPart("archive", uploadId, 0);

				Assert.NotEqual("", obj.SetCookie("archive", uploadId));
			}
		}

		[Fact]
		public void AWronglySignedRequestEndsInTheServersErrorCodeAndMessage()
		{
			using (CloudApisServer server = StartServer())
			{
				GlacierRequest obj = AmazonglacierJobsTests.NewEngine(new AmazonglacierJobsTests.Owner(), server.BaseUrl);
				obj.SetSecretKey("not-the-secret-key");

				MailProtocolException error = Assert.Throws<MailProtocolException>(() => obj.InitiateDeleteVault("archive"));

				Assert.Equal(600, error.GetErrorCode());
				Assert.Equal("InvalidSignatureException:The request signature we calculated does not match the signature you provided.", error.Message);
			}
		}

		// Amazonglacier's own engine (its field obj): the methods its RTKCheck refuses without a runtime key run on it,
		// while the items are read and the notification written through the component's properties.
		private static GlacierRequest EngineOf(nsoftware.CloudStorage.Amazonglacier glacier)
		{
			return (GlacierRequest)typeof(nsoftware.CloudStorage.Amazonglacier).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(glacier);
		}

		[Fact]
		public void Component_ReadsVaultsUploadsAndParts_AndSetsAndReadsItsNotificationInfo()
		{
			using (CloudApisServer server = StartServer())
			{
				nsoftware.CloudStorage.Amazonglacier glacier = new nsoftware.CloudStorage.Amazonglacier();
				glacier.AccessKey = "AKIAIOSFODNN7EXAMPLE";
				glacier.SecretKey = "wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY";
				GlacierRequest obj = EngineOf(glacier);
				obj.ApplyConfig("URL=" + server.BaseUrl);                              // Config("URL=...")
				obj.InitiateDeleteVault("archive");                                    // CreateVault
				obj.ListVaults();                                                      // ListVaults
				Assert.Equal("archive", glacier.Vaults[0].VaultName);
				Assert.EndsWith(":vaults/archive", glacier.Vaults[0].VaultArn);
				string uploadId = obj.StartMultipartUpload("archive", "big backup");    // StartMultipartUpload (1 MB parts)
				obj.SetArchiveData(Encoding.ASCII.GetBytes("a small part"));
				obj.UploadPart("archive", uploadId, 0);                               // UploadPart
				obj.ListParts("archive", uploadId);                                    // ListParts
				Assert.Equal(uploadId + "|0|12", glacier.Parts[0].UploadId + "|" + glacier.Parts[0].StartPosition + "|" + glacier.Parts[0].Size);
				obj.GetMultipartUploadStatus("archive");                               // ListMultipartUploads
				Assert.Equal("big backup|1", glacier.MultipartUploads[0].ArchiveDescription + "|" + glacier.MultipartUploads[0].PartSize);

				nsoftware.CloudStorage.GlacierNotification notification = new nsoftware.CloudStorage.GlacierNotification();
				notification.SNSTopic = "arn:aws:sns:us-east-1:123456789012:backups";
				notification.Events = 2;
				glacier.NotificationInfo = notification;
				obj.SetVaultNotifications("archive");                                  // SetVaultNotifications
				glacier.NotificationInfo = new nsoftware.CloudStorage.GlacierNotification();
				obj.GetNotificationConfig("archive");                                  // GetVaultNotifications
				Assert.Equal("arn:aws:sns:us-east-1:123456789012:backups|2", glacier.NotificationInfo.SNSTopic + "|" + glacier.NotificationInfo.Events);
			}
		}

		private static string TreeHash(byte[] data)
		{
			using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
			{
				var level = new System.Collections.Generic.List<byte[]>();
				for (int i = 0; i < data.Length; i += 1024 * 1024) level.Add(sha.ComputeHash(data, i, Math.Min(1024 * 1024, data.Length - i)));
				while (level.Count > 1)
				{
					var next = new System.Collections.Generic.List<byte[]>();
					for (int i = 0; i < level.Count; i += 2) next.Add(i + 1 < level.Count ? sha.ComputeHash(level[i].Concat(level[i + 1]).ToArray()) : level[i]);
					level = next;
				}
				return string.Concat(level[0].Select(b => b.ToString("x2")));
			}
		}

		// Random bytes from ArchiveData go exactly, with their tree hash, both as a single archive and as a part.
		[Fact]
		public void ArchiveDataOfRandomBytesIsUploadedExactly()
		{
			using (CloudApisServer server = StartServer())
			{
				AmazonglacierJobsTests.Owner owner = new AmazonglacierJobsTests.Owner();
				GlacierRequest obj = AmazonglacierJobsTests.NewEngine(owner, server.BaseUrl);
				obj.InitiateDeleteVault("random");
				byte[] data = new byte[100000];
				new Random(11).NextBytes(data);

				obj.SetArchiveData(data);
				Assert.NotEqual("", obj.UploadArchive("random", "single"));          // UploadArchive from ArchiveData
				Assert.Equal(TreeHash(data), owner.Headers["x-amz-sha256-tree-hash"]);

				string uploadId = obj.StartMultipartUpload("random", "in parts");
				obj.SetArchiveData(data);
				obj.UploadPart("random", uploadId, 0);                                  // UploadPart from ArchiveData
				obj.ListParts("random", uploadId);
				Assert.Equal(new[] { "0|100000|" + TreeHash(data) }, owner.Parts.Select(p => string.Join("|", p.Split('|').Skip(2))));
			}
		}

		// OtherHeaders is kept (the component's property reads it back) and sent, signed, with each request.
		[Fact]
		public void OtherHeadersAreKeptAndSent()
		{
			nsoftware.CloudStorage.Amazonglacier glacier = new nsoftware.CloudStorage.Amazonglacier();
			glacier.OtherHeaders = "x-amz-meta-origin: nightly backup";
			Assert.Equal("x-amz-meta-origin: nightly backup", glacier.OtherHeaders);
			using (CloudApisServer server = StartServer())
			{
				AmazonglacierJobsTests.Owner owner = new AmazonglacierJobsTests.Owner();
				GlacierRequest obj = AmazonglacierJobsTests.NewEngine(owner, server.BaseUrl);
				obj.SetCustomHeaders("x-amz-meta-origin: nightly backup");         // OtherHeaders
				obj.InitiateDeleteVault("headers");
				obj.ListVaults();
				Assert.All(owner.Requests, r => Assert.Contains("x-amz-meta-origin: nightly backup", r));
				Assert.Equal(2, owner.Requests.Count);
			}
		}
	}
}
