using System;
using System.Linq;
using System.Reflection;
using System.Text;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Box
{
	// The Box component's result types (Account, Resources[i]) read and edited through its properties, against the
	// Box stand-in. The methods behind the runtime-key check run on the component's own engine.
	public class BoxTypesTests : IClassFixture<BoxStandIn>
	{
		readonly nsoftware.CloudStorage.Box box = new nsoftware.CloudStorage.Box();
		readonly BoxApiClient2 engine;

		public BoxTypesTests(BoxStandIn standIn)
		{
			engine = (BoxApiClient2)typeof(nsoftware.CloudStorage.Box).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			var proxy = new ProxySettings();
			proxy.SetServer("127.0.0.1");
			proxy.SetPort(standIn.ProxyPort);
			engine.SetProxySettings(proxy);
			box.Authorization = "Bearer " + standIn.Token;
			box.OnSSLServerAuthentication += (sender, e) => e.Accept = e.Accept || e.CertEncodedB.SequenceEqual(standIn.Certificate);
		}

		[Fact]
		public void AccountAndResourcesAreReadAndEditedThroughTheProperties()
		{
			engine.IsTrueLiteral();                                                 // GetAccountInfo
			Assert.Equal("standin@localhost", box.Account.Login);
			Assert.Equal("Stand In", box.Account.Name);
			Assert.Equal(nsoftware.CloudStorage.BoxAccountStatus.asActive, box.Account.Status);
			Assert.True(box.Account.SpaceAmount > 0);

			box.ResourceDataB = Encoding.UTF8.GetBytes("hello box");
			string file = engine.UploadFile("types-" + Guid.NewGuid().ToString("N") + ".txt", "d:0");
			engine.LoadResource(file);                                              // GetResourceInfo
			Assert.Equal(file, box.Resources[0].Id);
			Assert.Equal(9L, box.Resources[0].Size);
			Assert.Equal(nsoftware.CloudStorage.BoxResourceTypes.brtFile, box.Resources[0].ResourceType);

			string name = "renamed-" + Guid.NewGuid().ToString("N") + ".txt";
			box.Resources[0].Name = name;
			box.Resources[0].Description = "edited through Resources[0]";
			box.ResourceDataB = new byte[0];
			engine.UpdateItem(file);                                                // UpdateResource
			engine.LoadResource(file);
			Assert.Equal(name, box.Resources[0].Name);
			Assert.Equal("edited through Resources[0]", box.Resources[0].Description);
		}
	}
}
