using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BackEnd.Tests.CloudStorage.Googledrive;
using BackEnd.Tests.CloudStorage.Hadoopdfs;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Sharepoint
{
	// The Sharepoint component's jobs, through its engine (CoreClient) set up as the component's constructor sets it
	// up, against the Microsoft Graph stand-in (stubs/cloud-apis GraphDriveApi) on 127.0.0.1.
	public class SharepointJobsTests : IDisposable
	{
		private sealed class Owner : ISiteListEventsV2
		{
			public readonly List<string> Resources = new List<string>();
			public readonly List<string> Libraries = new List<string>();
			public readonly List<string> Sites = new List<string>();
			public int Fragments;
			public void FireDocumentLibraryList(string id, string name, string description, string ownerId, string ownerName) { Libraries.Add(name + "|" + ownerName); }
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { Fragments++; }
			public void FireResourceList(string id, string name, string path, int resourceType, string createdTime, string modifiedTime, long size, string eTag, bool deleted) { Resources.Add(path + "|" + resourceType + "|" + size + "|" + deleted); }
			public void FireSiteList(string id, string name, string url) { Sites.Add(name + "|" + url); }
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

		private readonly DriveApisServer server = new DriveApisServer("GraphDriveApi");
		private readonly Owner owner = new Owner();
		private readonly CoreClient obj;

		// new Sharepoint(): the engine calls of its constructor, then Config("URL=...") and Authorization; the
		// jobs on items work in the root site's first document library.
		public SharepointJobsTests()
		{
			try
			{
				obj = new CoreClient(owner, new object());
				obj.SetText("CloudStorage");
				((ProviderBase) obj).SetTag("8669");
				obj.SetAuthorization("");
				obj.SetEncryptionAlgorithm(0);
				obj.SetLocalFile("");
				obj.SetOverwrite(false);
				obj.SetSiteId("");
				obj.SetSSLProvider(0);
				obj.SetTimeout(60);
				obj.ApplyConfig("URL=" + server.BaseUrl);
				obj.SetAuthorization("Bearer " + server.Token);
			}
			catch (Exception)
			{
				server.Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			server.Dispose();
		}

		private void SelectLibrary()
		{
			obj.CreateLinkScope();                                                  // ListDocumentLibraries
			obj.SetDocumentLibrary(((BlobStorage.DriveInfo) obj.GetDocumentLibraries()[0]).GetId());   // DocumentLibrary
			owner.Resources.Clear();
		}

		private string Upload(string folderId, string name, string text)
		{
			obj.SetRemoteId(folderId);
			obj.SetUploadBytes(Encoding.UTF8.GetBytes(text));
			string id = obj.UploadFile(name);                                       // UploadFile
			obj.SetUploadBytes(null);
			return id;
		}

		private string Download(string id)
		{
			obj.SetRemoteId(id);
			obj.Download();                                                         // DownloadFile to ResourceData
			return Encoding.UTF8.GetString(obj.GetUploadBytes());
		}

		[Fact]
		public void ListsSitesAndASitesDocumentLibraries()
		{
			obj.ClientId();                                                         // ListSites
			Assert.Equal(new[] { "Communication site|https://example.sharepoint.test", "Team|https://example.sharepoint.test/sites/team" }, owner.Sites);
			string team = ((NativeSharePointSite) obj.GetSites()[1]).GetId();
			obj.SetSiteId(team);                                                    // SiteId
			obj.CreateLinkScope();                                                  // ListDocumentLibraries
			Assert.Equal(new[] { "Documents|Team owners" }, owner.Libraries);
			owner.Sites.Clear();
			obj.SetSiteId("root");
			obj.ClientId();
			Assert.Equal(new[] { "Team|https://example.sharepoint.test/sites/team" }, owner.Sites);
		}

		// Reset leaves no listed sites.
		[Fact]
		public void ResetClearsTheListedSites()
		{
			obj.ClientId();                                                         // ListSites
			Assert.Equal(2, obj.GetSites().Count);
			obj.Reset();                                                            // Reset
			Assert.Empty(obj.GetSites());
		}

		// CalcAuthorization gets the OAuth token (here by client credentials from the OAuth stand-in), which the
		// requests then carry (the Graph stand-in knows only its own token, so it refuses this one).
		[Fact]
		public void CalcAuthorizationGetsTheOAuthTokenTheRequestsCarry()
		{
			using (CloudApisServer oauth = new CloudApisServer("OAuthApi", folder => System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "clients.txt"), "sp-app sp-secret\n")))
			{
				obj.GetAuthState().SetDeviceName("sp-app");                         // OAuth.ClientId
				obj.GetAuthState().SetSessionKey("sp-secret");                      // OAuth.ClientSecret
				obj.GetAuthState().SetReadTimeout(3);                               // OAuth.GrantType = client credentials
				obj.GetAuthState().SetLocale(oauth.BaseUrl + "token");              // OAuth.ServerTokenURL
				obj.ApplyConfig("TransferredRequest=On");
				obj.RefreshAccessToken();                                           // CalcAuthorization
				string token = obj.GetAuthState().GetServerAddress();
				Assert.NotEqual("", token);

				Assert.Throws<MailProtocolException>(() => obj.ClientId());        // ListSites
				Assert.Contains("\r\nAuthorization: Bearer " + token + "\r\n", obj.ApplyConfig("RawRequest"));
			}
		}

		[Fact]
		public void CreatesFolderUploadsListsAndDownloads()
		{
			SelectLibrary();
			string folder = obj.CreateFolder("backup");                             // CreateFolder
			string id = Upload(folder, "a.txt", "hello site");
			obj.SetRemoteId(folder);
			obj.ListChildren();                                                     // ListResources
			Assert.Equal(new[] { "/backup/a.txt|0|10|False" }, owner.Resources);
			Assert.Equal("hello site", Download(id));
		}

		[Fact]
		public void UploadsByResumableUploadInFragments()
		{
			SelectLibrary();
			obj.SetDeferRequest(true);                                              // UseResumableUpload
			obj.ApplyConfig("FragmentSize=4");
			string id = Upload("", "big.txt", "0123456789");
			Assert.Equal(3, owner.Fragments);
			obj.SetDeferRequest(false);
			Assert.Equal("0123456789", Download(id));
		}

		[Fact]
		public void CopiesAndMovesResource()
		{
			SelectLibrary();
			string folder = obj.CreateFolder("dest");
			string id = Upload("", "a.txt", "copy me");
			obj.SetRemoteId(id);
			obj.SetCookie(folder, "b.txt");                                         // CopyResource
			obj.CheckCopyStatus();                                                  // PollCopyStatus
			Assert.Equal("copy me", Download(obj.ResourceId()));
			obj.SetRemoteId(id);
			obj.MoveItem(folder);                                                   // MoveResource
			obj.SetRemoteId(folder);
			obj.ListChildren();
			Assert.Equal(new[] { "/dest/a.txt|0|7|False", "/dest/b.txt|0|7|False" }, owner.Resources);
		}

		[Fact]
		public void UpdatesResource()
		{
			SelectLibrary();
			string id = Upload("", "a.txt", "x");
			obj.SetRemoteId(id);
			obj.ListItems();                                                        // GetResourceInfo
			((DriveItem) obj.Resources()[0]).SetName("renamed.txt");
			obj.UpdateItem();                                                       // UpdateResource
			owner.Resources.Clear();
			obj.ListItems();
			Assert.Equal(new[] { "/renamed.txt|0|1|False" }, owner.Resources);
		}

		[Fact]
		public void DeletesResourceThenItEndsInEngineError()
		{
			SelectLibrary();
			string id = Upload("", "a.txt", "x");
			obj.SetRemoteId(id);
			obj.DeleteItem();                                                       // DeleteResource
			MailProtocolException e = Assert.Throws<MailProtocolException>(() => obj.Download());
			Assert.Equal(600, MailProtocolException.ErrorCodeOf(e));
			Assert.StartsWith("Server Error [itemNotFound]: ", e.Message);
		}

		[Fact]
		public void CreatesSharingLink()
		{
			SelectLibrary();
			obj.SetRemoteId(Upload("", "a.txt", "x"));
			obj.ApplyConfig("CreateLinkScope=organization");
			Assert.EndsWith("/edit/organization", obj.CreateSharingLink(false));   // CreateLink
		}

		[Fact]
		public void ReadsDocumentLibrary()
		{
			SelectLibrary();
			owner.Libraries.Clear();
			obj.GetDocumentLibraryInfo();                                           // GetDocumentLibraryInfo
			Assert.Equal(new[] { "Documents|Site owners" }, owner.Libraries);
		}

		[Fact]
		public void ListsChangesAfterUpload()
		{
			SelectLibrary();
			obj.ResetDeltaToken();                                                  // GetCurrentChangeMarker
			Upload("", "new.txt", "y");
			owner.Resources.Clear();
			obj.ReadDelta();                                                        // ListChanges
			Assert.Equal(new[] { "/new.txt|0|1|False" }, owner.Resources);
		}
	}
}
