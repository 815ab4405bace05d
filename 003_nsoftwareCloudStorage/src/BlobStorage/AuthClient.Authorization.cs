/*
 * Obtains OAuth access tokens for an HTTP client session, either through an authorization code, a
 * JWT assertion, or an interactive browser sign-in. The interactive paths build a redirect URI on
 * a local web server, raise a browser-launch event, start a browser and poll the server until it
 * is disabled, cancelled or timed out. Token responses are parsed from JSON into Pairs, and the
 * access token, refresh token, token type and expiry are set from them. Office 365 discovery picks
 * a service endpoint and resource id before requesting a token. Shared state such as accessToken,
 * authorizationCode, redirectUri, authorizationUrl and rebuildAuthorizationUrl links these steps.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class AuthClient : HttpClientSession
	{
		private async Task DiscoverServiceAsync()
		{
			MailException pendingError = null;
			// The value from Cp is kept so the finally block can hand it back to bE after the
			// request, whether or not the send threw.
			string savedToken = Cp();
			string resourceId = null;
			try
			{
				await ClearRequestBodyAsync();
				bE("Bearer " + ByteSlicer.EncodeText(3, this.accessToken));

				SetRequestUrl("https://api.office.com/discovery/v2.0/me/services");
				await SendRequestAsync(1);
			}
			catch (MailException e)
			{
				// The error is held, not thrown, so that a body sent back with a failure can still
				// be read. It is rethrown at once only when that body is empty.
				pendingError = e;
			}
			finally
			{
				bE(savedToken);
			}

			string response = bcj.V(this.IsAutomatic());
			if (pendingError != null && IsEmpty(response)) throw pendingError;
			response = response.Trim();
			if (response.StartsWith("{", StringComparison.Ordinal))
			{
				responseJson.Reset();
				responseJson.SetStreamingEnabled(true);
				responseJson.SetUseMasterThread(true);
				responseJson.SetSourceText(response); await responseJson.ReadInputAsync();
				string path = "/json/value";
				if (await responseJson.CheckErrorAsync(path))
				{
					responseJson.SetPendingError(path);
					// The value is used as the entry count, and entries are addressed from 1. With
					// three entries the paths are /json/value/[1] through /json/value/[3].
					int entryCount = responseJson.GetIndentLevel();
					for (int entryIndex = 1; entryIndex <= entryCount; entryIndex++)
					{
						string entryPath = path + "/[" + entryIndex.ToString() + "]";

						responseJson.SetPendingError(entryPath);
						string capability = GetJsonField("capability");
						string apiVersion = GetJsonField("serviceApiVersion");
						// Only the first entry whose capability and API version both match is
						// used; the loop stops there.
						if (StringUtil.Xd(capability, office365Capability) && StringUtil.Xd(apiVersion, office365ApiVersion))
						{
							office365Endpoint = GetJsonField("serviceEndpointUri");
							resourceId = GetJsonField("serviceResourceId");
							break;
						}
					}
				}
			}
			else
			{
				throw new MailException(811, "Unexpected response: " + response);
			}

			// A held send error wins even if a matching service was found above, so the endpoint
			// may be set while the call still fails.
			if (pendingError != null) throw pendingError;
			if (IsEmpty(resourceId))
			{
				throw new MailException(812, "An Office 365 service matching the specified capability and API version could not be found.");
			}
			SetOffice365Resource(resourceId);
			// Passing true makes the token request throw on send errors or an error field.
			await RequestTokenAsync(true);
		}

		private async Task SendTokenRequestAsync(string requestUrl, string requestBody, bool throwOnError)
		{
			MailException pendingError = null;
			try
			{
				SetRequestBody(ByteSlicer.GetDefaultBytes(requestBody));
				cN("application/x-www-form-urlencoded");
				SetRequestUrl(requestUrl);
				await SendRequestAsync(2);
			}
			catch (MailException e)
			{
				pendingError = e;
			}

			string responseText = this.bcj.V(this.IsAutomatic());
			if (pendingError != null && IsEmpty(responseText))
			{
				throw pendingError;
			}
			// Pairs is cleared only after the empty-body check, so that early throw leaves the
			// previous fields in place.
			Pairs.Clear();
			responseText = responseText.Trim();
			if (!responseText.StartsWith("{", StringComparison.Ordinal))
			{
				throw new MailException(811, "Unexpected response: " + responseText);
			}
			responseJson.Reset();
			responseJson.SetStreamingEnabled(true);
			responseJson.SetUseMasterThread(true);
			responseJson.SetSourceText(responseText); await responseJson.ReadInputAsync();
			responseJson.SetPendingError("/json");
			// Each child of the /json root becomes one name/value pair.
			for (XmlTreeNode cursor = responseJson.GetUseMasterThread().U(); cursor != null; cursor = cursor.o())
			{
				Pairs.Add(new NameValuePair(cursor.r(), cursor.pp(), false));
			}

			for (int fieldIndex = 0; fieldIndex < Pairs.Count; fieldIndex++)
			{
				NameValuePair field = (NameValuePair)Pairs[fieldIndex];
				if (field.IsEncoded())
				{
					continue;
				}
				// Field names are matched case-insensitively through invariant lower-casing.
				string fieldName = field.Name().ToLower(CultureInfo.InvariantCulture);
				if (fieldName.Equals("access_token"))
				{
					SetAccessToken(field.Value());
					string[] tokenParts = StringUtil.SplitText(accessToken, ".");
					// The token is treated as a JWT only if it has exactly three dot-separated
					// parts and a base64url middle part.
					if (tokenParts.Length == 3 && ByteSlicer.IsBase64Url(StringUtil.Pd(tokenParts[1])))
					{
						// Padding is restored before decoding. A 10-character part (10 % 4 == 2)
						// gets "==" to reach 12, and an 11-character part gets "=". Lengths that
						// are already multiples of 4 are left as they are.
						if (tokenParts[1].Length % 4 == 2)
						{
							tokenParts[1] += "==";
						}
						else if (tokenParts[1].Length % 4 == 3)
						{
							tokenParts[1] += "=";
						}
						try
						{
							jwtPayload = ByteSlicer.GetDefaultString(StringUtil.FromBase64(tokenParts[1]));
						}
						catch (Exception)
						{
							// A payload that fails to decode only skips the JWT parsing. The
							// access token set above stays.
							continue;
						}
						jwtJson.Reset();
						jwtJson.SetStreamingEnabled(true);
						jwtJson.SetUseMasterThread(true);
						jwtJson.SetSourceText(jwtPayload); await jwtJson.ReadInputAsync();
					}
				}
				else if (fieldName.Equals("refresh_token"))
				{
					SetRefreshToken(field.Value());
				}
				else if (fieldName.Equals("token_type"))
				{
					SetTokenType(field.Value());
				}
				else if (fieldName.Equals("expires_in"))
				{
					SetExpiresIn(field.Value());
				}
			}

			// With throwOnError false, both the held send error and any error field in the body
			// are ignored.
			if (throwOnError)
			{
				if (pendingError != null)
				{
					throw pendingError;
				}
				string errorCode = GetResponseValue("error");
				if (!IsEmpty(errorCode))
				{
					// Only in response mode 4 is the error description added to the message.
					if (ResponseMode == 4)
					{
						string errorDescription = GetResponseValue("error_description");
						throw new MailException(811, "Error: " + errorCode + (errorDescription.Length > 0 ? ", description: " + errorDescription : ""));
					}
					throw new MailException(811, "Error: " + errorCode);
				}
			}
		}

		private async Task AuthorizeInteractiveAsync(bool requireAuthCode, bool forceLaunch)
		{
			if (!GetAllowLaunchBrowser())
			{
				throw new MailException(816, "AllowLaunchBrowser is false, launch browser failed.");
			}
			// Setup runs when no redirect URI is set or a launch is forced. A forced launch keeps
			// an existing URI.
			if (IsEmpty(this.redirectUri) | forceLaunch)
			{
				if (!((ServerSocketBase)this.Server).GetTimeout())
				{
					await InitializeAsync();
				}
				if (IsEmpty(this.redirectUri))
				{
					// Builds a URI from the scheme, host and local port, for example "http" +
					// "://" + host + ":" + "8080".
					this.redirectUri = (GetWebServerSslEnabled() ? "https" : "http") + "://" + this.webServerHost + ":" + this.Server.GetLocalPort().ToString();
				}
			}
			if (rebuildAuthorizationUrl)
			{
				string text = await GetAuthorizationUrlAsync();
				authorizationUrl = text;
			}
			// The flag is set back to true after each use, so a URL kept by clearing the flag
			// serves one launch only.
			rebuildAuthorizationUrl = true;
			string[] browserArgs = new string[]
			{
				GetBrowserCommand()
			};
			// Profile 3 clears the browser command. The event is still raised, but no browser
			// starts unless a handler supplies a command.
			if (clientProfile == 3)
			{
				browserArgs[0] = "";
			}
			// Single-element arrays let RaiseLaunchBrowser handlers replace the URL and the
			// command, which are read back afterwards.
			string[] authorizationUrls = new string[] { authorizationUrl };
			RaiseLaunchBrowser(authorizationUrls, browserArgs);
			authorizationUrl = authorizationUrls[0];
			if (!IsEmpty(browserArgs[0]))
			{
				cm("Launching a browser with the authorization URL: " + authorizationUrl);
				StartBrowser(browserArgs[0], authorizationUrl, true, createNoWindow);
			}
			if (((ServerSocketBase)Server).GetTimeout())
			{
				Server.SetEnabled(true);
				if (browserResponseTimeout > 0)
				{
					// Deadline is the current clock value plus the timeout scaled by
					// TimeoutMultiplier.
					browserDeadline = Clock.a() + browserResponseTimeout * TimeoutMultiplier;
				}
				while (Server.IsEnabled() && !cancelled)
				{
					await WaitForTimeoutAsync();
					await Server.WaitForTimeoutAsync();
					if (cancelled)
					{
						Server.SetEnabled(false);
					}
					// On timeout the server is disabled and BeginLoginAsync runs before error 201
					// is thrown.
					if (browserResponseTimeout > 0 && Clock.a() > browserDeadline)
					{
						Server.SetEnabled(false);
						await BeginLoginAsync();
						throw new MailException(201, "Timeout.");
					}
				}
				// Unless the web server is reused, BeginLoginAsync runs once the wait ends.
				if (!reuseWebServer)
				{
					await BeginLoginAsync();
				}
			}
			else if (!requireAuthCode)
			{
				// Without the server path, this call fails only when requireAuthCode is false;
				// otherwise it returns quietly.
				throw new MailException(809, "The AuthorizationCode property must be set before calling this method.");
			}
		}

		private async Task RefreshIfNeededAsync()
		{
			// Nothing happens when an access token already exists. Without an authorization code,
			// the interactive flow runs before the token request.
			if (IsEmpty(this.accessToken))
			{
				if (IsEmpty(this.authorizationCode))
				{
					await AuthorizeInteractiveAsync(false, false);
				}
				await RequestTokenAsync(false);
			}
		}

		private async Task AcquireAccessTokenAsync()
		{
			if (IsEmpty(this.accessToken))
			{
				if (IsEmpty(this.authorizationCode))
				{
					// No browser is used here. The authorization URL is still built so a caller
					// can read it, and then the missing code is reported.
					if (rebuildAuthorizationUrl)
					{
						string text = await GetAuthorizationUrlAsync();
						authorizationUrl = text;
					}
					rebuildAuthorizationUrl = true;
					throw new MailException(809, "The AuthorizationCode property must be set before calling this method.");
				}
				await RequestTokenAsync(false);
			}
		}

		private async Task LoadSessionAsync()
		{
			if (IsEmpty(this.accessToken))
			{
				// A fresh JWT assertion is created before each token request made from this path.
				jwtAssertion = CreateJwt();
				await RequestTokenAsync(false);
			}
		}

		private async Task AuthorizeBrowserAsync()
		{
			// Unlike AuthorizeInteractiveAsync, this returns early when a token exists, never
			// forces a launch and requests no token afterwards.
			if (!IsEmpty(this.accessToken))
			{
				return;
			}
			if (!GetAllowLaunchBrowser())
			{
				throw new MailException(816, "AllowLaunchBrowser is false, launch browser failed.");
			}
			if (IsEmpty(this.redirectUri))
			{
				if (!((ServerSocketBase)this.Server).GetTimeout())
				{
					await InitializeAsync();
				}
				this.redirectUri = (GetWebServerSslEnabled() ? "https" : "http") + "://" + this.webServerHost + ":" + this.Server.GetLocalPort().ToString();
			}
			if (rebuildAuthorizationUrl)
			{
				string text = await GetAuthorizationUrlAsync();
				authorizationUrl = text;
			}
			rebuildAuthorizationUrl = true;
			string[] browserArgs = new string[]
			{
				GetBrowserCommand()
			};
			if (clientProfile == 3)
			{
				browserArgs[0] = "";
			}
			string[] authorizationUrls = new string[] { authorizationUrl };
			RaiseLaunchBrowser(authorizationUrls, browserArgs);
			authorizationUrl = authorizationUrls[0];
			if (!IsEmpty(browserArgs[0]))
			{
				cm("Launching a browser with the authorization URL: " + authorizationUrl);
				StartBrowser(browserArgs[0], authorizationUrl, false, createNoWindow);
			}
			if (((ServerSocketBase)Server).GetTimeout())
			{
				Server.SetEnabled(true);
				if (browserResponseTimeout > 0)
				{
					browserDeadline = Clock.a() + browserResponseTimeout * TimeoutMultiplier;
				}
				while (Server.IsEnabled() && !cancelled)
				{
					await WaitForTimeoutAsync();
					await Server.WaitForTimeoutAsync();
					if (cancelled)
					{
						Server.SetEnabled(false);
					}
					if (browserResponseTimeout > 0 && Clock.a() > browserDeadline)
					{
						Server.SetEnabled(false);
						await BeginLoginAsync();
						throw new MailException(201, "Timeout.");
					}
				}
				if (!reuseWebServer)
				{
					await BeginLoginAsync();
				}
			}
		}
	}
}
