using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Backblazeb2
{
	// Backblazeb2's jobs, behind the licence check: its engine StorageClient, set up as the component's
	// constructor and setters do, against the B2 stand-in (stubs/cloud-apis B2Api) reached through the Proxy setting.
	public class Backblazeb2Tests : IFileListEvents, IClassFixture<B2StandIn>
	{
		readonly B2StandIn standIn;
		readonly StorageClient b2;
		readonly string work;
		readonly List<string> buckets = new List<string>();
		readonly List<string[]> fileList = new List<string[]>();
		readonly List<string[]> appKeys = new List<string[]>();
		readonly List<string> partList = new List<string>();

		public Backblazeb2Tests(B2StandIn standIn)
		{
			this.standIn = standIn;
			b2 = NewEngine(standIn.KeyId, standIn.Key);
			work = Path.Combine(standIn.Folder, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(work);
		}

		StorageClient NewEngine(string keyId, string key, object owner = null)
		{
			// as Backblazeb2's constructor sets it up
			var engine = new StorageClient(owner ?? this, new object());
			engine.SetText("CloudStorage");
			((ProviderBase)engine).SetTag("8669");
			engine.WriteEmpty("");
			engine.SetApplicationKeyId("");
			engine.SetEncryptionAlgorithm((int)nsoftware.CloudStorage.Backblazeb2EncryptionAlgorithms.eaAES);
			engine.SetLocalFile("");
			engine.SetOverwrite(false);
			engine.SetSslProvider((int)nsoftware.CloudStorage.Backblazeb2SSLProviders.sslpAutomatic);
			engine.SetTimeout(60);
			// as its Proxy, ApplicationKeyId and ApplicationKey setters do
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(standIn.ProxyPort);
			engine.SetProxySettings(proxy);
			engine.SetApplicationKeyId(keyId);
			engine.WriteEmpty(key);
			return engine;
		}

		string MakeFile(string name, int size)
		{
			string path = Path.Combine(work, name);
			var data = new byte[size];
			new Random(size).NextBytes(data);
			File.WriteAllBytes(path, data);
			return path;
		}

		string Upload(string bucketId, string localPath, string name)
		{
			b2.SetLocalFile(localPath);
			string id = b2.UploadFile(bucketId, name);
			b2.SetLocalFile("");
			return id;
		}

		byte[] Download(Action download)
		{
			string path = Path.Combine(work, "dl-" + Guid.NewGuid().ToString("N"));
			b2.SetLocalFile(path);
			download();
			b2.SetLocalFile("");
			return File.ReadAllBytes(path);
		}

		[Fact]
		public void Authorize_WithTheMasterKey_GetsTheAccountAndPartSize()
		{
			b2.Authorize2();

			Assert.Equal(standIn.KeyId, b2.ResetAuthentication().GetAccountId());
			Assert.Equal(10L * 1024 * 1024, b2.GetSimpleUploadLimit());
		}

		[Fact]
		public void Authorize_WithAWrongApplicationKey_EndsInTheEnginesUnauthorizedError()
		{
			StorageClient wrong = NewEngine(standIn.KeyId, "not-the-key");

			var error = Assert.Throws<MailProtocolException>(() => wrong.ListBuckets());

			Assert.Equal(603, error.GetErrorCode());
			Assert.StartsWith("Server Error [unauthorized]", error.Message);
		}

		[Fact]
		public void CreateBucket_ThenListBuckets_ListsItWithItsId()
		{
			string id = b2.CreateBucket("backup-one", "allPrivate");
			b2.CreateBucket("backup-two", "");
			b2.ListBuckets();

			Assert.Contains(id + " backup-one allPrivate", buckets);
			Assert.Single(buckets, b => b.EndsWith(" backup-two allPrivate"));
			Assert.Equal(buckets.Count, b2.GetBuckets().Count);
		}

		[Fact]
		public void UploadSmallFile_ListsAndDownloadsByNameAndById()
		{
			string bucketId = b2.CreateBucket("backup-small", "allPrivate");
			string local = MakeFile("small.bin", 3000);
			string fileId = Upload(bucketId, local, "dir/small file.bin");

			b2.ListFileNames(bucketId);
			byte[] byName = Download(() => b2.WriteString("backup-small", "dir/small file.bin"));
			byte[] byId = Download(() => b2.DownloadFileById(fileId));

			string[] listed = fileList.Single();
			Assert.Equal(new[] { fileId, "dir/small file.bin", bucketId, "3000", "upload" }, listed.Take(5).ToArray());
			Assert.Equal(File.ReadAllBytes(local), byName);
			Assert.Equal(File.ReadAllBytes(local), byId);
		}

		[Fact]
		public void UploadLargeFile_GoesInPartsAndDownloadsWhole()
		{
			string bucketId = b2.CreateBucket("backup-large", "allPrivate");
			string local = MakeFile("large.bin", 5 * 1024 * 1024 + 100);
			var fragments = new List<int>();
			fragmentSeen = n => fragments.Add(n);
			b2.ApplyConfig("SimpleUploadLimit=5242880");

			string fileId = Upload(bucketId, local, "large.bin");
			byte[] back = Download(() => b2.DownloadFileById(fileId));

			Assert.Equal(new[] { 1, 2 }, fragments.ToArray());
			Assert.Equal(File.ReadAllBytes(local), back);
		}

		[Fact]
		public void HideFile_ThenDeleteVersions_ListsVersionsAndLeavesNothing()
		{
			string bucketId = b2.CreateBucket("backup-hide", "allPrivate");
			string local = MakeFile("v.bin", 10);
			string first = Upload(bucketId, local, "v.bin");
			string second = Upload(bucketId, local, "v.bin");

			string hidden = b2.HideFile(bucketId, "v.bin");
			b2.ListFileNames(bucketId);
			int namesAfterHide = fileList.Count;
			fileList.Clear();
			b2.ListFileVersions(bucketId);
			string[] versions = fileList.Select(f => f[0] + " " + f[4]).ToArray();
			b2.DeleteFile(first);
			b2.DeleteFileVersion(bucketId, "v.bin");
			fileList.Clear();
			b2.ListFileVersions(bucketId);

			Assert.Equal(0, namesAfterHide);
			Assert.Equal(new[] { hidden + " hide", second + " upload", first + " upload" }, versions);
			Assert.Empty(fileList);
		}

		[Fact]
		public void CreateKey_ThenListKeys_ListsItsNameAndCapabilities()
		{
			string bucketId = b2.CreateBucket("backup-keys", "allPrivate");

			string created = b2.CreateKey("reader", "listFiles,readFiles", bucketId, "logs/", 0L);
			b2.ListKeys();

			string keyId = created.Split('\n')[0];
			Assert.Equal(new[] { keyId, "reader", "listFiles,readFiles", bucketId, "logs/" }, appKeys.Single());
			StorageClient reader = NewEngine(keyId, created.Split('\n')[1]);
			reader.Authorize2();
			Assert.Equal("logs/", reader.ResetAuthentication().GetAllowedNamePrefix());
		}

		// The engine's error path: a B2 error body becomes "Server Error [code]: message" with the engine's code.
		[Fact]
		public void ServerErrors_BecomeTheEnginesErrorWithTheB2CodeAndMessage()
		{
			string bucketId = b2.CreateBucket("backup-errors", "allPrivate");
			b2.CreateBucket("backup-errors2", "allPrivate");

			var duplicate = Assert.Throws<MailProtocolException>(() => b2.CreateBucket("backup-errors", "allPrivate"));
			var missing = Assert.Throws<MailProtocolException>(() => b2.DownloadFileById("4_zmissing"));
			b2.SetLocalFile(MakeFile("e.bin", 5));
			b2.UploadFile(bucketId, "e.bin");
			var notEmpty = Assert.Throws<MailProtocolException>(() => b2.DeleteBucket(bucketId));

			Assert.Equal(600, duplicate.GetErrorCode());
			Assert.Equal("Server Error [duplicate_bucket_name]: Bucket name is already in use.", duplicate.Message);
			Assert.StartsWith("Server Error [not_found]", missing.Message);
			Assert.StartsWith("Server Error [cannot_delete_non_empty_bucket]", notEmpty.Message);
		}

		// List paging: MaxResults and the NextFileName cursor the engine keeps walk the listing page by page.
		[Fact]
		public void ListFileNames_WithMaxResults_PagesThroughTheCursor()
		{
			string bucketId = b2.CreateBucket("backup-pages", "allPrivate");
			string local = MakeFile("p.bin", 1);
			foreach (string name in new[] { "a", "b", "c", "d", "e" }) Upload(bucketId, local, name);
			b2.ApplyConfig("MaxResults=2");

			var pages = new List<string>();
			do
			{
				fileList.Clear();
				b2.ListFileNames(bucketId);
				pages.Add(string.Join(",", fileList.Select(f => f[1])));
			}
			while (b2.GetFileNameCursor().Length > 0);

			Assert.Equal(new[] { "a,b", "c,d", "e" }, pages);
		}

		// The parts of an unfinished large file are listed with their own size and upload time.
		[Fact]
		public void ListParts_OfAnUnfinishedLargeFile_GivesEachPartsSize()
		{
			string bucketId = b2.CreateBucket("backup-parts", "allPrivate");
			string fileId = b2.StartLargeFile(bucketId, "parts.bin");
			b2.SetLocalFile(MakeFile("part1.bin", 1000));
			b2.UploadPart(fileId, 1);
			b2.SetLocalFile("");

			b2.ListParts(fileId);

			Assert.Equal("1 1000", partList.Single());
			Assert.Equal(1000L, ((PartEntry)b2.GetParts()[0]).GetContentLength());
			Assert.True(((PartEntry)b2.GetParts()[0]).GetUploadTimestamp() > 1000L);
		}

		// The Backblazeb2 component as its engine's event sink: OnFileList and OnPartList give each value in its own
		// field (the file's kind and SHA1; the part's large file id).
		[Fact]
		public void TheComponentsFileAndPartListEventsGiveEachValueInItsField()
		{
			var component = new nsoftware.CloudStorage.Backblazeb2();
			component.OnSSLServerAuthentication += (o, e) => { if (e.CertEncodedB.SequenceEqual(standIn.Certificate)) e.Accept = true; };
			var files = new List<string[]>();
			var parts = new List<string[]>();
			component.OnFileList += (o, e) => files.Add(new[] { e.Id, e.Kind, e.SHA1Hash });
			component.OnPartList += (o, e) => parts.Add(new[] { e.PartNumber.ToString(), e.MultipartFileId, e.Size.ToString(), e.SHA1Hash });
			StorageClient obj = NewEngine(standIn.KeyId, standIn.Key, component);
			string bucketId = obj.CreateBucket("backup-events", "allPrivate");
			string local = MakeFile("events.bin", 2000);
			string sha1;
			using (var hash = System.Security.Cryptography.SHA1.Create()) sha1 = BitConverter.ToString(hash.ComputeHash(File.ReadAllBytes(local))).Replace("-", "").ToLowerInvariant();

			obj.SetLocalFile(local);
			string fileId = obj.UploadFile(bucketId, "events.bin");
			string largeId = obj.StartLargeFile(bucketId, "events-large.bin");
			obj.UploadPart(largeId, 1);
			obj.SetLocalFile("");
			obj.ListFileNames(bucketId);
			obj.ListParts(largeId);

			Assert.Equal(new[] { fileId, "upload", sha1 }, files.Single(f => f[0] == fileId));
			Assert.Equal(new[] { "1", largeId, "2000", sha1 }, parts.Single());
		}

		// IFileListEvents: what the component would turn into its events.
		Action<int> fragmentSeen = n => { };

		public void FireAppKeyList(string id, string name, string capabilities, string bucketId, string namePrefix, long expiration)
		{
			appKeys.Add(new[] { id, name, capabilities, bucketId, namePrefix });
		}

		public void FireBucketList(string id, string name, string bucketType, long revision)
		{
			buckets.Add(id + " " + name + " " + bucketType);
		}

		public void FireFileList(string id, string name, string bucketId, long size, string contentType, long uploadTimestamp, long partCount, string checksum, string action)
		{
			fileList.Add(new[] { id, name, bucketId, size.ToString(), action, checksum });
		}

		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
			fragmentSeen(fragmentNumber);
		}

		public void FireMetadataList(string name, string value, string resourceId, string resourceName) { }
		public void FirePartList(int partNumber, string fileId, long size, long uploadTimestamp, string checksum)
		{
			partList.Add(partNumber + " " + size);
		}
		public void FireEndTransfer(int direction) { }
		public void FireError(int errorCode, string description) { }
		public void FireHeader(string field, string value) { }
		public void FireLog(int logLevel, string message, string logType) { }
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
		public void FireStartTransfer(int direction) { }
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
		public void FireSSLStatus(string message) { }
		// What a user does for a server whose certificate is not trusted: accept it when it is the one expected.
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (certEncoded != null && certEncoded.SequenceEqual(standIn.Certificate)) accept[0] = true;
		}
	}
}
