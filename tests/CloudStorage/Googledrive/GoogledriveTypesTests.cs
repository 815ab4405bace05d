using System;
using System.Linq;
using System.Reflection;
using System.Text;
using BlobStorage;
using nsoftware.CloudStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Googledrive
{
	// The Googledrive component's list items (Resources[i], Permissions[i]) edited and read through its properties,
	// against the Google Drive stand-in. The methods behind the runtime-key check run on the component's own engine.
	public class GoogledriveTypesTests : IDisposable
	{
		private readonly DriveApisServer server = new DriveApisServer("GoogleDriveApi");
		private readonly nsoftware.CloudStorage.Googledrive drive = new nsoftware.CloudStorage.Googledrive();
		private readonly DriveClient engine;

		public GoogledriveTypesTests()
		{
			engine = (DriveClient)typeof(nsoftware.CloudStorage.Googledrive).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(drive);
			engine.ApplyConfig("URL=" + server.BaseUrl);                             // Config("URL=...")
			drive.Authorization = "Bearer " + server.Token;
		}

		public void Dispose()
		{
			server.Dispose();
		}

		[Fact]
		public void ResourceEditedInResourcesIsWhatUpdateResourceSends_AndPermissionsAreAddedAndRead()
		{
			drive.ResourceDataB = Encoding.UTF8.GetBytes("hello drive");
			string id = engine.HasPathWithSuffix("a.txt", "text/plain");             // UploadFile
			drive.ResourceDataB = null;
			engine.BuildRequestBytes(id);                                           // GetResourceInfo
			Assert.Equal("a.txt", drive.Resources[0].Name);
			Assert.Equal(11L, drive.Resources[0].Size);

			drive.Resources[0].Name = "renamed.txt";
			drive.Resources[0].Description = "edited in Resources[0]";
			drive.Resources[0].Starred = true;
			engine.ResumeUpload(id);                                                // UpdateResource
			engine.BuildRequestBytes(id);
			Assert.Equal(id, drive.Resources[0].Id);
			Assert.Equal("renamed.txt", drive.Resources[0].Name);
			Assert.Equal("edited in Resources[0]", drive.Resources[0].Description);
			Assert.True(drive.Resources[0].Starred);
			Assert.Equal(GDriveResourceTypes.gdrtFile, drive.Resources[0].ResourceType);

			GDrivePermission permission = new GDrivePermission();
			permission.ModOp = GDrivePermissionModOps.moCreate;
			permission.Role = GDrivePermissionRoles.prWriter;
			permission.PermissionType = GDrivePermissionTypes.ptUser;
			permission.Email = "friend@example.test";
			drive.Permissions.Add(permission);
			engine.CreatePermissions(id);                                           // UpdatePermissions
			engine.ListPermissions(id);                                             // ListPermissions
			Assert.Equal(1, drive.Permissions.Count);
			Assert.Equal("friend@example.test", drive.Permissions[0].Email);
			Assert.Equal(GDrivePermissionRoles.prWriter, drive.Permissions[0].Role);

			// the async Googledrive hands out the same list types over its own engine's records
			var asyncDrive = new nsoftware.@async.CloudStorage.Googledrive();
			var asyncEngine = (DriveFileService)typeof(nsoftware.@async.CloudStorage.Googledrive).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(asyncDrive);
			asyncEngine.ConfigureAsync("URL=" + server.BaseUrl).GetAwaiter().GetResult();
			asyncEngine.SetAccessToken("Bearer " + server.Token);
			asyncEngine.ListResources().GetAwaiter().GetResult();                 // ListResources
			Assert.Equal(new[] { id + "|renamed.txt|11|True" }, asyncDrive.Resources.Select(r => r.Id + "|" + r.Name + "|" + r.Size + "|" + r.Starred).ToArray());
		}
	}
}
