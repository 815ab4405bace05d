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
			string savedToken = Cp();
			string resourceId = null;
			try
			{
				await qp();
				bE("Bearer " + ByteSlicer.gg(3, this.hgt));

				BF("https://api.office.com/discovery/v2.0/me/services");
				await Bj(1);
			}
			catch (MailException e)
			{
				pendingError = e;
			}
			finally
			{
				bE(savedToken);
			}

			string response = bcj.V(this.IsAutomatic());
			if (pendingError != null && KY(response)) throw pendingError;
			response = response.Trim();
			if (response.StartsWith("{", StringComparison.Ordinal))
			{
				hhf.Reset();
				hhf.SetStreamingEnabled(true);
				hhf.SetUseMasterThread(true);
				hhf.SetSourceText(response); await hhf.ReadInputAsync();
				string path = "/json/value";
				if (await hhf.CheckErrorAsync(path))
				{
					hhf.SetPendingError(path);
					int entryCount = hhf.GetIndentLevel();
					for (int entryIndex = 1; entryIndex <= entryCount; entryIndex++)
					{
						string entryPath = path + "/[" + entryIndex.ToString() + "]";

						hhf.SetPendingError(entryPath);
						string capability = EE("capability");
						string apiVersion = EE("serviceApiVersion");
						if (StringUtil.Xd(capability, TT) && StringUtil.Xd(apiVersion, Tr))
						{
							TE = EE("serviceEndpointUri");
							resourceId = EE("serviceResourceId");
							break;
						}
					}
				}
			}
			else
			{
				throw new MailException(811, "Unexpected response: " + response);
			}

			if (pendingError != null) throw pendingError;
			if (KY(resourceId))
			{
				throw new MailException(812, "An Office 365 service matching the specified capability and API version could not be found.");
			}
			EB(resourceId);
			await RequestTokenAsync(true);
		}

		private async Task SendTokenRequestAsync(string requestUrl, string requestBody, bool throwOnError)
		{
			MailException pendingError = null;
			try
			{
				BZ(StringUtil.PA(requestBody));
				cN("application/x-www-form-urlencoded");
				BF(requestUrl);
				await Bj(2);
			}
			catch (MailException e)
			{
				pendingError = e;
			}

			string responseText = this.bcj.V(this.IsAutomatic());
			if (pendingError != null && KY(responseText))
			{
				throw pendingError;
			}
			Pairs.Clear();
			responseText = responseText.Trim();
			if (!responseText.StartsWith("{", StringComparison.Ordinal))
			{
				throw new MailException(811, "Unexpected response: " + responseText);
			}
			hhf.Reset();
			hhf.SetStreamingEnabled(true);
			hhf.SetUseMasterThread(true);
			hhf.SetSourceText(responseText); await hhf.ReadInputAsync();
			hhf.SetPendingError("/json");
			for (XmlTreeNode cursor = hhf.GetUseMasterThread().U(); cursor != null; cursor = cursor.o())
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
				string fieldName = field.Name().ToLower(CultureInfo.InvariantCulture);
				if (fieldName.Equals("access_token"))
				{
					P(field.Value());
					string[] tokenParts = StringUtil.Xn(hgt, ".");
					if (tokenParts.Length == 3 && ByteSlicer.Tg(StringUtil.Pd(tokenParts[1])))
					{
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
							hht = StringUtil.PW(StringUtil.W(tokenParts[1]));
						}
						catch (Exception)
						{
							continue;
						}
						hhg.Reset();
						hhg.SetStreamingEnabled(true);
						hhg.SetUseMasterThread(true);
						hhg.SetSourceText(hht); await hhg.ReadInputAsync();
					}
				}
				else if (fieldName.Equals("refresh_token"))
				{
					r(field.Value());
				}
				else if (fieldName.Equals("token_type"))
				{
					KK(field.Value());
				}
				else if (fieldName.Equals("expires_in"))
				{
					KE(field.Value());
				}
			}

			if (throwOnError)
			{
				if (pendingError != null)
				{
					throw pendingError;
				}
				string errorCode = Kz("error");
				if (!KY(errorCode))
				{
					if (ResponseMode == 4)
					{
						string errorDescription = Kz("error_description");
						throw new MailException(811, "Error: " + errorCode + (errorDescription.Length > 0 ? ", description: " + errorDescription : ""));
					}
					throw new MailException(811, "Error: " + errorCode);
				}
			}
		}

		private async Task AuthorizeInteractiveAsync(bool requireAuthCode, bool forceLaunch)
		{
			if (!IL())
			{
				throw new MailException(816, "AllowLaunchBrowser is false, launch browser failed.");
			}
			if (KY(this.redirectUri) | forceLaunch)
			{
				if (!((ServerSocketBase)this.Server).GetTimeout())
				{
					await InitializeAsync();
				}
				if (KY(this.redirectUri))
				{
					this.redirectUri = (pV() ? "https" : "http") + "://" + this.hhe + ":" + this.Server.GetLocalPort().ToString();
				}
			}
			if (hgw)
			{
				string text = await GetAuthorizationUrlAsync();
				E = text;
			}
			hgw = true;
			string[] browserArgs = new string[]
			{
				Ig()
			};
			if (hgy == 3)
			{
				browserArgs[0] = "";
			}
			string[] authorizationUrls = new string[] { E };
			RaiseLaunchBrowser(authorizationUrls, browserArgs);
			E = authorizationUrls[0];
			if (!KY(browserArgs[0]))
			{
				cm("Launching a browser with the authorization URL: " + E);
				P(browserArgs[0], E, true, him);
			}
			if (((ServerSocketBase)Server).GetTimeout())
			{
				Server.SetEnabled(true);
				if (d > 0)
				{
					hhl = Clock.a() + d * TimeoutMultiplier;
				}
				while (Server.IsEnabled() && !hhm)
				{
					await WaitForTimeoutAsync();
					await Server.WaitForTimeoutAsync();
					if (hhm)
					{
						Server.SetEnabled(false);
					}
					if (d > 0 && Clock.a() > hhl)
					{
						Server.SetEnabled(false);
						await BeginLoginAsync();
						throw new MailException(201, "Timeout.");
					}
				}
				if (!hhc)
				{
					await BeginLoginAsync();
				}
			}
			else if (!requireAuthCode)
			{
				throw new MailException(809, "The AuthorizationCode property must be set before calling this method.");
			}
		}

		private async Task RefreshIfNeededAsync()
		{
			if (KY(this.hgt))
			{
				if (KY(this.AuthCode))
				{
					await AuthorizeInteractiveAsync(false, false);
				}
				await RequestTokenAsync(false);
			}
		}

		private async Task AcquireAccessTokenAsync()
		{
			if (KY(this.hgt))
			{
				if (KY(this.AuthCode))
				{
					if (hgw)
					{
						string text = await GetAuthorizationUrlAsync();
						E = text;
					}
					hgw = true;
					throw new MailException(809, "The AuthorizationCode property must be set before calling this method.");
				}
				await RequestTokenAsync(false);
			}
		}

		private async Task LoadSessionAsync()
		{
			if (KY(this.hgt))
			{
				hhs = IH();
				await RequestTokenAsync(false);
			}
		}

		private async Task AuthorizeBrowserAsync()
		{
			if (!KY(this.hgt))
			{
				return;
			}
			if (!IL())
			{
				throw new MailException(816, "AllowLaunchBrowser is false, launch browser failed.");
			}
			if (KY(this.redirectUri))
			{
				if (!((ServerSocketBase)this.Server).GetTimeout())
				{
					await InitializeAsync();
				}
				this.redirectUri = (pV() ? "https" : "http") + "://" + this.hhe + ":" + this.Server.GetLocalPort().ToString();
			}
			if (hgw)
			{
				string text = await GetAuthorizationUrlAsync();
				E = text;
			}
			hgw = true;
			string[] browserArgs = new string[]
			{
				Ig()
			};
			if (hgy == 3)
			{
				browserArgs[0] = "";
			}
			string[] authorizationUrls = new string[] { E };
			RaiseLaunchBrowser(authorizationUrls, browserArgs);
			E = authorizationUrls[0];
			if (!KY(browserArgs[0]))
			{
				cm("Launching a browser with the authorization URL: " + E);
				P(browserArgs[0], E, false, him);
			}
			if (((ServerSocketBase)Server).GetTimeout())
			{
				Server.SetEnabled(true);
				if (d > 0)
				{
					hhl = Clock.a() + d * TimeoutMultiplier;
				}
				while (Server.IsEnabled() && !hhm)
				{
					await WaitForTimeoutAsync();
					await Server.WaitForTimeoutAsync();
					if (hhm)
					{
						Server.SetEnabled(false);
					}
					if (d > 0 && Clock.a() > hhl)
					{
						Server.SetEnabled(false);
						await BeginLoginAsync();
						throw new MailException(201, "Timeout.");
					}
				}
				if (!hhc)
				{
					await BeginLoginAsync();
				}
			}
		}
	}
}
