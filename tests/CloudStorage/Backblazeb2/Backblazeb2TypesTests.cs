using System;
using System.Linq;
using System.Reflection;
using System.Text;
using BlobStorage;
using nsoftware.CloudStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Backblazeb2
{
	// Backblazeb2's result types (Account, Buckets[i], Files[i], Metadata[i]) read and added through its properties,
	// against the B2 stand-in. The methods behind the runtime-key check run on the component's own engine.
	public class Backblazeb2TypesTests : IClassFixture<B2StandIn>
	{
		readonly nsoftware.CloudStorage.Backblazeb2 component = new nsoftware.CloudStorage.Backblazeb2();
		readonly StorageClient engine;

		public Backblazeb2TypesTests(B2StandIn standIn)
		{
			engine = (StorageClient)typeof(nsoftware.CloudStorage.Backblazeb2).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(standIn.ProxyPort);
			engine.SetProxySettings(proxy);
			component.ApplicationKeyId = standIn.KeyId;
			component.ApplicationKey = standIn.Key;
			component.OnSSLServerAuthentication += (sender, e) => e.Accept = e.Accept || e.CertEncodedB.SequenceEqual(standIn.Certificate);
		}

		[Fact]
		public void AccountBucketsFilesAndMetadataAreReadThroughTheProperties()
		{
			engine.Authorize2();                                                    // Authorize
			Assert.Equal(component.ApplicationKeyId, component.Account.AccountId);

			string name = "types-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string bucketId = engine.CreateBucket(name, "allPrivate");
			engine.ListBuckets();                                                   // ListBuckets
			B2Bucket bucket = component.Buckets.Single(b => b.Name == name);
			Assert.Equal(bucketId, bucket.Id);
			Assert.Equal("allPrivate", bucket.Kind);

			B2Metadata info = new B2Metadata();
			info.Name = "origin";
			info.Value = "types test";
			component.Metadata.Add(info);
			component.FileData = "hello b2";
			string fileId = engine.UploadFile(bucketId, "dir/a.txt");               // UploadFile
			engine.ListFileNames(bucketId);                                         // ListFiles
			Assert.Equal(1, component.Files.Count);
			Assert.Equal(fileId, component.Files[0].Id);
			Assert.Equal("dir/a.txt", component.Files[0].Name);
			Assert.Equal(bucketId, component.Files[0].BucketId);
			Assert.Equal(8L, component.Files[0].Size);

			engine.GetFileInfo(fileId);                                             // GetFileInfo
			Assert.Equal("origin=types test", string.Join(";", component.Metadata.Select(m => m.Name + "=" + m.Value)));
		}
	}
}
