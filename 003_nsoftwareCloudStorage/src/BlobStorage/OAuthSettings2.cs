/*
 * Connects an OAuth authorizer base class to a ClientConfig object and to an owning HTTP
 * component. ConfigureRequest resets state and stores tenant, locale and client id in the
 * ClientConfig. Authorize then copies ClientConfig values into the base class's settings, fetches
 * a token and stores it with a "Bearer " prefix. It also writes the resulting authorization code,
 * access token and refresh token back into ClientConfig for the next call. IsOAuthSetting and
 * ProcessSetting let named configuration entries read or change authorizer and web-server options,
 * and log, error and SSL status events go to the owner with an "[OAuth] " prefix.
 */
using System;

namespace BlobStorage
{
	internal sealed class OAuthSettings2 : OAuthAuthorizer
	{
		/// <summary>
		/// Stays null when the constructor's component is not an HttpComponent; the Fire overrides
		/// then drop their messages.
		/// </summary>
		private HttpComponent owner;
		private ClientConfig clientConfig;
		private string authorization;
		private bool autoRefresh = true;
		private bool forceNew = false;

		/// <summary>
		/// These certificate values are combined into a handle only when OAuthWebServerCertSubject
		/// is written, so type, store and password must be set before the subject to take effect.
		/// </summary>
		private int certStoreType = 0;
		private byte[] certStore = ProviderBase.EmptyBytes;
		private string certStorePassword = "";
		private string certSubject = "";

		public OAuthSettings2(object parent, object context, object component)
			: base(parent, context)
		{
			if (component is HttpComponent)
			{
				this.owner = (HttpComponent)component;
			}

			authorization = "";

			clientConfig = new ClientConfig(this);
			autoRefresh = true;
		}

		/// <summary>
		/// Reset runs first, so any earlier ClientConfig values, token and PKCE changes are cleared
		/// before the three new values are stored.
		/// </summary>
		public void ConfigureRequest(string tenant, string locale, string clientId)
		{
			Reset();

			clientConfig.SetTenant(tenant);
			clientConfig.SetLocale(locale);
			clientConfig.SetClientId(clientId);
		}

		/// <summary>
		/// Ready means ClientConfig has a non-empty device name, the value Authorize passes to
		/// ClientId.
		/// </summary>
		public bool IsRequestReady()
		{
			return !ByteSlicer.IsNullOrEmpty(clientConfig.GetDeviceName());
		}

		public bool IsAutoRefresh()
		{
			return autoRefresh;
		}

		public string GetAccessToken()
		{
			return authorization;
		}

		/// <summary>
		/// Returns the live ClientConfig reference, so changes made through it are what Authorize
		/// reads next.
		/// </summary>
		public ClientConfig AccessTokenLifetime()
		{
			return clientConfig;
		}

        public override void Reset()
		{
			clientConfig.ResetClientConfig();

			autoRefresh = true;
			forceNew = false;
			authorization = "";

			// PKCE is turned on with method 2 after base.Reset, so these values are the ones in
			// effect after every reset, whatever the base call leaves.
			base.Reset();

			UsesPkce(true);
			PkceMethod(2);
		}

