using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BackEnd.Tests.CloudStorage.S3;
using BlobStorage;
using nsoftware.CloudStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Cloudfiles
{
	// Cloudfiles' Account made by the caller and its DirList[i] read through its properties, with the AmazonS3
	// provider on the local moto server. The methods behind the runtime-key check run on the component's own engine.
	public class CloudfilesTypesTests : IClassFixture<S3Server>, IDisposable
	{
		readonly nsoftware.CloudStorage.Cloudfiles cloudfiles = new nsoftware.CloudStorage.Cloudfiles();
		readonly CloudFileClient engine;
		readonly string work = Path.Combine(Path.GetTempPath(), "cloudfiles-types-" + Guid.NewGuid().ToString("N"));

		public CloudfilesTypesTests(S3Server server)
		{
			Directory.CreateDirectory(work);
			engine = (CloudFileClient)typeof(nsoftware.CloudStorage.Cloudfiles).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cloudfiles);
			cloudfiles.ServiceProvider = CloudfilesServiceProviders.cspAmazonS3;
			CloudFilesAccount account = new CloudFilesAccount();
			account.AuthUrl = S3Server.AccessKey;                                  // the S3 access key (what CloudFileClient reads from it)
			account.Password = S3Server.SecretKey;
			cloudfiles.Account = account;
			engine.ApplyConfig("URL=" + server.Url);                                // Config("URL=...")
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(server.Port);
			engine.SetProxy(proxy);
		}

		public void Dispose()
		{
			try { Directory.Delete(work, true); } catch (Exception) { }
		}

		[Fact]
		public void AccountIsSentAndDirListIsReadThroughTheProperties()
		{
			Assert.Equal(S3Server.AccessKey, cloudfiles.Account.AuthUrl);
			string bucket = "cf-" + Guid.NewGuid().ToString("N").Substring(0, 12);
			engine.ExecuteDownload(bucket);                                         // MakeDirectory
			string local = Path.Combine(work, "a.txt");
			File.WriteAllText(local, "hello");
			cloudfiles.RemoteFile = "a.txt";
			cloudfiles.RemotePath = "/" + bucket;
			engine.SetLocalFilePath(local);
			engine.ExecuteUploadFile();                                             // Upload
			cloudfiles.RemoteFile = "";
			engine.ExecuteList();                                                   // ListDirectory
			Assert.Equal(new[] { "a.txt|False|5" }, cloudfiles.DirList.Select(e => e.FileName + "|" + e.IsDir + "|" + e.FileSize).ToArray());
			Assert.NotEqual("", cloudfiles.DirList[0].FileTime);
		}
	}
}
