/*
 * Wraps the inherited OAuth client for one HTTP session. A ProfileRequest holds the caller's OAuth
 * settings. AuthorizeAsync copies those settings into the base client, fetches a token, then
 * writes the resulting codes and tokens back into the ProfileRequest. GetOptionAsync reads and
 * writes named OAuth options, and any key it does not recognise goes to ConfigAsync. Log, error
 * and SSL events are passed on to the owning session with an "[OAuth] " prefix. Configure or
 * Reinitialize clears earlier state and should run before settings are filled in and
 * AuthorizeAsync is called.
 */
using BlobStorage;
using System;
using System.Threading.Tasks;

namespace BlobStorage {
internal sealed class OAuthConnection : AuthClient {
	private HttpClientSession session;
	private ProfileRequest request;
	/// <summary>
	/// Holds the last token from AuthorizeAsync, always prefixed with "Bearer ", and is cleared to
	/// "" by both reset paths.
	/// </summary>
	private string accessToken;
	/// <summary>
	/// Reported by IsAutomaticRefresh and the OAuthAutomaticRefresh option, and set back to true by
	/// the constructor and both reset paths.
	/// </summary>
	private bool automaticRefresh = true;
	private bool tokenRequestFlag = false;
	/// <summary>
	/// These four certificate values are only stored until OAuthWebServerCertSubject is written,
	/// which builds a CertificateHandle from whatever they hold at that moment.
	/// </summary>
	private int certStoreType = 0;
	private byte[] certStore = Defaults.bbw;
	private string certStorePassword = "";
	private string certSubject = "";
	/// <summary>
	/// The session is kept only when sessionObject is an HttpClientSession; otherwise it stays null
	/// and the Fire overrides drop every event.
	/// </summary>
	public OAuthConnection(object owner, object context, object sessionObject) : base(owner, context) {
		if(sessionObject is HttpClientSession) {
			session = (HttpClientSession)sessionObject;
		}
		accessToken = "";
		request = new ProfileRequest(this);
		this.automaticRefresh = true;
	}
	
	/// <summary>
	/// Reinitialize runs first, so the three URLs and scope are set on a freshly reset request and
	/// are not wiped afterwards.
	/// </summary>
	public void Configure(string serverAuthUrl, string serverTokenUrl, string scope) {
		Reinitialize();
		request.SetServerAuthUrl(serverAuthUrl);
		request.SetServerTokenUrl(serverTokenUrl);
		request.SetScope(scope);
	}
	public bool HasClientId() {
		return(!StringUtil.IsNullOrEmpty(request.GetClientId()));
	}
	public bool IsAutomaticRefresh() {
		return this.automaticRefresh;
	}
	
	public string GetAccessToken() {
		return accessToken;
	}
	
	public ProfileRequest GetSettings() {
		return request;
	}
	
