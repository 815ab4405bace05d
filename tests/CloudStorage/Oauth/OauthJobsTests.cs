using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using BlobStorage;
using BackEnd.Tests.CloudStorage.Hadoopdfs;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Oauth
{
	// The Oauth component's jobs, through its engine (OAuthAuthorizer) set up as the component's constructor
	// sets it up, against the OAuth 2.0 stand-in (stubs/cloud-apis OAuthApi) on 127.0.0.1.
	public class OauthJobsTests
	{
		// The component side: its LaunchBrowser event stands in for the user's browser, which follows the
		// authorization URL to the server and is sent back to the engine's own redirect web server.
		private sealed class Owner : IBrowserEvents
		{
			public readonly List<string> ReturnUrls = new List<string>();
			public string BrowserLanded = "";
			public string MicrosoftLogin = "https://login.microsoftonline.com/";   // where the browser finds Microsoft's sign-in
			public Thread Browser;
			public void FireLaunchBrowser(string[] url, string[] command)
			{
				command[0] = "";
				string start = url[0].Replace("https://login.microsoftonline.com/", MicrosoftLogin);
				Browser = new Thread(() =>
				{
					try
					{
						HttpWebRequest request = (HttpWebRequest)WebRequest.Create(start);
						using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
						using (StreamReader reader = new StreamReader(response.GetResponseStream()))
						{
							BrowserLanded = response.ResponseUri.GetLeftPart(UriPartial.Authority) + " " + reader.ReadToEnd();
						}
					}
					catch (Exception e) { BrowserLanded = e.Message; }
				}) { IsBackground = true };
				Browser.Start();
			}
			public void FireReturnURL(string path, string query, string[] headers, string[] body) { ReturnUrls.Add(query); }
			public void FireConnected(int statusCode, string description) { }
			public void FireConnectionStatus(string connectionEvent, int statusCode, string description) { }
			public void FireDisconnected(int statusCode, string description) { }
			public void FireRedirect(string location, bool[] accept) { }
			public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }
			public void FireStatus(string HTTPVersion, int statusCode, string description) { }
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

		private static CloudApisServer StartServer()
		{
			return new CloudApisServer("OAuthApi", folder => File.WriteAllText(Path.Combine(folder, "clients.txt"), "backup-app s3cret-value http://localhost:\n"));
		}

		// new Oauth(): the same engine calls as its constructor, then ClientId, ClientSecret, ServerAuthURL, ServerTokenURL.
		private static OAuthAuthorizer NewEngine(Owner owner, CloudApisServer server, string secret)
		{
			OAuthAuthorizer obj = new OAuthAuthorizer(owner, new object());
			obj.SetText("CloudStorage");
			obj.SetTag("8669");
			obj.SetFollowRedirects(0);
			obj.SetSslProvider(0);
			obj.SetTimeout(60);
			obj.ClientId("backup-app");
			obj.ClientSecret(secret);
			obj.Head(server.BaseUrl + "authorize");
			obj.ServerTokenUrl(server.BaseUrl + "token");
			return obj;
		}

		// A token endpoint of the test's own, on 127.0.0.1 and (a second port) on localhost: it keeps each request as
		// "host authorization body" and answers with a token, or the first port with a 307 to the second.
		private sealed class TokenEndpoint : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			public readonly List<string> Requests = new List<string>();
			public readonly string Url;

			public TokenEndpoint(bool redirect)
			{
				int[] ports = { FreePort(), FreePort() };
				Url = "http://127.0.0.1:" + ports[0] + "/token";
				listener.Prefixes.Add("http://127.0.0.1:" + ports[0] + "/");
				listener.Prefixes.Add("http://localhost:" + ports[1] + "/");
				listener.Start();
				new Thread(() =>
				{
					try
					{
						while (true)
						{
							HttpListenerContext context = listener.GetContext();
							using (StreamReader reader = new StreamReader(context.Request.InputStream))
								lock (Requests) Requests.Add(context.Request.Url.Host + " " + context.Request.Headers["Authorization"] + " " + reader.ReadToEnd());
							if (redirect && context.Request.Url.Port == ports[0])
							{
								context.Response.StatusCode = 307;
								context.Response.RedirectLocation = "http://localhost:" + ports[1] + "/token";
							}
							context.Response.ContentType = "application/json";
							byte[] token = System.Text.Encoding.ASCII.GetBytes("{\"access_token\":\"t0ken\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
							context.Response.OutputStream.Write(token, 0, token.Length);
							context.Response.Close();
						}
					}
					catch (Exception) { }   // the listener was stopped
				}) { IsBackground = true }.Start();
			}

			private static int FreePort()
			{
				System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				return port;
			}

			public void Dispose() { listener.Close(); }
		}

		private static OAuthAuthorizer ClientCredentialsEngine(TokenEndpoint endpoint)
		{
			OAuthAuthorizer obj = new OAuthAuthorizer(new Owner(), new object());
			obj.SetText("CloudStorage");
			obj.SetTag("8669");
			obj.SetSslProvider(0);
			obj.SetTimeout(60);
			obj.ClientId("backup-app");
			obj.ClientSecret("s3cret-value");
			obj.ServerTokenUrl(endpoint.Url);
			obj.GrantType(3);
			return obj;
		}

		private static string UserInfo(CloudApisServer server, string authorization)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.BaseUrl + "userinfo");
			request.Headers["Authorization"] = authorization;
			try
			{
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
			}
			catch (WebException e) { return ((HttpWebResponse)e.Response).StatusCode.ToString(); }
		}

		[Fact]
		public void AuthorizationCode_ThroughItsOwnRedirectServer_ThenRefresh()
		{
			using (CloudApisServer server = StartServer())
			{
				Owner owner = new Owner();
				OAuthAuthorizer obj = NewEngine(owner, server, "s3cret-value");
				obj.Scope("files");
				obj.ApplyConfig("BrowserResponseTimeout=20");                   // Config(): no endless wait if the redirect never comes

				string first = obj.GetAuthorizationHeader();                    // GetAuthorization (GrantType 0)
				owner.Browser.Join(5000);

				Assert.StartsWith("Bearer ", first);
				Assert.NotEqual("", obj.AuthorizationCode());
				Assert.Contains("Authorization Successful", owner.BrowserLanded);
				Assert.Contains("\"sub\":\"user-backup-app\"", UserInfo(server, first));
				Assert.NotEqual("", obj.RefreshToken());

				string second = obj.GetAuthorizationHeader();                   // refreshes with RefreshToken
				Assert.NotEqual(first, second);
				Assert.Equal("Unauthorized", UserInfo(server, first));
				Assert.Contains("\"scope\":\"files\"", UserInfo(server, second));
			}
		}

		// PKCE (S256, as the storage components' engines use it): the authorization URL asked for first, then
		// GetAuthorization builds it again; the token request's verifier matches the challenge the browser took
		[Fact]
		public void Pkce_AuthorizationUrlAskedFirst_ThenAuthorizationCodeGetsAToken()
		{
			using (CloudApisServer server = StartServer())
			{
				Owner owner = new Owner();
				OAuthAuthorizer obj = NewEngine(owner, server, "s3cret-value");
				obj.UsesPkce(true);                                             // UsePKCE
				obj.ApplyConfig("BrowserResponseTimeout=20");
				obj.BuildAuthorizationUrl();                                    // GetAuthorizationURL

				string header = obj.GetAuthorizationHeader();
				owner.Browser.Join(5000);
				Assert.Contains("\"sub\":\"user-backup-app\"", UserInfo(server, header));
			}
		}

		// Microsoft 365 admin consent (GrantType 4) with no ReturnURL set: the consent URL sends the admin back to
		// the engine's own redirect web server, which reads the tenant
		[Fact]
		public void AdminConsent_WithNoReturnUrl_ComesBackToItsOwnRedirectServer()
		{
			using (CloudApisServer server = StartServer())
			{
				Owner owner = new Owner();
				owner.MicrosoftLogin = server.BaseUrl;
				OAuthAuthorizer obj = NewEngine(owner, server, "s3cret-value");
				obj.GrantType(4);
				obj.ApplyConfig("BrowserResponseTimeout=10");

				Assert.Equal("", obj.GetAuthorizationHeader());
				owner.Browser.Join(5000);
				Assert.Equal("tenant-backup-app", obj.ApplyConfig("Microsoft365AdminConsentTenant"));
			}
		}

		// A storage component's OAuth property (Googledrive's, over its engine DriveClient set up as its constructor
		// sets it up): the client id, secret, grant type and token URL set through it reach the OAuth engine on
		// Authorize, and the token it gets is read back as OAuth.AccessToken.
		[Fact]
		public void ComponentsOAuthSettings_ReachTheOAuthEngine()
		{
			using (CloudApisServer server = StartServer())
			{
				DriveClient obj = new DriveClient(new object(), new object());
				((ProviderBase) obj).SetText("CloudStorage");
				obj.SetTag("8669");
				obj.SetAuthorization("");
				((ISslCertificateSettings) obj).SetSSLProvider(0);
				obj.SetTimeout(60);
				nsoftware.CloudStorage.OAuthSettings oauth = new nsoftware.CloudStorage.OAuthSettings(obj.GetOAuthClient());   // OAuth
				oauth.ClientId = "backup-app";
				oauth.ClientSecret = "s3cret-value";
				oauth.GrantType = nsoftware.CloudStorage.OAuthGrantTypes.cogtClientCredentials;
				oauth.ServerTokenURL = server.BaseUrl + "token";

				obj.RefreshAccessToken();                                          // Authorize

				Assert.Contains("\"sub\":\"backup-app\"", UserInfo(server, "Bearer " + oauth.AccessToken));
			}
		}

		[Fact]
		public void ClientCredentials_GetsAToken_AndAWrongSecretEndsInTheEnginesError()
		{
			using (CloudApisServer server = StartServer())
			{
				OAuthAuthorizer obj = NewEngine(new Owner(), server, "s3cret-value");
				obj.GrantType(3);

				string header = obj.GetAuthorizationHeader();
				Assert.Contains("\"sub\":\"backup-app\"", UserInfo(server, header));

				OAuthAuthorizer wrong = NewEngine(new Owner(), server, "not-the-secret");
				wrong.GrantType(3);
				MailProtocolException error = Assert.Throws<MailProtocolException>(() => wrong.GetAuthorizationHeader());
				Assert.Equal("", wrong.AccessToken());
				Assert.Contains("401", error.Message);
			}
		}

		// form variables given by count, then name and value, go with the token request (both engines keep them)
		[Fact]
		public async System.Threading.Tasks.Task FormVariables_SetByCount_GoWithTheTokenRequest()
		{
			using (TokenEndpoint endpoint = new TokenEndpoint(false))
			{
				OAuthAuthorizer obj = ClientCredentialsEngine(endpoint);
				obj.ApplyConfig("FormVarCount=1");
				obj.ApplyConfig("FormVarName[0]=audience");
				obj.ApplyConfig("FormVarValue[0]=backup");
				Assert.Equal("1", obj.ApplyConfig("FormVarCount"));
				Assert.Equal("Bearer t0ken", obj.GetAuthorizationHeader());
				Assert.EndsWith("grant_type=client_credentials&audience=backup", endpoint.Requests[0]);
			}
			AuthClient client = new AuthClient(new Owner(), new object());
			foreach (string setting in new[] { "FormVarCount=2", "FormVarName[0]=audience", "FormVarName[1]=tenant", "FormVarValue[1]=t1" })
				await client.ConfigAsync(new ConfigEntry2(setting));
			Assert.Equal("2", await client.ConfigAsync(new ConfigEntry2("FormVarCount")));
			Assert.Equal("tenant", await client.ConfigAsync(new ConfigEntry2("FormVarName[1]")));
			Assert.Equal("t1", await client.ConfigAsync(new ConfigEntry2("FormVarValue[1]")));
		}

		// with FollowRedirects always, the client's credentials go to the token URL's host, not to another one
		[Fact]
		public void ClientCredentials_RedirectedToAnotherHost_GoNoFurther()
		{
			using (TokenEndpoint endpoint = new TokenEndpoint(true))
			{
				OAuthAuthorizer obj = ClientCredentialsEngine(endpoint);
				obj.SetFollowRedirects(1);
				Assert.Equal("Bearer t0ken", obj.GetAuthorizationHeader());
				Assert.Equal("127.0.0.1 Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("backup-app:s3cret-value")) + " grant_type=client_credentials", endpoint.Requests[0]);
				Assert.Equal("localhost  grant_type=client_credentials", endpoint.Requests[1]);
			}
		}
	}
}
