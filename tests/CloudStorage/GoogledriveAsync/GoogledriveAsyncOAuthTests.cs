using System;
using System.IO;
using System.Net;
using System.Reflection;
using BlobStorage;
using BackEnd.Tests.CloudStorage.Hadoopdfs;
using Xunit;

namespace BackEnd.Tests.CloudStorage.GoogledriveAsync
{
	// The async Googledrive component's sign-in (Authorize / CalcAuthorization: its engine's RefreshAuthorization,
	// through the async OAuth engine OAuthConnection), set up as the component sets it up, with its OAuth settings
	// pointed at the OAuth 2.0 stand-in (stubs/cloud-apis OAuthApi) on 127.0.0.1.
	public class GoogledriveAsyncOAuthTests
	{
		private static CloudApisServer StartServer()
		{
			return new CloudApisServer("OAuthApi", folder => File.WriteAllText(Path.Combine(folder, "clients.txt"), "backup-app s3cret-value http://localhost:\npw-app pw-app-password\n"));
		}

		// new Googledrive(), its engine (field obj: the methods behind RTKCheck run on it), and its OAuth property set
		// (ClientId, ClientSecret, GrantType, ServerAuthURL, ServerTokenURL)
		private static DriveFileService NewEngine(CloudApisServer server, nsoftware.CloudStorage.OAuthGrantTypes grantType, string clientId = "backup-app", string clientSecret = "s3cret-value")
		{
			nsoftware.async.CloudStorage.Googledrive drive = new nsoftware.async.CloudStorage.Googledrive();
			DriveFileService obj = (DriveFileService)typeof(nsoftware.async.CloudStorage.Googledrive).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(drive);
			drive.OAuth.ClientId = clientId;
			drive.OAuth.ClientSecret = clientSecret;
			drive.OAuth.GrantType = grantType;
			drive.OAuth.ServerAuthURL = server.BaseUrl + "authorize";
			drive.OAuth.ServerTokenURL = server.BaseUrl + "token";
			return obj;
		}

		private static string UserInfo(CloudApisServer server, string token)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.BaseUrl + "userinfo");
			request.Headers["Authorization"] = "Bearer " + token;
			try
			{
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
			}
			catch (WebException e) { return ((HttpWebResponse)e.Response).StatusCode.ToString(); }
		}

		// the OAuth settings through the engine's Config reach its OAuth engine
		[Fact]
		public void Config_HandsTheOAuthSettingsToTheOAuthEngine()
		{
			using (CloudApisServer server = StartServer())
			{
				DriveFileService obj = NewEngine(server, nsoftware.CloudStorage.OAuthGrantTypes.cogtClientCredentials);
				obj.ConfigureAsync("OAuthWebServerPort=54321").GetAwaiter().GetResult();
				obj.ConfigureAsync("OAuthUsePKCE=false").GetAwaiter().GetResult();
				obj.RefreshAuthorization().GetAwaiter().GetResult();
				Assert.Equal("3600", obj.ConfigureAsync("OAuthAccessTokenExpiration").GetAwaiter().GetResult());
				Assert.Equal("54321", obj.ConfigureAsync("OAuthWebServerPort").GetAwaiter().GetResult());
				Assert.Equal("False", obj.ConfigureAsync("OAuthUsePKCE").GetAwaiter().GetResult());
			}
		}

		[Fact]
		public void SignsIn_ByClientCredentials_Password_AuthorizationCode_AndRefresh()
		{
			using (CloudApisServer server = StartServer())
			{
				// authorization code: the engine's redirect web server gets the code from the "browser" it launches;
				// the browser is a stand-in command on PATH (xdg-open: it returns at once and follows the authorization URL)
				string browserFolder = Path.Combine(Path.GetTempPath(), "oauth-browser-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(browserFolder);
				string landed = Path.Combine(browserFolder, "landed.txt");
				string browser = Path.Combine(browserFolder, "xdg-open");
				File.WriteAllText(browser, "#!/bin/sh\n(sleep 0.5; python3 -c 'import sys, urllib.request; open(sys.argv[2], \"w\").write(urllib.request.urlopen(sys.argv[1]).read().decode())' \"$1\" \"" + landed + "\") >/dev/null 2>&1 &\n");
				System.Diagnostics.Process.Start("chmod", "+x \"" + browser + "\"").WaitForExit();
				string path = Environment.GetEnvironmentVariable("PATH");
				Environment.SetEnvironmentVariable("PATH", browserFolder + ":" + path);
				try
				{
					// client credentials, and the password grant (the client's id and secret as the user's)
					DriveFileService credentials = NewEngine(server, nsoftware.CloudStorage.OAuthGrantTypes.cogtClientCredentials);
					credentials.RefreshAuthorization().GetAwaiter().GetResult();
					Assert.Contains("\"sub\":\"backup-app\"", UserInfo(server, credentials.GetApiService().GetAccessToken()));
					DriveFileService password = NewEngine(server, nsoftware.CloudStorage.OAuthGrantTypes.cogtPassword, "pw-app", "pw-app-password");
					password.RefreshAuthorization().GetAwaiter().GetResult();
					Assert.Contains("\"sub\":\"pw-app\"", UserInfo(server, password.GetApiService().GetAccessToken()));

					// authorization code with PKCE (S256): the stand-in checks the verifier against the challenge
					DriveFileService code = NewEngine(server, nsoftware.CloudStorage.OAuthGrantTypes.cogtAuthorizationCode);
					code.ConfigureAsync("OAuthUsePKCE=true").GetAwaiter().GetResult();
					code.ConfigureAsync("OAuthPKCEChallengeEncoding=2").GetAwaiter().GetResult();
					code.GetApiService().SetScope("files");
					code.RefreshAuthorization().GetAwaiter().GetResult();
					ProfileRequest oauth = code.GetApiService();
					string first = oauth.GetAccessToken();
					Assert.Contains("\"sub\":\"user-backup-app\"", UserInfo(server, first));
					Assert.NotEqual("", oauth.GetRefreshToken());                       // RefreshToken
					Assert.Contains("Authorization Successful", File.ReadAllText(landed));

					code.RefreshAuthorization().GetAwaiter().GetResult();         // while it is valid, the token kept is used
					Assert.Equal(first, oauth.GetAccessToken());

					// refresh: a component given the RefreshToken (no token cached) asks for a new access token; the old one ends
					DriveFileService refresh = NewEngine(server, nsoftware.CloudStorage.OAuthGrantTypes.cogtAuthorizationCode);
					refresh.GetApiService().SetRefreshToken(oauth.GetRefreshToken());
					refresh.RefreshAuthorization().GetAwaiter().GetResult();
					string second = refresh.GetApiService().GetAccessToken();
					Assert.NotEqual(first, second);
					Assert.Equal("Unauthorized", UserInfo(server, first));
					Assert.Contains("\"scope\":\"files\"", UserInfo(server, second));
				}
				finally
				{
					Environment.SetEnvironmentVariable("PATH", path);
					try { Directory.Delete(browserFolder, true); } catch (Exception) { }
				}
			}
		}
	}
}