	/// <summary>
	/// Clears local state before awaiting the base run, then sets PKCE and challenge method 2
	/// afterwards, so those two values stay in place once the base call finishes.
	/// </summary>
	public async override Task RunSessionAsync() {
		request.Reset();
		this.automaticRefresh = true;
		tokenRequestFlag = false;
		accessToken = "";
		await base.RunSessionAsync();
		SetUsePkce(true);
		SetCodeChallengeMethod(2);
	}
	/// <summary>
	/// Uses the same reset order as RunSessionAsync, but synchronously.
	/// </summary>
	public override void Reinitialize() {
		request.Reset();
		this.automaticRefresh = true;
		tokenRequestFlag = false;
		accessToken = "";
		base.Reinitialize();
		SetUsePkce(true);
		SetCodeChallengeMethod(2);
	}
	/// <summary>
	/// Every setting is copied from the request into the base client on each call, so any change
	/// made to the ProfileRequest takes effect on the next authorization.
	/// </summary>
	public async Task AuthorizeAsync(bool refresh) {
		// When refresh is false, browser launch is disabled.
		SetAllowLaunchBrowser(refresh);
		SetAccessToken(request.GetAccessToken());
		SetScope(request.GetScope());
		SetClientId(request.GetClientId());
		SetClientSecret(request.GetClientSecret());
		SetClientProfile(request.GetClientProfile());
		SetGrantType(request.GetGrantType());
		SetRefreshToken(request.GetRefreshToken());
		SetRedirectUri(request.GetReturnUrl());
		SetServerAuthUrl(request.GetServerAuthUrl());
		SetTokenUrl(request.GetServerTokenUrl());
		// The stored authorization code is copied only when the client profile is 1.
		if(GetClientProfile() == 1) {
			SetAuthorizationCode(request.GetAuthorizationCode());
		}
		try {
			accessToken = await base.GetAccessTokenAsync(tokenRequestFlag);
		} catch (MailException ex) {
			// Without refresh, error 816 from the token fetch is turned into error 701 with an
			// expiry message; every other error is rethrown unchanged.
			if(!refresh && ex.GetCode() == 816) {
				throw(new MailException(701, "Access token is not set or expired."));
			}
			else {
				MailException error = ex;
				throw(error);
			}
		}
		// The check is ordinal and case-sensitive. "abc" becomes "Bearer abc" and "Bearer abc"
		// stays as it is, but "bearer abc" becomes "Bearer bearer abc".
		if(!accessToken.StartsWith("Bearer ", StringComparison.Ordinal)) {
			accessToken = "Bearer " + accessToken;
		}
		
		// Writes the results back so the next AuthorizeAsync starts from them. The request gets
		// the base client's token, not the prefixed field.
		request.SetAuthorizationCode(GetAuthorizationCode());
		request.SetAccessToken(GetOAuthToken());
		request.SetRefreshToken(GetRefreshToken());
	}
	/// <summary>
	/// Returns true for exactly the keys that GetOptionAsync handles itself, and false for keys it
	/// passes on to ConfigAsync.
	/// </summary>
	public bool IsOAuthSslOnly(ConfigEntry2 entry) {
		if((entry.MatchesKey("OAuthAccessTokenExpiration") || entry.MatchesKey("OAuthAuthorizationTokenType")
			|| entry.MatchesKey("OAuthAutomaticRefresh") || entry.MatchesKey("OAuthBrowserResponseTimeout")
			|| entry.MatchesKey("OAuthIncludeEmptyRedirectURI") || entry.MatchesKey("OAuthJWTPayload") || entry.MatchesKey("OAuthJWTXPath")
			|| entry.MatchesKey("OAuthJWTXText") || entry.MatchesKey("OAuthJWTXChildCount") || entry.MatchesKey("OAuthJWTXChildName")
			|| entry.MatchesKey("OAuthJWTXChildXText") || entry.MatchesKey("OAuthJWTXElement") || entry.MatchesKey("OAuthJWTXParent")
			|| entry.MatchesKey("OAuthJWTXSubTree") || entry.MatchesKey("OAuthParamCount") || entry.MatchesKey("OAuthParamName")
			|| entry.MatchesKey("OAuthParamValue") || entry.MatchesKey("OAuthPasswordGrantUsername")
			|| entry.MatchesKey("OAuthPKCEChallengeEncoding")
			|| entry.MatchesKey("OAuthReUseWebServer") || entry.MatchesKey("OAuthUsePKCE") || entry.MatchesKey("OAuthWebServerFailedResponse")
			|| entry.MatchesKey("OAuthWebServerHost") || entry.MatchesKey("OAuthWebServerPort") || entry.MatchesKey("OAuthWebServerResponse")
			|| entry.MatchesKey("OAuthWebServerCertStore") || entry.MatchesKey("OAuthWebServerCertStorePassword")
			|| entry.MatchesKey("OAuthWebServerCertStoreType")
			|| entry.MatchesKey("OAuthWebServerCertSubject") || entry.MatchesKey("OAuthWebServerSSLEnabled")
			|| entry.MatchesKey("OAuthWebServerActive")) || entry.MatchesKey("OAuthSSLProvider")) {
			return(true);
		}
		else {
			return(false);
		}
	}
	
