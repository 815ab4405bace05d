using System;
using System.Linq;
using System.Reflection;
using System.Text;
using BackEnd.Tests.CloudStorage.Googledrive;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Sharepoint
{
	// The Sharepoint component's list items (Sites[i], DocumentLibraries[i], Resources[i]) read through its
	// properties, against the Microsoft Graph stand-in. The methods behind the runtime-key check run on the
	// component's own engine.
	public class SharepointTypesTests : IDisposable
	{
		private readonly DriveApisServer server = new DriveApisServer("GraphDriveApi");
		private readonly nsoftware.CloudStorage.Sharepoint sharepoint = new nsoftware.CloudStorage.Sharepoint();
		private readonly CoreClient engine;

		public SharepointTypesTests()
		{
			engine = (CoreClient)typeof(nsoftware.CloudStorage.Sharepoint).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sharepoint);
			engine.ApplyConfig("URL=" + server.BaseUrl);                            // Config("URL=...")
			sharepoint.Authorization = "Bearer " + server.Token;
		}

		public void Dispose()
		{
			server.Dispose();
		}

		[Fact]
		public void SitesLibrariesAndResourcesAreReadThroughTheProperties()
		{
			engine.ClientId();                                                      // ListSites
			Assert.Equal(new[] { "Communication site|https://example.sharepoint.test", "Team|https://example.sharepoint.test/sites/team" },
				sharepoint.Sites.Select(s => s.Name + "|" + s.URL).ToArray());
			sharepoint.SiteId = sharepoint.Sites[1].Id;
			engine.CreateLinkScope();                                               // ListDocumentLibraries
			Assert.Equal("Documents|Team owners", sharepoint.DocumentLibraries[0].Name + "|" + sharepoint.DocumentLibraries[0].OwnerName);

			sharepoint.DocumentLibrary = sharepoint.DocumentLibraries[0].Id;
			sharepoint.ResourceDataB = Encoding.UTF8.GetBytes("hello");
			string id = engine.UploadFile("a.txt");                                 // UploadFile
			sharepoint.RemoteId = id;
			engine.ListItems();                                                     // GetResourceInfo
			Assert.Equal("a.txt|5|" + id, sharepoint.Resources[0].Name + "|" + sharepoint.Resources[0].Size + "|" + sharepoint.Resources[0].Id);
		}
	}
}
