using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BackEnd.Tests.CloudStorage.Backblazeb2;
using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Cloudfiles
{
	// Cloudfiles' jobs, behind the licence check: its engine CloudFileClient, set up as the component's constructor
	// and setters do, with one provider (S3 on the local moto server, B2 on the B2Api stand-in).
	public abstract class CloudfilesTests : IDirListEvents, IDisposable
	{
		private protected CloudFileClient files;
		protected readonly string work;
		protected readonly List<string> listed = new List<string>();
		protected byte[] acceptedCertificate;
		protected string lastModified;

		protected CloudfilesTests()
		{
			work = Path.Combine(Path.GetTempPath(), "cloudfiles-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(work);
			// as Cloudfiles' constructor sets it up
			files = new CloudFileClient(this, new object());
			files.SetText("CloudStorage");
			files.SetTag("8669");
			files.SetHostName("");
			files.SetTimeout(0);
			files.SetLocalFilePath("");
			files.SetOverwrite(false);
			files.SetRemoteFile("");
			files.SetRemoteDirectory("");
			files.SetFirewallType(0);
			files.SetTimeoutValue(60);
		}

		public void Dispose()
		{
			try { Directory.Delete(work, true); } catch (Exception) { }
		}

		protected string NewBucket()
		{
			string bucket = "cf-" + Guid.NewGuid().ToString("N").Substring(0, 12);
			files.SetRemoteDirectory("");
			files.ExecuteDownload(bucket);   // Cloudfiles.MakeDirectory
			return bucket;
		}

		protected void Upload(string bucket, string name, string text)
		{
			string local = Path.Combine(work, Guid.NewGuid().ToString("N"));
			File.WriteAllText(local, text);
			files.SetRemoteDirectory("/" + bucket);
			files.SetRemoteFile(name);
			files.SetLocalFilePath(local);
			files.ExecuteUploadFile();       // Cloudfiles.Upload
			files.SetLocalFilePath("");
		}

		protected string[] List(string directory)
		{
			listed.Clear();
			files.SetRemoteDirectory(directory);
			files.SetRemoteFile("");         // RemoteFile is the listing's file mask
			files.ExecuteList();             // Cloudfiles.ListDirectory
			return listed.OrderBy(s => s).ToArray();
		}

		[Fact]
		public void ListDirectory_ListsFilesAndFolders()
		{
			string bucket = NewBucket();
			Upload(bucket, "a.txt", "hello");
			files.SetRemoteDirectory("/" + bucket);
			files.ExecuteDownload("sub");

			Assert.Equal(new[] { "a.txt False 5", "sub True 0" }, List("/" + bucket));
		}

		[Fact]
		public void MakeDirectory_ThenRemoveDirectory_LeavesTheBucketEmpty()
		{
			string bucket = NewBucket();
			files.SetRemoteDirectory("/" + bucket);
			files.ExecuteDownload("made");   // Cloudfiles.MakeDirectory
			string[] afterMake = List("/" + bucket);
			files.SetRemoteDirectory("/" + bucket);
			files.ExecuteDelete("made");     // Cloudfiles.RemoveDirectory

			Assert.Single(afterMake, s => s.StartsWith("made") && s.Contains(" True "));
			Assert.Empty(List("/" + bucket));
		}

		[Fact]
		public void Upload_ThenDownload_GivesTheSameBytes()
		{
			string bucket = NewBucket();
			Upload(bucket, "doc.txt", "some backup data");
			string back = Path.Combine(work, "back.txt");
			files.SetRemoteDirectory("/" + bucket);
			files.SetRemoteFile("doc.txt");
			files.SetLocalFilePath(back);
			files.ExecuteCancel();           // Cloudfiles.Download

			Assert.Equal("some backup data", File.ReadAllText(back));
		}

		[Fact]
		public void Upload_OverAnExistingFile_WithoutOverwrite_IsRefused()
		{
			string bucket = NewBucket();
			Upload(bucket, "once.txt", "1");

			var error = Assert.Throws<MailProtocolException>(() => Upload(bucket, "once.txt", "2"));

			Assert.Equal(608, error.GetErrorCode());
		}

		[Fact]
		public void DeleteFile_RemovesItFromTheListing()
		{
			string bucket = NewBucket();
			Upload(bucket, "gone.txt", "x");
			Upload(bucket, "kept.txt", "y");
			files.SetRemoteDirectory("/" + bucket);
			files.ExecuteUpload("gone.txt"); // Cloudfiles.DeleteFile

			Assert.Equal(new[] { "kept.txt False 1" }, List("/" + bucket));
		}

		// an action whose settings fail to reach the provider (here no Firewall) leaves the component free for the next
		[Fact]
		public void ActionWhoseSettingsFail_DoesNotLeaveTheComponentBusy()
		{
			string bucket = NewBucket();
			files.SetFirewall(null);
			Assert.ThrowsAny<Exception>(() => List("/" + bucket));
			files.SetFirewall(new FirewallSettings2());
			Assert.Empty(List("/" + bucket));
		}

		[Fact]
		public void RenameFile_IsRefusedByTheProvider()
		{
			string bucket = NewBucket();
			Upload(bucket, "old.txt", "x");
			files.SetRemoteDirectory("/" + bucket);
			files.SetRemoteFile("old.txt");

			var error = Assert.Throws<MailProtocolException>(() => files.ExecuteMakeDirectory("new.txt")); // Cloudfiles.RenameFile

			Assert.Equal(601, error.GetErrorCode());
			Assert.Equal(new[] { "old.txt False 1" }, List("/" + bucket));
		}

		public void FireDirList(string name, bool isDir, long size, string lastModified)
		{
			listed.Add(name + " " + isDir + " " + size);
			this.lastModified = lastModified;
		}
		public void FireEndTransfer(int direction) { }
		public void FireError(int errorCode, string description) { }
		public void FireLog(int logLevel, string message, string logType) { }
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
		public void FireStartTransfer(int direction) { }
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
		public void FireSSLStatus(string message) { }
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (acceptedCertificate != null && certEncoded != null && certEncoded.SequenceEqual(acceptedCertificate)) accept[0] = true;
		}
	}

	// ServiceProvider AmazonS3 (0): Account's keys, the S3 engine's URL setting naming moto's address, and the
	// Proxy setting through moto (CloudFileClient has no path-style setting: the bucket goes in the host name,
	// which moto reads from the request).
	public class CloudfilesS3Tests : CloudfilesTests, IClassFixture<S3Server>
	{
		public CloudfilesS3Tests(S3Server server)
		{
			files.SetServiceProvider(0);
			var account = new AuthenticationConfig();
			account.SetAuthUrl(S3Server.AccessKey);
			account.SetPassword(S3Server.SecretKey);
			files.SetTransferOptions(account);
			files.ApplyConfig("URL=" + server.Url);
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(server.Port);
			files.SetProxy(proxy);
		}

		// The listing's rules: RemoteFile is a file mask (case ignored by default), dates come in DateFormat.
		[Fact]
		public void ListDirectory_WithAFileMask_ListsOnlyMatchingNamesDatedInDateFormat()
		{
			string bucket = NewBucket();
			Upload(bucket, "keep.TXT", "1");
			Upload(bucket, "skip.bin", "2");
			listed.Clear();
			files.SetRemoteDirectory("/" + bucket);
			files.SetRemoteFile("*.t?t");
			files.ExecuteList();

			Assert.Equal(new[] { "keep.TXT False 1" }, listed);
			Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d$", lastModified);
		}
	}

	// ServiceProvider BackblazeB2 (12): Account's application key, and the Proxy setting to the B2 stand-in.
	public class CloudfilesB2Tests : CloudfilesTests, IClassFixture<B2StandIn>
	{
		public CloudfilesB2Tests(B2StandIn standIn)
		{
			acceptedCertificate = standIn.Certificate;
			files.SetServiceProvider(12);
			var account = new AuthenticationConfig();
			account.SetClientSecret(standIn.KeyId);
			account.SetClientId(standIn.Key);
			files.SetTransferOptions(account);
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(standIn.ProxyPort);
			files.SetProxy(proxy);
		}

		// The copy looks for its source's file id through every page of the bucket's listing.
		[Fact]
		public void CopyFile_FindsASourceBeyondTheFirstListingPage()
		{
			files.ApplyConfig("MaxResults=1");
			string bucket = NewBucket();
			Upload(bucket, "a.txt", "1");
			Upload(bucket, "b.txt", "22");
			files.SetRemoteDirectory("/" + bucket);
			files.SetRemoteFile("b.txt");
			files.ExecuteCopy("/" + bucket + "/c.txt"); // Cloudfiles.CopyFile

			Assert.Equal(new[] { "a.txt False 1", "b.txt False 2", "c.txt False 2" }, List("/" + bucket));
		}
	}
}