		public void Authorize(bool interactive)
		{
			AllowLaunchBrowser(interactive);

			// Each ClientConfig value is copied into a base setting in the pairing shown; the same
			// fields receive the results at the end, so values round-trip through ClientConfig
			// between calls.
			AccessToken(clientConfig.GetServerAddress());
			Scope(clientConfig.GetClientId());
			this.ClientId(clientConfig.GetDeviceName());
			this.ClientSecret(clientConfig.GetSessionKey());
			this.AuthMode(clientConfig.GetProfile());
			GrantType(clientConfig.GetReadTimeout());
			RefreshToken(clientConfig.GetRegion());
			RedirectUri(clientConfig.GetEndpoint());
			Head(clientConfig.GetTenant());
			ServerTokenUrl(clientConfig.GetLocale());

			// The stored authorization code is supplied only when AuthMode is 1.
			if (AuthMode() == 1)
			{				
				AuthorizationCode(clientConfig.GetUserAgent());
			}

			try
			{
				authorization = GetAccessToken(forceNew);
			}
			catch (MailProtocolException ex)
			{
				// For a non-interactive call, error 816 is turned into 701 with a fixed message;
				// every other error, and 816 in interactive mode, propagates.
				if (!interactive && ex.GetErrorCode() == 816)
				{
					throw new MailProtocolException(701, "Access token is not set or expired.");
				}

				throw ex;
			}

			// The comparison is ordinal and case-sensitive: "abc" becomes "Bearer abc", "Bearer
			// abc" stays as it is, and "bearer abc" becomes "Bearer bearer abc".
			if (!authorization.StartsWith("Bearer ", System.StringComparison.Ordinal))
			{
				authorization = "Bearer " + authorization;
			}


			// Reached only after a successful token fetch, so a thrown error leaves ClientConfig
			// as it was before the call.
			clientConfig.SetUserAgent(AuthorizationCode());
			clientConfig.SetServerAddress(this.AccessToken());
			clientConfig.SetRegion(this.RefreshToken());
		}

		/// <summary>
		/// Lists the names ProcessSetting handles in its own branches; any other name there goes to
		/// base.HandleProperty.
		/// </summary>
		public bool IsOAuthSetting(ConfigEntry entry)
		{
			if ((
			entry.NameEquals("OAuthAccessTokenExpiration") ||
			entry.NameEquals("OAuthAuthorizationTokenType") ||
			entry.NameEquals("OAuthAutomaticRefresh") ||
			entry.NameEquals("OAuthBrowserResponseTimeout") ||
			entry.NameEquals("OAuthIncludeEmptyRedirectURI") ||
			entry.NameEquals("OAuthJWTPayload") ||
			entry.NameEquals("OAuthJWTXPath") ||
			entry.NameEquals("OAuthJWTXText") ||
			entry.NameEquals("OAuthJWTXChildCount") ||
			entry.NameEquals("OAuthJWTXChildName") ||
			entry.NameEquals("OAuthJWTXChildXText") ||
			entry.NameEquals("OAuthJWTXElement") ||
			entry.NameEquals("OAuthJWTXParent") ||
			entry.NameEquals("OAuthJWTXSubTree") ||

			entry.NameEquals("OAuthParamCount") ||
			entry.NameEquals("OAuthParamName") ||
			entry.NameEquals("OAuthParamValue") ||
			entry.NameEquals("OAuthPasswordGrantUsername") ||
			entry.NameEquals("OAuthPKCEChallengeEncoding") ||
			entry.NameEquals("OAuthReUseWebServer") ||
			entry.NameEquals("OAuthUsePKCE") ||
			entry.NameEquals("OAuthWebServerFailedResponse") ||
			entry.NameEquals("OAuthWebServerHost") ||
			entry.NameEquals("OAuthWebServerPort") ||
			entry.NameEquals("OAuthWebServerResponse") ||
			entry.NameEquals("OAuthWebServerCertStore") ||
			entry.NameEquals("OAuthWebServerCertStorePassword") ||
			entry.NameEquals("OAuthWebServerCertStoreType") ||
			entry.NameEquals("OAuthWebServerCertSubject") ||
			entry.NameEquals("OAuthWebServerSSLEnabled") ||
			entry.NameEquals("OAuthWebServerActive")) 
			
			|| entry.NameEquals("OAuthSSLProvider"))
			{
				return true;
            }

			return false;
		}

