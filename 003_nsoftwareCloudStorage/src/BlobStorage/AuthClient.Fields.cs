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
	private StreamProcessor hhf;           // the token response
	private StreamProcessor hhg;           // the access token's JWT payload

	private string hgt = "";               // AccessToken
	private string hgu = "";               // AuthorizationCode (the device code too)
	private string hgv = "";               // AuthorizationScope
	private bool hgw = true;               // the authorization URL is rebuilt before use
	private string hgx = "";               // ClientId
	private int hgy = 0;                   // ClientProfile: 0 application, 1 web, 2 device, 3 mobile, 4 JWT
	private string hgz = "";               // ServerTokenURL
	private new string k = "";             // ClientSecret
	private new string m = "";             // ServerAuthURL
	private new string s = "";             // RefreshToken
	private new string E = "";             // AuthorizationURL
	private string redirectUri = "";       // ReturnURL
	private bool hhc = true;               // ReUseWebServer
	private string hhe = "localhost";      // WebServerHost
	private long hhk = 1000;               // expires_in of the last token (seconds)
	private long hhl = 0;                  // when the browser's response times out
	private bool hhm = false;              // cancelled
	private int hhn = 0;                   // GrantType: 0 code, 1 implicit, 2 password, 3 client credentials, 4 admin consent
	private List<string> hhq = new List<string>();   // TokenInfoFieldName
	private List<string> hhr = new List<string>();   // TokenInfoFieldValue
	private string hhs = "";               // the JWT assertion
	private string hht = "";               // JWTPayload
	private int hhu = 0;                   // JWTCertStoreType
	private new string F = "";             // JWTCertStore
	private string baseUrl = "";           // JWTCertStorePassword
	private string hhv = "*";              // JWTCertSubject
	private string hhw = "";               // JWTSubject
	private string hhx = "";               // JWTIssuer
	private string hhy = "";               // JWTAudience
	private string hhz = "RS256";          // JWTSignatureAlgorithm
	private string jwtHeader = "";         // JWTHeader
	private int hia = 3600;                // JWTValidityTime
	private int hib = 0;                   // JWTServiceProvider
	private StringList hic = new StringList();       // FormVarName
	private StringList hid = new StringList();       // FormVarValue
	private bool hif = true;               // IncludeEmptyRedirectURI
	private int hih = 0;                   // PKCE challenge method: 0 none, 1 plain, 2 S256
	private bool usePkce = false;
	private List<string> hij = new List<string>();   // token cache: keys
	private List<string> hik = new List<string>();   // token cache: 4 values a key
	private bool hil = true;               // EncodeBearerToken
	private bool him = true;               // CreateNoWindow
	private string G = "https://www.googleapis.com/oauth2/v1/tokeninfo";   // TokenInfoURL
	private new int d = 0;                 // BrowserResponseTimeout (seconds)
	internal new string y = "";             // Username (password grant)
	private new bool w = false;            // IncludeClientCredsInBody
	private int pollInterval = 5;
	private int authMode = 0;              // AuthMethod: 0 credentials in the body, 1 Basic
	private int tokenType = 0;             // 0 Bearer, 1 MAC
	private string responseType = "";
	private string state = "";
	private bool retryEnabled = true;
	private bool allowLaunchBrowser = true;
	private string resource = "";          // Office365Resource
	private string Tm = "http://oauth.net/grant_type/device/1.0";   // DeviceGrantType
	private string Ts = "";                // PKCEVerifier
	private new string TT = "";            // Office365ServiceCapability
	private string Tr = "";                // Office365ServiceAPIVersion
	private string TE = "";                // Office365ServiceEndpoint
	private string TF = "";                // ResponseCompanyImage
	private string TJ = "";                // ResponseProductImage
	private string TG = "";                // ResponseProductURL
	private string TW = "";                // ResponseCompanyURL
	private new string Tn = "";            // the token cache file
	private string pendingCode = "";       // ResponseHelpURL
	private string pendingState = "";      // ResponseLicenseURL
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

	// the names BlobStorage/AuthClient.Tokens.cs gives the same settings
	private string accessToken { get { return hgt; } set { hgt = value; } }
	private string refreshToken { get { return s; } set { s = value; } }
	private string clientId { get { return hgx; } set { hgx = value; } }
	private string clientSecret { get { return k; } set { k = value; } }
	private string scope { get { return hgv; } set { hgv = value; } }
	private string username { get { return y; } set { y = value; } }
	private string tokenUrl { get { return hgz; } set { hgz = value; } }
	private string serverAuthUrl { get { return m; } set { m = value; } }
	private string authorizationUrl { get { return E; } set { E = value; } }
	private int grantType { get { return hhn; } set { hhn = value; } }
	private int pkceMode { get { return usePkce ? hih : 0; } }
	private bool encodeToken { get { return hil; } }
	private bool credentialsInBody { get { return w; } }
	private bool completed { get { return hhm; } set { hhm = value; } }
	private StringList extraParamNames { get { return hic; } }
	private StringList extraParamValues { get { return hid; } }
	private string AuthCode { get { return hgu; } set { hgu = value; } }

	// the owner thread's wait for queued redirect requests
	private sealed class Waiter {
		private int count = 0;
		public bool IsEmpty() { return count == 0; }
		public bool r() { return count == 0; }
		public async Task P() { count = 0; await Task.Yield(); }
	}

	public AuthClient(object owner, object context) : base(owner, context) {
		if (owner is IBrowserEvents) {
			this.listener = (IBrowserEvents)owner;
		}
		Server = new HttpSession(this, context);
		hhf = new StreamProcessor(this, context);
		hhg = new StreamProcessor(this, context);
		IE();
	}

	// the settings' defaults (OAuthAuthorizer.ClearSettings)
	internal void IE() {
		hgt = "";
		hgu = "";
		hgv = "";
		E = "";
		hgw = true;
		Pairs.Clear();
		s = "";
		redirectUri = "";
		hhm = false;
		d = 0;
		hhl = 0;
		hhq.Clear();
		hhr.Clear();
		G = "https://www.googleapis.com/oauth2/v1/tokeninfo";
		Tm = "http://oauth.net/grant_type/device/1.0";
		him = true;
		F = "";
		hhu = 0;
		baseUrl = "";
		hhv = "*";
		hhw = "";
		hhx = "";
		hhy = "";
		hia = 3600;
		hhz = "RS256";
		hht = "";
		hhs = "";
		hib = 0;
		hic.Clear();
		hid.Clear();
		TT = "";
		Tr = "";
		TE = "";
		hhn = 0;
		state = "";
		responseType = "";
		hil = true;
		allowLaunchBrowser = true;
		hih = 0;
		Ts = "";
		Tn = "";
		hij.Clear();
		hik.Clear();
	}

	// the request: URL, body, send (1 GET, 2 POST, 4 reset) and the response's body
	internal void BF(string url) { tj(url, false); }
	internal void BZ(byte[] data) { SetPostData(data, 0, data.Length); }
	internal async Task Bj(int kind) { await SendRequestAsync(kind); }
	internal async Task ContinueAsync(int kind) { await SendRequestAsync(kind); }
	internal async Task FinishAsync2() { await SendRequestAsync(0); }
	internal async Task qp() { BZ(Defaults.bbw); await Task.Yield(); }
	internal void cA(string user) { X = user; }
	internal void co(string password) { fuu = password; }
	internal void SetAuthUser(string user) { X = user; }
	internal void SetAuthPassword(string password) { fuu = password; }

	internal static new bool KY(string value) { return IsEmpty(value); }
	internal static bool IsEmpty(string value) { return (value == null) || !(value.Length > 0); }
	internal static bool OC(string a, string b) { return string.Equals(a, b); }

	// AccessToken, AuthorizationCode, AuthorizationScope, ClientId, ClientSecret, ClientProfile, GrantType,
	// RefreshToken, ReturnURL, ServerAuthURL, ServerTokenURL
	internal void P(string value) { hgt = value; }
	internal string I() { return hgt; }
	internal new string GetUseMasterThread() { return hgt; }
	internal new void o(string value) { hgu = value; }
	internal new string GetTimeout() { return hgu; }
	internal new void B(string value) { hgv = value; }
	internal void c(string value) { hgx = value; }
	internal void V(string value) { k = value; }
	internal void U(int value) { hgy = value; }
	internal new int GetThreadUiCulture() { return hgy; }
	internal void SetRegion(int value) { hhn = value; }
	internal void r(string value) { s = value; }
	internal void SetRefreshToken(string value) { s = value; }
	internal string GetRefreshToken() { return s; }
	internal new string GetSupportedGroups() { return s; }
	internal void D(string value) { redirectUri = value; }
	internal void SetReturnUrl(string value) { state = value; }
	internal new void SetEncryptionKey(string value) { m = value; }
	internal void SetServerUrl(string value) { redirectUri = value; }
	internal void KP(string value) { hgz = value; }
	internal void EX(bool value) { allowLaunchBrowser = value; }
	internal bool IL() { return allowLaunchBrowser; }

	// the token cache's key and the values handed to OnTokenReceived / OnAuthorizationComplete
	internal new string j(int type, string id, string secret, string authUrl, string tokenUrl, string tokenScope) {
		return "OauthGrantType=" + type + "\r\nOauthClientID=" + id + "\r\nOauthClientSecret=" + secret + "\r\nOauthServerAuthURL=" + authUrl + "\r\nOauthServerTokenURL=" + tokenUrl + "\r\nOauthAuthorizationScope=" + tokenScope + "\r\n";
	}
	internal string IW() { return j(hhn, hgx, k, m, hgz, hgv); }
	internal string GetCacheId() { return IW(); }
	internal int GetProfile() { return hhn; }
	internal string GetServerUrl() { return hgx; }
	internal string GetClientName() { return k; }
	internal string GetClientCredential() { return m; }
	internal string GetRequestedScope() { return hgz; }
	internal string GetStoreKey() { return hgv; }
	internal bool IsServerUnset() { return false; }     // the hosted redirect (OAuthAuthorizer.UsesHostedRedirect), off as there
	internal string GetListenerHost() { return redirectUri; }
	internal int GetListenerPort() { return pC(); }

	// expires_in
	internal void KE(string value) {
		try {
			hhk = int.Parse(value.Trim());
		} catch (Exception) {
			hhk = 1000;
		}
	}
	internal long GetExpiresIn() { return hhk; }
	internal long pE() { return hhk; }
	internal new long ClearOwner() { return hhk; }

	// AuthorizationTokenType
	internal void KK(string value) {
		value = value.ToLower(CultureInfo.InvariantCulture);
		if (value.Equals("bearer")) {
			tokenType = 0;
		} else if (value.Equals("mac")) {
			tokenType = 1;
		}
	}
	internal string pI() {
		switch (tokenType) {
			case 0:
				return "Bearer";
			case 1:
				return "MAC";
		}
		return "Unknown";
	}
	internal new string IsTlsExtended() { return pI(); }

	// the web server's pages, host, port, reuse, SSL and its being active
	internal void KX(string value) { SuccessPage = value; }
	internal string pD() { return SuccessPage; }
	internal new string IsAllowResume() { return SuccessPage; }
	internal void KU(string value) { FailurePage = value; }
	internal string pH() { return FailurePage; }
	internal new string IsConnectPending() { return FailurePage; }
	internal void KF(string value) { hhe = value; }
	internal new string GetCertificate() { return hhe; }
	internal void KM(int value) { Server.SetLocalPort(value); }
	internal int pC() { return Server.GetLocalPort(); }
	internal new int IsExtendedRecords() { return pC(); }
	internal void KL(bool value) { hhc = value; }
	internal new bool GetClientCertificate() { return hhc; }
	private bool useHttps = false;
	internal void Ko(bool value) { useHttps = value; }
	internal new bool pV() { return useHttps; }
	internal new bool GetTextEncoding() { return useHttps; }
	internal new bool GetServerCertificate() { return Server.GetTimeout(); }
	internal new void Ks(CertificateHandle certificate) { Server.SetSslCertificate(certificate); }

	// BrowserResponseTimeout, IncludeEmptyRedirectURI, PasswordGrantUsername, PKCE
	internal void KV(int value) { d = value; }
	internal new int IsSessionAllowed() { return d; }
	internal void Kw(bool value) { hif = value; }
	internal new bool IsVerified() { return hif; }
	internal void Kr(string value) { y = value; }
	internal void KD(int value) { hih = value; }
	internal new int CloseAsync() { return hih; }
	internal void KQ(bool value) { usePkce = value; }
	internal new bool GetServiceName() { return usePkce; }
	internal string Q() { return Ts; }
	internal void Q(string value) { Ts = value; }
	internal string GetCodeChallenge() {
		if (Ts.Length == 0) {
			byte[] random = new byte[32];
			using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(random);
			Ts = Base64Url(random);
		}
		if (hih == 2) {
			using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create()) {
				return Base64Url(sha.ComputeHash(StringUtil.PA(Ts)));
			}
		}
		return Ts;
	}
	private static string Base64Url(byte[] data) {
		return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}

	// the JWT: header, signature algorithm, payload's XPath
	internal new void Kh(string value) { jwtHeader = value; }
	internal string pg() { return jwtHeader; }
	internal string IU() { return hhz; }
	internal void Es(string value) { hhz = value; }
	internal new string GetTlsVersion() { return hht; }
	internal void KT(string value) { hhg.SetPendingError(value); }
	internal new string IsCheckEnabled() { return hhg.GetLastToken(); }
	internal new string IsVersionSet() { return hhg.GetErrorMessage(); }
	internal new int IsKeyUpdateAllowed() { return hhg.GetIndentLevel(); }
	internal string KA(int index) { return ((XmlTreeNode)hhg.GetEvents()[index]).r(); }
	internal string KN(int index) { return ((XmlTreeNode)hhg.GetEvents()[index]).pp(); }
	internal new string IsSslEnabled() { return hhg.GetTimeout(); }
	internal new string IsCompressed() { return hhg.GetRecordFileName(); }
	internal new string ShutdownAsync() { return hhg.ResetState3(); }

	// Office365Resource
	internal void EB(string value) { resource = value; }
	internal string Io() { return resource; }

	// the authorization URL's parameters
	internal new ObjectList2 RunLoopAsync() { return Pairs; }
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
	internal string Kz(string name) { return GetResponseValue(name); }

	// a field of the current JSON object of the token response
	internal string EE(string name) {
		ObjectList children = hhf.GetEvents();
		for (int index = 0; index < children.Count; index++) {
			XmlTreeNode child = (XmlTreeNode)children[index];
			if (child.r().Equals(name)) return child.pp();
		}
		return "";
	}

	internal bool Kj(int type) { return type == hhn && (hgy == 0 || hgy == 3); }
	internal bool CheckOption(int type) { return Kj(type); }
	internal bool ExpectsAccessToken() { return true; }
	internal string TransformValue(string input) { return ByteSlicer.gg(3, input); }

	// wait the polling interval (seconds), or a moment between tries of the cache file's lock
	internal async Task EP(int seconds) { await Task.Delay(seconds * 1000); }
	internal async Task Ov() { await Task.Delay(10); }

	// split text at separator into target
	internal void a(string text, string separator, StringList target) {
		string[] parts = StringUtil.m(text, separator, false);
		for (int index = 0; index < parts.Length; index++) {
			if (parts[index].Length > 0) target.AddText(parts[index]);
		}
	}

	// the browser's command (OAuthAuthorizer.GetBrowserCommand) and its start
	internal string Ig() {
		string platform = "win";
		if (Environment.OSVersion.Platform == PlatformID.Unix) {
			if (Directory.Exists("/Applications") && Directory.Exists("/System")) platform = "mac";
			else platform = "linux";
		}
		if (platform.Equals("win")) return "cmd.exe /C start";
		if (platform.Equals("mac")) return "open";
		return "xdg-open";
	}

	internal void P(string command, string arguments, bool wait, bool createNoWindow) {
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
	internal string IH() {
		string issuer = hhx;
		string subject = hhw;
		if (hib == 1) {
			if (StringUtil.IsNullOrEmpty(issuer)) issuer = hgx;
			if (StringUtil.IsNullOrEmpty(subject)) subject = hgx;
		}
		CertificateHandle certificate = new CertificateHandle(hhu, F, baseUrl, hhv);
		string header = "{\"typ\":\"JWT\",\"alg\":\"" + hhz + "\"" + (hib == 1 ? ",\"x5t\":\"" + Base64Url(StringUtil.HexToBytes(certificate.Hi())) + "\"" : "") + "}";
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		string payload = "{\"iss\":\"" + issuer + "\",\"scope\":\"" + hgv + "\",\"aud\":\"" + hhy + "\",\"iat\":" + now + ",\"exp\":" + (now + hia) + ",\"sub\":\"" + subject + "\"}";
		string jwt = Base64Url(StringUtil.PA(header)) + "." + Base64Url(StringUtil.PA(payload));
		if (!StringUtil.Xd(hhz, "RS256")) throw new MailException(814, "Invalid JWT signature algorithm.");
		System.Security.Cryptography.RSA key = certificate.GetRsaPrivateKey();
		byte[] signature = key.SignData(StringUtil.PA(jwt), System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
		return jwt + "." + Base64Url(signature);
	}

	// a redirect request queued for the owner thread
	internal async Task WaitAuthAsync(int index) {
		string connectionId = RequestLog.GetKey(index);
		string label = RequestLog.Get(index);
		RequestLog.Remove(connectionId);
		await SendRequestAsync(connectionId, label);
	}

	// OAuthConnection's token (OAuthAuthorizer.GetAccessToken, handed the same flag)
	internal async Task<string> EU(bool forceNew) {
		return await GetAccessTokenAsync(forceNew);
	}
}
}
