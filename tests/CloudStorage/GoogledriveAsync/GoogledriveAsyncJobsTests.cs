using System;
using System.Collections.Generic;
using BlobStorage;
using BackEnd.Tests.CloudStorage.Googledrive;
using Xunit;

namespace BackEnd.Tests.CloudStorage.GoogledriveAsync
{
	// The async Googledrive component's jobs, through its engine (DriveFileService on the async chain) set up as the
	// component's constructor sets it up (the component itself stops at the licence check, as the sync one does), against the Google Drive stand-in (stubs/cloud-apis GoogleDriveApi) on 127.0.0.1.
	public class GoogledriveAsyncJobsTests : IDisposable
	{
		private sealed class Owner : IResourceListEvents
		{
			public readonly List<string> Resources = new List<string>();
			public void FireChangeList(string changeId, string resourceId, bool removed, string time, int changeType) { }
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { }
			public void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowDiscovery) { }
			public void FireResourceList(string id, string name, string parentIds, string mimeType, int resourceType, string createdTime, string modifiedTime, string checksum, long size, bool starred) { Resources.Add(id + "|" + name + "|" + resourceType); }
			public void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int restrictions, int capabilities) { }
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
		private readonly DriveFileService obj;

		// new Googledrive(): the engine calls of its constructor, then Config("URL=...") and Authorization.
		public GoogledriveAsyncJobsTests()
		{
			try
			{
				obj = new DriveFileService(owner, new object());
				obj.SetAccessToken("");
				obj.SetRetryCount(0);
				obj.SetLocalFilePath("");
				obj.SetOverwrite(false);
				obj.SetSslProvider(0);
				obj.SetTimeout(60);
				obj.h("URL=" + server.BaseUrl).GetAwaiter().GetResult();
				obj.SetAccessToken("Bearer " + server.Token);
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

		[Fact]
		public void CreatesFolderAndListsResources()
		{
			string folder = obj.CreateFolder("backup", "").GetAwaiter().GetResult();   // CreateFolder
			Assert.False(string.IsNullOrEmpty(folder));
			obj.ListResources().GetAwaiter().GetResult();                 // ListResources
			Assert.Contains(folder + "|backup|1", owner.Resources);
			Assert.Single(obj.GetPermissionEntries());                                   // Resources
			Assert.Equal("backup", ((ShareInfo)obj.GetPermissionEntries()[0]).GetSubject());
		}

		[Fact]
		public void UploadsAndDownloadsFile()
		{
			obj.SetFileBytes(System.Text.Encoding.UTF8.GetBytes("hello drive"));              // ResourceData
			string id = obj.CopyFileAsync("a.txt", "text/plain").GetAwaiter().GetResult();  // UploadFile
			obj.SetFileBytes(new byte[0]);
			obj.ListResources().GetAwaiter().GetResult();
			Assert.Contains(id + "|a.txt|0", owner.Resources);
			obj.DownloadResource(id, "").GetAwaiter().GetResult();                         // DownloadFile
			Assert.Equal("hello drive", System.Text.Encoding.UTF8.GetString(obj.GetFileBytes()));
		}

		[Fact]
		public void RequestWithAWrongToken_FailsWithTheServersMessage()
		{
			obj.SetAccessToken("Bearer wrong");
			MailException e = Assert.Throws<MailException>(() => obj.ListResources().GetAwaiter().GetResult());
			Assert.Equal(603, e.GetCode());
			Assert.Contains("Invalid Credentials", e.GetMessage());
		}
	}
}
