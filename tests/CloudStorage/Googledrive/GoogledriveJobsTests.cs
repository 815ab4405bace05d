using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Googledrive
{
	// The Googledrive component's jobs, through its engine (DriveClient) set up as the component's constructor sets
	// it up, against the Google Drive stand-in (stubs/cloud-apis GoogleDriveApi) on 127.0.0.1.
	public class GoogledriveJobsTests : IDisposable
	{
		private sealed class Owner : IChangeListEvents
		{
			public readonly List<string> Resources = new List<string>();
			public readonly List<string> Changes = new List<string>();
			public readonly List<string> Permissions = new List<string>();
			public readonly List<string> SharedDrives = new List<string>();
			public int Fragments;
			public void FireChangeList(string resourceId, string sharedDriveId, bool removed, string time, int changeType) { Changes.Add(resourceId + "|" + removed + "|" + changeType); }
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { Fragments++; }
			public void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowFileDiscovery) { Permissions.Add(role + "|" + permissionType + "|" + email); }
			public void FireResourceList(string id, string name, string extension, string description, int resourceType, string sharedDriveId, string createdTime, string modifiedTime, long size, bool trashed) { Resources.Add(name + "|" + resourceType + "|" + size + "|" + trashed); }
			public void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions) { SharedDrives.Add(id + "|" + name + "|" + hidden); }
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

		private readonly DriveApisServer server = new DriveApisServer("GoogleDriveApi");
		private readonly Owner owner = new Owner();
		private readonly DriveClient obj;

		// new Googledrive(): the engine calls of its constructor, then Config("URL=...") and Authorization.
		public GoogledriveJobsTests()
		{
			try
			{
				obj = new DriveClient(owner, new object());
				((ProviderBase) obj).SetText("CloudStorage");
				obj.SetTag("8669");
				obj.SetAuthorization("");
				obj.SetEncryptionAlgorithm(0);
				obj.SetLocalFile("");
				obj.SetOverwrite(false);
				((ISslCertificateSettings) obj).SetSSLProvider(0);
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

		private string Upload(string name, string text)
		{
			obj.SetUploadContent(Encoding.UTF8.GetBytes(text));
			string id = obj.HasPathWithSuffix(name, "text/plain");                    // UploadFile
			obj.SetUploadContent(null);
			return id;
		}

		private string Download(string id)
		{
			obj.DownloadFile(id, "");                                               // DownloadFile to ResourceData
			return Encoding.UTF8.GetString(obj.GetUploadContent());
		}

		[Fact]
		public void CreatesFolderUploadsListsAndDownloads()
		{
			string folder = obj.WriteString("backup", "");                          // CreateFolder
			string id = Upload("a.txt", "hello drive");
			obj.MoveFile(id, folder);                                               // MoveResource
			owner.Resources.Clear();
			obj.ListByParents(folder);                                              // ListChildren
			Assert.Equal(new[] { "a.txt|0|11|False" }, owner.Resources);
			owner.Resources.Clear();
			obj.ListFiles();                                                        // ListResources
			Assert.Equal(new[] { "a.txt|0|11|False", "backup|1|0|False" }, owner.Resources);
			Assert.Equal("hello drive", Download(id));
		}

		[Fact]
		public void UploadsByResumableUploadInFragments()
		{
			obj.SetDeferRequest(true);                                              // UseResumableUpload
			obj.ApplyConfig("FragmentSize=4");
			string id = Upload("big.txt", "0123456789");
			Assert.Equal(3, owner.Fragments);
			obj.SetDeferRequest(false);
			Assert.Equal("0123456789", Download(id));
		}

		[Fact]
		public void CopiesAndUpdatesResource()
		{
			string id = Upload("a.txt", "first");
			string copy = obj.CopyFile(id, "copy.txt", "");                         // CopyResource
			Assert.Equal("first", Download(copy));

			obj.BuildRequestBytes(id);                                              // GetResourceInfo
			((DriveFile) obj.GetResourceList()[0]).SetName("renamed.txt");
			obj.SetUploadContent(Encoding.UTF8.GetBytes("second"));
			obj.ResumeUpload(id);                                                   // UpdateResource
			obj.SetUploadContent(null);
			owner.Resources.Clear();
			obj.BuildRequestBytes(id);
			Assert.Equal(new[] { "renamed.txt|0|6|False" }, owner.Resources);
			Assert.Equal("second", Download(id));
			Assert.Equal("first", Download(copy));
		}

		[Fact]
		public void TrashesRestoresAndDeletesResource()
		{
			string id = Upload("a.txt", "x");
			obj.ParseStatusDescription(id);                                         // TrashResource
			obj.BuildRequestBytes(id);
			Assert.True(((DriveFile) obj.GetResourceList()[0]).IsTrashed());
			obj.ParseStatusCode(id);                                                // RestoreResource
			obj.BuildRequestBytes(id);
			Assert.False(((DriveFile) obj.GetResourceList()[0]).IsTrashed());
			obj.BuildRequestHeaders(id);                                            // DeleteResource
			owner.Resources.Clear();
			obj.ListFiles();
			Assert.Empty(owner.Resources);
		}

		[Fact]
		public void CreatesPermissionOnResource()
		{
			string id = Upload("a.txt", "x");
			PermissionItem permission = new PermissionItem();                       // Permissions collection item, added
			permission.SetAction(1);
			permission.SetRole(2);
			permission.SetPermissionType(0);
			permission.SetEmail("friend@example.test");
			obj.GetPermissionItems().Add(permission);
			obj.CreatePermissions(id);                                              // UpdatePermissions
			obj.ListPermissions(id);                                                // ListPermissions
			Assert.Equal(new[] { "2|0|friend@example.test" }, owner.Permissions);
			Assert.Equal(permission.GetId(), ((PermissionItem) obj.GetPermissionItems()[0]).GetId());
		}

		[Fact]
		public void ReadsAccount()
		{
			Upload("a.txt", "12345");
			obj.FetchAbout();                                                       // GetAccountInfo
			nsoftware.CloudStorage.GDriveAccount account = new nsoftware.CloudStorage.GDriveAccount(obj.GetAboutInfo());   // Account
			Assert.Equal("tester@example.test", account.Email);
			Assert.Equal(5L, account.StorageQuotaUsage);
		}

		[Fact]
		public void ListsChangesAfterUpload()
		{
			obj.FetchStartPageToken();                                              // GetCurrentChangeMarker
			string id = Upload("a.txt", "x");
			obj.ListChanges();                                                      // ListChanges
			Assert.Contains(id + "|False|0", owner.Changes);
			owner.Changes.Clear();
			obj.ListChanges();
			Assert.Empty(owner.Changes);
		}

		[Fact]
		public void CreatesSharedDriveAndAddsMember()
		{
			string drive = obj.CreateSharedDrive("Team", Guid.NewGuid().ToString());   // CreateSharedDrive
			string member = obj.CreateSharedDrivePermission(drive, 2, 0, "member@example.test");   // AddSharedDriveMember
			Assert.NotEqual("", member);
			obj.ListSharedDrives();                                                 // ListSharedDrives
			Assert.Equal(new[] { drive + "|Team|False" }, owner.SharedDrives);
			obj.ListPermissions(drive);
			Assert.Contains("2|0|member@example.test", owner.Permissions);
		}

		// DrawingsExportFormat=svg: a Google drawing is exported (mimeType image/svg+xml) to LocalFile with ".svg" appended
		[Fact]
		public void ExportsADrawingToLocalFileAsSvg()
		{
			obj.SetUploadContent(Encoding.UTF8.GetBytes("<svg/>"));
			string id = obj.HasPathWithSuffix("picture", "application/vnd.google-apps.drawing");
			obj.SetUploadContent(null);
			string folder = Path.Combine(server.DataFolder, "out");
			Directory.CreateDirectory(folder);
			obj.ApplyConfig("DrawingsExportFormat=svg");
			obj.SetLocalFile(Path.Combine(folder, "picture"));
			obj.DownloadFile(id, "");
			Assert.Equal(new[] { "picture.svg" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
			Assert.Equal("<svg/>", File.ReadAllText(Path.Combine(folder, "picture.svg")));
		}

		[Fact]
		public void MissingResourceEndsInEngineError()
		{
			MailProtocolException e = Assert.Throws<MailProtocolException>(() => obj.BuildRequestBytes("nosuchid"));
			Assert.Equal(600, MailProtocolException.ErrorCodeOf(e));
			Assert.Contains("File not found: nosuchid.", e.Message);
		}

		[Fact]
		public void RejectedTokenEndsInAuthorizationError()
		{
			obj.SetAuthorization("Bearer wrong");
			MailProtocolException e = Assert.Throws<MailProtocolException>(() => obj.ListFiles());
			Assert.Equal(603, MailProtocolException.ErrorCodeOf(e));
		}

		[Fact]
		public void ListsFoldersOnlyPageByPage()
		{
			obj.WriteString("f1", "");
			obj.WriteString("f2", "");
			Upload("a.txt", "x");
			obj.SetListResourcesMode(2);                                            // ListResourcesMode: folders only
			obj.SetMaxResults(1);
			obj.ListFiles();
			Assert.NotEqual("", obj.GetFilesPageToken());                          // ResourceMarker
			obj.ListFiles();
			Assert.Equal("", obj.GetFilesPageToken());
			Assert.Equal(new[] { "f1|1|0|False", "f2|1|0|False" }, owner.Resources);
		}
	}
}
