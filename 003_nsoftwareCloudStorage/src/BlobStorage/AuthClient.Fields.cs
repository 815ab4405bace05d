using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace BlobStorage {
// AuthClient's main piece: its constructor, fields, accessors and small methods (the async counterpart of
// OAuthAuthorizer, whose behaviour each member follows). Members named like a member of HttpClientSession or
// ProxyConnection are AuthClient's own (`new`): OAuthConnection and the pieces call them by these names.
internal partial class AuthClient : HttpClientSession {
	private new IBrowserEvents listener = null;
	internal HttpSession Server;
	private StreamProcessor responseJson; // the token response
	private StreamProcessor jwtJson;    // the access token's JWT payload

	private string accessToken = "";    // AccessToken
	private string authorizationCode = ""; // AuthorizationCode (the device code too)
	private string scope = "";          // AuthorizationScope
	private bool rebuildAuthorizationUrl = true; // the authorization URL is rebuilt before use
	private string clientId = "";       // ClientId
	private int clientProfile = 0;      // ClientProfile: 0 application, 1 web, 2 device, 3 mobile, 4 JWT
	private string tokenUrl = "";       // ServerTokenURL
	private string clientSecret = "";   // ClientSecret
	private string serverAuthUrl = "";  // ServerAuthURL
	private string refreshToken = "";   // RefreshToken
	private string authorizationUrl = ""; // AuthorizationURL
	private string redirectUri = "";       // ReturnURL
	private bool reuseWebServer = true; // ReUseWebServer
	private string webServerHost = "localhost"; // WebServerHost
	private long expiresIn = 1000;      // expires_in of the last token (seconds)
	private long browserDeadline = 0;   // when the browser's response times out
	private bool cancelled = false;     // cancelled
	private int grantType = 0;          // GrantType: 0 code, 1 implicit, 2 password, 3 client credentials, 4 admin consent
	private List<string> tokenInfoNames = new List<string>(); // TokenInfoFieldName
	private List<string> tokenInfoValues = new List<string>(); // TokenInfoFieldValue
	private string jwtAssertion = "";   // the JWT assertion
	private string jwtPayload = "";     // JWTPayload
	private int jwtCertStoreType = 0;   // JWTCertStoreType
	private string jwtCertStore = "";   // JWTCertStore
	private string jwtCertStorePassword = ""; // JWTCertStorePassword
	private string jwtCertSubject = "*"; // JWTCertSubject
	private string jwtSubject = "";     // JWTSubject
	private string jwtIssuer = "";      // JWTIssuer
	private string jwtAudience = "";    // JWTAudience
	private string jwtSignatureAlgorithm = "RS256"; // JWTSignatureAlgorithm
	private string jwtHeader = "";         // JWTHeader
	private int jwtValidityTime = 3600; // JWTValidityTime
	private int jwtServiceProvider = 0; // JWTServiceProvider
	private StringList extraParamNames = new StringList(); // FormVarName
	private StringList extraParamValues = new StringList(); // FormVarValue
	private bool includeEmptyRedirectUri = true; // IncludeEmptyRedirectURI
	private int codeChallengeMethod = 0; // PKCE challenge method: 0 none, 1 plain, 2 S256
	private bool usePkce = false;
	private List<string> tokenCacheKeys = new List<string>(); // token cache: keys
	private List<string> tokenCacheValues = new List<string>(); // token cache: 4 values a key
	private bool encodeToken = true;    // EncodeBearerToken
	private bool createNoWindow = true; // CreateNoWindow
	private string tokenInfoUrl = "https://www.googleapis.com/oauth2/v1/tokeninfo";   // TokenInfoURL
	private int browserResponseTimeout = 0; // BrowserResponseTimeout (seconds)
	internal string username = "";      // Username (password grant)
	private bool credentialsInBody = false; // IncludeClientCredsInBody
	private int pollInterval = 5;
	private int authMode = 0;              // AuthMethod: 0 credentials in the body, 1 Basic
	private int tokenType = 0;             // 0 Bearer, 1 MAC
	private string responseType = "";
	private string state = "";
	private bool retryEnabled = true;
	private bool allowLaunchBrowser = true;
	private string resource = "";          // Office365Resource
	private string deviceGrantType = "http://oauth.net/grant_type/device/1.0";   // DeviceGrantType
	private string pkceVerifier = "";   // PKCEVerifier
	private string office365Capability = ""; // Office365ServiceCapability
	private string office365ApiVersion = ""; // Office365ServiceAPIVersion
	private string office365Endpoint = ""; // Office365ServiceEndpoint
	private string responseCompanyImage = ""; // ResponseCompanyImage
	private string responseProductImage = ""; // ResponseProductImage
	private string responseProductUrl = ""; // ResponseProductURL
	private string responseCompanyUrl = ""; // ResponseCompanyURL
	private string tokenCacheFile = ""; // the token cache file
	private string responseHelpUrl = ""; // ResponseHelpURL
	private string responseLicenseUrl = ""; // ResponseLicenseURL
	private string SuccessTitle = "Authorization Successful";
	private string SuccessBody = "Access to your account was successfully authorized. You may now close this window.";
	private string ErrorTitle = "Authorization Failed";
	private string ErrorBody = "Access to your account could not be authorized. Please check your user and connection details and try again.";
	private string SuccessPage = "";       // WebServerResponse
	private string FailurePage = "";       // WebServerFailedResponse
	private int ResponseMode = 0;
	private string Tenant = "";
	private bool AdminConsent = false;
	private string Error = "";
	private string ErrorDescription = "";
	private ObjectList2 Pairs = new ObjectList2();   // the authorization URL's parameters, then the token response's fields
	private object OwnerKey = null;
	private System.Collections.Specialized.NameValueCollection RequestLog = new System.Collections.Specialized.NameValueCollection();
	private Waiter completionWaiter = new Waiter();

	// the PKCE challenge method, 0 while PKCE is off
	private int pkceMode { get { return usePkce ? codeChallengeMethod : 0; } }

	// the owner thread's wait for queued redirect requests
	private sealed class Waiter {
		private int count = 0;
		public bool IsEmpty() { return count == 0; }
		public async Task ResetAsync() { count = 0; await Task.Yield(); }
	}

	public AuthClient(object owner, object context) : base(owner, context) {
		if (owner is IBrowserEvents) {
			this.listener = (IBrowserEvents)owner;
		}
		Server = new HttpSession(this, context);
		responseJson = new StreamProcessor(this, context);
		jwtJson = new StreamProcessor(this, context);
		ClearSettings();
	}

	// the settings' defaults (OAuthAuthorizer.ClearSettings)
	internal void ClearSettings() {
		accessToken = "";
		authorizationCode = "";
		scope = "";
		authorizationUrl = "";
		rebuildAuthorizationUrl = true;
		Pairs.Clear();
		refreshToken = "";
		redirectUri = "";
		cancelled = false;
		browserResponseTimeout = 0;
		browserDeadline = 0;
		tokenInfoNames.Clear();
		tokenInfoValues.Clear();
		tokenInfoUrl = "https://www.googleapis.com/oauth2/v1/tokeninfo";
		deviceGrantType = "http://oauth.net/grant_type/device/1.0";
		createNoWindow = true;
		jwtCertStore = "";
		jwtCertStoreType = 0;
		jwtCertStorePassword = "";
		jwtCertSubject = "*";
		jwtSubject = "";
		jwtIssuer = "";
		jwtAudience = "";
		jwtValidityTime = 3600;
		jwtSignatureAlgorithm = "RS256";
		jwtPayload = "";
		jwtAssertion = "";
		jwtServiceProvider = 0;
		extraParamNames.Clear();
		extraParamValues.Clear();
		office365Capability = "";
		office365ApiVersion = "";
		office365Endpoint = "";
		grantType = 0;
		state = "";
		responseType = "";
		encodeToken = true;
		allowLaunchBrowser = true;
		codeChallengeMethod = 0;
		pkceVerifier = "";
		tokenCacheFile = "";
		tokenCacheKeys.Clear();
		tokenCacheValues.Clear();
	}

	// the request: URL, body, send (1 GET, 2 POST, 4 reset) and the response's body
	internal void SetRequestUrl(string url) { tj(url, false); }
	internal void SetRequestBody(byte[] data) { SetPostData(data, 0, data.Length); }
	internal async Task FinishAsync2() { await SendRequestAsync(0); }
	internal async Task ClearRequestBodyAsync() { SetRequestBody(Defaults.bbw); await Task.Yield(); }
	internal void SetAuthUser(string user) { X = user; }
	internal void SetAuthPassword(string password) { fuu = password; }

	internal static bool IsEmpty(string value) { return (value == null) || !(value.Length > 0); }
	internal static bool AreEqual(string a, string b) { return string.Equals(a, b); }

	// AccessToken, AuthorizationCode, AuthorizationScope, ClientId, ClientSecret, ClientProfile, GrantType,
	// RefreshToken, ReturnURL, ServerAuthURL, ServerTokenURL
	internal void SetAccessToken(string value) { accessToken = value; }
	internal string GetOAuthToken() { return accessToken; }
	internal void SetAuthorizationCode(string value) { authorizationCode = value; }
	internal string GetAuthorizationCode() { return authorizationCode; }
	internal void SetScope(string value) { scope = value; }
	internal void SetClientId(string value) { clientId = value; }
	internal void SetClientSecret(string value) { clientSecret = value; }
	internal void SetClientProfile(int value) { clientProfile = value; }
	internal int GetClientProfile() { return clientProfile; }
	internal void SetGrantType(int value) { grantType = value; }
	internal void SetRefreshToken(string value) { refreshToken = value; }
	internal string GetRefreshToken() { return refreshToken; }
	internal void SetRedirectUri(string value) { redirectUri = value; }
	internal void SetState(string value) { state = value; }
	internal void SetServerAuthUrl(string value) { serverAuthUrl = value; }
	internal void SetTokenUrl(string value) { tokenUrl = value; }
	internal void SetAllowLaunchBrowser(bool value) { allowLaunchBrowser = value; }
	internal bool GetAllowLaunchBrowser() { return allowLaunchBrowser; }

	// the token cache's key and the values handed to OnTokenReceived / OnAuthorizationComplete
	internal string BuildCacheKey(int type, string id, string secret, string authUrl, string tokenUrl, string tokenScope) {
		return "OauthGrantType=" + type + "\r\nOauthClientID=" + id + "\r\nOauthClientSecret=" + secret + "\r\nOauthServerAuthURL=" + authUrl + "\r\nOauthServerTokenURL=" + tokenUrl + "\r\nOauthAuthorizationScope=" + tokenScope + "\r\n";
	}
	internal string GetCacheKey() { return BuildCacheKey(grantType, clientId, clientSecret, serverAuthUrl, tokenUrl, scope); }
	internal int GetGrantType() { return grantType; }
	internal string GetClientId() { return clientId; }
	internal string GetClientSecret() { return clientSecret; }
	internal string GetServerAuthUrl() { return serverAuthUrl; }
	internal string GetTokenUrl() { return tokenUrl; }
	internal string GetScope() { return scope; }
	internal bool UsesHostedRedirect() { return false; }     // the hosted redirect (OAuthAuthorizer.UsesHostedRedirect), off as there
	internal string GetRedirectUri() { return redirectUri; }

	// expires_in
	internal void SetExpiresIn(string value) {
		try {
			expiresIn = int.Parse(value.Trim());
		} catch (Exception) {
			expiresIn = 1000;
		}
	}
	internal long GetExpiresIn() { return expiresIn; }

	// AuthorizationTokenType
	internal void SetTokenType(string value) {
		value = value.ToLower(CultureInfo.InvariantCulture);
		if (value.Equals("bearer")) {
			tokenType = 0;
		} else if (value.Equals("mac")) {
			tokenType = 1;
		}
	}
	internal string GetTokenType() {
		switch (tokenType) {
			case 0:
				return "Bearer";
			case 1:
				return "MAC";
		}
		return "Unknown";
	}

	// the web server's pages, host, port, reuse, SSL and its being active
	internal void SetWebServerResponse(string value) { SuccessPage = value; }
	internal string GetWebServerResponse() { return SuccessPage; }
	internal void SetWebServerFailedResponse(string value) { FailurePage = value; }
	internal string GetWebServerFailedResponse() { return FailurePage; }
	internal void SetWebServerHost(string value) { webServerHost = value; }
	internal string GetWebServerHost() { return webServerHost; }
	internal void SetWebServerPort(int value) { Server.SetLocalPort(value); }
	internal int GetWebServerPort() { return Server.GetLocalPort(); }
	internal void SetReuseWebServer(bool value) { reuseWebServer = value; }
	internal bool GetReuseWebServer() { return reuseWebServer; }
	private bool useHttps = false;
	internal void SetWebServerSslEnabled(bool value) { useHttps = value; }
	internal bool GetWebServerSslEnabled() { return useHttps; }
	internal bool IsWebServerActive() { return Server.GetTimeout(); }
	internal void SetWebServerCertificate(CertificateHandle certificate) { Server.SetSslCertificate(certificate); }

	// BrowserResponseTimeout, IncludeEmptyRedirectURI, PasswordGrantUsername, PKCE
	internal void SetBrowserResponseTimeout(int value) { browserResponseTimeout = value; }
	internal int GetBrowserResponseTimeout() { return browserResponseTimeout; }
	internal void SetIncludeEmptyRedirectUri(bool value) { includeEmptyRedirectUri = value; }
	internal bool GetIncludeEmptyRedirectUri() { return includeEmptyRedirectUri; }
	internal void SetPasswordGrantUsername(string value) { username = value; }
	internal void SetCodeChallengeMethod(int value) { codeChallengeMethod = value; }
	internal int GetCodeChallengeMethod() { return codeChallengeMethod; }
	internal void SetUsePkce(bool value) { usePkce = value; }
	internal bool GetUsePkce() { return usePkce; }
	internal string GetPkceVerifier() { return pkceVerifier; }
	internal void SetPkceVerifier(string value) { pkceVerifier = value; }
	internal string GetCodeChallenge() {
		if (pkceVerifier.Length == 0) {
			byte[] random = new byte[32];
			using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(random);
			pkceVerifier = Base64Url(random);
		}
		if (codeChallengeMethod == 2) {
			using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create()) {
				return Base64Url(sha.ComputeHash(ByteSlicer.GetDefaultBytes(pkceVerifier)));
			}
		}
		return pkceVerifier;
	}
	private static string Base64Url(byte[] data) {
		return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}

	// the JWT: header, signature algorithm, payload's XPath
	internal void SetJwtHeader(string value) { jwtHeader = value; }
	internal string GetJwtHeader() { return jwtHeader; }
	internal string GetJwtSignatureAlgorithm() { return jwtSignatureAlgorithm; }
	internal void SetJwtSignatureAlgorithm(string value) { jwtSignatureAlgorithm = value; }
	internal string GetJwtPayload() { return jwtPayload; }
	internal void SetJwtXPath(string value) { jwtJson.SetPendingError(value); }
	internal string GetJwtXPath() { return jwtJson.GetLastToken(); }
	internal string GetJwtXText() { return jwtJson.GetErrorMessage(); }
	internal int GetJwtXChildCount() { return jwtJson.GetIndentLevel(); }
	internal string GetJwtXChildName(int index) { return ((XmlTreeNode)jwtJson.GetEvents()[index]).r(); }
	internal string GetJwtXChildXText(int index) { return ((XmlTreeNode)jwtJson.GetEvents()[index]).pp(); }
	internal string GetJwtXElement() { return jwtJson.GetTimeout(); }
	internal string GetJwtXParent() { return jwtJson.GetRecordFileName(); }
	internal string GetJwtXSubTree() { return jwtJson.ResetState3(); }

	// Office365Resource
	internal void SetOffice365Resource(string value) { resource = value; }
	internal string GetOffice365Resource() { return resource; }

	// the authorization URL's parameters
	internal ObjectList2 GetParams() { return Pairs; }
	internal int FindParamIndex(string name, bool encoded) {
		for (int index = 0; index < Pairs.Count; index++) {
			NameValuePair param = (NameValuePair)Pairs[index];
			if (param.IsEncoded() == encoded && param.Name().Equals(name)) return index;
		}
		return -1;
	}
	internal void SetParam(string name, string value) {
		name = name.ToLower(CultureInfo.InvariantCulture);
		int index = FindParamIndex(name, true);
		if (index >= 0) {
			((NameValuePair)Pairs[index]).SetValue(value);
		} else {
			Pairs.Add(new NameValuePair(name, value));
		}
	}

	// a field of the token response
	internal string GetResponseValue(string name) {
		for (int index = 0; index < Pairs.Count; index++) {
			NameValuePair param = (NameValuePair)Pairs[index];
			if (!param.IsEncoded() && string.Equals(param.Name(), name, StringComparison.OrdinalIgnoreCase)) return param.Value();
		}
		return "";
	}

	// a field of the current JSON object of the token response
	internal string GetJsonField(string name) {
		ObjectList children = responseJson.GetEvents();
		for (int index = 0; index < children.Count; index++) {
			XmlTreeNode child = (XmlTreeNode)children[index];
			if (child.r().Equals(name)) return child.pp();
		}
		return "";
	}

	internal bool UsesGrantType(int type) { return type == grantType && (clientProfile == 0 || clientProfile == 3); }
	internal bool ExpectsAccessToken() { return true; }
	internal string TransformValue(string input) { return ByteSlicer.EncodeText(3, input); }

	// wait the polling interval (seconds), or a moment between tries of the cache file's lock
	internal async Task WaitSecondsAsync(int seconds) { await Task.Delay(seconds * 1000); }
	internal async Task WaitForLockAsync() { await Task.Delay(10); }

	// split text at separator into target
	internal void SplitInto(string text, string separator, StringList target) {
		string[] parts = StringUtil.SplitAt(text, separator, false);
		for (int index = 0; index < parts.Length; index++) {
			if (parts[index].Length > 0) target.AddText(parts[index]);
		}
	}

	// the browser's command (OAuthAuthorizer.GetBrowserCommand) and its start
	internal string GetBrowserCommand() {
		string platform = "win";
		if (Environment.OSVersion.Platform == PlatformID.Unix) {
			if (Directory.Exists("/Applications") && Directory.Exists("/System")) platform = "mac";
			else platform = "linux";
		}
		if (platform.Equals("win")) return "cmd.exe /C start";
		if (platform.Equals("mac")) return "open";
		return "xdg-open";
	}

	internal void StartBrowser(string command, string arguments, bool wait, bool createNoWindow) {
		try {
			if (Environment.OSVersion.Platform != PlatformID.Unix) {
				arguments = arguments.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
			}
			command = command + " " + arguments;
			arguments = command.Substring(command.IndexOf(' '));
			command = command.Substring(0, command.IndexOf(' '));
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.FileName = command;
			process.StartInfo.Arguments = arguments;
			process.StartInfo.CreateNoWindow = createNoWindow;
			process.Start();
			if (wait) {
				process.WaitForExit();
				process.Close();
			}
		} catch (Exception ex) {
			throw new MailException(ex);
		}
	}

	// the JWT assertion (OAuthAuthorizer.CreateJwt), signed RS256 with the JWTCertStore's key
	internal string CreateJwt() {
		string issuer = jwtIssuer;
		string subject = jwtSubject;
		if (jwtServiceProvider == 1) {
			if (StringUtil.IsNullOrEmpty(issuer)) issuer = clientId;
			if (StringUtil.IsNullOrEmpty(subject)) subject = clientId;
		}
		CertificateHandle certificate = new CertificateHandle(jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject);
		string header = "{\"typ\":\"JWT\",\"alg\":\"" + jwtSignatureAlgorithm + "\"" + (jwtServiceProvider == 1 ? ",\"x5t\":\"" + Base64Url(StringUtil.HexToBytes(certificate.Hi())) + "\"" : "") + "}";
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		string payload = "{\"iss\":\"" + issuer + "\",\"scope\":\"" + scope + "\",\"aud\":\"" + jwtAudience + "\",\"iat\":" + now + ",\"exp\":" + (now + jwtValidityTime) + ",\"sub\":\"" + subject + "\"}";
		string jwt = Base64Url(ByteSlicer.GetDefaultBytes(header)) + "." + Base64Url(ByteSlicer.GetDefaultBytes(payload));
		if (!StringUtil.Xd(jwtSignatureAlgorithm, "RS256")) throw new MailException(814, "Invalid JWT signature algorithm.");
		System.Security.Cryptography.RSA key = certificate.GetRsaPrivateKey();
		byte[] signature = key.SignData(ByteSlicer.GetDefaultBytes(jwt), System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
		return jwt + "." + Base64Url(signature);
	}

	// a redirect request queued for the owner thread
	internal async Task WaitAuthAsync(int index) {
		string connectionId = RequestLog.GetKey(index);
		string requestUrl = RequestLog.Get(index);
		RequestLog.Remove(connectionId);
		await SendRequestAsync(connectionId, requestUrl);
	}
}
}
