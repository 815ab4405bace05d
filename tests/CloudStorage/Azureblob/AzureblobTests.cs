using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Azureblob
{
	// The Azureblob component's engine (BlobStorage.BlobStorageClient), set up as the component's constructor and
	// setters do and called as its methods call it, against azurite on 127.0.0.1.
	public class AzureblobTests : IClassFixture<AzuriteServer>
	{
		private readonly AzuriteServer server;

		public AzureblobTests(AzuriteServer server)
		{
			this.server = server;
		}

		private sealed class Events : IBlobListEvents
		{
			public readonly List<string> Blobs = new List<string>();
			public readonly List<string> Containers = new List<string>();
			public readonly List<string> Blocks = new List<string>();
			public readonly List<string> Prefixes = new List<string>();
			public readonly List<string> Metadata = new List<string>();

			public void FireBlobList(string name, string container, int blobType, string snapshot, long size, string contentType, string created, string modified, string eTag, bool deleted, bool leased, int leaseState)
			{
				Blobs.Add(name + (snapshot.Length > 0 ? "@snapshot" : "") + ":" + blobType + ":" + size);
			}
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { }
			public void FireBlockList(string blockId, int blockType, int size) { Blocks.Add(blockId + ":" + blockType + ":" + size); }
			public void FireContainerList(string name, string modified, string eTag, bool leased, int leaseState) { Containers.Add(name); }
			public void FireMetadataList(string container, string blob, string snapshot, string name, string value) { Metadata.Add(name + "=" + value); }
			public void FirePrefixList(string prefix) { Prefixes.Add(prefix); }
			public void FireEndTransfer(int direction) { }
			public void FireError(int errorCode, string description) { }
			public void FireHeader(string field, string value) { }
			public void FireLog(int logLevel, string message, string logType) { }
			public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
			public void FireStartTransfer(int direction) { }
			public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
			public void FireSSLStatus(string message) { }
			public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
		}

		private BlobStorageClient Client(Events events, string container)
		{
			// as Azureblob's constructor, then its Account, AccessKey, UseSSL, Container properties and Config("Endpoint=...")
			BlobStorageClient obj = new BlobStorageClient(events, new object());
			obj.SetText("CloudStorage");
			obj.SetTag("8669");
			obj.SetOverrideEndpoint("");
			obj.SetEncryptionAlgorithm(0);
			obj.SetLocalFile("");
			obj.SetOverwrite(false);
			obj.SetSslProvider(0);
			obj.SetTimeout(60);
			obj.SetAccountName(AzuriteServer.Account);
			obj.SetAccessKey(AzuriteServer.Key);
			obj.SetUseHttps(false);
			obj.ApplyConfig("Endpoint=" + server.Endpoint);
			obj.SetContainerName(container);
			return obj;
		}

		private BlobStorageClient NewContainer(Events events)
		{
			BlobStorageClient obj = Client(events, "c" + Guid.NewGuid().ToString("N").Substring(0, 12));
			obj.CreateContainer();
			return obj;
		}

		private static void Upload(BlobStorageClient obj, string blob, string text)
		{
			obj.SetContentBytes(Encoding.UTF8.GetBytes(text));
			obj.CreateBlob(blob, 0, 0);
		}

		private static string Download(BlobStorageClient obj, string blob)
		{
			obj.DownloadBlob(blob);
			return Encoding.UTF8.GetString(obj.GetContentBytes());
		}

		[Fact]
		public void CreatesAndListsContainers()
		{
			Events events = new Events();
			BlobStorageClient obj = NewContainer(events);
			string name = obj.GetContainerName();
			obj.ListContainers();
			Assert.Contains(name, events.Containers);
		}

		[Fact]
		public void SetsAndReadsContainerAcl()
		{
			BlobStorageClient obj = NewContainer(new Events());
			DocumentMetadata policy = new DocumentMetadata();
			policy.SetAuthor("readers");
			policy.SetSummary("2026-01-01T00:00:00Z");
			policy.SetTitle("2030-01-01T00:00:00Z");
			policy.SetCategory("rl");
			obj.GetSignedIdentifiers().Add(policy);
			obj.SetContainerAcl(1);
			obj.GetSignedIdentifiers().Clear();
			Assert.Equal(1, obj.GetContainerAcl());
			DocumentMetadata read = (DocumentMetadata)Assert.Single(obj.GetSignedIdentifiers().ToArray());
			Assert.Equal("readers", read.GetAuthor());
			Assert.Equal("rl", read.GetCategory());
		}

		[Fact]
		public void UploadsBlockBlobWholeAndDownloadsWholeAndByRange()
		{
			BlobStorageClient obj = NewContainer(new Events());
			Upload(obj, "dir/hello.txt", "Hello, Azure blob!");
			Assert.Equal("Hello, Azure blob!", Download(obj, "dir/hello.txt"));
			obj.SetRange("7-11");
			Assert.Equal("Azure", Download(obj, "dir/hello.txt"));
		}

		[Fact]
		public void UploadsBlockBlobByBlocks()
		{
			Events events = new Events();
			BlobStorageClient obj = NewContainer(events);
			obj.SetContentBytes(Encoding.UTF8.GetBytes("first "));
			obj.StageBlock("big.bin", "block-1");
			obj.SetContentBytes(Encoding.UTF8.GetBytes("second"));
			obj.StageBlock("big.bin", "block-2");
			obj.CommitBlockList("big.bin", 2);
			Assert.Equal(new[] { "block-1:1:6", "block-2:1:6" }, events.Blocks.ToArray());
			obj.CommitBlockListFromString("big.bin", "");
			events.Blocks.Clear();
			obj.CommitBlockList("big.bin", 0);
			Assert.Equal(new[] { "block-1:0:6", "block-2:0:6" }, events.Blocks.ToArray());
			Assert.Equal("first second", Download(obj, "big.bin"));
		}

		// An upload over SimpleUploadLimit goes in blocks of FragmentSize, each block with an id of its own, and the
		// blob holds the whole data.
		[Fact]
		public void UploadsOverTheSimpleUploadLimitInBlocksOfItsOwnIds()
		{
			Events events = new Events();
			BlobStorageClient obj = NewContainer(events);
			byte[] data = new byte[250000];
			new Random(15).NextBytes(data);
			obj.ApplyConfig("SimpleUploadLimit=100000");
			obj.ApplyConfig("FragmentSize=30000");
			obj.SetContentBytes(data);
			obj.CreateBlob("blocks.bin", 0, 0);

			obj.DownloadBlob("blocks.bin");
			Assert.Equal(data, obj.GetContentBytes());
			obj.CommitBlockList("blocks.bin", 0);
			Assert.Equal(9, events.Blocks.Select(b => b.Split(':')[0]).Distinct().Count());
		}

		[Fact]
		public void WritesListsAndClearsPages()
		{
			BlobStorageClient obj = NewContainer(new Events());
			obj.CreateBlob("disk.vhd", 1, 4096);
			obj.SetContentBytes(new byte[1024]);
			obj.WritePageRange("disk.vhd", 512);
			obj.ListPageRanges("disk.vhd");
			ByteRange range = (ByteRange)Assert.Single(obj.GetPageRanges().ToArray());
			Assert.Equal(512L, range.GetStart());
			Assert.Equal(1535L, range.GetEnd());
			obj.ClearPageRange("disk.vhd", 512, 1);
			obj.ListPageRanges("disk.vhd");
			range = (ByteRange)Assert.Single(obj.GetPageRanges().ToArray());
			Assert.Equal(1024L, range.GetStart());
		}

		[Fact]
		public void AppendsToAppendBlob()
		{
			BlobStorageClient obj = NewContainer(new Events());
			obj.CreateBlob("log.txt", 2, 0);
			obj.SetContentBytes(Encoding.UTF8.GetBytes("line 1\n"));
			obj.AppendBlock("log.txt");
			obj.SetContentBytes(Encoding.UTF8.GetBytes("line 2\n"));
			obj.AppendBlock("log.txt");
			Assert.Equal("line 1\nline 2\n", Download(obj, "log.txt"));
		}

		[Fact]
		public void ListsBlobsWithPrefix()
		{
			Events events = new Events();
			BlobStorageClient obj = NewContainer(events);
			Upload(obj, "logs/a.txt", "a");
			Upload(obj, "logs/2026/b.txt", "bb");
			Upload(obj, "other.txt", "c");
			obj.SetPrefix("logs/");
			obj.SetDelimiter("/");
			obj.ListBlobs();
			Assert.Equal(new[] { "logs/a.txt:0:1" }, events.Blobs.ToArray());
			Assert.Equal(new[] { "logs/2026/" }, events.Prefixes.ToArray());
		}

		[Fact]
		public void CopiesBlob()
		{
			BlobStorageClient obj = NewContainer(new Events());
			Upload(obj, "src.txt", "original");
			obj.CopyBlob("src.txt", "copy.txt", "");
			Assert.Equal("original", Download(obj, "copy.txt"));
		}

		[Fact]
		public void SnapshotsBlob()
		{
			Events events = new Events();
			BlobStorageClient obj = NewContainer(events);
			Upload(obj, "src.txt", "original");
			string snapshot = obj.CreateSnapshot("src.txt");
			Assert.NotEqual("", snapshot);
			obj.ApplyConfig("IncludeSnapshots=true");
			obj.ListBlobs();
			Assert.Contains("src.txt@snapshot:0:8", events.Blobs);
		}

		[Fact]
		public void LeasesBlob()
		{
			BlobStorageClient obj = NewContainer(new Events());
			Upload(obj, "src.txt", "original");
			obj.ManageLease("src.txt", 0, "", -1);
			string lease = obj.GetLeaseId();
			Assert.NotEqual("", lease);
			obj.SetLeaseId("");
			MailProtocolException refused = Assert.Throws<MailProtocolException>(() => obj.DeleteBlob("src.txt", 2));
			Assert.Contains("LeaseIdMissing", refused.Message);
			obj.SetLeaseId(lease);
			obj.ManageLease("src.txt", 3, "", -1);
			Assert.Equal("", obj.GetLeaseId());
			obj.DeleteBlob("src.txt", 2);
		}

		[Fact]
		public void UpdatesMetadata()
		{
			Events events = new Events();
			BlobStorageClient obj = NewContainer(events);
			Upload(obj, "doc.txt", "text");
			obj.AddMetadataEntry("owner", "backup");
			obj.SetBlobMetadata("doc.txt");
			obj.GetMetadataEntries().Clear();
			obj.GetBlobProperties("doc.txt");
			Assert.Equal(new[] { "owner=backup" }, events.Metadata.ToArray());
		}

		[Fact]
		public void DeletesAndUndeletesBlob()
		{
			Events events = new Events();
			BlobStorageClient obj = NewContainer(events);
			Upload(obj, "gone.txt", "x");
			obj.DeleteBlob("gone.txt", 0);
			obj.ListBlobs();
			Assert.Empty(events.Blobs);
			// azurite 3.37.0 has no soft delete: the undelete request reaches it and ends in its own refusal, through the engine's error
			MailProtocolException error = Assert.Throws<MailProtocolException>(() => obj.UndeleteBlob("gone.txt"));
			Assert.StartsWith("Server Error [APINotImplemented]", error.Message);
		}

		[Fact]
		public void MakesSasLinkTheServerAccepts()
		{
			BlobStorageClient obj = NewContainer(new Events());
			Upload(obj, "shared.txt", "shared text");
			string link = obj.GenerateSharedAccessSignature("shared.txt", "r", "", DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ"));
			Assert.Contains("sig=", link);

			// a second engine with no key, reading through the link's token
			BlobStorageClient reader = Client(new Events(), obj.GetContainerName());
			reader.SetAccessKey("");
			reader.ApplyConfig("SharedAccessSignature=" + link.Substring(link.IndexOf('?') + 1));
			Assert.Equal("shared text", Download(reader, "shared.txt"));
		}

		[Fact]
		public void MissingContainerEndsInTheEnginesError()
		{
			BlobStorageClient obj = Client(new Events(), "nosuchcontainer");
			MailProtocolException error = Assert.Throws<MailProtocolException>(() => obj.ListBlobs());
			Assert.Equal(600, error.GetErrorCode());
			Assert.StartsWith("Server Error [ContainerNotFound]", error.Message);
		}

		[Fact]
		public void ServerRefusalsBecomeTheEnginesErrors()
		{
			BlobStorageClient obj = NewContainer(new Events());

			// a HEAD has no body: the error comes from the x-ms-error-code header
			MailProtocolException missing = Assert.Throws<MailProtocolException>(() => obj.GetBlobProperties("nothing-here.txt"));
			Assert.Equal(600, missing.GetErrorCode());
			Assert.StartsWith("Server Error [BlobNotFound]", missing.Message);

			// a request signed with another key is refused (azurite answers AuthorizationFailure, not Azure's AuthenticationFailed)
			BlobStorageClient wrongKey = Client(new Events(), obj.GetContainerName());
			wrongKey.SetAccessKey(Convert.ToBase64String(Encoding.ASCII.GetBytes("not the account key")));
			MailProtocolException refused = Assert.Throws<MailProtocolException>(() => wrongKey.ListBlobs());
			Assert.Equal(600, refused.GetErrorCode());
			Assert.StartsWith("Server Error [AuthorizationFailure]", refused.Message);
		}

		[Fact]
		public void BlockListStringRules()
		{
			BlobStorageClient obj = NewContainer(new Events());
			obj.SetContentBytes(Encoding.UTF8.GetBytes("abc"));
			obj.StageBlock("list.bin", "one");
			MailProtocolException bad = Assert.Throws<MailProtocolException>(() => obj.CommitBlockListFromString("list.bin", "U:one,X:two"));
			Assert.Equal(202, bad.GetErrorCode());
			Assert.Throws<MailProtocolException>(() => obj.CommitBlockListFromString("list.bin", "U:"));

			obj.CommitBlockListFromString("list.bin", "U:one");
			Assert.Equal("abc", Download(obj, "list.bin"));
		}

		// Azureblob's own engine (its field obj): the methods its RTKCheck refuses without a runtime key run on it,
		// while the items are written and read through the component's list properties.
		private static BlobStorageClient EngineOf(nsoftware.CloudStorage.Azureblob azure)
		{
			return (BlobStorageClient)typeof(nsoftware.CloudStorage.Azureblob).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(azure);
		}

		[Fact]
		public void Component_WritesAndReadsAccessPoliciesPageRangesAndBlobPropertiesThroughItsItems()
		{
			nsoftware.CloudStorage.Azureblob azure = new nsoftware.CloudStorage.Azureblob();
			azure.Account = AzuriteServer.Account;
			azure.AccessKey = AzuriteServer.Key;
			azure.UseSSL = false;
			azure.Container = "c" + Guid.NewGuid().ToString("N").Substring(0, 12);
			BlobStorageClient obj = EngineOf(azure);
			obj.ApplyConfig("Endpoint=" + server.Endpoint);                    // Config("Endpoint=...")
			obj.CreateContainer();                                              // CreateContainer
			azure.AccessPolicies.Add(new nsoftware.CloudStorage.AzureAccessPolicy("readers", "2026-01-01T00:00:00Z", "2030-01-01T00:00:00Z", "rl"));
			obj.SetContainerAcl(0);                                             // SetContainerACL
			azure.AccessPolicies.Clear();
			obj.GetContainerAcl();                                              // GetContainerACL
			nsoftware.CloudStorage.AzureAccessPolicy policy = Assert.Single(azure.AccessPolicies);
			Assert.Equal("readers|rl", policy.Id + "|" + policy.Permission);
			Assert.StartsWith("2030-01-01T00:00:00", policy.Expiry);

			obj.CreateBlob("disk.vhd", 1, 4096);                                // CreateBlob: a page blob
			azure.BlobDataB = new byte[1024];
			obj.WritePageRange("disk.vhd", 512);                                // PutPages
			obj.ListPageRanges("disk.vhd");                                     // ListPageRanges
			nsoftware.CloudStorage.AzureRange range = Assert.Single(azure.PageRanges);
			Assert.Equal("512-1535", range.Start + "-" + range.End);

			obj.GetBlobProperties("disk.vhd");                                  // GetBlobInfo
			azure.Blobs[0].ContentType = "text/plain";
			azure.Blobs[0].ContentDisposition = "attachment";
			obj.SetBlobProperties("disk.vhd");                                  // UpdateBlobInfo
			obj.GetBlobProperties("disk.vhd");
			Assert.Equal("text/plain|attachment|1", azure.Blobs[0].ContentType + "|" + azure.Blobs[0].ContentDisposition + "|" + azure.Blobs[0].BlobType);
		}
	}
}
