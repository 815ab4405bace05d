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
	}
}
