using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BackEnd.Tests.CloudStorage.Googledrive;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Onedrive
{
	// The Onedrive component's jobs, through its engine (OneDriveClient) set up as the component's constructor sets
	// it up, against the Microsoft Graph stand-in (stubs/cloud-apis GraphDriveApi) on 127.0.0.1.
	public class OnedriveJobsTests : IDisposable
	{
		private sealed class Owner : IDriveListEventsV2
		{
			public readonly List<string> Resources = new List<string>();
			public readonly List<string> Drives = new List<string>();
			public int Fragments;
			public void FireDriveList(string id, string name, string description, int driveType, string ownerId, string ownerName) { Drives.Add(name + "|" + driveType + "|" + ownerName); }
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { Fragments++; }
			public void FireResourceList(string id, string name, string path, string description, int resourceType, string createdTime, string modifiedTime, long size, string eTag, bool deleted) { Resources.Add(path + "|" + resourceType + "|" + size + "|" + deleted); }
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
		private readonly OneDriveClient obj;

		// new Onedrive(): the engine calls of its constructor, then
		// Config("Endpoint=...") and Authorization.
		public OnedriveJobsTests()
		{
			try
			{
				obj = new OneDriveClient(owner, new object());
				obj.SetText("CloudStorage");
				obj.SetTag("8669");
				obj.SetAuthorization("");
				obj.SetEncryptionAlgorithm(0);
				obj.SetLocalFile("");
				obj.SetOverwrite(false);
				obj.SetSSLProvider(0);
				obj.SetTimeout(60);
				obj.ApplyConfig("Endpoint=" + server.BaseUrl);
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
		public void CreatesFolderUploadsListsAndDownloads()
		{
			string folder = obj.CreateFolder("backup");                             // CreateFolder
			string id = Upload(folder, "a.txt", "hello graph");
			obj.SetRemoteId(folder);
			obj.ListChildren();                                                     // ListResources
			Assert.Equal(new[] { "/backup/a.txt|0|11|False" }, owner.Resources);
			Assert.Equal("hello graph", Download(id));
		}

		[Fact]
		public void UploadsByResumableUploadInFragments()
		{
			obj.SetDeferRequest(true);                                              // UseResumableUpload
			obj.ApplyConfig("FragmentSize=4");
			string id = Upload("", "big.txt", "0123456789");
			Assert.Equal(3, owner.Fragments);
			obj.SetDeferRequest(false);
			Assert.Equal("0123456789", Download(id));
		}

		[Fact]
		public void DownloadKeepsTheOtherHeaders()
		{
			string id = Upload("", "a.txt", "kept");
			obj.SetOtherHeaders("X-Backup: 1\r\n");
			Assert.Equal("kept", Download(id));
			Assert.Equal("X-Backup: 1\r\n", obj.GetOtherHeaders());
		}

		[Fact]
		public void CopiesAndMovesResource()
		{
			string folder = obj.CreateFolder("dest");
			string id = Upload("", "a.txt", "copy me");
			obj.SetRemoteId(id);
			obj.SetCookie(folder, "b.txt");                                         // CopyResource
			obj.CheckCopyStatus();                                                  // PollCopyStatus
			Assert.Equal("completed", obj.CopyStatus());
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
			string id = Upload("", "a.txt", "x");
			obj.SetRemoteId(id);
			obj.ListItems();                                                        // GetResourceInfo
			DriveItem item = (DriveItem) obj.Resources()[0];
			item.SetName("renamed.txt");
			item.SetDescription("the description");
			obj.UpdateItem();                                                       // UpdateResource
			owner.Resources.Clear();
			obj.ListItems();
			Assert.Equal(new[] { "/renamed.txt|0|1|False" }, owner.Resources);
			Assert.Equal("the description", ((DriveItem) obj.Resources()[0]).GetDescription());
		}

		[Fact]
		public void DeletesResourceThenItEndsInEngineError()
		{
			string id = Upload("", "a.txt", "x");
			obj.SetRemoteId(id);
			obj.DeleteItem();                                                       // DeleteResource
			MailProtocolException e = Assert.Throws<MailProtocolException>(() => obj.ListItems());
			Assert.Equal(600, MailProtocolException.ErrorCodeOf(e));
			Assert.StartsWith("Server Error [itemNotFound]: ", e.Message);
		}

		[Fact]
		public void CreatesSharingLink()
		{
			string id = Upload("", "a.txt", "x");
			obj.SetRemoteId(id);
			string url = obj.CreateSharingLink(true);                               // CreateLink
			Assert.StartsWith(server.BaseUrl, url);
			Assert.EndsWith("/view/anonymous", url);
		}

		[Fact]
		public void ReadsDrive()
		{
			obj.GetDrive();                                                         // GetDriveInfo
			Assert.Equal(new[] { "OneDrive|0|Stand-in Tester" }, owner.Drives);
		}

		[Fact]
		public void ListsChangesAfterUpload()
		{
			Upload("", "old.txt", "x");
			obj.ResetDeltaToken();                                                  // GetCurrentChangeMarker
			Assert.NotEqual("", obj.DeltaLink());
			owner.Resources.Clear();
			Upload("", "new.txt", "y");
			obj.ReadDelta();                                                        // ListChanges
			Assert.Equal(new[] { "/new.txt|0|1|False" }, owner.Resources);
		}

		[Fact]
		public void RejectedTokenEndsInAuthorizationError()
		{
			obj.SetAuthorization("Bearer wrong");
			MailProtocolException e = Assert.Throws<MailProtocolException>(() => obj.GetDrive());
			Assert.Equal(603, MailProtocolException.ErrorCodeOf(e));
		}

		// The next page (ResourceMarker) adds to the Resources of the page before.
		[Fact]
		public void ListsChildrenPageByPage()
		{
			Upload("", "a.txt", "1");
			Upload("", "b.txt", "2");
			Upload("", "c.txt", "3");
			obj.SetMaxResults(2);
			obj.SetRemoteId("root");
			obj.ListChildren();
			Assert.NotEqual("", obj.ChildrenUrl());                                // ResourceMarker
			obj.ListChildren();
			Assert.Equal("", obj.ChildrenUrl());
			Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, obj.Resources().Cast<DriveItem>().Select(x => x.GetName()));
		}
	}
}
