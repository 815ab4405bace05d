using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Amazonglacier
{
	// The Amazonglacier component's jobs, through its engine (GlacierRequest) set up as the component's
	// constructor sets it up, against moto's Glacier on 127.0.0.1.
	public class AmazonglacierJobsTests
	{
		internal sealed class Owner : IJobListEvents
		{
			public readonly List<string> Vaults = new List<string>();
			public readonly List<string> Jobs = new List<string>();
			public readonly List<string> Parts = new List<string>();
			public readonly List<string> Uploads = new List<string>();
			public readonly List<string> Requests = new List<string>();
			public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public void FireJobList(int jobType, string archiveId, long archiveSize, string archiveSHA256TreeHash, bool completed, string completionDate, string creationDate, string description, string jobId, string SNSTopic, string SHA256TreeHash, int statusCode, string statusMessage, string vaultArn, long inventorySize)
			{
				Jobs.Add(jobType + "|" + archiveId + "|" + description + "|" + jobId + "|" + vaultArn);
			}
			public void FirePartList(string archiveDescription, string creationDate, string uploadId, long startPosition, long size, string SHA256TreeHash, string vaultArn)
			{
				Parts.Add(archiveDescription + "|" + uploadId + "|" + startPosition + "|" + size + "|" + SHA256TreeHash);
			}
			public void FireVaultList(string creationDate, string lastInventoryDate, string vaultArn, string vaultName, int archiveCount, long size)
			{
				Vaults.Add(vaultName + "|" + vaultArn);
			}
			public void FireMultipartUploadList(string archiveDescription, string creationDate, string uploadId, string vaultArn, int partSize)
			{
				Uploads.Add(archiveDescription + "|" + uploadId + "|" + partSize);
			}
			public void FireEndTransfer(int direction) { }
			public void FireError(int errorCode, string description) { }
			public void FireHeader(string field, string value) { Headers[field] = value; }
			public void FireLog(int logLevel, string message, string logType) { if (logType == "Request") Requests.Add(message); }
			public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
			public void FireStartTransfer(int direction) { }
			public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
			public void FireSSLStatus(string message) { }
			public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
		}

		// new Amazonglacier(): the same engine calls as its constructor; then AccessKey, SecretKey and Config("URL=...").
		internal static GlacierRequest NewEngine(Owner owner, string url)
		{
			GlacierRequest obj = new GlacierRequest(owner, new object());
			obj.SetText("CloudStorage");
			obj.SetTag("8669");
			obj.SetAccessKey("");
			obj.SetEncryptionAlgorithm(0);
			obj.SetOverwrite(false);
			obj.Head("us-east-1");
			obj.SetSecretKey("");
			obj.SetSslProvider(0);
			obj.SetTimeout(60);
			obj.SetAccessKey("AKIAIOSFODNN7EXAMPLE");
			obj.SetSecretKey("wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY");
			obj.ApplyConfig("URL=" + url);
			return obj;
		}

		[Fact]
		public void CreateAndListVaults_UploadAnArchive_StartListAndCollectAJob()
		{
			using (MotoGlacierServer server = new MotoGlacierServer())
			{
				Owner owner = new Owner();
				GlacierRequest obj = NewEngine(owner, server.Url);

				obj.InitiateDeleteVault("backups");                             // CreateVault
				obj.InitiateDeleteVault("logs");
				obj.ListVaults();                                               // ListVaults
				Assert.Equal(new[] { "backups", "logs" }, owner.Vaults.Select(v => v.Split('|')[0]).OrderBy(v => v));
				Assert.EndsWith(":vaults/backups", owner.Vaults.First(v => v.StartsWith("backups|")));
				Assert.Equal(2, obj.GetVaults().Count);

				byte[] backup = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7 % 256)).ToArray();
				string local = Path.Combine(Path.GetTempPath(), "cloudstorage-glacier-" + Guid.NewGuid().ToString("N"));
				File.WriteAllBytes(local, backup);
				obj.SetLocalFile(local);
				string archiveId = obj.UploadArchive("backups", "first");      // UploadArchive from LocalFile
				obj.SetLocalFile("");
				File.Delete(local);
				Assert.NotEqual("", archiveId);

				string jobId = obj.InitiateJob("backups", 0, archiveId, "");   // CreateJob: archive retrieval
				Assert.NotEqual("", jobId);
				obj.GetJobOutput("backups");                                    // ListJobs
				Assert.Equal(new[] { "0|" + archiveId + "||" + jobId }, owner.Jobs.Select(j => string.Join("|", j.Split('|').Take(4))));
				Assert.Equal(1, obj.GetJobs().Count);

				DateTime until = DateTime.UtcNow.AddSeconds(15);                // moto completes a standard retrieval after 5 s
				do
				{
					System.Threading.Thread.Sleep(500);
					obj.GetJobOutput("backups");                                // ListJobs again (moto answers GetJobInfo as text/html)
				}
				while (!((GlacierJobInfo)obj.GetJobs()[0]).IsCompleted() && DateTime.UtcNow < until);
				Assert.True(((GlacierJobInfo)obj.GetJobs()[0]).IsCompleted());
				obj.RetrieveJobOutput("backups", jobId);                        // GetJobOutput to ArchiveData
				Assert.Equal(backup, obj.GetArchiveData());
			}
		}
	}
}