		/// <summary>
		/// When entry.IsFlag() is true, the current value is returned as text; otherwise the
		/// entry's value is applied and the method returns an empty string. Names with no setter
		/// branch, such as OAuthJWTPayload, return empty and change nothing when not flagged.
		/// </summary>
		public string ProcessSetting(ConfigEntry entry)
		{
			// The flag test is part of this condition, so a non-flag OAuthAccessTokenExpiration
			// entry matches no branch below and falls through to base.HandleProperty.
			if (entry.NameEquals("OAuthAccessTokenExpiration") && entry.IsFlag())
			{
				return base.AccessTokenLifetime().ToString() ?? "";
			}
			else if (entry.NameEquals("OAuthAuthorizationTokenType"))
			{
				if (entry.IsFlag()) return TokenTypeName();
                ParseTokenType(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthAutomaticRefresh"))
			{
				if (entry.IsFlag()) return autoRefresh ? "True" : "False";
				autoRefresh = entry.AsBool();
			}
			else if (entry.NameEquals("OAuthBrowserResponseTimeout"))
			{
				if (entry.IsFlag()) return BrowserResponseTimeout().ToString() ?? "";
				BrowserResponseTimeout(entry.AsInt());
			}
			else if (entry.NameEquals("OAuthIncludeEmptyRedirectURI"))
			{
				if (entry.IsFlag()) return IncludeEmptyRedirectUri() ? "True" : "False";
				IncludeEmptyRedirectUri(entry.AsBool());
			}
			else if (entry.NameEquals("OAuthJWTPayload"))
			{
				if (entry.IsFlag()) return JwtPayload();
			}
			else if (entry.NameEquals("OAuthJWTXPath"))
			{
				if (entry.IsFlag()) return JwtXPath();
                JwtXPath(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthJWTXText"))
			{
				if (entry.IsFlag()) return JwtXText();
			}
			else if (entry.NameEquals("OAuthJWTXChildCount"))
			{
				if (entry.IsFlag()) return JwtXChildCount().ToString() ?? "";
			}
			else if (entry.NameEquals("OAuthJWTXChildName"))
			{
				if (entry.IsFlag())
				{
					// An index outside 0 to JwtXChildCount()-1 skips the return and yields the
					// empty string at the end.
					int index = entry.GetQualifierInt();
					if (index >= 0 && index < JwtXChildCount()) return JwtXChildName(index);
				}
			}
			else if (entry.NameEquals("OAuthJWTXChildXText"))
			{
				if (entry.IsFlag())
				{
					int index = entry.GetQualifierInt();
					if (index >= 0 && index < JwtXChildCount()) return JwtXChildXText(index);
				}
			}
			else if (entry.NameEquals("OAuthJWTXElement"))
			{
				if (entry.IsFlag()) return JwtXElement();
			}
			else if (entry.NameEquals("OAuthJWTXParent"))
			{
				if (entry.IsFlag()) return JwtXParent();
			}
			else if (entry.NameEquals("OAuthJWTXSubTree"))
			{
				if (entry.IsFlag()) return JwtXSubTree();
			}
			else if (entry.NameEquals("OAuthParamCount"))
			{
				if (entry.IsFlag()) return this.CustomParams().Count.ToString() ?? "";
				int count = entry.AsInt();

				// The list only grows: with 1 parameter and a count of 3, two empty OAuthParameter
				// objects are added; a count of 0, a negative count, or one below the current size
				// changes nothing.
				while (count > 0 && this.CustomParams().Count < count)
				{
					this.CustomParams().Add(new OAuthParameter());
				}

			}
			else if (entry.NameEquals("OAuthParamName"))
			{
				int index = entry.GetQualifierInt();

				// An index at or past Count returns empty for both reads and writes, so names or
				// values can be set only after OAuthParamCount has made room.
				if (!(index < this.CustomParams().Count)) return "";

				if (entry.IsFlag()) return ((OAuthParameter)(this.CustomParams()[index])).GetName();
                ((OAuthParameter)(this.CustomParams()[index])).SetName(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthParamValue"))
			{
				int index = entry.GetQualifierInt();

				if (!(index < this.CustomParams().Count)) return "";

				if (entry.IsFlag()) return ((OAuthParameter)(this.CustomParams()[index])).GetValue();
                ((OAuthParameter)(this.CustomParams()[index])).SetValue(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthPasswordGrantUsername"))
			{
				if (entry.IsFlag()) return Username();
                Username(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthPKCEChallengeEncoding"))
			{
				if (entry.IsFlag()) return PkceMethod().ToString() ?? "";
                PkceMethod(entry.AsInt());
			}
			else if (entry.NameEquals("OAuthReUseWebServer"))
			{
				if (entry.IsFlag()) return ReuseWebServer() ? "True" : "False";
				ReuseWebServer(entry.AsBool());
			}
			else if (entry.NameEquals("OAuthUsePKCE"))
			{
				if (entry.IsFlag()) return UsesPkce() ? "True" : "False";
				UsesPkce(entry.AsBool());
			}
			else if (entry.NameEquals("OAuthWebServerFailedResponse"))
			{
				if (entry.IsFlag()) return WebServerFailedResponse();
                WebServerFailedResponse(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthWebServerHost"))
			{
				if (entry.IsFlag()) return WebServerHost();
                WebServerHost(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthWebServerPort"))
			{
				if (entry.IsFlag()) return ServerPort().ToString() ?? "";
                ServerPort(entry.AsInt());
			}
			else if (entry.NameEquals("OAuthWebServerResponse"))
			{
				if (entry.IsFlag()) return WebServerResponse();
				WebServerResponse(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthWebServerCertStore"))
			{
				if (entry.IsFlag()) return ByteSlicer.BytesToString(certStore);
				certStore = ByteSlicer.StringToBytes(entry.GetValue());
			}
			else if (entry.NameEquals("OAuthWebServerCertStorePassword"))
			{
				if (entry.IsFlag()) return certStorePassword;
				certStorePassword = entry.GetValue();
			}
			else if (entry.NameEquals("OAuthWebServerCertStoreType"))
			{
				if (entry.IsFlag()) return certStoreType.ToString() ?? "";
				certStoreType = entry.AsInt();
			}
			else if (entry.NameEquals("OAuthWebServerCertSubject"))
			{
				if (entry.IsFlag()) return certSubject;
				certSubject = entry.GetValue();
				// Setting the subject is the step that applies the certificate to the authorizer.
				SslCertificate(new CertificateHandle(certStoreType, certStore, certStorePassword, certSubject));
			}
			else if (entry.NameEquals("OAuthWebServerSSLEnabled"))
			{
				if (entry.IsFlag()) return UseHttps() ? "True" : "False";
				UseHttps(entry.AsBool());
			}
			else if (entry.NameEquals("OAuthWebServerActive"))
			{
				if (entry.IsFlag()) return IsWebServerRunning() ? "True" : "False";
				if (entry.AsBool())
				{
					StartWebServer();
				}
				else
				{
					this.StopWebServer();
				}
			}
			else if (entry.NameEquals("OAuthSSLProvider"))
			{
				if (entry.IsFlag()) return ((ISslCertificateSettings)this).GetSslProvider().ToString() ?? "";
				SetSslProvider(entry.AsInt());
			}
			else return base.HandleProperty(entry);

			return "";
		}

		
		/// <summary>
		/// Prefixes "[OAuth] " and passes the message to the owner; with no owner, the message is
		/// dropped.
		/// </summary>
		public override void FireLog(int level, string message, string logType)
		{
			if (this.owner != null)
			{
				this.owner.FireLog(level, "[OAuth] " + message, logType);
			}
		}

		public override void FireError(int code, string description)
		{
			if (this.owner != null)
			{
				this.owner.FireError(code, "[OAuth] " + description);
			}
		}

		public override void FireSSLStatus(string message)
		{
			if (this.owner != null)
			{
				this.owner.FireSSLStatus("[OAuth] " + message);
			}
		}
	}
}
