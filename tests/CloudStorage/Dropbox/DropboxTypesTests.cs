using System;
using System.Linq;
using System.Reflection;
using System.Text;
using BlobStorage;
using nsoftware.CloudStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Dropbox
{
	// The Dropbox component's result types (Account, Resources[i], SharedLinks[i]) read through its properties,
	// against the Dropbox stand-in. The methods behind the runtime-key check run on the component's own engine.
	public class DropboxTypesTests : IClassFixture<DropboxStandIn>
	{
		readonly nsoftware.CloudStorage.Dropbox dropbox = new nsoftware.CloudStorage.Dropbox();
		readonly FileSystemCore engine;

		public DropboxTypesTests(DropboxStandIn standIn)
		{
			engine = (FileSystemCore)typeof(nsoftware.CloudStorage.Dropbox).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dropbox);
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(standIn.ProxyPort);
			engine.SetProxySettings(proxy);
			dropbox.Authorization = "Bearer " + standIn.Token;
			dropbox.OnSSLServerAuthentication += (sender, e) => e.Accept = e.Accept || e.CertEncodedB.SequenceEqual(standIn.Certificate);
		}

		[Fact]
		public void AccountResourcesAndSharedLinksAreReadThroughTheProperties()
		{
			engine.GetAccountInfo();                                                // GetAccountInfo
			Assert.Equal("standin@localhost", dropbox.Account.Email);
			Assert.Equal("Stand In", dropbox.Account.DisplayName);
			Assert.True(dropbox.Account.SpaceAllocated > 0);

			string folder = "/types-" + Guid.NewGuid().ToString("N");
			engine.CreateFolder(folder);                                            // CreateFolder
			dropbox.ResourceData = "hello dropbox";
			string id = engine.UploadFile(folder + "/a.txt");                       // UploadFile
			engine.ListFolderRecursive(folder);                                     // ListResources
			Assert.Equal(1, dropbox.Resources.Count);
			Assert.Equal(id, dropbox.Resources[0].Id);
			Assert.Equal(folder + "/a.txt", dropbox.Resources[0].Path);
			Assert.Equal(13L, dropbox.Resources[0].Size);
			Assert.Equal(DropboxResourceTypes.drtFile, dropbox.Resources[0].ResourceType);

			string url = engine.CreateLink(folder + "/a.txt");                      // CreateLink
			engine.ListSharedLinks(folder + "/a.txt");                              // ListSharedLinks
			Assert.Equal(url, dropbox.SharedLinks.Single().URL);
			Assert.Equal(folder + "/a.txt", dropbox.SharedLinks[0].Path, ignoreCase: true);
		}
	}
}
