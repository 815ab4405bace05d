using System;
using System.Reflection;
using System.Text;
using BackEnd.Tests.CloudStorage.Googledrive;
using BlobStorage;
using nsoftware.CloudStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Onedrive
{
	// The Onedrive component's list items (Drives[i], Resources[i]) read and edited through its properties, against
	// the Microsoft Graph stand-in. The methods behind the runtime-key check run on the component's own engine.
	public class OnedriveTypesTests : IDisposable
	{
		private readonly DriveApisServer server = new DriveApisServer("GraphDriveApi");
		private readonly nsoftware.CloudStorage.Onedrive onedrive = new nsoftware.CloudStorage.Onedrive();
		private readonly OneDriveClient engine;

		public OnedriveTypesTests()
		{
			engine = (OneDriveClient)typeof(nsoftware.CloudStorage.Onedrive).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(onedrive);
			engine.ApplyConfig("Endpoint=" + server.BaseUrl);                       // Config("Endpoint=...")
			onedrive.Authorization = "Bearer " + server.Token;
		}

		public void Dispose()
		{
			server.Dispose();
		}

		[Fact]
		public void DrivesAndResourcesAreReadAndEditedThroughTheProperties()
		{
			engine.GetDrive();                                                      // GetDriveInfo
			Assert.Equal("OneDrive", onedrive.Drives[0].Name);
			Assert.Equal("Stand-in Tester", onedrive.Drives[0].OwnerName);

			onedrive.ResourceDataB = Encoding.UTF8.GetBytes("x");
			string id = engine.UploadFile("a.txt");                                 // UploadFile
			onedrive.RemoteId = id;
			engine.ListItems();                                                     // GetResourceInfo
			Assert.Equal(id, onedrive.Resources[0].Id);
			Assert.Equal(1L, onedrive.Resources[0].Size);
			onedrive.Resources[0].Name = "renamed.txt";
			onedrive.Resources[0].Description = "edited in Resources[0]";
			engine.UpdateItem();                                                    // UpdateResource
			engine.ListItems();
			Assert.Equal("renamed.txt", onedrive.Resources[0].Name);
			Assert.Equal("/renamed.txt", onedrive.Resources[0].Path);
			Assert.Equal("edited in Resources[0]", onedrive.Resources[0].Description);
			Assert.Equal(OneDriveResourceTypes.odrtFile, onedrive.Resources[0].ResourceType);
		}
	}
}
