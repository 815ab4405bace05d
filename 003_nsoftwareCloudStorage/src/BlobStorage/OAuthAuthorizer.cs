/*
 * Obtains OAuth access tokens over HTTP and turns them into a Bearer authorization header,
 * choosing the flow from authMode and grantType: browser authorization code with an embedded local
 * web server catching the redirect, implicit, password, client credentials, admin consent, device
 * polling, or a signed JWT assertion. GetAccessToken is the usual entry point: it checks an
 * in-memory cache backed by an optional lock-guarded file, then refreshes or calls
 * GetAuthorizationHeader and stores the result. Every token request goes through PostTokenRequest,
 * which replaces the shared parameters list with the fields of the JSON reply and copies
 * access_token, refresh_token, token_type and expires_in into fields. HandleRedirect runs when the
 * local server receives the browser redirect and fills in authorizationCode or the token before
 * the waiting loop ends. HandleProperty reads and writes the remaining settings by name.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace BlobStorage {

  #region Protected Fields

  internal class OAuthAuthorizer : HttpComponent {
    private string accessToken = "";
    private string authorizationCode = "";
    private string scope = "";
    private string authorizationUrl = "";
    private string clientId = "";
    private string clientSecret = "";
    private string refreshToken = "";
    private string redirectUri = "";
    private string serverAuthUrl = "";
    private string serverTokenUrl = "";
    /// <summary>
    /// One parser reused for every token, discovery and token-info reply; each use calls Reset
    /// before SetInput, so its cursor only reflects the latest reply.
    /// </summary>
    private JsonDocument responseJson;
    /// <summary>
    /// Holds the decoded payload of the last access token that had the three-part JWT shape; a
    /// later token without that shape leaves it untouched, so the JWTX* properties keep showing the
    /// earlier payload.
    /// </summary>
    private JsonDocument jwtJson;
    /// <summary>
    /// Signed assertion from CreateJwt; under authMode 4 RequestToken sends it on refreshes as
    /// well, so it has to outlive the first token request.
    /// </summary>
    private string jwtAssertion = "";

    /** Begin OAuth events implementation */
    private IBrowserEvents events = null;
    /** End OAuth events implementation */

    private bool rebuildAuthorizationUrl = true;
    private string username = "";
    /// <summary>
    /// Selects the flow in GetAuthorizationHeader: 0 and 3 go by grantType, 1 is the web flow, 2
    /// the device flow and 4 the JWT flow; mode 3 also starts with an empty browser command.
    /// </summary>
    private int authMode = 0;
    /// <summary>
    /// Shared list of OAuthParameter entries that holds both request parameters for the
    /// authorization URL and response parameters parsed from the last reply or redirect;
    /// IndexOfParam tells them apart through IsRequestParam.
    /// </summary>
    private ObjectList2 parameters = new ObjectList2();
    private WebServer webServer = null;
    private ResponseWaiter responseWaiter = null;
    private bool reuseWebServer = true;
    private bool allowLaunchBrowser = true;
    private string webServerHost = "localhost";
    /// <summary>
    /// 1 means MAC; GetAuthorizationHeader throws 806 for anything other than 0.
    /// </summary>
    private int tokenType = 0; //token_type=Bearer
    private string webServerResponse = "";
    private string webServerFailedResponse = "";
    /// <summary>
    /// Seconds between device-token polls; the interval field of the device-code reply overwrites
    /// it.
    /// </summary>
    private int pollingInterval = 5;
    /// <summary>
    /// Token lifetime from expires_in; in the device flow it is also the remaining polling budget
    /// and drops by pollingInterval each round.
    /// </summary>
    private int expiresIn = 1000;
    /// <summary>
    /// Zero waits for the browser redirect with no deadline; a positive value is multiplied by
    /// TicksPerSecond to set browserDeadline.
    /// </summary>
    private int browserResponseTimeout = 0;
    private long browserDeadline = 0;
    /// <summary>
    /// Set by Cancel and cleared at the start of GetAuthorizationHeader; the redirect-wait and
    /// polling loops check it so they can stop early.
    /// </summary>
    private bool cancelled = false;
    /// <summary>
    /// 0 authorization code, 1 implicit, 2 password, 3 client credentials, 4 admin consent; the
    /// setter maps any other value to 0.
    /// </summary>
    private int grantType = 0; //AccountType=User
    private string state = "";
    private string responseType = "";
    private string tokenInfoUrl="https://www.googleapis.com/oauth2/v1/tokeninfo";
    /// <summary>
    /// Parallel lists that ValidateAccessToken fills with the lower-cased field names and the
    /// values of the token-info reply.
    /// </summary>
    private ObjectList2 tokenInfoNames = new ObjectList2();
    private ObjectList2 tokenInfoValues = new ObjectList2();
    private string jwtPayload = "";
    private int jwtCertStoreType = 0;
    private string jwtCertStore = "";
    private string jwtCertStorePassword = "";
    private string jwtCertSubject = "*";
    private string jwtSubject = "";
    private string jwtIssuer = "";
    private string jwtAudience = "";
    private string jwtSignatureAlgorithm = "RS256";
    private int jwtValidityTime = 3600;
    private string privateKeyJson = "";
    /// <summary>
    /// 0 sends the assertion as a jwt-bearer grant; 1 sends it as a client assertion with
    /// client_credentials, adds an x5t header field and lets issuer and subject default to the
    /// client id.
    /// </summary>
    private int jwtServiceProvider = 0;
    /// <summary>
    /// Parallel name and value lists appended to token request bodies as extra form fields; the
    /// entry named resource doubles as the Office 365 resource.
    /// </summary>
    private StringList2 formVarNames = new StringList2();
    private StringList2 formVarValues = new StringList2();
    private string office365Capability = "";
    private string office365ApiVersion = "";
    private string office365Endpoint = "";
    private string adminConsentTenant = "";
    private bool adminConsentGranted = false;
    private string adminConsentError = "";
    private string adminConsentErrorDesc = "";
    /// <summary>
    /// When true, the code exchange sends redirect_uri even when it is empty.
    /// </summary>
    private bool includeEmptyRedirectUri = true;
    private bool reservedFlag = false;
    private bool requireAccessToken = true;
    /// <summary>
    /// 1 sends the client id and secret as HTTP credentials on the code and refresh requests
    /// instead of putting them in the body.
    /// </summary>
    private int authMethod = 0;
    /// <summary>
    /// 0 means no PKCE, 1 a plain challenge equal to the verifier, 2 a SHA-256 challenge declared
    /// as S256; it only applies with grantType 0.
    /// </summary>
    private int pkceMethod = 0;
    private string pkceVerifier = "";
    private string tokenCacheFile = "";
    private bool usesHostedRedirect=false;
    /// <summary>
    /// Token cache layout: cachedKeys[i] pairs with cachedValues[i*4] token, [i*4+1] refresh token,
    /// [i*4+2] timestamp and [i*4+3] lifetime. StoreToken, WriteTokenCache and LoadCachedToken all
    /// depend on these four slots per key.
    /// </summary>
    private IList<string> cachedKeys=new List<string>();
    private IList<string> cachedValues=new List<string>();
    private string deviceGrantType = "http://oauth.net/grant_type/device/1.0";
    /// <summary>
    /// When true, the token passes through ByteSlicer.EncodeText(3, ...) before it is placed after
    /// "Bearer ".
    /// </summary>
    private bool encodeBearerToken = true;
    private bool createNoWindow=true;
    private string successHeading = "";
    private string successMessage = "";
    private string failureHeading = "";
    private string failureMessage = "";
    private string helpUrl = "";
    private string licenseUrl = "";
    private string productUrl = "";
    private string companyUrl = "";
    private string productImage="";
      private string companyImage="";
    /// <summary>
    /// Only affects the client credentials grant: true puts client_id and client_secret in the form
    /// body, false sends them as HTTP credentials.
    /// </summary>
    private bool includeClientCredsInBody = false;
    #endregion

    /// <summary>
    /// The owner receives the forwarded events only if it implements IBrowserEvents. The default
    /// success and failure pages are built before ClearSettings runs, and ClearSettings does not
    /// touch them, so they survive Reset as well.
    /// </summary>
    public OAuthAuthorizer(object owner, object syncRoot) : base(owner, syncRoot) {
      if (owner is IBrowserEvents) {
        this.events = (IBrowserEvents)owner;
      }
      webServer = new WebServer(this, syncRoot);
      responseWaiter = new ResponseWaiter(this, syncRoot);

      responseJson = new JsonDocument(this, syncRoot);
      jwtJson = new JsonDocument(this, syncRoot);

      SetFollowRedirects(1);
      
      successHeading = "Authorization Successful";
      this.successMessage = "Access to your account was successfully authorized. You may now close this window.";
      failureHeading = "Authorization Failed";
      failureMessage = "Access to your account could not be authorized. Please check your user and connection details and try again.";
      webServerResponse = BuildResponsePage(successHeading, this.successMessage);
      webServerFailedResponse = BuildResponsePage(failureHeading, failureMessage);

      ClearSettings();
    }

    #region Protected MethodsParams

    public string AccessToken() {
      return accessToken;
    }

    public void AccessToken(string value) {
      accessToken = value;
    }

    public int AccessTokenLifetime() {
      return ExpiresIn();
    }

    public string AuthorizationCode() {
      return authorizationCode;
    }

    public void AuthorizationCode(string value) {
      authorizationCode = value;
    }

    public string Scope() {
      return scope;
    }

    public void Scope(string value) {
      scope = value;
    }

    public string ClientId() {
      return clientId;
    }

    public void ClientId(string value) {
      clientId = value;
    }

    public int AuthMode() {
      return authMode;
    }

    public void AuthMode(int value) {
      authMode = value;
    }

    public string PkceVerifier() {
      return this.pkceVerifier;
    }

    public void PkceVerifier(string value) {
      this.pkceVerifier = value;
    }

    public string ClientSecret() {
      return clientSecret;
    }

    public void ClientSecret(string value) {
      clientSecret = value;
    }

    public virtual int GrantType() {
      return grantType;
    }

    /// <summary>
    /// Out-of-range values fall back to 0; for example GrantType(7) stores 0, so
    /// GetAuthorizationHeader takes the authorization code branch.
    /// </summary>
    public virtual void GrantType(int value) {
      grantType = value;
      if (grantType < 0 || grantType > 4) grantType = 0;
    }

    public ObjectList2 CustomParams() {
      return parameters;
    }

    public string RefreshToken() {
      return refreshToken;
    }

    public void RefreshToken(string value) {
      refreshToken = value;
    }

    /// <summary>
    /// Returns redirectUri; GetAccessToken calls it to check whether a redirect URI is already
    /// configured.
    /// </summary>
    public string ResetState() {
      return redirectUri;
    }

    public void RedirectUri(string value) {
      redirectUri = value;
    }

    public string ServerAuthUrl() {
      return serverAuthUrl;
    }

    /// <summary>
    /// Sets serverAuthUrl, the value that ServerAuthUrl() returns.
    /// </summary>
    public void Head(string value) {
      serverAuthUrl = value;
    }

    public string ServerTokenUrl() {
      return serverTokenUrl;
    }

    public void ServerTokenUrl(string value) {
      serverTokenUrl = value;
    }

    /// <summary>
    /// Case-insensitive: "Bearer" gives 0 and "MAC" gives 1, while any other value leaves tokenType
    /// as it was instead of resetting it.
    /// </summary>
    public void ParseTokenType(string value) {
      value = value.ToLower(CultureInfo.InvariantCulture);
      if (value.Equals("bearer")) {
        tokenType = 0;
      } else if (value.Equals("mac")) {
        tokenType = 1;
      }
    }

    public string TokenTypeName() {
      switch (tokenType) {
        case 0:
          return "Bearer";
        case 1:
          return "MAC";
      }
      return "Unknown";
    }

    public int ExpiresIn() {
      return expiresIn;
    }

    /// <summary>
    /// Empty or null input keeps the previous lifetime, so a reply without expires_in leaves the
    /// earlier figure (1000 after construction) in place.
    /// </summary>
    private void SetExpiresIn(string value) {
      if (!IsEmpty(value)) {
        expiresIn = ((ProviderBase) this).ParseInt(value);
      }
    }

    public string PrivateKey() {
      return this.privateKeyJson;
    }

    /// <summary>
    /// Takes either JSON text or, when FileFormatDetector.a() holds for the value, a path whose
    /// whole content is read as the JSON. The fields found are copied: private_key becomes the
    /// certificate store (type 7, blank password, subject "*"), client_email the issuer, client_id
    /// the client id, token_uri both the token URL and the JWT audience, and auth_uri the
    /// authorization URL. Missing or empty fields leave existing values alone, and any exception is
    /// swallowed, so fields applied before a failure stay set.
    /// </summary>
    public void PrivateKey(string value) {
      this.privateKeyJson = value;
      string json = value;
      FileReader reader = null;
      try {
        FileFormatDetector file = new FileFormatDetector(json);
        if (file.a()) {
          reader = new FileReader(file);
          byte[] data = new byte[reader.BytesLeft()];
          reader.ReadBlock(data, 0, data.Length);
          json = ByteSlicer.BytesToString(data);
        }

        JsonDocument doc = new JsonDocument(null, new Object());
        doc.SetBuildDom(true);
        doc.SetUnescapeStrings(true);
        doc.SetInput(json);
        string privateKey = ReadJsonValue(doc, "/json/private_key");
        if (privateKey.Length > 0) {
          jwtCertStore = privateKey;
          jwtCertStoreType = 7;
          jwtCertStorePassword = "";
          jwtCertSubject = "*";
        }

        string clientEmail = ReadJsonValue(doc, "/json/client_email");
        if (clientEmail.Length > 0) {
          jwtIssuer = clientEmail;
        }

        string id = ReadJsonValue(doc, "/json/client_id");
        if (id.Length > 0) {
          clientId = id;
        }

        string tokenUri = ReadJsonValue(doc, "/json/token_uri");
        if (tokenUri.Length > 0) {
          serverTokenUrl = tokenUri;
          jwtAudience = tokenUri;
        }

        string authUri = ReadJsonValue(doc, "/json/auth_uri");
        if (authUri.Length > 0) {
          serverAuthUrl = authUri;
        }
      } catch (Exception) {
      } finally {
        if (reader != null) {
          try {
            reader.CloseAdapter();
          } catch (Exception) {
          }
          reader = null;
        }
      }
    }

    public bool UseHttps() {
      return webServer.aY();
    }

    public void UseHttps(bool value) {
      webServer.ax(value);
    }

    public int ServerPort() {
      return webServer.GetLocalPort();
    }

    public void ServerPort(int value) {
      webServer.SetLocalPort(value);
    }

    public CertificateHandle SslCertificate() {
      return webServer.GetSslCert();
    }

    public void SslCertificate(CertificateHandle value) {
      webServer.SetSslCert(value);
    }

    public void State(string value) {
      state = value;
    }

    public virtual string ResponseType() {
      return responseType;
    }

    public virtual void ResponseType(string value) {
      responseType = value;
    }

    public bool IsTokenRequired() {
      return requireAccessToken;
    }

    public string WebServerResponse() {
      return webServerResponse;
    }

    public void WebServerResponse(string value) {
      webServerResponse = value;
    }

    public string WebServerFailedResponse() {
      return webServerFailedResponse;
    }

    public void WebServerFailedResponse(string value) {
      webServerFailedResponse = value;
    }
    
    public string ProductImageTag() {
      return BuildImageTag(productImage);
    }
    
    public string CompanyImageTag() {
      return BuildImageTag(companyImage);
    }


    /// <summary>
    /// Reports any non-zero method; setting true picks method 2 (S256) and false turns PKCE off.
    /// </summary>
    public bool UsesPkce() {
      return pkceMethod != 0;
    }

    public void UsesPkce(bool value) {
      pkceMethod = value ? 2 : 0;
    }



    protected internal int BrowserResponseTimeout() {
      return browserResponseTimeout;
    }

    protected internal void BrowserResponseTimeout(int value) {
      browserResponseTimeout = value;
    }
    protected internal bool IncludeEmptyRedirectUri() {
      return includeEmptyRedirectUri;
    }

    protected internal void IncludeEmptyRedirectUri(bool value) {
      includeEmptyRedirectUri = value;
    }

    protected internal string JwtPayload() {
      return jwtPayload;
    }

    protected internal string JwtXText() {
      return jwtJson.GetXText();
    }

    /// <summary>
    /// The getter returns jwtJson.GetJson() while the setter moves the cursor with SetXPath; the
    /// JWTXPath entry in HandleProperty pairs them the same way.
    /// </summary>
    protected internal string JwtXPath() {
      return jwtJson.GetJson();
    }

    protected internal void JwtXPath(string value) {
      jwtJson.SetXPath(value);
    }

    protected internal int JwtXChildCount() {
      return jwtJson.GetChildCount();
    }

    /// <summary>
    /// The index is used without a check here; the JWTXChildName entry in HandleProperty checks it
    /// against GetChildCount first.
    /// </summary>
    protected internal string JwtXChildName(int index) {
      return ((JsonItem) (jwtJson.GetChildren()[index])).a();
    }

    protected internal string JwtXChildXText(int index) {
      return ((JsonItem) (jwtJson.GetChildren()[index])).W();
    }

    protected internal string JwtXElement() {
      return jwtJson.GetElementName();
    }

    protected internal string JwtXParent() {
      return jwtJson.GetParentXPath();
    }

    protected internal string JwtXSubTree() {
      return jwtJson.GetXPath();
    }

    protected internal string Username() {
      return username;
    }

    protected internal void Username(string value) {
      username = value;
    }

    protected internal int PkceMethod() {
      return pkceMethod;
    }

    protected internal void PkceMethod(int value) {
      pkceMethod = value;
    }

    protected internal bool ReuseWebServer() {
      return reuseWebServer;
    }

    protected internal void ReuseWebServer(bool value) {
      reuseWebServer = value;
    }

    protected internal string WebServerHost() {
      return webServerHost;
    }

    protected internal void WebServerHost(string value) {
      webServerHost = value;
    }

    protected internal bool IsWebServerRunning() {
      return ((TcpListenerBase) (webServer)).IsListening();
    }
    #endregion

    #region Protected Methods
    public string BuildImageTag(string image) {
      if (image.StartsWith("http://", StringComparison.Ordinal) || image.StartsWith("https://", StringComparison.Ordinal)) {
        return "<img src=\"" + image + "\" />";
      } else {

        FileFormatDetector file = new FileFormatDetector(image);
        //Check for file existence if path has no different scheme prefixed
        if (file.a()) {
          ByteBuffer buffer = new ByteBuffer();
          byte[] chunk = new byte[65536];
          int read = 0;
          FileReader reader = null;
          try {
            reader = new FileReader(file);
            while ((read = reader.ReadFully(chunk)) > 0) {
              buffer.AppendRange(chunk, 0, read);
            }
            reader.CloseAdapter();
          } catch (Exception) {
            throw new MailProtocolException(305, "Could not read file (" + file.r() + ").");
          } finally {
            if (reader != null) {
              try {
                reader.CloseAdapter();
              } catch (Exception) {
              }
            }
          }

          if (image.EndsWith(".svg", StringComparison.Ordinal)) {
            return ByteSlicer.BytesToString(buffer.ToArray());
          } else {
            string encoded = ByteSlicer.ToBase64Text(buffer.ToArray());
            return "<img src=\"data:image/png;base64," + encoded + "\" />";
          }

        } else
          return null;
      }
    }

    /// <summary>
    /// Case-insensitive, and it ignores whether an entry is a request or a response parameter,
    /// returning the first match in list order, or "" when there is none.
    /// </summary>
    public string FindParamValue(string name) {
      for (int index = 0; index < (parameters.Count); index++) {
        OAuthParameter param = ((OAuthParameter) (parameters[index]));
        if (ByteSlicer.EqualsIgnoreCase(param.GetName(), name)) {
          return param.GetValue();
        }
      }
      return "";
    }
    #endregion

    #region Private and Internal Methods
    /// <summary>
    /// Resets per-authorization state plus the JWT, form-variable, PKCE and cache settings to their
    /// defaults. Client id and secret, both server URLs, authMode, username, authMethod, the
    /// polling interval, the web server settings and the response pages are not touched, so they
    /// survive Reset. Clearing cachedKeys makes the next LoadCachedToken read the cache file again.
    /// </summary>
    private void ClearSettings() {
      accessToken = "";
      authorizationCode = "";
      scope = "";
      authorizationUrl = "";
      rebuildAuthorizationUrl = true;
      parameters.Clear();
      refreshToken = "";
      redirectUri = "";
      cancelled = false;
      browserResponseTimeout = 0;
      browserDeadline = 0;
      tokenInfoNames.Clear();
      tokenInfoValues.Clear();
      tokenInfoUrl="https://www.googleapis.com/oauth2/v1/tokeninfo";
      deviceGrantType = "http://oauth.net/grant_type/device/1.0";
      createNoWindow=true;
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
      formVarNames.Clear();
      formVarValues.Clear();
      this.office365Capability = "";
      office365ApiVersion = "";
      this.office365Endpoint = "";
      grantType = 0;
      state = "";
      responseType = "";
      reservedFlag = false;
      requireAccessToken = true;
      encodeBearerToken = true;
      allowLaunchBrowser = true;
      pkceMethod = 0;
      this.pkceVerifier = "";
      this.tokenCacheFile = "";
      cachedKeys.Clear();
      cachedValues.Clear();
    }

    /// <summary>
    /// True only when grantType matches and authMode is 0 or 3; in the other modes the
    /// implicit-grant checks in BuildAuthorizationUrl and HandleRedirect do not apply.
    /// </summary>
    private bool IsGrantType(int type) {
      return type == (grantType) && (authMode == 0 || authMode == 3);
    }

    private static bool IsEmpty(string value) {
      return (value == null) || !(value.Length > 0);
    }

    /// <summary>
    /// An empty or null operand gives false even when both are empty; PollDeviceToken relies on
    /// this, so an empty error field ends its loop.
    /// </summary>
    private static bool EqualsIgnoreCase(string first, string second) {
      if (IsEmpty(first) || IsEmpty(second)) {
        return false;
      }
      return first.ToLower(CultureInfo.InvariantCulture).Equals(second.ToLower(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Looks only at response parameters, meaning those parsed from the last reply or redirect;
    /// returns "" when the name is absent.
    /// </summary>
    private string GetResponseParam(string name) {
      int index = IndexOfParam(name, false);
      if (index < 0) return ""; else {
        OAuthParameter param = ((OAuthParameter) (parameters[index]));
        return param.GetValue();
      }
    }

    /// <summary>
    /// The search name is lower-cased, but stored names are compared exactly, so only entries
    /// stored in lower case can match. SetParam stores lower case, while response fields keep the
    /// case the server sent. Returns -1 when nothing matches.
    /// </summary>
    private int IndexOfParam(string name, bool isRequestParam) {
      name = name.ToLower(CultureInfo.InvariantCulture);
      for (int index = 0; index < (parameters.Count); index++) {
        OAuthParameter param = ((OAuthParameter) (parameters[index]));
        if (param.IsRequestParam() == isRequestParam && param.GetName().Equals(name)) {
          return index;
        }
      }
      return -1;
    }
    
    /// <summary>
    /// Adds a request parameter only when none of that name exists yet and the value is non-empty;
    /// for example an empty state adds nothing, and a redirect_uri set earlier through SetParam
    /// wins over redirectUri.
    /// </summary>
    private void AddParamIfMissing(string name, string value) {
      if (IndexOfParam(name, true) < 0 && !IsEmpty(value)) {
        parameters.Add(new OAuthParameter(name, value));
      }
    }

    /// <summary>
    /// Unix with both /Applications and /System directories is treated as macOS (open), other Unix
    /// as Linux (xdg-open), and everything else as Windows, where the command is "cmd.exe /C
    /// start".
    /// </summary>
    private static string GetBrowserCommand() {
      string platform = "win";
      if (Environment.OSVersion.Platform == PlatformID.Unix) {
        if (Directory.Exists("/Applications") && Directory.Exists("/System")) platform = "mac";
        else platform = "linux";
      }

      if (platform.IndexOf("win", StringComparison.Ordinal) >= 0) {
        return "cmd.exe /C start";
      } else if (platform.IndexOf("mac", StringComparison.Ordinal) >= 0) {
        return "open";
      } else {
        return "xdg-open";
      }
    }

    /// <summary>
    /// Command and arguments are joined and then split again at the first space, so a multi-word
    /// command moves its tail into the arguments: "cmd.exe /C start" plus a URL gives the file
    /// cmd.exe and the arguments " /C start &lt;url&gt;", leading space included. With wait, the
    /// process runs without the shell, stderr is collected, and any stderr output becomes an
    /// exception. Without wait, Process.Start launches it and returns. Only IOException is wrapped
    /// in MailProtocolException.
    /// </summary>
    private static void RunCommand(string command, string arguments, bool wait, bool createNoWindow) {
      string platform = "win";
      if (Environment.OSVersion.Platform == PlatformID.Unix) {
        if (Directory.Exists("/Applications") && Directory.Exists("/System")) platform = "mac";
        else platform = "linux";
      }

      try {
        //escape cmd special characters for windows platform
        if (platform.IndexOf("win", StringComparison.Ordinal) >= 0) {
          // The caret is doubled first so the carets added for &, |, < and > are not doubled
          // again; for example "a=1&b=2" becomes "a=1^&b=2" for cmd.exe.
          arguments = arguments.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
        }

        command = command + " " + arguments;
        arguments = command.Substring(command.IndexOf(' '));
        command = command.Substring(0, command.IndexOf(' '));
        if (wait) {
          Process process = new Process();
          var errors = new System.Text.StringBuilder();
          process.StartInfo.WorkingDirectory = Environment.SystemDirectory;
          process.StartInfo.UseShellExecute = false;
          process.StartInfo.FileName = command;
          process.StartInfo.CreateNoWindow = createNoWindow;

          process.StartInfo.RedirectStandardError = true;
          process.StartInfo.Arguments = arguments;
          process.ErrorDataReceived += (_, e) =>
            {
              if (!String.IsNullOrEmpty(e.Data))
                errors.Append(e.Data + Environment.NewLine);
            };

          process.Start();
          // Error output is read asynchronously before WaitForExit, so a full stderr pipe cannot
          // stall the child process.
          process.BeginErrorReadLine();
          process.WaitForExit();
          process.Close();

          if (errors.ToString() != "") {
            throw new Exception(errors.ToString());
          }
        } else {
          System.Diagnostics.Process.Start(command, arguments);
        }
      } catch (IOException ioError) {
        throw new MailProtocolException(ioError);
      }
    }

    /// <summary>
    /// Appends to target without clearing it, so callers that reuse a list clear it first, as
    /// HandleRedirect does for each pair.
    /// </summary>
    private void SplitInto(string text, string separator, StringList2 target) {
      LineReader2 reader = new LineReader2(text, separator, false);
      while (reader.a()) {
        target.Add(reader.V());
      }
    }
    /// <summary>
    /// Waiting through repeated Poll calls instead of a blocking sleep lets Cancel set cancelled
    /// and end the wait early.
    /// </summary>
    private void WaitSeconds(int seconds) {
      global::TimePoint deadline = new global::TimePoint().S(seconds);
      while (!cancelled && deadline.V(global::TimePoint.T()) > 0) {
        Poll();
      }
    }

    /// <summary>
    /// First step of the device flow. It posts client_id and an optional scope to serverAuthUrl,
    /// then stores device_code as authorizationCode, expires_in as the polling budget and interval
    /// as pollingInterval. An error in the reply throws, because checkError is true.
    /// </summary>
    private void RequestDeviceCode() {
      if (IsEmpty(clientId)) throw new MailProtocolException(803, "The ClientId property must be set before calling this method.");
      if (IsEmpty(serverAuthUrl)) throw new MailProtocolException(802, "The ServerAuthURL property must be set before calling this method.");

      TextBuffer body = new TextBuffer();
      body.x("client_id=");
      body.Nw(clientId);
      
      if (!IsEmpty(scope)) {
        body.x("&scope=");
        body.Nw(scope);
      }
        
      PostTokenRequest(serverAuthUrl, body.n(), true);

      authorizationCode = GetResponseParam("device_code");
      SetExpiresIn(GetResponseParam("expires_in"));

      string interval = GetResponseParam("interval");
      if (!IsEmpty(interval)) {
        pollingInterval= ((ProviderBase) this).ParseInt(interval);
      }
    }

    /// <summary>
    /// Repeats the token request every pollingInterval seconds while the server answers
    /// authorization_pending and no access token has arrived. error starts as authorization_pending
    /// only so the loop is entered. Each round subtracts pollingInterval from expiresIn, so
    /// expiresIn 600 with interval 5 allows at most 120 rounds. checkError is false so pending
    /// replies do not throw; any other error code ends the loop and throws 811, as does a loop that
    /// ran out of time or was cancelled while still pending.
    /// </summary>
    private void PollDeviceToken() {
      if (IsEmpty(clientId)) throw new MailProtocolException(803, "The ClientId property must be set before calling this method.");
      if (IsEmpty(serverTokenUrl)) throw new MailProtocolException(810, "The ServerTokenURL property must be set before calling this method.");  
      if (IsEmpty(authorizationCode)) throw new MailProtocolException(809, "No AuthorizationCode specified. Call GetAuthorizationURL first to populate AuthorizationCode automatically.");

      TextBuffer body = new TextBuffer();
      body.x("code=");
      body.Nw(authorizationCode);
      
      body.x("&client_id=");
      body.Nw(clientId);

      if (!IsEmpty(clientSecret)) {
        body.x("&client_secret=");
        body.Nw(clientSecret);
      }
      
      body.x("&grant_type=");
      body.x(deviceGrantType);

      string error = "authorization_pending";
      while (!cancelled && expiresIn > 0 && IsEmpty(accessToken) && (EqualsIgnoreCase(error, "authorization_pending"))) {
        WaitSeconds(pollingInterval);
        expiresIn -= pollingInterval;

        PostTokenRequest(serverTokenUrl, body.n(), false);

        error = GetResponseParam("error");
      }

      if (!IsEmpty(error)) {
        throw new MailProtocolException(811, "Error: " + error);
      }
    }

    /// <summary>
    /// Builds and posts the token request body for every flow except password and client
    /// credentials. authMode 4 sends only the stored JWT assertion. The other modes send either the
    /// refresh token or the code (with redirect_uri unless it is empty and includeEmptyRedirectUri
    /// is false), then client authentication, the PKCE verifier and grant_type. Form variables are
    /// appended last. A successful first exchange with an Office 365 capability and API version
    /// configured continues into DiscoverOffice365Service.
    /// </summary>
    private void RequestToken(bool refresh) {
      // JWT mode needs neither a client id nor a code; the other modes need a client id, and a
      // code unless they are refreshing.
      if (!(authMode == 4)) {
        if (IsEmpty(clientId)) throw new MailProtocolException(803, "The ClientId property must be set before calling this method.");
        if (!refresh && IsEmpty(authorizationCode)) throw new MailProtocolException(809, "No AuthorizationCode specified.");
      }

      if (IsEmpty(serverTokenUrl)) throw new MailProtocolException(810, "The ServerTokenURL property must be set before calling this method.");

      TextBuffer body = new TextBuffer();
      if (authMode == 4) {
        if (jwtServiceProvider == 1) {
          body.x("scope=");
          body.Nw(scope);
          body.x("&client_id=");
          body.Nw(clientId);
          body.x("&client_assertion_type=");
          body.Nw("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
          body.x("&client_assertion=");
          body.Nw(jwtAssertion);
          body.x("&grant_type=client_credentials");
        } else if (jwtServiceProvider == 0) {
          body.x("grant_type=");
          body.Nw("urn:ietf:params:oauth:grant-type:jwt-bearer");
          body.x("&assertion=");
          body.Nw(jwtAssertion);
        }
      } else {
        if (refresh) {
          body.x("refresh_token=");
          body.Nw(refreshToken);
        } else {
          body.x("code=");
          body.Nw(authorizationCode);
          if (redirectUri.Length > 0 || includeEmptyRedirectUri) {
            body.x("&redirect_uri=");
            body.Nw(redirectUri);
          }
        }

        // authMethod 1 moves the client credentials to HTTP authentication with scheme 0, so the
        // body then carries no client_id.
        if (authMethod == 1) {
          SetAuthScheme(0);
          SetUsername(clientId);
          SetPassword(clientSecret);
        } else {
          body.x("&client_id=");
          body.Nw(clientId);

          if (!IsEmpty(clientSecret)) {
            body.x("&client_secret=");
            body.Nw(clientSecret);
          } else {
            //https://cloud.google.com/datastore/docs/access/service-account-authentication
            if ((jwtServiceProvider == 1) && !ByteSlicer.IsEmpty(jwtCertStore)) {
              // Without a client secret, provider 1 with a configured certificate store signs a
              // client assertion; a signing failure is swallowed and the request goes out without
              // an assertion.
              string assertion = "";
              try {
                assertion = CreateJwt();
              } catch (Exception) {
              }
              if (assertion.Length > 0) {
                jwtAssertion = assertion; //save for refreshing
                body.x("&client_assertion_type=");
                body.Nw("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
                body.x("&client_assertion=");
                body.Nw(assertion);
              }
            }
          }
        }

        // The verifier has to be the one from the most recent BuildAuthorizationUrl, because each
        // build replaces it.
        if (grantType == 0 && pkceMethod != 0) {
          body.x("&code_verifier=");
          body.Nw(this.pkceVerifier);
        }

        body.x("&grant_type=" + (refresh ? "refresh_token" : "authorization_code"));
      }
      
      // When a capability and version are set but no resource was given, the default discovery
      // resource is added as the resource form field so that the first token request carries one.
      if (!IsEmpty(this.office365Capability) && !IsEmpty(office365ApiVersion) && IsEmpty(GetOffice365Resource())) {
        SetOffice365Resource("https://api.office.com/discovery/");
      }

      //add custom parameters
      for (int index = 0; index < (formVarNames.GetCount()); index++) {
        body.x("&");
        body.x(formVarNames.GetItem(index));
        body.x("=");
        body.Nw(formVarValues.GetItem(index)); //already encoded
      }

      PostTokenRequest(serverTokenUrl, body.n(), true);
      
      // Only the first exchange triggers discovery; DiscoverOffice365Service then calls
      // RequestToken(true), which skips this block, so the recursion stops after one refresh.
      if (!refresh && !IsEmpty(accessToken) && !IsEmpty(this.office365Capability) && !IsEmpty(office365ApiVersion)) {
        DiscoverOffice365Service();
      }
    }

    /// <summary>
    /// Queries the Office 365 service list with the new token and picks the first entry whose
    /// capability and serviceApiVersion match (case-insensitive). It stores that entry's
    /// serviceEndpointUri and sets its serviceResourceId as the new resource before refreshing the
    /// token for it. No match throws 812 and a non-JSON reply throws 811.
    /// </summary>
    private void DiscoverOffice365Service() {
      //look up the Office 365 service matching the capability and API version

      MailProtocolException error = null;

      // The Authorization header is saved here and restored in finally, so the Bearer header set
      // for discovery does not carry over to later requests.
      string previousAuthorization = GetAuthorization();

      try {
        Connect();
        SetAuthorization("Bearer " + ByteSlicer.EncodeText(3, accessToken));
        SetUrl("https://api.office.com/discovery/v2.0/me/services");
        SendAction(1);
      } catch (MailProtocolException e) {
        error = e;
      } finally {
        SetAuthorization(previousAuthorization);
      }

      string response = Base64Util.KX(GetResponseBody());

      // A transport error is rethrown at once only when the reply has no body; with a body, the
      // body is parsed first and the error is thrown afterwards.
      if (error != null && IsEmpty(response)) throw error;

      string resourceId = null;
      response = response.Trim();
      if (response.StartsWith("{", StringComparison.Ordinal)) {

        // Starting JSON parsing
        responseJson.Reset();
        responseJson.SetBuildDom(true);
        responseJson.SetUnescapeStrings(true);
        responseJson.SetInput(response);
        string valuePath = "/json/value";
        if (responseJson.HasXPath(valuePath)) {

          // Jump to the parent path
          responseJson.SetXPath(valuePath);

          string capability;
          string apiVersion;
          int count = responseJson.GetChildCount();
          // Children are addressed from 1, so /json/value/[1] is the first service entry.
          for (int index = 1; index <= count; index++) {

            // Jump to the child target path
            string childPath = valuePath + "/" + (("[" + index.ToString() + "]"));
            responseJson.SetXPath(childPath);

            capability = ReadJsonChild("capability");
            apiVersion = ReadJsonChild("serviceApiVersion");

            if (ByteSlicer.EqualsIgnoreCase(capability, this.office365Capability) && ByteSlicer.EqualsIgnoreCase(apiVersion, office365ApiVersion)) {

              this.office365Endpoint = ReadJsonChild("serviceEndpointUri");
              resourceId = ReadJsonChild("serviceResourceId");
              break;
            }
          }
        }

      } else {

        throw new MailProtocolException(811, "Unexpected response: " + response);
      }

      if (error != null) throw error;

      if (!IsEmpty(resourceId)) {

        SetOffice365Resource(resourceId);

        RequestToken(true);

      } else {
        throw new MailProtocolException(812, "An Office 365 service matching the specified capability and API version could not be found.");
      }
    }

    /// <summary>
    /// Reads a field relative to the current cursor and moves back with "..", which keeps the
    /// cursor on the current array entry for the next field; a missing field returns "" and leaves
    /// the cursor where it was.
    /// </summary>
    private string ReadJsonChild(string name) {
      string value = "";
      if (responseJson.HasXPath(name)) {
        responseJson.SetXPath(name);

        value = responseJson.GetXText();

        // Jump to the parent
        responseJson.SetXPath("..");
      }
      return value;
    }

    /// <summary>
    /// Sends body as a form POST and replaces the whole parameters list with the top-level fields
    /// of the JSON reply, stored as response parameters. This also drops request parameters, so the
    /// next BuildAuthorizationUrl adds the standard ones again. Known fields update accessToken,
    /// refreshToken, tokenType and expiresIn. With checkError, a transport error or an error field
    /// throws 811 (including error_description under grantType 4); without it, the caller reads the
    /// error field itself.
    /// </summary>
    private void PostTokenRequest(string url, string body, bool checkError) {

      MailProtocolException error = null;
      try {
        SetPostData(ByteSlicer.ToUtf8Bytes(body));
        SetContentType("application/x-www-form-urlencoded");
        SetUrl(url);
        SendAction(2);
      } catch (MailProtocolException e) {
        error = e;
      }
      
      string response = Base64Util.KX(GetResponseBody());

      // A transport error with a non-empty body does not throw here, so the fields of an error
      // reply are still parsed into parameters first.
      if (error != null && IsEmpty(response)) throw error;

      parameters.Clear();

      response = response.Trim();
      if (response.StartsWith("{", StringComparison.Ordinal)) {

        // Starting JSON parsing
        responseJson.Reset();
        responseJson.SetBuildDom(true);
        responseJson.SetUnescapeStrings(true);
        responseJson.SetInput(response);
        responseJson.SetXPath("/");

        // Getting all child endpoints from the selected target
        JsonItem item = responseJson.CurrentItem.S();
        while (item != null) {
          parameters.Add(new OAuthParameter(item.a(), item.W(), false));
          item = item.c();
        }
      } else {
        throw new MailProtocolException(811, "Unexpected response: " + response);
      }

      for (int index = 0; index < (parameters.Count); index++) {
        OAuthParameter param = ((OAuthParameter) (parameters[index]));
        if (!param.IsRequestParam()) {
          string name = param.GetName().ToLower(CultureInfo.InvariantCulture);
          if (name.Equals("access_token")) {
            AccessToken(param.GetValue());
            // An access token of three dot-separated parts whose middle part passes the base64url
            // check is treated as a JWT, and that payload is decoded into jwtPayload and jwtJson.
            string[] parts= ByteSlicer.SplitOn(accessToken, ".");
            if (parts.Length == 3 && ByteSlicer.IsBase64Url(ByteSlicer.ToBytes(parts[1]))) {
              // Restores the padding that base64url drops: a length of 10 (10 % 4 == 2) gets "==",
              // a length of 11 gets "=", and a multiple of 4 gets nothing.
              if (parts[1].Length % 4 == 2) {
                parts[1] += "==";
              } else if (parts[1].Length % 4 == 3) {
                parts[1] += "=";
              }
              // A payload that fails to decode leaves both jwtPayload and jwtJson as they were.
              bool decoded = true;
              try{
                jwtPayload = ByteSlicer.ToText(ByteSlicer.FromBase64Url(parts[1]));
              }catch(Exception){
                decoded = false;
              }

              if (decoded) {
                jwtJson.Reset();
                jwtJson.SetBuildDom(true);
                jwtJson.SetUnescapeStrings(true);
                jwtJson.SetInput(jwtPayload);
              }
            }
          } else if (name.Equals("refresh_token")) {
            RefreshToken(param.GetValue());
          } else if (name.Equals("token_type")) {
            ParseTokenType(param.GetValue());
          } else if (name.Equals("expires_in")) {
            SetExpiresIn(param.GetValue());
          }
        }
      }

      if (checkError) {

        if (error != null) throw error;

        string errorCode = GetResponseParam("error");
        if (!IsEmpty(errorCode)) {
          if (grantType == 4) {
            string description = GetResponseParam("error_description");
            throw new MailProtocolException(811, "Error: " + errorCode + (description.Length > 0 ? ", description: " + description : ""));
          }
          throw new MailProtocolException(811, "Error: " + errorCode);
        }
      }
    }

    /// <summary>
    /// Starts the local server when no redirect URI is set or forceServer is true, builds the
    /// authorization URL unless one was supplied, and launches the browser. While the server
    /// listens, it waits in a Poll loop for HandleRedirect to record the result, honouring Cancel
    /// and browserResponseTimeout. optional only matters when no server is running.
    /// </summary>
    private void AuthorizeInBrowser(bool optional, bool forceServer) {
      if (!AllowLaunchBrowser()) throw new MailProtocolException(816, "AllowLaunchBrowser is false, launch browser failed.");
      if (IsEmpty(redirectUri) | forceServer) {
        if (!((TcpListenerBase) (webServer)).IsListening()) StartWebServer();
        if (IsEmpty(redirectUri)) redirectUri = (((UseHttps()) ? "https" : "http") + "://" + webServerHost + ":" + webServer.GetLocalPort());
      }
      if (rebuildAuthorizationUrl) authorizationUrl = BuildAuthorizationUrl();
      rebuildAuthorizationUrl = true;

      // The URL and the command travel in one-element arrays so OnLaunchBrowser can replace either
      // one. An empty command skips the launch, and authMode 3 starts with an empty command, so
      // only the event handler opens the browser.
      string[] command = new string[] { GetBrowserCommand() };
      if (authMode == 3) command[0] = "";
      string[] url = new string[] { authorizationUrl };
      OnLaunchBrowser(url, command);
      authorizationUrl = url[0];

      if (!IsEmpty(command[0])) {
        LogInfo("Launching a browser with the authorization URL: " + authorizationUrl);
        RunCommand(command[0], authorizationUrl, true, createNoWindow);
      }
      if (((TcpListenerBase) (webServer)).IsListening()) {

        webServer.I(true);

        // With browserResponseTimeout 30, the deadline is 30 * TicksPerSecond past the current
        // Clock2.J() reading; passing it stops the server and throws 201.
        if (browserResponseTimeout > 0) browserDeadline = Clock2.J() + browserResponseTimeout * TicksPerSecond;
        while (webServer.T() && !cancelled) {
          Poll();
          webServer.Kl();
          // After a cancel, webServer.I(false) is called and the loop condition then ends the
          // wait.
          if (cancelled) {
            webServer.I(false);
          }
          if (browserResponseTimeout > 0 && Clock2.J() > browserDeadline) {
            webServer.I(false);
            StopWebServer();
            throw new MailProtocolException(201, "Timeout.");
          }
        }

        // With reuseWebServer false, the server stops after each authorization and the next one
        // starts it again.
        if (!reuseWebServer) StopWebServer();
      } else if (!optional) {
        // With a caller-supplied redirect URI and no running server, the code has to come from
        // outside, so a required call fails with 809.
        throw new MailProtocolException(809, "The AuthorizationCode property must be set before calling this method.");
      }
    }

    /// <summary>
    /// An existing access token skips everything; without a code, the browser step must produce one
    /// through HandleRedirect before the exchange.
    /// </summary>
    private void AuthorizeUser() {
      if (!IsEmpty(accessToken)) return;

      if (IsEmpty(authorizationCode)) {
        AuthorizeInBrowser(false, false);
      }


      RequestToken(false);
    }

    /// <summary>
    /// Web flow: the first call without a code prepares authorizationUrl, readable through the
    /// AuthorizationURL property, and then throws 809. The caller sends the user there, sets
    /// AuthorizationCode, and the next call exchanges it.
    /// </summary>
    private void AuthorizeWebFlow() {
      if (!IsEmpty(accessToken)) return;

      if (IsEmpty(authorizationCode)) {
        if (rebuildAuthorizationUrl) authorizationUrl = BuildAuthorizationUrl();
        rebuildAuthorizationUrl = true;

        throw new MailProtocolException(809, "The AuthorizationCode property must be set before calling this method.");
      }

      RequestToken(false);
    }

    /// <summary>
    /// A fresh assertion is signed on every call that lacks an access token, and RequestToken then
    /// posts it.
    /// </summary>
    private void AuthorizeWithJwt() {
      //Signed JWT from Client
      if (!IsEmpty(accessToken)) return;

      jwtAssertion = CreateJwt();

      RequestToken(false);
    }

    /// <summary>
    /// Builds header.payload.signature, encoding each part with ByteSlicer.EncodeText(14, ...) or
    /// EncodeBytes(14, ...). The header holds typ, alg and, for provider 1, an x5t value derived
    /// from the certificate's Hi() hex. The payload holds iss, scope, aud, iat, exp and sub, and
    /// AppendJsonField omits empty strings. Only RS256 is accepted; any other algorithm throws 814.
    /// </summary>
    private string CreateJwt() {
      string issuer = jwtIssuer;
      string subject = jwtSubject;
      if (jwtServiceProvider == 1) { //Google
        if (ByteSlicer.IsEmpty(issuer)) {
          issuer = clientId;
        }
        if (ByteSlicer.IsEmpty(subject)) {
          subject = clientId;
        }
      }

      string jwt = "";
      CharBuilder json = new CharBuilder();
      BeginJson(json);
      AppendJsonField("typ", "JWT", json);
      AppendJsonField("alg", jwtSignatureAlgorithm, json);
      if (jwtServiceProvider == 1) {//Google
        CertificateHandle certificate = new CertificateHandle(jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject);

        AppendJsonField("x5t", ByteSlicer.ToBase64Url(ByteSlicer.FromHex(certificate.Hi())), json);
      }
      EndJson(json);
      jwt = ByteSlicer.EncodeText(14, json.r());

      // iat is the TimePoint reading divided by 1000, and exp adds jwtValidityTime to it; with iat
      // 5000 and the default 3600, exp is 8600.
      long now = global::TimePoint.T().L() / 1000;
      json = new CharBuilder();
      BeginJson(json);
      AppendJsonField("iss", issuer, json); //client ID or the Google service account
      AppendJsonField("scope", scope, json);
      AppendJsonField("aud", jwtAudience, json); //The URI of the token endpoint for retrieving an access token
      AppendJsonField("iat", now, json);
      AppendJsonField("exp", now + jwtValidityTime, json);
      AppendJsonField("sub", subject, json);

      EndJson(json);
      jwt = jwt + "." + ByteSlicer.EncodeText(14, json.r());

      if (!IsEmpty(jwtSignatureAlgorithm) && ByteSlicer.EqualsIgnoreCase(jwtSignatureAlgorithm, "RS256")) {
        jwt = jwt + "." + ByteSlicer.BytesToString(ByteSlicer.EncodeBytes(14, SignJwt(jwt, jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject)));
      } else {
        throw new MailProtocolException(814, "Invalid JWT signature algorithm.");
      }

      return jwt;
    }

    /// <summary>
    /// Follows the same launch-and-wait sequence as AuthorizeInBrowser, except that the browser
    /// command does not wait for exit and a missing server is not an error. HandleRedirect sets
    /// accessToken directly from the fragment, so no token request follows.
    /// </summary>
    private void AuthorizeImplicit() {
      if (!IsEmpty(accessToken)) return;

      if (!AllowLaunchBrowser()) throw new MailProtocolException(816, "AllowLaunchBrowser is false, launch browser failed.");
      if (IsEmpty(redirectUri)) {
        if (!((TcpListenerBase) (webServer)).IsListening()) StartWebServer();
        redirectUri = (((UseHttps()) ? "https" : "http") + "://" + webServerHost + ":" + webServer.GetLocalPort());
      }
      if (rebuildAuthorizationUrl) authorizationUrl = BuildAuthorizationUrl();
      rebuildAuthorizationUrl = true;

      string[] command = new string[] { GetBrowserCommand() };
      if (authMode == 3) command[0] = "";
      string[] url = new string[] { authorizationUrl };
      OnLaunchBrowser(url, command);
      authorizationUrl = url[0];

      if (!IsEmpty(command[0])) {
        LogInfo("Launching a browser with the authorization URL: " + authorizationUrl);
        RunCommand(command[0], authorizationUrl, false, createNoWindow);
      }
      if (((TcpListenerBase) (webServer)).IsListening()) {

        webServer.I(true);

        if (browserResponseTimeout>0) browserDeadline = Clock2.J() + browserResponseTimeout * TicksPerSecond;
        while (webServer.T() && !cancelled) {
          Poll();
          webServer.Kl();
          if (cancelled) {
            webServer.I(false);
          }
          if (browserResponseTimeout>0 && Clock2.J() > browserDeadline) {
            webServer.I(false);
            StopWebServer();
            throw new MailProtocolException(201, "Timeout.");
          }
        }

        if (!reuseWebServer) StopWebServer();
      }
    }

    /// <summary>
    /// With Username set, the body carries client_id plus username; without it, the client id is
    /// sent as the username. clientSecret is always the password, so username u and client id c
    /// send client_id=c&amp;username=u&amp;password=&lt;secret&gt;. The same pair is set as HTTP
    /// credentials for the request and cleared in finally, even when the request fails.
    /// </summary>
    private void RequestPasswordToken() {
      TextBuffer body = new TextBuffer();
      body.x("grant_type=password");
      
      if (username.Length > 0) {
        body.x("&client_id=");
        body.Nw(clientId);
        body.x("&username=");
        body.Nw(username);
      } else {
        body.x("&username=");
        body.Nw(clientId);
      }
      
      body.x("&password=");
      body.Nw(clientSecret);

      if (scope.Length > 0) {
        body.x("&scope=");
        body.Nw(scope);
      }

      //add custom parameters
      for (int index = 0; index < (formVarNames.GetCount()); index++) {
        body.x("&");
        body.x(formVarNames.GetItem(index));
        body.x("=");
        body.Nw(formVarValues.GetItem(index)); //already encoded
      }

      try {
        SetUsername(username.Length > 0 ? username : clientId);
        SetPassword(clientSecret);

        PostTokenRequest(serverTokenUrl, body.n(), true);
      } finally {
        SetUsername("");
        SetPassword("");
      }
    }

    /// <summary>
    /// With includeClientCredsInBody, client_id and client_secret follow the form variables in the
    /// body; otherwise they go as HTTP credentials. Username and password are blanked in finally
    /// either way.
    /// </summary>
    private void RequestClientCredentialsToken() {
      // grant_type=client_credentials

      TextBuffer body = new TextBuffer();
      body.x("grant_type=client_credentials");


      if (scope.Length > 0) {
        body.x("&scope=");
        body.Nw(scope);
      }

      //add custom parameters
      for (int index = 0; index < (formVarNames.GetCount()); index++) {
        body.x("&");
        body.x(formVarNames.GetItem(index));
        body.x("=");
        body.Nw(formVarValues.GetItem(index)); //already encoded
      }

      try {
        if (includeClientCredsInBody) {
          body.x("&client_id=");
          body.Nw(clientId);
          body.x("&client_secret=");
          body.Nw(clientSecret);
        } else {
          SetUsername(clientId);
          SetPassword(clientSecret);
        }

        PostTokenRequest(serverTokenUrl, body.n(), true);
      } finally {
        SetUsername("");
        SetPassword("");
      }
    }

    /// <summary>
    /// Forces the local server so the consent redirect reaches HandleRedirect, which records the
    /// tenant, admin_consent and error fields. No token is requested. An empty tenant after the
    /// redirect throws 812, and GetAuthorizationHeader returns "" for this grant.
    /// </summary>
    private void RequestAdminConsent() {
      // This first build happens before the server starts; setting rebuildAuthorizationUrl to true
      // makes AuthorizeInBrowser build the URL again once the server-derived redirect URI is
      // known, and AddParamIfMissing then adds redirect_uri.
      authorizationUrl = BuildAuthorizationUrl();

      bool previous = rebuildAuthorizationUrl;
      try {
        rebuildAuthorizationUrl = true;
        AuthorizeInBrowser(false, true);
      } finally {
        rebuildAuthorizationUrl = previous;
      }

      if (adminConsentTenant.Length == 0) throw new MailProtocolException(812, "Failed to get tenant");
    }

    /// <summary>
    /// Signs the UTF-8 bytes of header.payload with SHA-256 using the key behind the certificate;
    /// any failure, including loading the certificate, becomes error 815 carrying the original
    /// description.
    /// </summary>
    private static byte[] SignJwt(string data, int storeType, string store, string password, string subject) {
      //The default signature algorithm is sha256
      byte[] signature = null;
      try {
        CertificateHandle certificate = new CertificateHandle(storeType, store, password, subject);

        signature = HashHelper.Sign(CertificateHelper.U(certificate), ByteSlicer.ToUtf8Bytes(data), "sha256");
      } catch (Exception e) {
        throw new MailProtocolException(e, 815, "The JWT signature operation failed: " + MailProtocolException.DescribeError(e));
      }
      return signature;
    }

    /// <summary>
    /// Skips null values and empty strings. Strings are quoted and escaped, and other values are
    /// written unquoted through ToString, so ("iat", 5000) writes "iat":5000 followed by a comma.
    /// Every field ends with that comma.
    /// </summary>
    private static void AppendJsonField(string name, object value, CharBuilder json) {
      if (value==null || (value is string && "".Equals(value))) return;
      json.hs("\"").hs(name).hs("\":");
      if (value is string) {
        json.hs("\"");
      }
      json.hs(EscapeJson(((value==null) ? "" : value.ToString())));
      if (value is string) {
        json.hs("\"");
      }
      json.hs(",");
    }

    private static void BeginJson(CharBuilder json) {
      json.hs("{");
    }

    /// <summary>
    /// Closes the object that AppendJsonField filled; the check before the closing brace deals with
    /// the comma that follows the last field, and an object with no fields still closes.
    /// </summary>
    private static void EndJson(CharBuilder json) {
      if (json.a() > 0 && json.H(json.a() - 1) == ',') {
        json.S(json.a() - 1);
      }
      json.hs("}");
    }

    /// <summary>
    /// Escapes the double quote, backslash and forward slash plus \n, \r, \t, \b and \f, so a/b
    /// becomes a\/b; every other character is copied unchanged.
    /// </summary>
    private static string EscapeJson(string text) {
      string result = "";
      for (int index = 0; index < (text.Length); index++) {
        char ch = text[index];
        if (ch == '\x022') result += "\\\""; else if (ch == '\n') result += "\\n"; else if (ch == '\r') result += "\\r"; else if (ch == '\t') result += "\\t"; else if (ch == '\b') result += "\\b"; else if (ch == '\f') result += "\\f"; else if (ch == '\x02F') result += "\\/"; else if (ch == '\x05C') result += "\\\\"; else result += ch;
      }
      return result;
    }

    /// <summary>
    /// Returns "" for a missing path or any parser exception, so callers only need to test Length.
    /// </summary>
    private static string ReadJsonValue(JsonDocument doc, string path) {
      try {
        if (doc.HasXPath(path)) {
          doc.SetXPath(path);
          return doc.GetXText();
        }
      } catch (Exception) {
      }
      return "";
    }

    /// <summary>
    /// Maps between the JWT name RS256 and the RSA-SHA256 spelling used by the
    /// JWTSignatureAlgorithm property; other names pass through unchanged in both directions.
    /// </summary>
    private string GetSignatureAlgorithmName() {
      if (EqualsIgnoreCase(jwtSignatureAlgorithm, "RS256")) return "RSA-SHA256"; else return jwtSignatureAlgorithm;
    }

    private void SetSignatureAlgorithm(string value) {
      if (EqualsIgnoreCase(value, "RSA-SHA256")) jwtSignatureAlgorithm = "RS256"; else jwtSignatureAlgorithm = value;
    }

    /// <summary>
    /// The first call builds the authorization URL, which in authMode 2 performs the device-code
    /// request and stores device_code in authorizationCode, then throws 809 so the caller can show
    /// the verification URL and the DeviceUserCode. The next call finds the code and polls.
    /// </summary>
    private void AuthorizeDevice() {
      if (!IsEmpty(accessToken)) return;

      if (IsEmpty(authorizationCode)) {
        authorizationUrl = BuildAuthorizationUrl();

        throw new MailProtocolException(809, "DeviceUserCode must be set before calling this method.");
      }

      PollDeviceToken();
    }

    /// <summary>
    /// The resource is kept in the form-variable lists so every token request sends it; an existing
    /// entry gets the new value through InsertAt at its index, otherwise a new pair is appended.
    /// </summary>
    private void SetOffice365Resource(string value) {
      int index = formVarNames.FindIndex("resource");
      if(index>-1){
        formVarValues.InsertAt(index, value);
      } else {
        formVarNames.Add("resource");
        formVarValues.Add(value);
      }
    }

    private string GetOffice365Resource() {
      int index = formVarNames.FindIndex("resource");
      if(index>-1){
        return formVarValues.GetItem(index);
      } else return "";
    }
    
    /// <summary>
    /// Generates a new verifier from 32 random bytes in base64url without padding, so 44 encoded
    /// characters ending in one "=" leave 43, and any "+" or "/" becomes "-" or "_". Method 1
    /// returns the verifier itself, method 2 the base64url SHA-256 of its bytes (or "" if hashing
    /// throws), and anything else returns "". The verifier is overwritten on every call, and
    /// RequestToken later sends it.
    /// </summary>
    private string CreateCodeChallenge() {
      this.pkceVerifier = ByteSlicer.ToBase64Url(HashHelper.GetRandomBytes(32));
      this.pkceVerifier = ByteSlicer.SplitOn(this.pkceVerifier, "=")[0]; //strip off any padding
      // replace '+' with '-'
      this.pkceVerifier = this.pkceVerifier.Replace("+", "-");
      // replace '/' with '_'
      this.pkceVerifier = this.pkceVerifier.Replace("/", "_");

      if (pkceMethod == 1) {
        return this.pkceVerifier;
      } else if (pkceMethod == 2) {
        string challenge = "";
        try {
          byte[] hash = HashHelper.ComputePlatformHash("SHA256", ByteSlicer.GetDefaultBytes(this.pkceVerifier));
          challenge = ByteSlicer.ToBase64Url(hash);
        } catch (Exception) {
        }
        return challenge;
      } else {
        return "";
      }
    }

    /// <summary>
    /// Adds or updates a request parameter under its lower-cased name, so SetParam("Scope", x) and
    /// SetParam("scope", y) share one entry; the value reaches the next BuildAuthorizationUrl
    /// unless a token reply has cleared the list first.
    /// </summary>
    public void SetParam(string name, string value) {
      name = name.ToLower(CultureInfo.InvariantCulture);
      int index = IndexOfParam(name, true);
      if (index >= 0) {
        ((OAuthParameter) (parameters[index])).SetValue(value);
      } else {
        parameters.Add(new OAuthParameter(name.ToLower(CultureInfo.InvariantCulture), value));
      }
    }

    public string GetParamValue(string name) {
      return FindParamValue(name);
    }

    /// <summary>
    /// A stored refresh token bypasses the flows and refreshes directly. Otherwise authMode picks
    /// the flow, and for modes 0 and 3 grantType does, with admin consent returning "" because no
    /// token is requested. After the flow, a missing token throws 801 and a non-Bearer type throws
    /// 806. The result is "Bearer " followed by the token, encoded when encodeBearerToken is set.
    /// </summary>
    public virtual string GetAuthorizationHeader() {

      // Clearing cancelled here means a Cancel made before this call has no effect on it; only a
      // cancel during the flow stops the loops.
      cancelled = false;
      if (IsEmpty(refreshToken)) {
        switch (authMode) {
          case 0:
          case 3:
            switch (grantType) {
              case 1://implicit
                AuthorizeImplicit();
                break;
              case 2://password
                RequestPasswordToken();
                break;
              case 3://client credentials
                RequestClientCredentialsToken();
                break;
              case 4://admin consent
                RequestAdminConsent();
                return "";
              case 0://authorization code
              default:
                AuthorizeUser();
                break;
            }
            break;
          case 1:
            AuthorizeWebFlow();
            break;
          case 2:
            AuthorizeDevice();
            break;
          case 4:
            AuthorizeWithJwt();
            break;
        }
      } else {
        RequestToken(true);
      }
      if (IsTokenRequired() && IsEmpty(accessToken)) throw new MailProtocolException(801, "The server did not return an access token.");
      if (tokenType != 0) throw new MailProtocolException(806, "Unsupported token type. Only the Bearer token type is allowed.");

      return "Bearer " + ((encodeBearerToken) ? ByteSlicer.EncodeText(3, accessToken) : accessToken);
    }

    /// <summary>
    /// Returns one of three shapes. grantType 4 uses the fixed admin consent endpoint with
    /// client_id, redirect_uri and state. authMode 2 performs the device-code request and returns
    /// the verification URL from that reply, preferring verification_url over verification_uri.
    /// Otherwise serverAuthUrl is extended with "?", or "&amp;" when it already has a query.
    /// Standard parameters are added only when missing, so values set with SetParam take
    /// precedence, and each request parameter is written as name=value&amp;, for example
    /// client_id=a&amp;scope=b&amp;.
    /// </summary>
    public string BuildAuthorizationUrl() {
      if (IsEmpty(clientId)) throw new MailProtocolException(803, "The ClientId property must be set before calling this method.");

      TextBuffer url = new TextBuffer();

    if(grantType == 4) { //o365
          url.k("https://login.microsoftonline.com/common/adminconsent?");
          
          AddParamIfMissing("client_id", clientId);
          AddParamIfMissing("redirect_uri", redirectUri);
          AddParamIfMissing("state", state);

          for (int index = 0; index < (parameters.Count); index++) {
            OAuthParameter param = ((OAuthParameter) (parameters[index]));
            if (param.IsRequestParam()) {
              url.Nw(param.GetName());
              url.J('=');
              url.Nw(param.GetValue());
              url.J('&');
            }
          }

          url.RemoveAt(url.e() - 1);

          return url.n();
      } else {
        if (IsEmpty(serverAuthUrl)) throw new MailProtocolException(802, "The ServerAuthURL property must be set before calling this method.");

        if (authMode == 2) { //Native App Device OAuth flow
          
          RequestDeviceCode();

          if (ByteSlicer.IsEmpty(GetResponseParam("verification_url"))) {
            return GetResponseParam("verification_uri");
          } else {
            return GetResponseParam("verification_url");
          }
        } else {
          url.k(serverAuthUrl);
          url.J(serverAuthUrl.IndexOf("?", StringComparison.Ordinal) < 0 ? '?' : '&');

          AddParamIfMissing("client_id", clientId);
          if (ByteSlicer.IsEmpty(responseType)) {
            // Unless responseType is set, response_type is token for the implicit grant in the
            // browser modes and code otherwise.
            AddParamIfMissing("response_type", IsGrantType(1) ? "token" : "code");
          } else {
            AddParamIfMissing("response_type", responseType);
          }

          AddParamIfMissing("redirect_uri", redirectUri);
          AddParamIfMissing("scope", scope);
          AddParamIfMissing("state", state);

          // A new challenge replaces the old one on each build, so the challenge in the URL and
          // the stored verifier always come from the same call; method 2 also declares S256.
          if (grantType == 0 && pkceMethod != 0) {
            SetParam("code_challenge", CreateCodeChallenge());
            if (pkceMethod == 2) AddParamIfMissing("code_challenge_method", "S256");
          }

          for (int index = 0; index < (parameters.Count); index++) {
            OAuthParameter param = ((OAuthParameter) (parameters[index]));
            if (param.IsRequestParam()) {
              url.Nw(param.GetName());
              url.J('=');
              url.Nw(param.GetValue());
              url.J('&');
            }
          }

          url.RemoveAt(url.e() - 1);

          return url.n();
        }
      }
    }

    public bool UsesHostedRedirect() {
      return usesHostedRedirect;
    }

    public bool AllowLaunchBrowser() {
      return allowLaunchBrowser;
    }

    public void AllowLaunchBrowser(bool value) {
      allowLaunchBrowser = value;
    }

    #endregion
    //begin OAuth gav
    #region GAV methods

    public string GetAccessToken(bool launchBrowser) {
      // Calls are serialised on SyncRoot. The method loads the cached entry that matches the
      // current six-part cache key, lets OnTokenCacheRead change it, and returns the cached token
      // while it is within 90% of its lifetime. Otherwise it prepares the redirect server if asked
      // to, refreshes or fetches a token, then caches the token and reports it through
      // OnTokenCacheWrite.
      lock(((ProviderBase) (this)).SyncRoot) {
        string[] cachedToken = new string[] { "" };
        string[] cachedRefreshToken = new string[] { "" };
        long[] timestamp = new long[1];
        long[] lifetime = new long[1];

        this.LoadCachedToken(cachedToken, cachedRefreshToken, timestamp, lifetime);

        OnTokenCacheRead(this.GrantType(), ClientId(), ClientSecret(), ServerAuthUrl(), ServerTokenUrl(), Scope(), cachedToken, cachedRefreshToken, timestamp, lifetime);

        // The lifetime is scaled by 1000 and given 10% slack, so a lifetime of 3600 keeps the
        // cached token for 3,240,000 Clock2 units after its timestamp.
        if (cachedToken[0].Length > 0 && Clock2.J() < timestamp[0] + (lifetime[0] * 1000) * 0.9 /*tolerance of 10% using the cached access token */) return cachedToken[0];

        if (launchBrowser) {
          if (UsesHostedRedirect()) {
            RedirectUri("https://oauth.example/oauth"); //force the hosted OAuth app to get the refresh token
            StartWebServer();
            // The state carries the base64 text of the local server address with the listening
            // port, built after StartWebServer so ServerPort is read from the started server.
            string localState = ByteSlicer.ToBase64Text(ByteSlicer.ToUtf8Bytes("http://localhost:" + ServerPort().ToString()));
            State(localState);
          } else {
            // Without a hosted redirect, the server starts here only when a redirect URI is
            // already configured; otherwise AuthorizeInBrowser starts it and builds the redirect
            // URI itself.
            if (!ResetState().Equals("")) {
              StartWebServer();
              string localState = ByteSlicer.ToBase64Text(ByteSlicer.ToUtf8Bytes("http://localhost:" + ServerPort().ToString()));
              State(localState);
            }
          }
        }

        // Refreshing needs a cached refresh token and either no cached token or one past the 90%
        // mark; setting RefreshToken makes GetAuthorizationHeader take its refresh branch.
        if (cachedRefreshToken[0].Length > 0 && (cachedToken[0].Length==0 || Clock2.J() >= timestamp[0] + (lifetime[0] * 1000) * 0.9)) {
          //refresh the token          
          LogInfo("Refreshing OAuth token.");
          RefreshToken(cachedRefreshToken[0]);
        } else {
          //get the token
          LogInfo("Getting OAuth token.");
        }

        string token = GetAuthorizationHeader();
        // The prefix is stripped so the cache and the caller get only the token value, encoded if
        // encodeBearerToken is set.
        if (token.StartsWith("Bearer ", StringComparison.Ordinal)) token = ByteSlicer.SubstringFrom(token, "Bearer ".Length);        

        // The timestamp is taken after the token arrives, and the lifetime comes from the latest
        // expires_in, or the earlier value if the reply had none.
        timestamp[0] = Clock2.J();
        lifetime[0] = ExpiresIn();

        string message = TextBuffer.FormatText("OAuth token obtained. (timestamp=%lld, expire=%lld)", new object[] {timestamp[0], lifetime[0]});
        LogInfo(message);

        StoreToken(GetCacheKey(), token, RefreshToken(), timestamp[0], lifetime[0], true);

        OnTokenCacheWrite(this.GrantType(), ClientId(), ClientSecret(), ServerAuthUrl(), ServerTokenUrl(), Scope(), token, RefreshToken(), timestamp[0], lifetime[0]);

        if (launchBrowser && ((TcpListenerBase) (webServer)).IsListening()) { //On the first call to GetAuthorizationURL, the embedded web server must be shut down.
          StopWebServer();	 //If GetAuthorizationURL has already been called earlier (by the end user), shutting down the server would result in an error; 		
        }//as we'd be shutting down the server before it had a chance to return OAuth data.

        return token;
      }
    }

    /// <summary>
    /// Replaces any entry for key by removing it and appending the new one at the end. Values are
    /// removed from the highest slot down, so key index 1 drops values 7, 6, 5 and 4 and no removal
    /// shifts a slot still to be removed. With writeFile, the new entry is also written to disk.
    /// </summary>
    private void StoreToken(string key, string token, string refresh, long timestamp, long lifetime, bool writeFile) {
      int index = cachedKeys.IndexOf(key);
      if (index >= 0) {
        cachedKeys.RemoveAt(index);
        cachedValues.RemoveAt((index) * 4 + 3);
        cachedValues.RemoveAt((index) * 4 + 2);
        cachedValues.RemoveAt((index) * 4 + 1);
        cachedValues.RemoveAt((index) * 4);
      }

      cachedKeys.Add(key);
      cachedValues.Add(token);
      cachedValues.Add(refresh);
      cachedValues.Add("" + timestamp);
      cachedValues.Add("" + lifetime);

      if (writeFile) WriteTokenCache(key);

    }

    /// <summary>
    /// Writes only the given key's entry and overwrites the file. With no cache file configured the
    /// cache stays in memory only. The lock is held only around the write, and finally releases it
    /// if the write throws. Failures become error 304.
    /// </summary>
    private void WriteTokenCache(string key) {

      if (this.tokenCacheFile.Length == 0) return;

      bool locked = false;

      LogInfo("Writing OAuth token information to file '" + this.tokenCacheFile + "'.");

      try {

        int index = cachedKeys.IndexOf(key);
        // BuildCacheKey ends with CRLF, so OauthToken starts its own line after the six key lines.
        string content = key + "OauthToken=" + cachedValues[(index) * 4] + "\r\nOauthRefreshToken=" + cachedValues[index * 4 + 1] + "\r\nOauthTokenTimestamp=" + cachedValues[index * 4 + 2] + "\r\nOauthTokenExpiresIn=" + cachedValues[index * 4 + 3];

        LockFile(this.tokenCacheFile);

        locked = true;

        WriteFile(ByteSlicer.ToBytes(content), this.tokenCacheFile);

        UnlockFile(this.tokenCacheFile);

        locked = false;
      } catch (Exception e) {
        throw new MailProtocolException(304, "Failed to write OAuth token information to file '" + this.tokenCacheFile + "'. " + MailProtocolException.DescribeError(e));
      } finally {
        if (locked) UnlockFile(this.tokenCacheFile);
      }

    }

    /// <summary>
    /// If file.a() holds for the path, file.D() runs before a FileWriter opens it in mode "w"; any
    /// exception is wrapped, and the writer is closed in finally.
    /// </summary>
    private static void WriteFile(byte[] data, string path) {
      FileWriter writer = null;

      try {

        FileFormatDetector file = new FileFormatDetector(path);
        if (file.a()) file.D();

        writer = new FileWriter(path, "w");

        writer.U(data, 0, data.Length);

      } catch (Exception e) {
        throw new MailProtocolException(e);
      } finally {
        if (writer != null) {
          try {
            writer.T();
          } catch (IOException) {
          }
        }
      }
    }

    /// <summary>
    /// Uses the sibling file path + ".lock" as the lock and retries with Poll for up to 2000 Clock2
    /// units. A lock entry whose Q() reading is more than 2000 units old is removed, so an
    /// abandoned lock blocks for at most that long. If the deadline passes, the first recorded
    /// error, or an already-locked message, is thrown with code 0.
    /// </summary>
    private void LockFile(string file) {
      string lockPath = file + ".lock";
      long deadline = Clock2.J() + 2000;
      string error = null;
      while (Clock2.J() < deadline) {
        FileFormatDetector lockEntry = new FileFormatDetector(lockPath);
        if (!lockEntry.a()) {
          try {
            if (lockEntry.U()) {
              LogInfo("Locked file '" + file + "' successfully.");
              return; //lock successful
            }
            if (error == null) error = "Lock file '" + file + "' failed.";
          } catch (IOException e) {
            if (error == null) error = MailProtocolException.DescribeError(e);
          }
        } else if (lockEntry.Q() < Clock2.J() - 2000) {
          try {
            lockEntry.D();
          } catch (Exception) {
          }
        }
        Poll();
      }

      if (error == null) error = "The file '" + file + "' is already locked by another process.";
      throw new MailProtocolException(0, error);
    }

    /// <summary>
    /// A missing lock file counts as already unlocked and returns at once; otherwise removal is
    /// retried for up to 2000 units before throwing code 0.
    /// </summary>
    private void UnlockFile(string file) {
      string lockPath = file + ".lock";
      string error = null;
      long deadline = Clock2.J() + 2000;
      while (Clock2.J() < deadline) {
        FileFormatDetector lockEntry = new FileFormatDetector(lockPath);
        if (lockEntry.a()) {
          //lock file exists, remove it; otherwise return, because the file has been unlocked
          try {
            if (lockEntry.D()) {
              LogInfo("Unlocked file '" + file + "' successfully.");
              return; //unlock operation
            }
          } catch (Exception e) {
            if (error == null) error = MailProtocolException.DescribeError(e);
          }
        } else {
          return;
        }
        Poll();
      }

      if (error == null) error = "Unlocking file '" + file + "' failed.";
      throw new MailProtocolException(0, error);
    }

    private string GetCacheKey() {
      return BuildCacheKey(GrantType(), ClientId(), ClientSecret(), ServerAuthUrl(), ServerTokenUrl(), Scope());
    }

    /// <summary>
    /// The key covers the grant type, client id and secret, both URLs and the scope, each on its
    /// own CRLF-terminated line, so changing any of them misses the cache; the same layout heads
    /// the cache file, and ReadTokenCache parses it back into a key.
    /// </summary>
    private string BuildCacheKey(int type, string id, string secret, string authUrl, string tokenUrl, string tokenScope) {
      return "OauthGrantType=" + type + "\r\nOauthClientID=" + id + "\r\nOauthClientSecret=" + secret + "\r\nOauthServerAuthURL=" + authUrl + "\r\nOauthServerTokenURL=" + tokenUrl + "\r\nOauthAuthorizationScope=" + tokenScope + "\r\n";
    }

    /// <summary>
    /// Reads the file only when the in-memory cache is empty; with no matching key, the output
    /// arrays keep their defaults ("" and 0), which GetAccessToken treats as no cached token.
    /// </summary>
    private void LoadCachedToken(string[] token, string[] refresh, long[] timestamp, long[] lifetime) {
      if (cachedKeys.Count == 0) ReadTokenCache();
      int index = cachedKeys.IndexOf(GetCacheKey());
      if (index < 0) return;
      token[0] = cachedValues[(index) * 4];
      refresh[0] = cachedValues[(index) * 4 + 1];
      timestamp[0] = long.Parse(cachedValues[(index) * 4 + 2]);
      lifetime[0] = long.Parse(cachedValues[(index) * 4 + 3]);
    }

    /// <summary>
    /// Parses the CRLF-separated name=value lines of the cache file into a single entry, and when a
    /// name repeats the last line wins. Grant type, client id, secret, both URLs, timestamp and
    /// lifetime are required, plus a token or a refresh token; scope may be empty. Any problem
    /// fires error 305 through FireError instead of throwing and leaves the in-memory cache empty.
    /// </summary>
    private void ReadTokenCache() {
      cachedKeys.Clear();
      cachedValues.Clear();

      if (this.tokenCacheFile.Length == 0) return;

      bool locked = false;
      LogInfo("Reading OAuth token information from file '" + this.tokenCacheFile + "'.");
      try {
        FileFormatDetector file = new FileFormatDetector(this.tokenCacheFile);
        if (!file.a() || !file.Z()) {
          LogInfo("File '" + this.tokenCacheFile + "' doesn't exist.");
          return;
        }

        LockFile(this.tokenCacheFile);

        locked = true;

        byte[] data = CertificateHelper.br(this.tokenCacheFile);

        UnlockFile(this.tokenCacheFile);

        locked = false;

        string content = ByteSlicer.ToText(data);
        string grantTypeText = "";
        string id = "";
        string secret = "";
        string authUrl = "";
        string tokenUrl = "";
        string tokenScope = "";
        string token = "";
        string refresh = "";
        string timestamp = "";
        string lifetime = "";
        string[] lines = ByteSlicer.SplitAt(content, "\r\n", true);

        for (int index = 0; index < (lines.Length); index++) {
          string line = lines[index];
          // For example "OauthRefreshToken=" becomes "OauthRefreshToken= " before Tokenize runs on
          // it.
          if (lines[index].Length>0 && line.EndsWith("=", StringComparison.Ordinal)) {
            lines[index] = line + " ";
          }
          //e.g., OauthAccessToken=abc=def=ghi
          string[] pair = ByteSlicer.Tokenize(lines[index], "=", true, true);
          if (!(pair.Length == 2)) {
            LogInfo("Invalid OAuth cache file line '" + lines[index] + "', ignoring it.");
          } else {
            if (pair[0].Equals("OauthGrantType")) grantTypeText = pair[1];
            if (pair[0].Equals("OauthClientID")) id = pair[1];
            if (pair[0].Equals("OauthClientSecret")) secret = pair[1];
            if (pair[0].Equals("OauthServerAuthURL")) authUrl = pair[1];
            if (pair[0].Equals("OauthServerTokenURL")) tokenUrl = pair[1];
            if (pair[0].Equals("OauthAuthorizationScope")) tokenScope = pair[1];
            if (pair[0].Equals("OauthToken")) token = pair[1];
            if (pair[0].Equals("OauthRefreshToken")) refresh = pair[1];
            if (pair[0].Equals("OauthTokenTimestamp")) timestamp = pair[1];
            if (pair[0].Equals("OauthTokenExpiresIn")) lifetime = pair[1];
          }
        }
        
        if (grantTypeText.Length == 0) throw new Exception("'OauthGrantType' is missing.");
        if (id.Length == 0) throw new Exception("'OauthClientID' is missing.");
        if (secret.Length == 0) throw new Exception("'OauthClientSecret' is missing.");
        if (authUrl.Length == 0) throw new Exception("'OauthServerAuthURL' is missing.");
        if (tokenUrl.Length == 0) throw new Exception("'OauthServerTokenURL' is missing.");
        
        //The access tokens and refresh tokens will always have an expiration date,
        //a refresh token will not have the *Timestamp and *ExpiresIn, but it will never expire unless the end user revokes it
        if (timestamp.Length == 0) throw new Exception("'OauthTokenTimestamp' is missing.");
        if (lifetime.Length == 0) throw new Exception("'OauthTokenExpiresIn' is missing.");

        if (token.Length == 0 && refresh.Length == 0) throw new Exception("'OauthToken' and'OauthRefreshToken' is missing.");

        // int.Parse and long.Parse throw on malformed numbers, and the catch below turns that into
        // error 305.
        string key = BuildCacheKey(int.Parse(grantTypeText), id, secret, authUrl, tokenUrl, tokenScope);

        StoreToken(key, token, refresh, long.Parse(timestamp), long.Parse(lifetime), false);

        LogInfo("Loaded OAuth cache file '" + this.tokenCacheFile + "' successfully.");
      } catch (Exception e) {
        FireError(305, "Failed to read OAuth token information from file '" + this.tokenCacheFile + "'. " + MailProtocolException.DescribeError(e));
      } finally {
        if (locked) UnlockFile(this.tokenCacheFile);
      }
    }
    /// <summary>
    /// Called with the cached token values before a token is requested.
    /// </summary>
    public virtual void OnTokenCacheRead(int grantType, string clientId, string clientSecret, string serverAuthUrl, string serverTokenUrl, string scope, string[] token, string[] refreshToken, long[] timestamp, long[] lifetime) {
    }

    /// <summary>
    /// Called with the new token values after a token was obtained.
    /// </summary>
    public virtual void OnTokenCacheWrite(int grantType, string clientId, string clientSecret, string serverAuthUrl, string serverTokenUrl, string scope, string token, string refreshToken, long timestamp, long lifetime) {
    }
    #endregion
    //end OAuth gav
    public void StartWebServer() {
      webServer.gz(webServerHost, ServerPort());
    }

    public void StopWebServer() {
      webServer.a();
    }

    public override void Reset() {
      ClearSettings();
      SetPostData(ProviderBase.EmptyBytes);
      base.SendAction(4);
    }

    /// <summary>
    /// cancelled is set before the base cancel, so the polling and redirect-wait loops in this
    /// class stop as well.
    /// </summary>
    public override void Cancel() {
      cancelled = true;
      base.Cancel();
    }

    /// <summary>
    /// Sends a GET to tokenInfoUrl with the access token as a query parameter and records every
    /// top-level field of the JSON reply, with names lower-cased, in tokenInfoNames and
    /// tokenInfoValues. A non-JSON reply throws 811.
    /// </summary>
    public void ValidateAccessToken() {
      MailProtocolException error = null;

      tokenInfoValues.Clear();
      tokenInfoNames.Clear();

      try {
        SetPostData(ProviderBase.EmptyBytes);
        SetUrl(tokenInfoUrl + "?access_token=" + this.AccessToken());
        SendAction(1);
      } catch (MailProtocolException e) {
        error = e;
      }

      string response = Base64Util.KX(GetResponseBody());

      if (error != null && IsEmpty(response)) throw error;

      string errorText = "";
      response = response.Trim();
      if (response.StartsWith("{", StringComparison.Ordinal)) {

        // Starting JSON parsing
        responseJson.Reset();
        responseJson.SetBuildDom(true);
        responseJson.SetUnescapeStrings(true);
        responseJson.SetInput(response);
        responseJson.SetXPath("/");

        // Getting all child endpoints from the selected target
        JsonItem item = responseJson.CurrentItem.S();
        while (item != null) {
          string name = item.a().ToLower(CultureInfo.InvariantCulture);
          string value = item.W();
          if (name.Equals("error")) {
            errorText = value;
          }
          tokenInfoNames.Add(name);
          tokenInfoValues.Add(value);

          item = item.c();
        }
      } else {
        throw new MailProtocolException(811, "Unexpected response: " + response);
      }

      // A transport error is rethrown with its own code but with the reply's error field as the
      // message, which is "" when the reply had none.
      if (error != null) throw new MailProtocolException(error.GetErrorCode(), errorText);
    }

    /// <summary>
    /// Name-based configuration: when IsFlag() is true the current value is returned; otherwise the
    /// entry's value is stored and "" is returned. Some names are read-only (the token info fields,
    /// JWTPayload, Office365ServiceEndpoint and the admin consent results), ValidateToken runs a
    /// request, and unknown names fall through to the base class.
    /// </summary>
    protected internal override string HandleProperty(ConfigEntry entry) {
      if (entry.NameEquals("AuthorizationURL")) {
        if (entry.IsFlag()) return authorizationUrl;
        authorizationUrl = entry.GetValue();
        // A non-empty URL is used as-is by the next authorize step; an empty one switches back to
        // building the URL.
        rebuildAuthorizationUrl = (IsEmpty(authorizationUrl));
      } else if (entry.NameEquals("WebServerHost")) {
        if (entry.IsFlag()) return webServerHost;
        webServerHost = entry.GetValue();
      } else if (entry.NameEquals("ReUseWebServer")) {
        if (entry.IsFlag()) return reuseWebServer + "";
        reuseWebServer = entry.AsBool();
      } else if (entry.NameEquals("AuthorizationTokenType")) {
        if (entry.IsFlag()) return TokenTypeName();
        ParseTokenType(entry.GetValue());
      } else if (entry.NameEquals("WebServerResponse")) {
        if (entry.IsFlag()) return WebServerResponse();
        WebServerResponse(entry.GetValue());
      } else if (entry.NameEquals("WebServerFailedResponse")) {
        if (entry.IsFlag()) return WebServerFailedResponse();
        WebServerFailedResponse(entry.GetValue());
      } else if (entry.NameEquals("PollingInterval")) {
        if (entry.IsFlag()) return pollingInterval + "";
        pollingInterval = ((int) (entry.AsInt()));
      } else if (entry.NameEquals("BrowserResponseTimeout")) {
        if (entry.IsFlag()) return browserResponseTimeout + "";
        browserResponseTimeout = ((int) (entry.AsInt()));
      } else if (entry.NameEquals("DeviceUserCode") && entry.IsFlag()) {
        // The user code comes from the device-code reply still held in parameters, so it can only
        // be read until the next token request replaces the list.
        return GetResponseParam("user_code");
      } else if (entry.NameEquals("TokenInfoURL")) {
        if (entry.IsFlag()) {
          return tokenInfoUrl+"";
        }
        tokenInfoUrl = entry.GetRawValue();
      } else if (entry.NameEquals("ValidateToken")) {
        ValidateAccessToken();
      } else if (entry.NameEquals("TokenInfoFieldCount")) {
        if (entry.IsFlag()) {
          return tokenInfoNames.Count + "";
        }
      } else if (entry.NameEquals("TokenInfoFieldName")) {
        if (entry.IsFlag()) {
          return tokenInfoNames[entry.GetQualifierInt()] + "";
        }
      } else if (entry.NameEquals("TokenInfoFieldValue")) {
        if (entry.IsFlag()) {
          return tokenInfoValues[entry.GetQualifierInt()] + "";
        }
      } else if (entry.NameEquals("JWTCertStoreType")) {
        if (entry.IsFlag()) return jwtCertStoreType + "";
        jwtCertStoreType = ((int) (entry.AsInt()));
      } else if (entry.NameEquals("JWTCertStore")) {
        if (entry.IsFlag()) return jwtCertStore;
        jwtCertStore = entry.GetValue();
      } else if (entry.NameEquals("JWTCertStorePassword")) {
        if (entry.IsFlag()) return jwtCertStorePassword;
        jwtCertStorePassword = entry.GetValue();
      } else if (entry.NameEquals("JWTCertSubject")) {
        if (entry.IsFlag()) return jwtCertSubject;
        jwtCertSubject = entry.GetValue();
      } else if (entry.NameEquals("JWTIssuer")) {
        if (entry.IsFlag()) return jwtIssuer;
        jwtIssuer = entry.GetValue();
      } else if (entry.NameEquals("JWTAudience")) {
        if (entry.IsFlag()) return jwtAudience;
        jwtAudience = entry.GetValue();
      } else if (entry.NameEquals("JWTSubject")) {
        if (entry.IsFlag()) return jwtSubject;
        jwtSubject = entry.GetValue();
      } else if (entry.NameEquals("JWTSignatureAlgorithm")) {
        if (entry.IsFlag()) return GetSignatureAlgorithmName();
        SetSignatureAlgorithm(entry.GetValue());
      } else if (entry.NameEquals("JWTValidityTime")) {
        if (entry.IsFlag()) return jwtValidityTime + "";
        jwtValidityTime = ((int) (entry.AsInt()));
      } else if (entry.NameEquals("OAuthJWT")) {
        if (entry.IsFlag()) return PrivateKey();
        PrivateKey(entry.GetValue());
      } else if (entry.NameEquals("JWTServiceProvider")) {
        if (entry.IsFlag()) return jwtServiceProvider + "";
        jwtServiceProvider = ((int) (entry.AsInt()));
      } else if (entry.NameEquals("JWTPayload")) {
        if (entry.IsFlag()) {
          return jwtPayload;
        }
      } else if (entry.NameEquals("JWTXPath")) {
        if (entry.IsFlag()) return jwtJson.GetJson();
        jwtJson.SetXPath(entry.GetValue());
      } else if (entry.NameEquals("JWTXText")) {
        if (entry.IsFlag()) {
          return jwtJson.GetXText();
        }
      } else if (entry.NameEquals("JWTXChildCount")) {
        if (entry.IsFlag()) return jwtJson.GetChildCount() + "";
      } else if (entry.NameEquals("JWTXChildName")) {
        if (entry.IsFlag()) {
          int index = entry.GetQualifierInt();
          if (index >= 0 && index < jwtJson.GetChildCount()) return ((JsonItem) (jwtJson.GetChildren()[index])).a();
        }
      } else if (entry.NameEquals("JWTXChildXText")) {
        if (entry.IsFlag()) {
          int index = entry.GetQualifierInt();
          if (index >= 0 && index < jwtJson.GetChildCount()) return ((JsonItem) (jwtJson.GetChildren()[index])).W();
        }
      } else if (entry.NameEquals("JWTXElement")) {
        if (entry.IsFlag()) return jwtJson.GetElementName();
      } else if (entry.NameEquals("JWTXParent")) {
        if (entry.IsFlag()) return jwtJson.GetParentXPath();
      } else if (entry.NameEquals("JWTXSubTree")) {
        if (entry.IsFlag()) return jwtJson.GetXPath();
      } else if (entry.NameEquals("FormVarCount")) {
        if (entry.IsFlag()) return formVarNames.GetCount() + "";
        // Resizes both lists to count, padding with empty strings or removing from the end; going
        // from 3 to 1 removes the old entries 1 and 2.
        int count = ((int) (entry.AsInt()));
        while (formVarNames.GetCount() < count) formVarNames.Add("");
        while (formVarNames.GetCount() > count) formVarNames.RemoveAt(count);
        while (formVarValues.GetCount() < count) formVarValues.Add("");
        while (formVarValues.GetCount() > count) formVarValues.RemoveAt(count);
      } else if (entry.NameEquals("FormVarValue")) {
        int index = entry.GetQualifierInt();
        // Indexes at or beyond the count return "" for both reads and writes, so FormVarCount has
        // to be raised first.
        if (!(index < (formVarValues.GetCount()))) return "";
        if (entry.IsFlag()) {
          return formVarValues.GetItem(index);
        }
        formVarValues.InsertAt(index, entry.GetValue());
        return "";
      } else if (entry.NameEquals("FormVarName")) {
        int index = entry.GetQualifierInt();
        if (!(index < (formVarNames.GetCount()))) return "";
        if (entry.IsFlag()) {
          return formVarNames.GetItem(index);
        }
        formVarNames.InsertAt(index, entry.GetValue());
        return "";
      } else if (entry.NameEquals("Office365Resource")) {

        if (entry.IsFlag()) {
          return GetOffice365Resource();
        }
        SetOffice365Resource(entry.GetValue());

        return "";
      } else if (entry.NameEquals("Office365ServiceCapability")) {
        if (entry.IsFlag()) {
            return this.office365Capability;
        }
        this.office365Capability = entry.GetValue();
        
        return "";
      } else if (entry.NameEquals("Office365ServiceAPIVersion")) {
        if (entry.IsFlag()) {
          return office365ApiVersion;
        }
        office365ApiVersion = entry.GetValue();

        return "";
      } else if (entry.NameEquals("Office365ServiceEndpoint")) {
        if (entry.IsFlag()) {
          return this.office365Endpoint;
        }

        return "";
      } else if (entry.NameEquals("IncludeEmptyRedirectURI")) {
        if (entry.IsFlag()) {
          return includeEmptyRedirectUri?"True":"False";
        }
        includeEmptyRedirectUri = entry.AsBool();
      } else if (entry.NameEquals("AccessTokenExp") && entry.IsFlag()) {
        return ExpiresIn() + "";
      } else if (entry.NameEquals("AuthMethod")) {
        if (entry.IsFlag()) return authMethod + "";
        authMethod = ((int) (entry.AsInt()));
      } else if (entry.NameEquals("CodeChallengeMethod") || entry.NameEquals("PKCEChallengeEncoding")) {
        if (entry.IsFlag()) return pkceMethod + "";
        pkceMethod = ((int) (entry.AsInt()));
      } else if (entry.NameEquals("DeviceGrantType")) {
        if (entry.IsFlag()) return deviceGrantType;
        deviceGrantType = entry.GetValue();
      } else if (entry.NameEquals("CreateNoWindow")) {
        if (entry.IsFlag()) return createNoWindow+"";
        createNoWindow = entry.AsBool();
      } else if (entry.NameEquals("EncodeBearerToken")) {
        if (entry.IsFlag()) {
          return encodeBearerToken?"True":"False";
        }
        encodeBearerToken = entry.AsBool();
      } else if (entry.NameEquals("ResponseSuccessHeading")) {
        if (entry.IsFlag()) return successHeading;
        successHeading = entry.GetRawValue();
        // Changing a heading or message clears only the matching cached page, and HandleRedirect
        // rebuilds an empty page from the current texts on the next redirect.
        webServerResponse = "";
      } else if (entry.NameEquals("ResponseSuccessMessage")) {
        if (entry.IsFlag()) return this.successMessage;
        this.successMessage = entry.GetRawValue();
        webServerResponse = "";
      } else if (entry.NameEquals("ResponseFailureHeading")) {
        if (entry.IsFlag()) return failureHeading;
        failureHeading = entry.GetRawValue();
        webServerFailedResponse = "";
      } else if (entry.NameEquals("ResponseFailureMessage")) {
        if (entry.IsFlag()) return failureMessage;
        failureMessage = entry.GetRawValue();
        webServerFailedResponse = "";
      } else if (entry.NameEquals("ResponseHelpURL")) {
        if (entry.IsFlag()) return this.helpUrl;
        this.helpUrl = entry.GetRawValue();
        // The help, license, company and product settings appear on both pages, so both cached
        // pages are cleared.
        ClearResponses();
      } else if (entry.NameEquals("ResponseLicenseURL")) {
        if (entry.IsFlag()) return licenseUrl;
        licenseUrl = entry.GetRawValue();
        ClearResponses();
      } else if (entry.NameEquals("ResponseCompanyURL")) {
        if (entry.IsFlag()) return this.companyUrl;
        this.companyUrl = entry.GetRawValue();
        ClearResponses();
      } else if (entry.NameEquals("ResponseProductURL")) {
        if (entry.IsFlag()) return productUrl;
        productUrl = entry.GetRawValue();
        ClearResponses();
      } else if (entry.NameEquals("ResponseProductImage")) {
        if (entry.IsFlag()) return productImage;
        productImage = entry.GetRawValue();
        ClearResponses();
      } else if (entry.NameEquals("ResponseCompanyImage")) {
        if (entry.IsFlag()) return companyImage;
        companyImage = entry.GetRawValue();
        ClearResponses();
      } else if (entry.NameEquals("Microsoft365AdminConsentTenant") && entry.IsFlag()) {
        return adminConsentTenant;
      } else if (entry.NameEquals("Microsoft365AdminConsentError") && entry.IsFlag()) {
        return this.adminConsentError;
      } else if (entry.NameEquals("Microsoft365AdminConsentErrorDesc") && entry.IsFlag()) {
        return this.adminConsentErrorDesc;
      } else if (entry.NameEquals("Username") || entry.NameEquals("PasswordGrantUsername")) {
        if (entry.IsFlag()) return username;
        username = entry.GetRawValue();
      } else if (entry.NameEquals("IncludeClientCredsInBody")) {
        if (entry.IsFlag()) return includeClientCredsInBody+"";
        includeClientCredsInBody = entry.AsBool();
      } else if (entry.NameEquals("PKCEVerifier")) {
        if (entry.IsFlag()) return PkceVerifier();
        PkceVerifier(entry.GetValue());
      } else {
        return base.HandleProperty(entry);
      }
      return "";
    }

    internal override void FinishTransfer(int action) {

      try {
        // The check in finally runs even when the base transfer throws.
        base.FinishTransfer(action);
      } finally {
        if (PlatformUtil.GetCurrentThread() == (uiThread)) { //if this is called synchronously on the UI thread
          if (!responseWaiter.n()) {
            responseWaiter.B(); //Reset the helper that might have been used to handle the waiting for the thread
          }
        }
      }
    }

    /// <summary>
    /// Blocks a caller of HandleRedirect that is not on the UI thread: it pulses SyncRoot waiters,
    /// waits on SyncRoot in slices of 20 until responseWaiter.n() is true, and pulses again before
    /// leaving the lock.
    /// </summary>
    private void WaitForRedirectHandled() {
      lock (((ProviderBase) (this)).SyncRoot) {
        PlatformUtil.PulseAllWaiters(((ProviderBase) (this)).SyncRoot);
        while (!responseWaiter.n()) {
          PlatformUtil.WaitOnMonitor(((ProviderBase) (this)).SyncRoot, 20);
        }
        PlatformUtil.PulseAllWaiters(((ProviderBase) (this)).SyncRoot);
      }
    }

    private void ClearResponses() {
      webServerResponse = "";
      webServerFailedResponse = "";
    }
    
    /// <summary>
    /// Produces the complete HTML page shown in the browser after the redirect, with heading in
    /// both the title and the header box and message in the body. The product icon (linked to
    /// productUrl), the company logo (linked to companyUrl) and the help and license links are
    /// included only when their settings are non-empty.
    /// </summary>
    private string BuildResponsePage(string heading, string message) {
      string productIcon = "";
      string logo = "";
      string helpLink = this.helpUrl.Length > 0 ? "            <a href=\"" + this.helpUrl + "\" target=\"_blank\">Help</a>\n" : "";
      string licenseLink = licenseUrl.Length > 0 ? "            <a href=\"" + licenseUrl + "\" target=\"_blank\">License</a>\n" : "";
      if (productImage.Length > 0) {
        productIcon = "            <div class=\"product-icon\">\n" +
          "              <a href=\"" + productUrl + "\">\n" +
          "                " + ProductImageTag() + "\n" +
          "              </a>\n" +
          "            </div>\n";
      }
      if (companyImage.Length > 0) {
        logo = "            <div class=\"logo\">\n" +
          "              <a href=\"" + this.companyUrl + "\">\n" +
          "                " + CompanyImageTag() + "\n" +
          "              </a>\n" +
          "            </div>\n";
      }
      
      return "<!DOCTYPE html>\n" + 
          "<html xmlns=\"http://www.w3.org/1999/xhtml\">\n" + 
          "<head>\n" + 
          "  <title>" + heading + "</title>\n" + 
          "  <style>\n" + 
          "      body {\n" +
          "        font: 16px \"Segoe UI\", \"Helvetica Neue\", Tahoma, Arial, Verdana, sans-serif;\n" +
          "        color: #373f43;\n" +
          "        margin: 0;\n" +
          "        padding: 0;\n" +
          "        width: 100%;\n" +
          "        height: 100%;\n" +
          "      }\n" +
          "      img {\n" +
          "        width: 100%;\n" +
          "      }\n" +
          "      #header_container {\n" +
          "        height: 70px;\n" +
          "        position: fixed;\n" +
          "        top: 0;\n" +
          "        border-bottom: solid 1px gainsboro;\n" +
          "        background-color: #fff;\n" +
          "        z-index: 900;\n" +
          "      }\n" +
          "      #main .container {\n" +
          "        width: 100vw;\n" +
          "        height: 100vh;\n" +
          "        text-align: center;\n" +
          "      }\n" +
          "      .menu-row {\n" +
          "        display: flex;\n" +
          "        align-items: center;\n" +
          "        justify-content: space-between;\n" +
          "        flex-flow: wrap;\n" +
          "        min-height: 70px;\n" +
          "        padding: 0 15px;\n" +
          "        position: relative;\n" +
          "      }\n" +
          "      .row *,\n" +
          "      .row ::after,\n" +
          "      .row ::before {\n" +
          "        -webkit-box-sizing: border-box;\n" +
          "        -moz-box-sizing: border-box;\n" +
          "        box-sizing: border-box;\n" +
          "      }\n" +
          "      .section-menu {\n" +
          "        width: 100%;\n" +
          "      }\n" +
          "      .section-menu .row,\n" +
          "      #submenu_container .row {\n" +
          "        margin: 0;\n" +
          "      }\n" +
          "      .menu-logo-column {\n" +
          "        width: 20% \\9;\n" +
          "      }\n" +
          "      a {\n" +
          "        color: #177cb8;\n" +
          "        text-decoration: none;\n" +
          "      }\n" +
          "      #footer {\n" +
          "        position: absolute;\n" +
          "        bottom: 0;\n" +
          "        width: 100%;\n" +
          "        height: 2.5rem;\n" +
          "      }\n" +
          "      .fixed-footer {\n" +
          "        width: 100%;\n" +
          "        position: fixed;\n" +
          "        bottom: 0;\n" +
          "        border-top: solid 1px #f1f1f1;\n" +
          "        padding: 1em 0;\n" +
          "      }\n" +
          "      .result {\n" +
          "        width: calc(100% - 40px);\n" +
          "        max-width: 500px;\n" +
          "        left: 0;\n" +
          "        right: 0;\n" +
          "        margin-left: auto;\n" +
          "        margin-right: auto;\n" +
          "        position: absolute;\n" +
          "        top: calc(50% - 50px);\n" +
          "        -ms-transform: translateY(-50%);\n" +
          "        transform: translateY(-50%);\n" +
          "        padding: 20px;\n" +
          "      }\n" +
          "      @media screen and (max-width: 901px) {\n" +
          "        .result {\n" +
          "          top: 50%;\n" +
          "        }\n" +
          "      }\n" +
          "      .result-container {\n" +
          "        width: 100%;\n" +
          "        height: 100%;\n" +
          "        border-radius: 5px;\n" +
          "        border: 1px #cecece solid;\n" +
          "      }\n" +
          "      .result-header {\n" +
          "        padding: 15px 30px;\n" +
          "        border-bottom: 1px #cecece solid;\n" +
          "        text-align: center;\n" +
          "        font-weight: bolder;\n" +
          "      }\n" +
          "      .result-body {\n" +
          "        padding: 50px 30px 30px;\n" +
          "      }\n" +
          "      .product-icon {\n" +
          "        width: 150px;\n" +
          "        height: auto;\n" +
          "        margin: 30px auto 60px;\n" +
          "      }\n" +
          "      .result-body p {\n" +
          "        font-size: 15px;\n" +
          "        text-align: center;\n" +
          "        margin: 0 0 5px 0;\n" +
          "      }\n" +
          "      .result-legal {\n" +
          "        padding: 10px;\n" +
          "        font-size: 13px;\n" +
          "      }\n" +
          "      .result-legal .left {\n" +
          "        float: left;\n" +
          "      }\n" +
          "      .result-legal .left .logo {\n" +
          "        width: 120px;\n" +
          "        display: block;\n" +
          "      }\n" +
          "      .result-legal .left .logo > svg {\n" +
          "        width: 100%;\n" +
          "      }\n" +
          "      .result-legal .right {\n" +
          "        text-align: right;\n" +
          "      }\n" +
          "      .result-legal .right a {\n" +
          "        color: #aeaeae;\n" +
          "        margin: 0 5px;\n" +
          "      }\n" +
          "    </style>\n" + 
          "</head>\n" + 
          "<body>\n" + 
          "  <div id=\"main\">\n" +
          "    <div class=\"container\">\n" + 
          "      <div class=\"result\">\n" +
          "        <div class=\"result-container\">\n" +
          "          <div class=\"result-header\">" + heading + "</div>\n" +
          "          <div class=\"result-body\">\n" +
          productIcon + //product icon
          "            <div class=\"result-text\">\n" +
          "              <p>" + message + "</p>\n" +
          "            </div>\n" +
          "          </div>\n" +
          "        </div>\n" +
          "        <div class=\"result-legal\">\n" +
          "          <div class=\"left\">\n" +
          logo + //logo
          "          </div>\n" +
          "          <div class=\"right\">\n" +
          helpLink + //help link
          licenseLink + //license link
          "          </div>\n" +
          "        </div>\n" +
          "      </div>\n" +
          "    </div>\n" +
          "  </div>\n" +
          "</body>\n" + 
          "</html>";
    }
    #region Protected Handle Web Request Methods
    /// <summary>
    /// Runs for each request the local server receives. When a UI thread is recorded and this is
    /// another thread, the request goes to responseWaiter and the call blocks in
    /// WaitForRedirectHandled. Otherwise it turns the query into response parameters, replacing the
    /// parameters list, and reads them per flow: admin consent results for grantType 4, tokens for
    /// the implicit flow, or the code. It answers with the success or failure page, or a 404 for
    /// any path other than "/", after OnReturnUrl may change the headers and body.
    /// </summary>
    internal void HandleRedirect(string connection, string request) {

      if (uiThread != null && (PlatformUtil.GetCurrentThread() != (uiThread))) { // Called on thread other than the UI thread
        responseWaiter.T(connection, request);
        WaitForRedirectHandled();
      } else {
        string path = request;
        string query = "";
        int queryStart = request.IndexOf("?", StringComparison.Ordinal);
        // A "?" at position 0 is not treated as a query start; "/?code=abc&state=s" gives path "/"
        // and query "code=abc&state=s".
        if (queryStart > 0) {
          path = ByteSlicer.Slice(request, 0, queryStart);
          query = ByteSlicer.SubstringFrom(request, queryStart + 1);
        }

        bool authorized = false;

        //Split QueryString into Params
        StringList2 pairs = new StringList2();
        SplitInto(query, "&", pairs);
        parameters.Clear();

        StringList2 pair = new StringList2();
        for (int index = 0; index < (pairs.GetCount()); index++) {
          pair.Clear();
          SplitInto(pairs.GetItem(index), "=", pair);
          // Only items that split into exactly two pieces count, so "flag" alone or "a=b=c" is
          // skipped; the value is URL-decoded before it is stored.
          if (!(pair.GetCount() == 2)) {
            continue;
          }
          pair.InsertAt(1, ByteSlicer.UrlDecode(pair.GetItem(1)));
          parameters.Add(new OAuthParameter(pair.GetItem(0), pair.GetItem(1), false));
        }

        if (grantType == 4) { //o365
          for (int index = 0; index < (parameters.Count); index++) {
            string name = ((OAuthParameter) (parameters[index])).GetName().ToLower(CultureInfo.InvariantCulture);
            string value = ((OAuthParameter) (parameters[index])).GetValue();
            if (name.Equals("tenant")) {
              adminConsentTenant = value;
            } else if (name.Equals("admin_consent")) {
              authorized = ByteSlicer.EqualsIgnoreCase(value, "true");
              adminConsentGranted=authorized;
            } else if (name.Equals("error")) {
              this.adminConsentError = value;
            } else if (name.Equals("error_description")) {
              this.adminConsentErrorDesc = value;
            }
          }

        } else if (IsGrantType(1)) {  //Is the flow the URL Fragment Implicit Flow

          // The implicit grant returns its token in the URL fragment, which browsers do not send
          // to the server. The first request therefore gets a script page that re-sends the
          // fragment as a query to the resolver path on this server; that second request carries
          // the token and is handled below.
          if (!path.Equals("/nsoftwareURLFragmentResolver")) { //If this is a new browser window being created, then we need to redirect next

            // Get the HTML containing our Javascript to redirect and resend the request as a GET
            string html = "<!DOCTYPE html>\n" +
                "<html lang=\"en\">\n" +
                "    <HEAD>\n" +
                "      <script>\n" +
                "          window.onload = function(e) {\n" +
                "              var url = window.location.href\n" +
                "              var pos = url.indexOf('#')\n" +
                "              var para = url.substring(pos + 1)\n" +
                "              var getUrl = '" + ((webServer.aY() ? "https://" : "http://")) + webServer.GetLocalHost() + ":" + webServer.GetLocalPort() + "/nsoftwareURLFragmentResolver?' + para\n" +
                "              var http = new(this.XMLHttpRequest || ActiveXObject)('MSXML2.XMLHTTP.3.0');\n" +
                "              http.open('GET', getUrl, true);\n" +
                "              http.send(null);\n" +
                "          }\n" +
                "      </script>\n" +
                "    </HEAD>\n" +
                "    <body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body>\n" +
                "</HTML>";

            string redirectResponse = "HTTP/1.1 200 OK\r\nContent-Length: " + html.Length + "\r\nContent-Type: text/html\r\n";

            redirectResponse = redirectResponse + "\r\n" + html;
            webServer.n(connection, ByteSlicer.ToBytes(redirectResponse));
            return;
          }

          path = "/"; //so we are consistent with the Google OAuth redirect path

          for (int index = 0; index < (parameters.Count); index++) {
            string name = ((OAuthParameter) (parameters[index])).GetName().ToLower(CultureInfo.InvariantCulture);
            string value = ((OAuthParameter) (parameters[index])).GetValue();
            if (name.Equals("access_token")) {
              AccessToken(value);
              authorized = true;
            } else if (name.Equals("refresh_token")) {
              RefreshToken(value);
            } else if (name.Equals("token_type")) {
              ParseTokenType(value);
            } else if (name.Equals("expires_in")) {
              SetExpiresIn(value);
            } else if (name.Equals("code")) {
              AuthorizationCode(value);
            }
          }

        } else {
          // Only the first parameter named code, matched case-insensitively, is taken; without
          // one, the failure page is sent.
          for (int index = 0; index < (parameters.Count); index++) {
            if (EqualsIgnoreCase(((OAuthParameter) (parameters[index])).GetName(), "code")) {
              authorizationCode = ((OAuthParameter) (parameters[index])).GetValue();
              authorized = true;
              break;
            }
          }
        }

        // Any path other than "/" gets a 404 and leaves the server listening, so only a request on
        // "/" ends the wait.
        bool notFound = false;
        if (path != null) {
          if (!path.Equals("/")) {
            notFound = true;
          }
        }

        if (webServerResponse.Length == 0) webServerResponse = BuildResponsePage(successHeading, this.successMessage); //Call helper function to get updated Success response
        if (webServerFailedResponse.Length == 0) webServerFailedResponse = BuildResponsePage(failureHeading, failureMessage); //Call helper function to get updated Failure response

        string[] headers = new string[] { "Content-Type: text/html\r\n" };
        string[] body = new string[] { authorized ? webServerResponse : webServerFailedResponse };
        if (notFound) {
          headers[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
          body[0] = "Not Found";
        }

        LogInfo("Redirecting to the embedded web server with the QueryString.");
        OnReturnUrl(path, query, headers, body);

        // Normalises the header block from the event: a missing status line gets "HTTP/1.1 200
        // OK", a missing final CRLF is added, and Content-Length is added from body[0].Length when
        // absent. For example, the default "Content-Type: text/html\r\n" with a 500-character page
        // becomes a 200 response with Content-Length: 500.
        string response = headers[0];
        if (!response.StartsWith("HTTP/", StringComparison.Ordinal)) {
          response = "HTTP/1.1 200 OK\r\n" + response;
        }
        if (!response.EndsWith("\r\n", StringComparison.Ordinal)) {
          response += "\r\n";
        }
        if (response.IndexOf("Content-Length", StringComparison.Ordinal) < 0) {
          response = response + "Content-Length: " + body[0].Length + "\r\n";
        }
        response = response + "\r\n" + body[0];

        webServer.n(connection, ByteSlicer.ToUtf8Bytes(response));

        webServer.B(connection);

        // Stopping the listener here leaves IsListening false, so GetAccessToken skips its own
        // StopWebServer afterwards.
        if (!notFound) {
          webServer.I(false);
          ((TcpListenerBase) (webServer)).StopListening();
        }

      }
    }

    /// <summary>
    /// Fires the ReturnURL event if one is registered.
    /// </summary>
    public virtual void OnReturnUrl(string path, string query, string[] headers, string[] body) {
      if (this.events != null) this.events.FireReturnURL(path, query, headers, body);
    }

    /// <summary>
    /// Fires the LaunchBrowser event if one is registered.
    /// </summary>
    public virtual void OnLaunchBrowser(string[] url, string[] command) {
      if (this.events != null) this.events.FireLaunchBrowser(url, command);
    }

    /// <summary>
    /// Fires the Connected event if one is registered.
    /// </summary>
    public override void FireWarning(int code, string description) {
      if (this.events != null) this.events.FireConnected(code, description);
    }

    /// <summary>
    /// Fires the ConnectionStatus event if one is registered.
    /// </summary>
    public override void FireProxyResponse(string connectionEvent, int code, string description, string extra) {
      if (this.events != null) this.events.FireConnectionStatus(connectionEvent, code, description);
    }

    /// <summary>
    /// Fires the Redirect event if one is registered.
    /// </summary>
    public override void FireFirewallCheck(string location, bool[] accept) {
      if (this.events != null) this.events.FireRedirect(location, accept);
    }

    /// <summary>
    /// Fires the Disconnected event if one is registered.
    /// </summary>
    public override void FireStatus(int code, string description) {
      // The base handler runs first, then the Disconnected event is raised.
      base.FireStatus(code, description);
      if (this.events != null) {
        this.events.FireDisconnected(code, description);
      }
    }

    /// <summary>
    /// Fires the Header event if one is registered.
    /// </summary>
    public override void FireHeader(string field, string value) {
      if (this.events != null) this.events.FireHeader(field, value);
    }

    /// <summary>
    /// Fires the SetCookie event if one is registered.
    /// </summary>
    public override void FireCookie(string name, string value, string expires, string domain, string path, bool secure) {
      if (this.events != null) this.events.FireSetCookie(name, value, expires, domain, path, secure);
    }

    /// <summary>
    /// Fires the StartTransfer event if one is registered.
    /// </summary>
    public override void FireStartTransfer(int direction) {
      // Only direction 1 is forwarded; transfers in other directions raise no event, and the same
      // holds for Transfer and EndTransfer below.
      if (direction == 1) if (this.events != null) this.events.FireStartTransfer(direction);
    }

    /// <summary>
    /// Fires the Transfer event if one is registered.
    /// </summary>
    public override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (direction == 1) if (this.events != null) this.events.FireTransfer(direction, bytesTransferred, percentDone, text);
    }

    /// <summary>
    /// Fires the EndTransfer event if one is registered.
    /// </summary>
    public override void FireEndTransfer(int direction) {
      if (direction == 1) if (this.events != null) this.events.FireEndTransfer(direction);
    }

    /// <summary>
    /// Fires the Error event if one is registered.
    /// </summary>
    public override void FireError(int code, string description) {
      if (this.events != null) this.events.FireError(code, description);
    }

    /// <summary>
    /// Fires the Status event if one is registered.
    /// </summary>
    public override void FireStatusLine(string httpVersion, int statusCode, string description) {
      if (this.events != null) this.events.FireStatus(httpVersion, statusCode, description);
    }

    /// <summary>
    /// Fires the Log event if one is registered.
    /// </summary>
    public override void FireLog(int level, string message, string logType) {
      if (this.events != null) {
        this.events.FireLog(level, message, logType);
      }
    }
    #endregion
  }
}
