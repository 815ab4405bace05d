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
				bE("Bearer " + StringUtil.f(3, this.hgt));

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

			string response = bcj.V(((HttpClientSession)this).IC());
			if (pendingError != null && KY(response)) throw pendingError;
			response = response.Trim();
			if (response.StartsWith("{", StringComparison.Ordinal))
			{
				hhf.V();
				hhf.a(true);
				hhf.H(true);
				await hhf.pC(response);
				string path = "/json/value";
				if (hhf.pE(path))
				{
					hhf.pg(path);
					int entryCount = hhf.pD();
					for (int entryIndex = 1; entryIndex <= entryCount; entryIndex++)
					{
						string entryPath = path + "/[" + entryIndex.ToString() + "]";

						hhf.pg(entryPath);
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
			await EK(true);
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

			string responseText = this.bcj.V(((HttpClientSession)this).IC());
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
			hhf.V();
			hhf.a(true);
			hhf.H(true);
			await hhf.pC(responseText);
			hhf.pg("/");
			for (XmlTreeNode cursor = hhf.M.U(); cursor != null; cursor = cursor.o())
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
					if (tokenParts.Length == 3 && StringUtil.Ps(StringUtil.Pd(tokenParts[1])))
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
						hhg.V();
						hhg.a(true);
						hhg.H(true);
						await hhg.pC(hht);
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
				string text = await Is();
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
				Server.T(true);
				if (d > 0)
				{
					hhl = Clock.a() + d * TimeoutMultiplier;
				}
				while (Server.r() && !hhm)
				{
					await WaitForTimeoutAsync();
					await Server.WaitForTimeoutAsync();
					if (hhm)
					{
						Server.T(false);
					}
					if (d > 0 && Clock.a() > hhl)
					{
						Server.T(false);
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
				await EK(false);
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
						string text = await Is();
						E = text;
					}
					hgw = true;
					throw new MailException(809, "The AuthorizationCode property must be set before calling this method.");
				}
				await EK(false);
			}
		}

		private async Task LoadSessionAsync()
		{
			if (KY(this.hgt))
			{
				hhs = IH();
				await EK(false);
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
				string text = await Is();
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
				Server.T(true);
				if (d > 0)
				{
					hhl = Clock.a() + d * TimeoutMultiplier;
				}
				while (Server.r() && !hhm)
				{
					await WaitForTimeoutAsync();
					await Server.WaitForTimeoutAsync();
					if (hhm)
					{
						Server.T(false);
					}
					if (d > 0 && Clock.a() > hhl)
					{
						Server.T(false);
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