	/// <summary>
	/// A key-only entry reads a value and returns it as a string. An entry with a value writes and
	/// falls through to the final "". Booleans come back as "True" or "False".
	/// </summary>
	public async Task<string> GetOptionAsync(ConfigEntry2 entry) {
		// A write to this key is not stored here; it goes to ConfigAsync.
		if(entry.MatchesKey("OAuthAccessTokenExpiration")) {
			if(entry.IsKeyOnly()) {
				return(GetExpiresIn().ToString() ??"");
			}
			else {
				return(await ConfigAsync(entry));
			}
		}
		else if(entry.MatchesKey("OAuthAuthorizationTokenType")) {
			if(entry.IsKeyOnly()) {
				return(GetTokenType());
			}
			else {
				SetTokenType(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthAutomaticRefresh")) {
			if(entry.IsKeyOnly()) {
				return(automaticRefresh ?"True" : "False");
			}
			else {
				automaticRefresh = entry.AsBool();
			}
		}
		else if(entry.MatchesKey("OAuthBrowserResponseTimeout")) {
			if(entry.IsKeyOnly()) {
				return(GetBrowserResponseTimeout().ToString() ??"");
			}
			else {
				SetBrowserResponseTimeout(entry.AsInt());
			}
		}
		else if(entry.MatchesKey("OAuthIncludeEmptyRedirectURI")) {
			if(entry.IsKeyOnly()) {
				return(GetIncludeEmptyRedirectUri() ?"True" : "False");
			}
			else {
				SetIncludeEmptyRedirectUri(entry.AsBool());
			}
		}
		else if(entry.MatchesKey("OAuthJWTPayload")) {
			// Read-only keys such as this one ignore writes and return "".
			if(entry.IsKeyOnly()) {
				return(GetJwtPayload());
			}
		}
		else if(entry.MatchesKey("OAuthJWTXPath")) {
			if(entry.IsKeyOnly()) {
				return(GetJwtXPath());
			}
			else {
				SetJwtXPath(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthJWTXText")) {
			if(entry.IsKeyOnly()) {
				return(GetJwtXText());
			}
		}
		else if(entry.MatchesKey("OAuthJWTXChildCount")) {
			if(entry.IsKeyOnly()) {
				return(GetJwtXChildCount().ToString() ??"");
			}
		}
		else if(entry.MatchesKey("OAuthJWTXChildName")) {
			int nameIndex;
			if(entry.IsKeyOnly()) {
				nameIndex = entry.ParsedIndex();
				// An index outside 0 to child count minus one returns "".
				if(nameIndex >= 0 && nameIndex < GetJwtXChildCount()) {
					return(GetJwtXChildName(nameIndex));
				}
			}
		}
		else if(entry.MatchesKey("OAuthJWTXChildXText")) {
			int textIndex;
			if(entry.IsKeyOnly()) {
				textIndex = entry.ParsedIndex();
				if(textIndex >= 0 && textIndex < GetJwtXChildCount()) {
					return(GetJwtXChildXText(textIndex));
				}
			}
		}
		else if(entry.MatchesKey("OAuthJWTXElement")) {
			if(entry.IsKeyOnly()) {
				return(GetJwtXElement());
			}
		}
		else if(entry.MatchesKey("OAuthJWTXParent")) {
			if(entry.IsKeyOnly()) {
				return(GetJwtXParent());
			}
		}
		else if(entry.MatchesKey("OAuthJWTXSubTree")) {
			if(entry.IsKeyOnly()) {
				return(GetJwtXSubTree());
			}
		}
		else if(entry.MatchesKey("OAuthParamCount")) {
			if(entry.IsKeyOnly()) {
				return(GetParams().Count.ToString() ??"");
			}
			else {
				int paramCount;
				paramCount = entry.AsInt();
				// Only grows the list. With 2 params, writing 5 adds 3 empty pairs; writing 1 or 0
				// leaves the list unchanged.
				while(paramCount > 0 && GetParams().Count < paramCount) {
					GetParams().Add(new NameValuePair());
				}
			}
		}
		else if(entry.MatchesKey("OAuthParamName")) {
			int paramNameIndex;
			paramNameIndex = entry.ParsedIndex();
			// An index at or past the count returns "" for both reading and writing, so
			// OAuthParamCount must be raised first.
			if(paramNameIndex >= GetParams().Count) {
				return("");
			}
			if(entry.IsKeyOnly()) {
				return(((NameValuePair)GetParams()[paramNameIndex]).Name());
			}
			else {
				((NameValuePair)GetParams()[paramNameIndex]).SetName(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthParamValue")) {
			int paramValueIndex;
			paramValueIndex = entry.ParsedIndex();
			if(paramValueIndex >= GetParams().Count) {
				return("");
			}
			if(entry.IsKeyOnly()) {
				return(((NameValuePair)GetParams()[paramValueIndex]).Value());
			}
			else {
				((NameValuePair)GetParams()[paramValueIndex]).SetValue(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthPasswordGrantUsername")) {
			if(entry.IsKeyOnly()) {
				// Reading returns the inherited username field, while writing goes through
				// SetPasswordGrantUsername.
				return(username);
			}
			else {
				SetPasswordGrantUsername(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthPKCEChallengeEncoding")) {
			if(entry.IsKeyOnly()) {
				return(GetCodeChallengeMethod().ToString() ??"");
			}
			else {
				SetCodeChallengeMethod(entry.AsInt());
			}
		}
		else if(entry.MatchesKey("OAuthReUseWebServer")) {
			if(entry.IsKeyOnly()) {
				return(GetReuseWebServer() ?"True" : "False");
			}
			else {
				SetReuseWebServer(entry.AsBool());
			}
		}
		else if(entry.MatchesKey("OAuthUsePKCE")) {
			if(entry.IsKeyOnly()) {
				return(GetUsePkce() ?"True" : "False");
			}
			else {
				SetUsePkce(entry.AsBool());
			}
		}
		else if(entry.MatchesKey("OAuthWebServerFailedResponse")) {
			if(entry.IsKeyOnly()) {
				return(GetWebServerFailedResponse());
			}
			else {
				SetWebServerFailedResponse(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthWebServerHost")) {
			if(entry.IsKeyOnly()) {
				return(GetWebServerHost());
			}
			else {
				SetWebServerHost(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthWebServerPort")) {
			if(entry.IsKeyOnly()) {
				return(GetWebServerPort().ToString() ??"");
			}
			else {
				SetWebServerPort(entry.AsInt());
			}
		}
		else if(entry.MatchesKey("OAuthWebServerResponse")) {
			if(entry.IsKeyOnly()) {
				return(GetWebServerResponse());
			}
			else {
				SetWebServerResponse(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthWebServerCertStore")) {
			if(entry.IsKeyOnly()) {
				
				// The stored bytes are turned into text with ByteSlicer.GetDefaultString, and
				// writes are turned into bytes with StringUtil.Pd.
				return(ByteSlicer.GetDefaultString(certStore));
			}
			else {
				certStore = StringUtil.Pd(entry.RawValue());
			}
		}
		else if(entry.MatchesKey("OAuthWebServerCertStorePassword")) {
			if(entry.IsKeyOnly()) {
				return(certStorePassword);
			}
			else {
				certStorePassword = entry.RawValue();
			}
		}
		else if(entry.MatchesKey("OAuthWebServerCertStoreType")) {
			if(entry.IsKeyOnly()) {
				return(certStoreType.ToString() ??"");
			}
			else {
				certStoreType = entry.AsInt();
			}
		}
		else if(entry.MatchesKey("OAuthWebServerCertSubject")) {
			if(entry.IsKeyOnly()) {
				return(certSubject);
			}
			else {
				// Setting the subject is the only step that applies the certificate, so store
				// type, store and password must be written before it.
				certSubject = entry.RawValue();
				SetWebServerCertificate(new CertificateHandle(certStoreType, certStore, certStorePassword, certSubject));
			}
		}
		else if(entry.MatchesKey("OAuthWebServerSSLEnabled")) {
			if(entry.IsKeyOnly()) {
				return(GetWebServerSslEnabled() ?"True" : "False");
			}
			else {
				SetWebServerSslEnabled(entry.AsBool());
			}
		}
		else if(entry.MatchesKey("OAuthWebServerActive")) {
			if(entry.IsKeyOnly()) {
				return(IsWebServerActive() ?"True" : "False");
			}
			else {
				// Writing true awaits InitializeAsync and writing false awaits BeginLoginAsync.
				if(entry.AsBool()) {
					await InitializeAsync();
				}
				else {
					await BeginLoginAsync();
				}
			}
		}
		else if(entry.MatchesKey("OAuthSSLProvider")) {
			if(entry.IsKeyOnly()) {
				return(GetSslProvider().ToString() ??"");
			}
			else {
				SetSslProvider(entry.AsInt());
			}
		}
		else {
			// All unrecognised keys are handled by the base configuration.
			return(await ConfigAsync(entry));
		}
		// Writes, out-of-range reads, and reads of keys that have no getter all return "".
		return("");
	}
	
	/// <summary>
	/// Adds the "[OAuth] " prefix so these messages can be told apart in the session's log.
	/// </summary>
	public override void FireLog(int level, string message, string logType) {
		if(session != null) {
			session.FireLog(level, "[OAuth] " + message, logType);
		}
	}
	
	public override void FireError(int code, string description) {
		if(session != null) {
			session.FireError(code, "[OAuth] " + description);
		}
	}
	
	public override void FireSSLStatus(string message) {
		if(session != null) {
			session.FireSSLStatus("[OAuth] " + message);
		}
	}
	
}

}
