using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Hadoopdfs
{
	// The Hadoopdfs component's jobs, through its engine (WebHdfsClient) set up as the component's constructor
	// sets it up, against the WebHDFS stand-in (stubs/cloud-apis WebHdfsApi) on 127.0.0.1.
	public class HadoopdfsJobsTests
	{
		private sealed class Owner : IResourceCountEventsV2
		{
			public readonly List<string> Resources = new List<string>();
			public void FireResourceList(string name, string path, int fileType, long modificationTime, long accessTime, long size, string permission, string owner, string group, int replication)
			{
				Resources.Add(name + "|" + path + "|" + fileType + "|" + size + "|" + permission);
			}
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

		// new Hadoopdfs(): the same engine calls as its constructor, then its URL property.
		private static WebHdfsClient NewEngine(Owner owner, CloudApisServer server)
		{
			WebHdfsClient obj = new WebHdfsClient(owner, new object());
			obj.SetText("CloudStorage");
			obj.SetTag("8669");
			obj.SetAuthMechanism(0);
			obj.SetDelegationToken("");
			obj.SetEncryptionAlgorithm(0);
			obj.SetLocalFile("");
			obj.SetOverwrite(false);
			obj.SetSSLProvider(0);
			obj.SetTimeout(60);
			obj.SetBasePath(server.BaseUrl + "webhdfs/v1");
			return obj;
		}

		[Fact]
		public void MakeDirectoryUploadAppendListDownloadMoveSetPermissionDelete()
		{
			using (CloudApisServer server = new CloudApisServer("WebHdfsApi"))
			{
				Owner owner = new Owner();
				WebHdfsClient obj = NewEngine(owner, server);
				string local = Path.Combine(server.DataFolder, "upload.txt");
				File.WriteAllText(local, "hello ");

				Assert.Equal("/backup", obj.MakeDirectories("backup/"));        // MakeDirectory
				obj.SetLocalFile(local);
				Assert.Equal("/backup/a.txt", obj.CreateFile("backup/a.txt"));  // UploadFile from LocalFile
				obj.SetLocalFile("");
				obj.SetPayload(Encoding.ASCII.GetBytes("world"));
				obj.WriteEmpty("/backup/a.txt");                                // AppendFile from ResourceData
				obj.SetPayload(null);

				obj.ListStatus("/backup");                                      // ListResources
				Assert.Equal(new[] { "a.txt|/backup/a.txt|0|11|644" }, owner.Resources);

				obj.OpenFile("/backup/a.txt");                                  // DownloadFile to ResourceData
				Assert.Equal("hello world", Encoding.ASCII.GetString(obj.GetBodyMode()));

				obj.RenameFile("/backup/a.txt", "/backup/b.txt");               // MoveResource
				obj.SetPermission("/backup/b.txt", "600");                      // SetPermission
				owner.Resources.Clear();
				obj.Post("/backup/b.txt");                                      // GetResourceInfo
				Assert.Equal(new[] { "b.txt|/backup/b.txt|0|11|600" }, owner.Resources);

				obj.DeleteFile("/backup");                                      // DeleteResource
				Assert.False(Directory.Exists(Path.Combine(server.DataFolder, "root", "backup")));
			}
		}

		// CalcAuthorization with AuthMechanism amBasic: the requests carry the User and Password as Basic
		// authorization, which a server asking for it accepts (and refuses without).
		[Fact]
		public void CalcAuthorization_WithBasic_SendsTheUsersBasicAuthorization()
		{
			using (CloudApisServer server = new CloudApisServer("WebHdfsApi", folder => File.WriteAllText(Path.Combine(folder, "users.txt"), "backup:s3cret\n")))
			{
				WebHdfsClient obj = NewEngine(new Owner(), server);
				Assert.Throws<MailProtocolException>(() => obj.MakeDirectories("/refused"));

				obj.SetAuthMechanism(2);                                        // AuthMechanism = amBasic
				obj.Delete("backup");                                           // User
				obj.SetPassword2("s3cret");                                     // Password
				obj.ApplyAuthMechanism();                                       // CalcAuthorization
				Assert.Equal("/basic", obj.MakeDirectories("/basic"));
				Assert.True(Directory.Exists(Path.Combine(server.DataFolder, "root", "basic")));
			}
		}

		// Config("TransferredRequest=On") (or Off) is taken; with On the request sent is kept (RawRequest).
		[Fact]
		public void TransferredRequest_OnKeepsTheRequestSent()
		{
			using (CloudApisServer server = new CloudApisServer("WebHdfsApi"))
			{
				WebHdfsClient obj = NewEngine(new Owner(), server);
				obj.ApplyConfig("TransferredRequest=On");
				Assert.Equal("On", obj.ApplyConfig("TransferredRequest"));
				obj.MakeDirectories("/logged");
				Assert.StartsWith("PUT /webhdfs/v1/logged?op=MKDIRS", obj.ApplyConfig("RawRequest"));

				obj.ApplyConfig("TransferredRequest=Off");
				Assert.Equal("Off", obj.ApplyConfig("TransferredRequest"));
				Assert.Equal(602, Assert.Throws<MailProtocolException>(() => obj.ApplyConfig("RawRequest")).GetErrorCode());
			}
		}

		[Fact]
		public void AMissingPath_EndsInTheEnginesError()
		{
			using (CloudApisServer server = new CloudApisServer("WebHdfsApi"))
			{
				WebHdfsClient obj = NewEngine(new Owner(), server);

				MailProtocolException error = Assert.Throws<MailProtocolException>(() => obj.OpenFile("/nowhere/x.txt"));

				Assert.Equal(600, error.GetErrorCode());
				Assert.Equal("Server Error [FileNotFoundException]: File does not exist: /nowhere/x.txt", error.Message);
			}
		}

		// Hadoopdfs's own engine (its field obj): the methods its RTKCheck refuses without a runtime key run on it,
		// while the results are read through the component's Resources and DirSummary.
		private static WebHdfsClient EngineOf(nsoftware.CloudStorage.Hadoopdfs hdfs)
		{
			return (WebHdfsClient)typeof(nsoftware.CloudStorage.Hadoopdfs).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hdfs);
		}

		[Fact]
		public void Component_ReadsItsListingAndDirSummaryThroughItsItems()
		{
			using (CloudApisServer server = new CloudApisServer("WebHdfsApi"))
			{
				nsoftware.CloudStorage.Hadoopdfs hdfs = new nsoftware.CloudStorage.Hadoopdfs();
				hdfs.URL = server.BaseUrl + "webhdfs/v1";
				WebHdfsClient obj = EngineOf(hdfs);
				obj.MakeDirectories("backup/logs");                              // MakeDirectory
				hdfs.ResourceData = "hello world";
				obj.CreateFile("backup/a.txt");                                  // UploadFile from ResourceData

				obj.ListStatus("/backup");                                       // ListResources
				Assert.Equal(2, hdfs.Resources.Count);
				Assert.Equal("a.txt|/backup/a.txt|0|11|644", hdfs.Resources[0].Name + "|" + hdfs.Resources[0].Path + "|" + hdfs.Resources[0].ResourceType + "|" + hdfs.Resources[0].Size + "|" + hdfs.Resources[0].Permission);
				Assert.Equal("logs|1", hdfs.Resources[1].Name + "|" + hdfs.Resources[1].ResourceType);
				obj.GetContentSummary("/backup");                                // GetDirSummary
				Assert.Equal("2|1|11", hdfs.DirSummary.DirectoryCount + "|" + hdfs.DirSummary.FileCount + "|" + hdfs.DirSummary.Length);
			}
		}
	}
}
