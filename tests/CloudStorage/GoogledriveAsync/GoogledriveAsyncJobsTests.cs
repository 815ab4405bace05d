using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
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
			public readonly List<string> Fragments = new List<string>();
			public int InterruptAt;
			public Action OnTransfer;
			public Action OnHeader;
			public void FireChangeList(string changeId, string resourceId, bool removed, string time, int changeType) { }
			public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) { Fragments.Add(fragmentNumber + "/" + fragmentCount); interrupt[0] = fragmentNumber == InterruptAt; }
			public void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowDiscovery) { }
			public void FireResourceList(string id, string name, string parentIds, string mimeType, int resourceType, string createdTime, string modifiedTime, string checksum, long size, bool starred) { Resources.Add(id + "|" + name + "|" + resourceType); }
			public void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int restrictions, int capabilities) { }
			public void FireEndTransfer(int direction) { }
			public void FireError(int errorCode, string description) { }
			public void FireHeader(string field, string value) { if (OnHeader != null) OnHeader(); }
			public void FireLog(int logLevel, string message, string logType) { }
			public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
			public void FireStartTransfer(int direction) { }
			public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { if (OnTransfer != null) OnTransfer(); }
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
				obj.ConfigureAsync("URL=" + server.BaseUrl).GetAwaiter().GetResult();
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
		public void DownloadFromTheStart_KeepsTheOtherHeaders()
		{
			obj.SetFileBytes(Encoding.UTF8.GetBytes("headers"));
			string id = obj.CopyFileAsync("h.txt", "text/plain").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			obj.cD("X-Caller: kept\r\n");                                                  // OtherHeaders
			obj.DownloadResource(id, "").GetAwaiter().GetResult();
			Assert.Equal("headers", Encoding.UTF8.GetString(obj.GetFileBytes()));
			Assert.Equal("X-Caller: kept\r\n", obj.CloseAsync());
		}

		[Fact]
		public void RequestWithAWrongToken_FailsWithTheServersMessage()
		{
			obj.SetAccessToken("Bearer wrong");
			MailException e = Assert.Throws<MailException>(() => obj.ListResources().GetAwaiter().GetResult());
			Assert.Equal(603, e.GetCode());
			Assert.Contains("Invalid Credentials", e.GetMessage());
		}
		// the server's copy of a file: its metadata (JSON) or its content
		private string ServerFile(string id, bool content)
		{
			using (WebClient web = new WebClient())
			{
				web.Headers["Authorization"] = "Bearer " + server.Token;
				return Encoding.UTF8.GetString(web.DownloadData(server.BaseUrl + "drive/v3/files/" + id + (content ? "?alt=media" : "")));
			}
		}

		// a download that the server refuses gives its error and leaves LocalFile and the caller's stream alone: a resumed
		// download past the file's end (416), a missing file
		[Fact]
		public void RefusedDownload_GivesTheServersError_AndLeavesTheTargetAlone()
		{
			obj.SetFileBytes(Encoding.UTF8.GetBytes("x"));
			string id = obj.CopyFileAsync("x.txt", "text/plain").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			string path = Path.Combine(server.DataFolder, "x.part");
			File.WriteAllText(path, "kept");
			obj.SetLocalFilePath(path);
			obj.SetStartByte(4);
			MailException e = Assert.Throws<MailException>(() => obj.DownloadResource(id, "").GetAwaiter().GetResult());
			Assert.Equal("600 Requested range not satisfiable", e.GetCode() + " " + e.GetMessage());
			Assert.Equal("kept", File.ReadAllText(path));

			obj.SetStartByte(0);
			MemoryStream target = new MemoryStream();
			obj.SetFileStreamAsync(new StreamAdapter(target)).GetAwaiter().GetResult();
			e = Assert.Throws<MailException>(() => obj.DownloadResource("missing-id", "").GetAwaiter().GetResult());
			Assert.Equal("600 File not found: missing-id.", e.GetCode() + " " + e.GetMessage());
			Assert.Empty(target.ToArray());
		}

		// SetUploadStream / SetDownloadStream: the component hands the caller's streams on wrapped in a StreamAdapter
		[Fact]
		public void UploadsFromAndDownloadsToCallersStreams()
		{
			obj.SetUploadStreamAsync(new StreamAdapter(new MemoryStream(Encoding.UTF8.GetBytes("from a stream")))).GetAwaiter().GetResult();
			string id = obj.CopyFileAsync("s.txt", "text/plain").GetAwaiter().GetResult();
			obj.SetUploadStreamAsync(null).GetAwaiter().GetResult();
			Assert.Equal("from a stream", ServerFile(id, true));

			MemoryStream target = new MemoryStream();
			obj.SetFileStreamAsync(new StreamAdapter(target)).GetAwaiter().GetResult();
			obj.DownloadResource(id, "").GetAwaiter().GetResult();
			Assert.Equal("from a stream", Encoding.UTF8.GetString(target.ToArray()));
		}

		// UseResumableUpload: FragmentComplete after each fragment; an interrupt there stops the upload (606)
		[Fact]
		public void ResumableUpload_FiresFragmentComplete_AndCanBeInterrupted()
		{
			obj.SetTransferActive(true);
			obj.ConfigureAsync("FragmentSize=4").GetAwaiter().GetResult();
			obj.SetFileBytes(Encoding.UTF8.GetBytes("0123456789"));
			obj.CopyFileAsync("f.txt", "text/plain").GetAwaiter().GetResult();
			Assert.Equal(new[] { "1/3", "2/3", "3/3" }, owner.Fragments.ToArray());

			owner.Fragments.Clear();
			owner.InterruptAt = 2;
			MailException e = Assert.Throws<MailException>(() => obj.CopyFileAsync("g.txt", "text/plain").GetAwaiter().GetResult());
			Assert.Equal(606, e.GetCode());
			Assert.Equal(new[] { "1/3", "2/3" }, owner.Fragments.ToArray());
		}

		// DocsExportFormat, and a Google document exported to LocalFile with the format's extension appended
		[Fact]
		public void ExportsADocumentToLocalFileInTheConfiguredFormat()
		{
			obj.SetFileBytes(Encoding.UTF8.GetBytes("the report"));
			string id = obj.CopyFileAsync("areport", "application/vnd.google-apps.document").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			string folder = Path.Combine(server.DataFolder, "out");
			Directory.CreateDirectory(folder);

			obj.ConfigureAsync("DocsExportFormat=txt").GetAwaiter().GetResult();
			Assert.Equal("txt", obj.ConfigureAsync("DocsExportFormat").GetAwaiter().GetResult());
			obj.SetLocalFilePath(Path.Combine(folder, "areport"));
			obj.DownloadResource(id, "").GetAwaiter().GetResult();
			Assert.Equal(new[] { "areport.txt" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
			Assert.Equal("the report", File.ReadAllText(Path.Combine(folder, "areport.txt")));
		}

		// UpdateResource sends the resource's copyRequiresWriterPermission as the server has it
		[Fact]
		public void UpdateResource_KeepsCopyRequiresWriterPermission()
		{
			obj.SetFileBytes(Encoding.UTF8.GetBytes("x"));
			string id = obj.CopyFileAsync("c.txt", "text/plain").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			obj.ListResources().GetAwaiter().GetResult();
			Assert.False(((ShareInfo)obj.GetPermissionEntries()[0]).IsPublic());
			obj.UpdateResource(id).GetAwaiter().GetResult();
			Assert.Contains("\"copyRequiresWriterPermission\":false", ServerFile(id, false));
		}

		// EncryptionPassword: ResourceData is sent encrypted and comes back decrypted
		[Fact]
		public void EncryptedUpload_IsStoredEncryptedAndDownloadsDecrypted()
		{
			obj.SetThreadUiCulture("secret");
			obj.SetFileBytes(Encoding.UTF8.GetBytes("plain text"));
			string id = obj.CopyFileAsync("e.txt", "text/plain").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			Assert.NotEqual("plain text", ServerFile(id, true));
			obj.DownloadResource(id, "").GetAwaiter().GetResult();
			Assert.Equal("plain text", Encoding.UTF8.GetString(obj.GetFileBytes()));
		}

		// Reset: the settings, the listed resources and the URL back to those of a new component
		[Fact]
		public void Reset_RestoresTheDefaults()
		{
			obj.ConfigureAsync("MaxResults=5").GetAwaiter().GetResult();
			obj.CreateFolder("r", "").GetAwaiter().GetResult();
			obj.ListResources().GetAwaiter().GetResult();
			Assert.NotEmpty(obj.GetPermissionEntries());
			obj.RunSessionAsync().GetAwaiter().GetResult();
			Assert.Equal("-1", obj.ConfigureAsync("MaxResults").GetAwaiter().GetResult());
			Assert.Empty(obj.GetPermissionEntries());
			Assert.Equal("https://www.googleapis.com", obj.ConfigureAsync("URL").GetAwaiter().GetResult());
		}

		private static byte[] Pattern(int length)
		{
			byte[] data = new byte[length];
			for (int i = 0; i < length; i++) data[i] = (byte)(i % 251 + 1);
			return data;
		}

		// a 1 MB file downloads whole, into ResourceData and into LocalFile
		[Fact]
		public void DownloadsALargeFileWhole()
		{
			byte[] data = Pattern(1000000);
			obj.SetFileBytes(data);
			string id = obj.CopyFileAsync("big.bin", "application/octet-stream").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			obj.DownloadResource(id, "").GetAwaiter().GetResult();
			Assert.Equal(data, obj.GetFileBytes());

			string path = Path.Combine(server.DataFolder, "big.out");
			obj.SetLocalFilePath(path);
			obj.DownloadResource(id, "").GetAwaiter().GetResult();
			Assert.Equal(data, File.ReadAllBytes(path));
		}

		// StartByte: a download resumed from the end of the part already in LocalFile appends the rest to it
		[Fact]
		public void ResumedDownload_KeepsThePartAlreadyInLocalFile()
		{
			byte[] data = Pattern(3000);
			obj.SetFileBytes(data);
			string id = obj.CopyFileAsync("r.bin", "application/octet-stream").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			string path = Path.Combine(server.DataFolder, "r.part");
			byte[] part = new byte[1000];
			Array.Copy(data, part, 1000);
			File.WriteAllBytes(path, part);

			obj.SetLocalFilePath(path);
			obj.SetStartByte(1000);
			obj.DownloadResource(id, "").GetAwaiter().GetResult();
			Assert.Equal(data, File.ReadAllBytes(path));
		}

		// Interrupt during a download: 301, and the next request is answered on a clean connection
		[Fact]
		public void InterruptedDownload_LeavesTheNextRequestWorking()
		{
			obj.SetFileBytes(Pattern(1000000));
			string id = obj.CopyFileAsync("i.bin", "application/octet-stream").GetAwaiter().GetResult();
			obj.SetFileBytes(new byte[0]);
			owner.OnTransfer = () => obj.InterruptSessionAsync().GetAwaiter().GetResult();
			MailException e = Assert.Throws<MailException>(() => obj.DownloadResource(id, "").GetAwaiter().GetResult());
			Assert.Equal(301, e.GetCode());
			owner.OnTransfer = null;

			obj.ListResources().GetAwaiter().GetResult();
			Assert.Contains(id + "|i.bin|0", owner.Resources);
			owner.OnHeader = () => obj.InterruptSessionAsync().GetAwaiter().GetResult();
			e = Assert.Throws<MailException>(() => obj.DownloadResource(id, "").GetAwaiter().GetResult());
			Assert.Equal(301, e.GetCode());
			owner.OnHeader = null;
			owner.Resources.Clear();
			obj.ListResources().GetAwaiter().GetResult();
			Assert.Contains(id + "|i.bin|0", owner.Resources);
		}
	}
}
