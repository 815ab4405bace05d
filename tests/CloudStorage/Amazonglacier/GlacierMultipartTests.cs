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
	}
}
