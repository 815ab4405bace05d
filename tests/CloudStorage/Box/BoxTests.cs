using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Box
{
	// The Box component's jobs, run on its engine (BoxApiClient2, set up as the component's constructor and setters
	// do) against the Box stand-in (stubs/cloud-apis BoxApi) reached through the Proxy setting (https through the
	// CONNECT tunnel its proxy ends with TLS).
	public class BoxTests : IClassFixture<BoxStandIn>
	{
		// The event sink the component is to its engine: keeps the listed resources and metadata items, and accepts
		// the stand-in's certificate.
		sealed class Sink : IMetadataListEvents
		{
			public byte[] Certificate;
			public readonly List<string[]> Resources = new List<string[]>();
			public readonly List<string[]> Metadata = new List<string[]>();
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { }
			public void FireMetadataList(string key, string value, int valueType, string scope, string template, string resourceId)
			{
				Metadata.Add(new[] { key, value, scope, template, resourceId });
			}
			public void FireResourceList(string id, string name, string description, int resourceType, string createdTime, string modifiedTime, long size, string versionId, string eTag, string hash, bool trashed, string sharedLink)
			{
				Resources.Add(new[] { id, name, resourceType.ToString(), size.ToString(), versionId, trashed.ToString(), sharedLink });
			}
			public void FireEndTransfer(int direction) { }
			public void FireError(int errorCode, string description) { }
			public void FireHeader(string field, string value) { }
			public void FireLog(int logLevel, string message, string logType) { }
			public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
			public void FireStartTransfer(int direction) { }
			public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { }
			public void FireSSLStatus(string message) { }
			public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
			{
				if (certEncoded != null && certEncoded.SequenceEqual(Certificate)) accept[0] = true;
			}
		}

		readonly Sink sink = new Sink();
		readonly BoxStandIn standIn;
		readonly BoxApiClient2 engine;

		public BoxTests(BoxStandIn standIn)
		{
			this.standIn = standIn;
			sink.Certificate = standIn.Certificate;
			engine = NewEngine();
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(standIn.ProxyPort);
			engine.SetProxySettings(proxy);
		}

		// As Box's constructor sets the engine up, then Authorization.
		BoxApiClient2 NewEngine()
		{
			var engine = new BoxApiClient2(sink, new object());
			engine.SetText("CloudStorage");
			engine.SetTag("8669");
			engine.SetAuthorization("");
			engine.SetEncryptionAlgorithm(0);
			engine.SetLocalFile("");
			engine.SetOverwrite(false);
			engine.SetSslProvider(0);
			engine.SetTimeout(60);
			engine.SetAuthorization("Bearer " + standIn.Token);
			return engine;
		}

		string Upload(string name, string parentId, string text)
		{
			engine.SetContentBuffer(Encoding.UTF8.GetBytes(text));
			return engine.UploadFile(name, parentId);
		}

		string Folder(string name)
		{
			return engine.CreateFolder(name + "-" + Guid.NewGuid().ToString("N"), "d:0");
		}

		List<string> Names(string folderId)
		{
			sink.Resources.Clear();
			engine.ListFolderItems(folderId);
			return sink.Resources.Select(r => r[1]).ToList();
		}

		// The component's Proxy (Server, Port) and Firewall (Type, Host, Port) as a caller sets them: Box's API has
		// fixed addresses, so its answers come only through the stand-in's proxy that they name.
		[Fact]
		public void RequestsGoThroughTheProxyAndTheFirewallSetInTheComponentsProperties()
		{
			BoxApiClient2 viaProxy = NewEngine();
			nsoftware.CloudStorage.Proxy proxy = new nsoftware.CloudStorage.Proxy(viaProxy.GetProxy());     // Proxy
			proxy.Server = "127.0.0.1";
			proxy.Port = standIn.ProxyPort;
			Assert.StartsWith("d:", viaProxy.CreateFolder("proxied-" + Guid.NewGuid().ToString("N"), "d:0"));

			BoxApiClient2 viaFirewall = NewEngine();
			nsoftware.CloudStorage.Firewall firewall = new nsoftware.CloudStorage.Firewall(viaFirewall.GetFirewall());   // Firewall
			firewall.Type = nsoftware.CloudStorage.FirewallTypes.fwTunnel;
			firewall.Host = "127.0.0.1";
			firewall.Port = standIn.ProxyPort;
			Assert.StartsWith("d:", viaFirewall.CreateFolder("tunneled-" + Guid.NewGuid().ToString("N"), "d:0"));
		}

		[Fact]
		public void CreatesAFolderUploadsListsAndDownloads()
		{
			string folder = Folder("docs");
			Assert.StartsWith("d:", folder);
			string file = Upload("a.txt", folder, "hello box");
			Assert.StartsWith("f:", file);
			Assert.Equal(new[] { "a.txt" }, Names(folder));
			Assert.Contains(Names("d:0"), n => n.StartsWith("docs-"));

			engine.SetContentBuffer(new byte[0]);
			engine.DownloadFile(file);
			Assert.Equal("hello box", Encoding.UTF8.GetString(engine.GetContentBuffer()));
		}

		[Fact]
		public void ADownloadFromTheStartKeepsTheOtherHeaders()
		{
			string file = Upload("h.txt", Folder("headers"), "headers");
			engine.SetOtherHeaders("X-Caller: kept\r\n");
			engine.SetContentBuffer(new byte[0]);
			engine.DownloadFile(file);
			Assert.Equal("headers", Encoding.UTF8.GetString(engine.GetContentBuffer()));
			Assert.Equal("X-Caller: kept\r\n", engine.GetOtherHeaders());
		}

		[Fact]
		public void UploadsALargeFileInChunksAndDownloadsIt()
		{
			string folder = Folder("chunks");
			byte[] data = new byte[2500000];
			new Random(7).NextBytes(data);
			string path = Path.Combine(Path.GetTempPath(), "box-" + Guid.NewGuid().ToString("N"));
			File.WriteAllBytes(path, data);
			try
			{
				engine.SetContentBuffer(new byte[0]);
				engine.SetLocalFile(path);
				engine.SetDeferRequest(true);
				string file = engine.UploadFile("big.bin", folder);
				engine.SetDeferRequest(false);
				engine.SetLocalFile("");
				Assert.StartsWith("f:", file);

				engine.SetContentBuffer(new byte[0]);
				engine.DownloadFile(file);
				Assert.Equal(data, engine.GetContentBuffer());
			}
			finally
			{
				engine.SetDeferRequest(false);
				engine.SetLocalFile("");
				File.Delete(path);
			}
		}

		// CreateEmbedLink gives the file's expiring embed link (its URL, not the path read).
		[Fact]
		public void CreatesAnExpiringEmbedLink()
		{
			string file = Upload("embed.txt", Folder("embed"), "embed me");
			string link = engine.CreateEmbedLink(file);
			Assert.StartsWith("https://app.box.com/preview/expiring_embed/", link);
			Assert.EndsWith("?file=" + file.Substring(2), link);
		}

		[Fact]
		public void CopiesMovesDeletesAndRestores()
		{
			string from = Folder("from"), to = Folder("to");
			string file = Upload("b.txt", from, "bee");
			string copy = engine.CopyItem(file, to, "b-copy.txt");
			Assert.StartsWith("f:", copy);
			engine.MoveResource(file, to, "b-moved.txt");
			Assert.Empty(Names(from));
			Assert.Equal(new[] { "b-copy.txt", "b-moved.txt" }, Names(to).OrderBy(n => n));

			engine.DeleteResource(copy);
			Assert.Equal(new[] { "b-moved.txt" }, Names(to));
			engine.MoveItem(copy, to, "");
			Assert.Equal(new[] { "b-copy.txt", "b-moved.txt" }, Names(to).OrderBy(n => n));
		}

		[Fact]
		public void SearchesByName()
		{
			string word = "needle" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string file = Upload(word + ".txt", Folder("search"), "x");
			sink.Resources.Clear();
			engine.SearchItems(word);
			Assert.Equal(new[] { file }, sink.Resources.Select(r => r[0]));
		}

		[Fact]
		public void CreatesAndRevokesASharedLink()
		{
			string file = Upload("s.txt", Folder("share"), "shared");
			string url = engine.CreateSharedLink(file);
			Assert.StartsWith("http", url);
			sink.Resources.Clear();
			engine.LoadResource(file);
			Assert.Equal(url, sink.Resources[0][6]);

			engine.RemoveSharedLink(file);
			sink.Resources.Clear();
			engine.LoadResource(file);
			Assert.Equal("", sink.Resources[0][6]);
		}

		[Fact]
		public void ListsTheVersionsOfAFile()
		{
			string folder = Folder("versions");
			string file = Upload("v.txt", folder, "one");
			engine.LoadResource(file);
			engine.SetContentBuffer(Encoding.UTF8.GetBytes("two, longer"));
			engine.UpdateItem(file);
			sink.Resources.Clear();
			engine.ListFileVersions(file);
			Assert.NotEmpty(sink.Resources);
			Assert.All(sink.Resources, r => Assert.NotEqual("", r[4]));
		}

		[Fact]
		public void ReadsTheAccount()
		{
			engine.IsTrueLiteral();
			RequestState account = engine.RemoveExpiredCookies();
			Assert.NotEqual("", account.GetKey());
			Assert.NotEqual("", account.GetOwner());
		}

		[Fact]
		public void SetsAndReadsMetadata()
		{
			string file = Upload("m.txt", Folder("meta"), "m");
			ListFilter item = new ListFilter();
			item.SetPrefix("project");
			item.SetContentType("apollo");
			item.SetMaxItems(1);
			engine.GetText().Add(item);
			engine.CreateMetadata(file, "global", "properties");

			sink.Metadata.Clear();
			engine.GetMetadata(file, "global", "properties");
			Assert.Contains(sink.Metadata, m => m[0] == "project" && m[1] == "apollo");
		}

		[Fact]
		public void LocksAFile()
		{
			string file = Upload("l.txt", Folder("lock"), "l");
			engine.LockFile(file, "", false);
			engine.UnlockFile(file);
		}

		[Fact]
		public void AnItemThatDoesNotExistEndsInTheEnginesError()
		{
			var e = Assert.ThrowsAny<Exception>(() => engine.LoadResource("f:999999999"));
			Assert.IsType<MailProtocolException>(e);
			Assert.Contains("not_found", e.Message);
		}
	}
}
