using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Dropbox
{
	// The Dropbox component's jobs, run on its engine (FileSystemCore, set up as the component's constructor and
	// setters do) against the Dropbox stand-in (stubs/cloud-apis DropboxApi) reached through the Proxy setting (https
	// through the CONNECT tunnel its proxy ends with TLS).
	public class DropboxTests : IClassFixture<DropboxStandIn>, IDisposable
	{
		// The event sink the component is to its engine: keeps the listed resources and shared links, and accepts
		// the stand-in's certificate.
		sealed class Sink : ISharedLinkListEvents
		{
			public byte[] Certificate;
			public readonly List<string[]> Resources = new List<string[]>();
			public readonly List<string[]> Links = new List<string[]>();
			public int Fragments;
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { Fragments++; }
			public void FireResourceList(string id, string name, string path, int resourceType, string modifiedTime, long size, int flags, string revision, string contentHash, bool deleted)
			{
				Resources.Add(new[] { id, name, path, resourceType.ToString(), size.ToString(), revision, deleted.ToString() });
			}
			public void FireSharedLinkList(string id, string url, string name, string path, int visibility, int accessLevel, string expires)
			{
				Links.Add(new[] { url, path });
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
		readonly DropboxStandIn standIn;
		readonly FileSystemCore engine;
		readonly string work = Path.Combine(Path.GetTempPath(), "dropboxtests-" + Guid.NewGuid().ToString("N"));

		public DropboxTests(DropboxStandIn standIn)
		{
			Directory.CreateDirectory(work);
			sink.Certificate = standIn.Certificate;
			this.standIn = standIn;
			engine = NewEngine(sink);
		}

		FileSystemCore NewEngine(object owner)
		{
			var engine = new FileSystemCore(owner, new object());
			engine.SetText("CloudStorage");
			engine.SetTag("8669");
			engine.SetAuthorization("");
			engine.SetEncryptionAlgorithm(0);
			engine.SetLocalFile("");
			engine.SetOverwrite(false);
			engine.SetSslProvider(0);
			engine.SetTimeout(60);
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(standIn.ProxyPort);
			engine.SetProxySettings(proxy);
			engine.SetAuthorization("Bearer " + standIn.Token);
			return engine;
		}

		public void Dispose()
		{
			try { Directory.Delete(work, true); } catch (Exception) { }
		}

		string Upload(string path, string text)
		{
			engine.Ck(Encoding.UTF8.GetBytes(text));
			return engine.UploadFile(path);
		}

		string Download(string path)
		{
			string local = Path.Combine(work, Guid.NewGuid().ToString("N"));
			engine.SetLocalFile(local);
			engine.DownloadResource(path);
			engine.SetLocalFile("");
			return File.ReadAllText(local);
		}

		List<string> Listed()
		{
			var names = sink.Resources.Select(r => r[2]).ToList();
			sink.Resources.Clear();
			return names;
		}

		[Fact]
		public void ListsAFolder()
		{
			engine.CreateFolder("/l");
			engine.CreateFolder("/l/docs");
			Upload("/l/docs/a.txt", "alpha");
			Upload("/l/top.txt", "top");
			Listed();
			engine.ListFolderRecursive("/l/docs");
			Assert.Equal(new[] { "/l/docs/a.txt" }, Listed());
			engine.ListFolderRecursive("/l");
			Assert.Equal(new[] { "/l/docs", "/l/top.txt" }, Listed());
		}

		[Fact]
		public void ListsAFolderInPagesByItsResourceMarker()
		{
			engine.CreateFolder("/p");
			foreach (string name in new[] { "a", "b", "c" }) Upload("/p/" + name + ".txt", name);
			Listed();
			engine.ApplyConfig("MaxResults=2");
			engine.ListFolderRecursive("/p");
			Assert.Equal(new[] { "/p/a.txt", "/p/b.txt" }, Listed());
			Assert.NotEqual("", engine.GetRecursiveMarker());
			engine.ListFolderRecursive("/p");
			Assert.Equal(new[] { "/p/c.txt" }, Listed());
			Assert.Equal("", engine.GetRecursiveMarker());
		}

		[Fact]
		public void CreatesAFolder()
		{
			string id = engine.CreateFolder("reports");
			Assert.StartsWith("id:", id);
			engine.ListResource("/reports");
			string[] folder = sink.Resources.Single();
			Assert.Equal(new[] { id, "reports", "/reports", "1" }, folder.Take(4));
		}

		[Fact]
		public void UploadsASmallFile()
		{
			string id = Upload("/note.txt", "hello dropbox");
			engine.ListResource("/note.txt");
			string[] file = sink.Resources.Single();
			Assert.Equal(id, file[0]);
			Assert.Equal("13", file[4]);
			Assert.StartsWith("rev:", file[5]);
		}

		[Fact]
		public void UploadsAFileInResumableFragments()
		{
			string text = string.Concat(Enumerable.Range(0, 40).Select(i => "line " + i + "\n"));
			engine.SetDeferRequest(true);
			engine.ApplyConfig("FragmentSize=64");
			Upload("/big.txt", text);
			Assert.Equal("", engine.GetUploadSessionId());
			Assert.Equal((text.Length + 63) / 64, sink.Fragments);
			engine.SetDeferRequest(false);
			Assert.Equal(text, Download("/big.txt"));
		}

		[Fact]
		public void DownloadsAFile()
		{
			Upload("/d.txt", "download me");
			Assert.Equal("download me", Download("/d.txt"));
		}

		[Fact]
		public void ADownloadFromTheStartKeepsTheOtherHeaders()
		{
			Upload("/h.txt", "headers");
			engine.SetOtherHeaders("X-Caller: kept\r\n");
			Assert.Equal("headers", Download("/h.txt"));
			Assert.Equal("X-Caller: kept\r\n", engine.GetOtherHeaders());
		}

		[Fact]
		public void CopiesAndMovesAFile()
		{
			Upload("/src.txt", "payload");
			engine.CreateFolder("/dest");
			string copyId = engine.SetCookie("/src.txt", "/dest/copy.txt");
			engine.AppendPath("/src.txt", "/dest/moved.txt");
			Listed();
			engine.ListFolderRecursive("/dest");
			Assert.Equal(new[] { "/dest/copy.txt", "/dest/moved.txt" }, Listed());
			Assert.Equal("payload", Download("/dest/copy.txt"));
			Assert.StartsWith("id:", copyId);
			Assert.Throws<MailProtocolException>(() => engine.ListResource("/src.txt"));
		}

		[Fact]
		public void DeletesAndRestoresAFile()
		{
			Upload("/keep.txt", "first");
			engine.ListResource("/keep.txt");
			string revision = sink.Resources.Single()[5];
			engine.DeleteResource("/keep.txt");
			Assert.Throws<MailProtocolException>(() => engine.ListResource("/keep.txt"));
			engine.RestoreResource(revision, "/keep.txt");
			Assert.Equal("first", Download("/keep.txt"));
		}

		[Fact]
		public void SearchesByName()
		{
			engine.CreateFolder("/s");
			Upload("/s/report-2024.txt", "a");
			Upload("/s/notes.txt", "b");
			Listed();
			engine.Search("/s", "report");
			Assert.Equal(new[] { "/s/report-2024.txt" }, Listed());
		}

		[Fact]
		public void CreatesListsAndRevokesASharedLink()
		{
			Upload("/shared.txt", "share me");
			string url = engine.CreateLink("/shared.txt");
			engine.ListSharedLinks("/shared.txt");
			Assert.Equal(new[] { url, "/shared.txt" }, sink.Links.Single());
			engine.RevokeLink(url);
			sink.Links.Clear();
			engine.ListSharedLinks("/shared.txt");
			Assert.Empty(sink.Links);
		}

		// The Dropbox component as its engine's event sink: OnSharedLinkList gives each value in its own field.
		[Fact]
		public void TheComponentsSharedLinkListEventGivesTheLinksUrlNameAndId()
		{
			var dropbox = new nsoftware.CloudStorage.Dropbox();
			dropbox.OnSSLServerAuthentication += (o, e) => { if (e.CertEncodedB.SequenceEqual(standIn.Certificate)) e.Accept = true; };
			var links = new List<string[]>();
			dropbox.OnSharedLinkList += (o, e) => links.Add(new[] { e.URL, e.Name, e.Id, e.Path });
			FileSystemCore obj = NewEngine(dropbox);
			string id = Upload("/linked.txt", "share me");

			string url = obj.CreateLink("/linked.txt");
			obj.ListSharedLinks("/linked.txt");

			Assert.Equal(new[] { url, "linked.txt", id, "/linked.txt" }, links.Single());
		}

		// IfRevision (a revision as the engine lists it, "rev:..."): an upload updates and a delete deletes the file
		// at that revision only.
		[Fact]
		public void UpdatesAndDeletesOnlyAtTheIfRevision()
		{
			Upload("/ifrev.txt", "one");
			engine.ListResource("/ifrev.txt");
			string first = sink.Resources.Single()[5];
			engine.ApplyConfig("IfRevision=" + first);
			Upload("/ifrev.txt", "two");
			Assert.Equal("two", Download("/ifrev.txt"));
			Assert.Throws<MailProtocolException>(() => Upload("/ifrev.txt", "three"));
			Assert.Throws<MailProtocolException>(() => engine.DeleteResource("/ifrev.txt"));

			sink.Resources.Clear();
			engine.ListResource("/ifrev.txt");
			engine.ApplyConfig("IfRevision=" + sink.Resources.Single()[5]);
			engine.DeleteResource("/ifrev.txt");
			engine.ApplyConfig("IfRevision=");
			Assert.Throws<MailProtocolException>(() => engine.ListResource("/ifrev.txt"));
		}

		[Fact]
		public void ListsRevisions()
		{
			Upload("/v.txt", "one");
			engine.SetOverwrite(true);
			Upload("/v.txt", "two two");
			Listed();
			engine.ListRevisions("/v.txt");
			Assert.Equal(new[] { "7", "3" }, sink.Resources.Select(r => r[4]));
			Assert.Equal(2, sink.Resources.Select(r => r[5]).Distinct().Count());
		}

		[Fact]
		public void ReadsTheAccount()
		{
			Upload("/space.txt", "12345");
			engine.GetAccountInfo();
			DropboxAccountInfo account = engine.GetAccount();
			Assert.Equal("1", account.GetHomeNamespace());
			Assert.Equal(2L * 1024 * 1024 * 1024, account.GetSpaceAllocated());
		}

		[Fact]
		public void ListsChangesAfterAnUpload()
		{
			engine.CreateFolder("/watch");
			engine.GetLatestChangeMarker("/watch");
			string marker = engine.GetNextChangeMarker();
			Assert.NotEqual("", marker);
			Upload("/watch/new.txt", "changed");
			Assert.True(engine.WaitForChanges(30));
			Listed();
			engine.ListFolder("/watch");
			Assert.Equal(new[] { "/watch/new.txt" }, Listed());
			Assert.NotEqual(marker, engine.GetNextChangeMarker());
		}

		[Fact]
		public void APathThatDoesNotExistEndsInTheEnginesError()
		{
			var e = Assert.Throws<MailProtocolException>(() => engine.ListResource("/missing/file.txt"));
			Assert.Equal(600, e.GetErrorCode());
			Assert.Equal("Server Error [path]: path/not_found/", e.Message);
		}

		[Fact]
		public void AWrongTokenEndsInTheTokenError()
		{
			engine.SetAuthorization("Bearer not-the-token");
			var e = Assert.Throws<MailProtocolException>(() => engine.CreateFolder("/x"));
			Assert.Equal(603, e.GetErrorCode());
		}

		[Fact]
		public void RefusesWhatBreaksItsRulesBeforeSending()
		{
			Assert.Equal(604, Assert.Throws<MailProtocolException>(() => engine.CreateFolder("a/id:b")).GetErrorCode());
			Assert.Equal(202, Assert.Throws<MailProtocolException>(() => engine.WaitForChanges(30)).GetErrorCode());
			engine.DeleteEntry("Cmarker");
			Assert.Equal(202, Assert.Throws<MailProtocolException>(() => engine.WaitForChanges(10)).GetErrorCode());
			engine.ApplyConfig("CreateLinkVisibility=2");
			Assert.Equal(202, Assert.Throws<MailProtocolException>(() => engine.CreateLink("/any.txt")).GetErrorCode());
		}
	}
}
