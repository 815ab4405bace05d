/*
 * Obtains an OAuth access token through one of several flows, chosen by clientProfile and
 * grantType, and returns it as a "Bearer ..." string. yq dispatches to the flow methods. These
 * build form-encoded bodies and send them through PostTokenRequest, which parses the JSON reply
 * into the shared parameters list and copies access_token, refresh_token, token_type and
 * expires_in into fields. The browser-based flows start the embedded web server, launch a browser
 * and loop until T(string,string) handles the redirect and stores the code or token. te wraps yq
 * with an in-memory token cache that can be mirrored to a file guarded by a ".lock" file, and Fh
 * exposes most fields as named settings.
 */
using System;	

namespace cs220J
{
    internal class XzU : XrO
    {
        private string accessToken;
        private string authorizationCode;
        private string authorizationScope;
        private string authorizationUrl;
        private string clientId;
        private string clientSecret;
        private string refreshToken;
        private string returnUrl;
        private string serverAuthUrl;
        private string serverTokenUrl;
        private Xnz jsonParser;
        private Xnz jwtParser;
        private string jwtAssertion;

        #pragma warning disable

        private YEs owner = null;
        /// <summary>
        /// When true, the browser flows rebuild authorizationUrl with yb before launching. Setting
        /// AuthorizationURL to a non-empty value clears it for one launch, because every flow sets
        /// it back to true afterwards.
        /// </summary>
        private bool autoAuthorizationUrl = true;
        private string passwordGrantUsername = "";
        /// <summary>
        /// 0 and 3 let grantType pick the flow, 1 is the web-server flow, 2 is the device flow and
        /// 4 is the JWT flow (see yq). Value 3 also starts with an empty browser command, so no
        /// process is launched unless the LaunchBrowser handler supplies one.
        /// </summary>
        private int clientProfile = 0;
        /// <summary>
        /// Shared list of Xzn entries. Entries whose n() is true are written into the authorization
        /// URL by yb. Entries added with a false third argument hold values parsed from a token
        /// response or a redirect query. PostTokenRequest, T(string,string) and Reset clear the
        /// list.
        /// </summary>
        private YtB parameters = new YtB();
        private Xzh webServer = null;
        private Xzi requestDispatcher = null;
        private bool reuseWebServer = true;
        private bool allowLaunchBrowser = true;
        private string webServerHost = "localhost";
        /// <summary>
        /// 0 means Bearer and 1 means MAC; yq rejects anything but 0 once a token has been
        /// obtained.
        /// </summary>
        private int tokenType = 0;
        private string webServerResponse = "";
        private string webServerFailedResponse = "";
        /// <summary>
        /// Seconds between device-flow polls. RequestDeviceCode replaces it with the server's
        /// "interval" when one is returned.
        /// </summary>
        private int pollingInterval = 5;
        /// <summary>
        /// Set from expires_in. PollDeviceToken also uses it as a countdown budget, subtracting
        /// pollingInterval before each poll.
        /// </summary>
        private int accessTokenExpiration = 1000;
        /// <summary>
        /// Zero means the browser wait loops have no deadline; otherwise browserDeadline is
        /// computed from it when a wait starts.
        /// </summary>
        private int browserResponseTimeout = 0;
        private long browserDeadline = 0;
        /// <summary>
        /// Set by FZ() and checked by WaitSeconds, PollDeviceToken and the browser wait loops so
        /// that a blocked call can return; yq clears it at the start of each call.
        /// </summary>
        private bool interrupted = false;
        /// <summary>
        /// Kept in the range 0..4 by X(int): 0 authorization code, 1 implicit, 2 password, 3 client
        /// credentials, 4 admin consent.
        /// </summary>
        private int grantType = 0;
        private string state = "";
        private string responseType = "";
        private string tokenInfoUrl = "";
        private YtB tokenInfoFieldNames = new YtB();
        private YtB tokenInfoFieldValues = new YtB();
        private string jwtPayload = "";
        private int jwtCertStoreType = 0;
        private string jwtCertStore = "";
        private string jwtCertStorePassword = "";
        private string jwtCertSubject = "*";
        private string jwtSubject = "";
        private string jwtIssuer = "";
        private string jwtAudience = "";
        private string jwtSignatureAlgorithm = "";
        private int jwtValidityTime = 3600;
        private string jwtVersion = "";
        private int jwtServiceProvider = 0;
        private XOK formVarNames = new XOK();
        private XOK formVarValues = new XOK();
        private string office365ServiceCapability = "";
        private string office365ServiceApiVersion = "";
        private string office365ServiceEndpoint = "";
        private string adminConsentTenant = "";
        private bool adminConsentGranted = false;
        private string adminConsentError = "";
        private string adminConsentErrorDescription = "";
        private bool includeEmptyRedirectUri = true;
        private bool extraFlag = false;
        private bool requireAccessToken = true;
        /// <summary>
        /// When 1, RequestToken passes clientId and clientSecret through iH, ip and ii instead of
        /// putting them in the form body.
        /// </summary>
        private int authMethod = 0;
        /// <summary>
        /// 0 sends no code challenge, 1 sends the verifier itself and 2 sends its SHA-256 hash with
        /// method S256 (see CreateCodeChallenge).
        /// </summary>
        private int codeChallengeMethod = 0;
        private string codeVerifier = "";
        private string tokenCacheFile = "";
        private bool useRelayRedirect = false;
        /// <summary>
        /// cacheKeys and cacheValues are parallel: the key at index i owns cacheValues[4i..4i+3],
        /// which hold the token, refresh token, timestamp and expires-in, in that order.
        /// </summary>
        private System.Collections.Generic.IList<string> cacheKeys = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.IList<string> cacheValues = new System.Collections.Generic.List<string>();
        private string deviceGrantType = "http://oauth.net/grant_type/device/1.0";
        private bool encodeBearerToken = true;
        private bool createNoWindow = true;
        private string successHeading = "";
        private string successMessage = "";
        private string failureHeading = "";
        private string failureMessage = "";
        private string helpUrl = "";
        private string licenseUrl = "";
        private string productUrl = "";
        private string companyUrl = "";
        private string productImage = "";
        private string companyImage = "";

        #pragma warning restore

        /// <summary>
        /// The helpers are bound to this instance before Reset runs, and Reset leaves them and the
        /// response pages alone. When component is not a YEs, owner stays null and every event
        /// forwarder below does nothing.
        /// </summary>
        public XzU(object component, object context) : base(component, context)
        {
            if (component is YEs)
            {
                owner = (YEs)component;
            }
            webServer = new Xzh(this, context);
            requestDispatcher = new Xzi(this, context);
            jsonParser = new Xnz(this, context);
            jwtParser = new Xnz(this, context);
            this.iF(1);
            successHeading = "Authorization Successful";
            successMessage = "Access to your account was successfully authorized. You may now close this window.";
            failureHeading = "Authorization Failed";
            failureMessage = "Access to your account could not be authorized. Please check your user and connection details and try again.";
            // The pages are built while helpUrl, licenseUrl and the image fields are still empty,
            // so they carry no links or images. Later Response* settings clear the cached pages,
            // and T(string,string) rebuilds them on demand.
            this.webServerResponse = BuildResponsePage(successHeading, successMessage);
            webServerFailedResponse = BuildResponsePage(failureHeading, failureMessage);
            this.Reset();
        }

        public string T()
        {
            return accessToken;
        }

        public void i(string value)
        {
            accessToken = value;
        }

        public int X()
        {
            return O();
        }

        public string V()
        {
            return authorizationCode;
        }

        public void W(string value)
        {
            authorizationCode = value;
        }

        public string c()
        {
            return authorizationScope;
        }

        public void Q(string value)
        {
            authorizationScope = value;
        }

        public string f()
        {
            return clientId;
        }

        public void U(string value)
        {
            clientId = value;
        }

        public int a()
        {
            return clientProfile;
        }

        public void k(int value)
        {
            clientProfile = value;
        }

        public string l()
        {
            return clientSecret;
        }

        public void e(string value)
        {
            clientSecret = value;
        }

        public virtual int b()
        {
            return this.grantType;
        }

        /// <summary>
        /// Out-of-range values fall back to the authorization-code flow; for example X(7) leaves
        /// grantType at 0.
        /// </summary>
        public virtual void X(int value)
        {
            this.grantType = value;
            if (this.grantType < 0 || this.grantType > 4) this.grantType = 0;
        }

        public YtB d()
        {
            return parameters;
        }

        public string k()
        {
            return refreshToken;
        }

        public void b(string value)
        {
            refreshToken = value;
        }

        public string r()
        {
            return returnUrl;
        }

        public void l(string value)
        {
            returnUrl = value;
        }

        public string S()
        {
            return serverAuthUrl;
        }

        public void M(string value)
        {
            serverAuthUrl = value;
        }

        public string p()
        {
            return serverTokenUrl;
        }

        public void f(string value)
        {
            serverTokenUrl = value;
        }

        /// <summary>
        /// Matching ignores case, so "MAC" gives 1. An unrecognized name leaves tokenType as it was
        /// rather than resetting it.
        /// </summary>
        public void H(string value)
        {
            value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            if (value.Equals("bearer"))
            {
                tokenType = 0;
            }
            else if (value.Equals("mac"))
            {
                tokenType = 1;
            }
        }

        public string e()
        {
            switch (tokenType)
            {
                case 0:
                    return "Bearer";
                case 1:
                    return "MAC";
            }
            return "Unknown";
        }

        public int O()
        {
            return accessTokenExpiration;
        }

        /// <summary>
        /// An empty or null expires_in keeps the previous expiration instead of zeroing it.
        /// </summary>
        private void SetAccessTokenExpiration(string value)
        {
            if (!IsEmpty(value))
            {
                accessTokenExpiration = this.a(value);
            }
        }

        public string z()
        {
            return jwtVersion;
        }

        /// <summary>
        /// Stores the value as jwtVersion and also treats it as either a path to, or the text of, a
        /// JSON key document. A private_key member becomes the JWT certificate store (type 7, empty
        /// password, subject "*") and client_email becomes the issuer. Any exception is swallowed,
        /// so input that does not parse leaves the certificate and issuer fields unchanged.
        /// </summary>
        public void iv(string value)
        {
            jwtVersion = value;
            string keyData = value;
            YgE stream = null;
            try
            {
                Ytg file = new Ytg(keyData);
                Xnz json;
                string privateKey, clientEmail;
                // When file.W() holds, keyData is replaced by the bytes from a YgE stream over
                // that path, converted by XOV.JO; otherwise the value itself is parsed as JSON.
                if (file.W())
                {
                    stream = new YgE(file);
                    byte[] buffer = new byte[(int)stream.tw()];
                    stream.sN(buffer, 0, buffer.Length);
                    keyData = XOV.JO(buffer);
                }
                json = new Xnz(null, new object());
                json.d(true);
                json.O(true);
                json.Xd(keyData);
                // GetJsonValue returns "" for a missing member, so the Length checks below are
                // enough to skip absent fields.
                privateKey = GetJsonValue(json, "/json/private_key");
                if (privateKey.Length > 0)
                {
                    jwtCertStore = privateKey;
                    jwtCertStoreType = 7;
                    jwtCertStorePassword = "";
                    jwtCertSubject = "*";
                }
                clientEmail = GetJsonValue(json, "/json/client_email");
                if (clientEmail.Length > 0)
                {
                    jwtIssuer = clientEmail;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // The stream is closed in finally so that a parse failure after the read still
                // releases it; failures while closing are ignored.
                if (stream != null)
                {
                    try
                    {
                        stream.tJ();
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        stream = null;
                    }
                }
            }
        }

        /// <summary>
        /// The result chooses https over http when returnUrl is derived from the embedded server's
        /// host and port.
        /// </summary>
        public bool XT()
        {
            return webServer.eG();
        }

        public void ii(bool value)
        {
            webServer.pF(value);
        }

        public int XX()
        {
            return webServer.tF();
        }

        public void it(int value)
        {
            webServer.to(value);
        }

        public Xsq Xy()
        {
            return webServer.eF();
        }

        public void iD(Xsq value)
        {
            webServer.px(value);
        }

        public void iR(string value)
        {
            state = value;
        }

        public virtual string XI()
        {
            return this.responseType;
        }

        public virtual void iW(string value)
        {
            this.responseType = value;
        }

        public bool XV()
        {
            return requireAccessToken;
        }

        public string Xc()
        {
            return this.webServerResponse;
        }

        public void iP(string value)
        {
            this.webServerResponse = value;
        }

        public string Xf()
        {
            return webServerFailedResponse;
        }

        public void iQ(string value)
        {
            webServerFailedResponse = value;
        }

        /// <summary>
        /// Can return null for a local path when file.W() is false; string concatenation in
        /// BuildResponsePage then treats it as empty.
        /// </summary>
        public string Xw()
        {
            return this.@is(productImage);
        }

        public string XJ()
        {
            return this.@is(companyImage);
        }

        public bool Xa()
        {
            return codeChallengeMethod != 0;
        }

        /// <summary>
        /// true maps to 2 (S256) and false to 0, so a plain-method value of 1 reads back as true
        /// but cannot be set through this method.
        /// </summary>
        public void iN(bool value)
        {
            codeChallengeMethod = value ? 2 : 0;
        }

        protected internal int Xl()
        {
            return browserResponseTimeout;
        }

        protected internal void iU(int value)
        {
            browserResponseTimeout = value;
        }

        protected internal bool Xq()
        {
            return includeEmptyRedirectUri;
        }

        protected internal void iC(bool value)
        {
            includeEmptyRedirectUri = value;
        }

        protected internal string Xb()
        {
            return jwtPayload;
        }

        protected internal string XN()
        {
            return jwtParser.Av();
        }

        protected internal string Xd()
        {
            return jwtParser.AB();
        }

        protected internal void ig(string value)
        {
            jwtParser.XY(value);
        }

        protected internal string Xh()
        {
            return passwordGrantUsername;
        }

        protected internal void ik(string value)
        {
            passwordGrantUsername = value;
        }

        protected internal int Xm()
        {
            return codeChallengeMethod;
        }

        protected internal void io(int value)
        {
            codeChallengeMethod = value;
        }

        protected internal bool Xk()
        {
            return reuseWebServer;
        }

        protected internal void ie(bool value)
        {
            reuseWebServer = value;
        }

        protected internal string Xr()
        {
            return webServerHost;
        }

        protected internal void iX(string value)
        {
            webServerHost = value;
        }

        protected internal bool XS()
        {
            return ((XzB)webServer).V();
        }

        /// <summary>
        /// Turns an image setting into HTML. An http or https URL becomes an img tag that
        /// references it. Otherwise the value is treated as a local path whose contents are
        /// inlined: as raw markup when the path ends in ".svg" (ordinal, case-sensitive), or else
        /// as a base64 data URI labelled image/png. A read failure throws XOr 305, and null is
        /// returned when file.W() is false.
        /// </summary>
        public string @is(string image)
        {
            if (image.StartsWith("http://", System.StringComparison.Ordinal) || image.StartsWith("https://", System.StringComparison.Ordinal))
            {
                return "<img src=\"" + image + "\" />";
            }
            else
            {
                Ytg file = new Ytg(image);
                if (file.W())
                {
                    XOq content = new XOq();
                    byte[] buffer = new byte[65536];
                    int read = 0;
                    YgE stream = null;
                    try
                    {
                        stream = new YgE(file);
                        // The file is read through a 64 KB buffer, and each non-empty chunk is
                        // appended to content, so files of any size are accumulated.
                        while ((read = stream.tL(buffer)) > 0)
                        {
                            content.V(buffer, 0, read);
                        }
                        stream.tJ();
                    }
                    catch (System.Exception)
                    {
                        throw new XOr(305, "Could not read file (" + file.i() + ").");
                    }
                    finally
                    {
                        // The finally block calls tJ again whenever a stream was created and
                        // ignores any exception from it, so a failure inside the loop does not
                        // leave the stream open.
                        if (stream != null)
                        {
                            try
                            {
                                stream.tJ();
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                    if (image.EndsWith(".svg", System.StringComparison.Ordinal))
                    {
                        return XOV.JO(content.Q());
                    }
                    else
                    {
                        string encoded = XOV.G(content.Q());
                        return "<img src=\"data:image/png;base64," + encoded + "\" />";
                    }
                }
                else return null;
            }
        }

        /// <summary>
        /// Returns the first entry of either kind whose name matches through XOV.oN, or "" when
        /// there is none. GetResponseValue differs: it looks only at response entries and compares
        /// the lowercased name exactly.
        /// </summary>
        public string iA(string name)
        {
            for (int index = 0; index < parameters.Count; index++)
            {
                Xzn param = (Xzn)parameters[index];
                if (XOV.oN(param.e(), name))
                {
                    return param.r();
                }
            }
            return "";
        }

        /// <summary>
        /// Restores per-request state. It leaves clientId, clientSecret, both server URLs,
        /// clientProfile, webServerHost, pollingInterval, authMethod, passwordGrantUsername and the
        /// admin-consent results untouched.
        /// </summary>
        private void Reset()
        {
            accessToken = "";
            authorizationCode = "";
            authorizationScope = "";
            authorizationUrl = "";
            autoAuthorizationUrl = true;
            parameters.Clear();
            refreshToken = "";
            returnUrl = "";
            interrupted = false;
            browserResponseTimeout = 0;
            browserDeadline = 0;
            tokenInfoFieldNames.Clear();
            tokenInfoFieldValues.Clear();
            // Default endpoint used by yS, which appends "?access_token=" and the current token.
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
            // RS256 is the only signature algorithm BuildJwt accepts; the field initializer's ""
            // is replaced here.
            jwtSignatureAlgorithm = "RS256";
            jwtPayload = "";
            jwtAssertion = "";
            jwtServiceProvider = 0;
            formVarNames.W();
            formVarValues.W();
            office365ServiceCapability = "";
            office365ServiceApiVersion = "";
            office365ServiceEndpoint = "";
            this.grantType = 0;
            state = "";
            this.responseType = "";
            extraFlag = false;
            requireAccessToken = true;
            encodeBearerToken = true;
            allowLaunchBrowser = true;
            codeChallengeMethod = 0;
            codeVerifier = "";
            tokenCacheFile = "";
            cacheKeys.Clear();
            cacheValues.Clear();
        }

        /// <summary>
        /// True only when grantType matches and the profile lets grantType decide. For example,
        /// grantType 1 with clientProfile 3 gives true, while clientProfile 1 gives false.
        /// </summary>
        private bool IsGrant(int grant)
        {
            return grant == this.grantType && (clientProfile == 0 || clientProfile == 3);
        }

        private static bool IsEmpty(string value)
        {
            return value == null || !(value.Length > 0);
        }

        /// <summary>
        /// Returns false when either side is null or empty, even when both are empty.
        /// PollDeviceToken relies on this: an empty "error" stops its loop.
        /// </summary>
        private static bool EqualsIgnoreCase(string first, string second)
        {
            if (IsEmpty(first) || IsEmpty(second))
            {
                return false;
            }
            return first.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals(second.ToLower(System.Globalization.CultureInfo.InvariantCulture));
        }

        private string GetResponseValue(string name)
        {
            int index = this.FindParameter(name, false);
            if (index < 0) return "";
            else
            {
                Xzn param = (Xzn)parameters[index];
                return param.r();
            }
        }

        /// <summary>
        /// Only the search name is lowercased, so an entry matches only if its stored name is
        /// already lowercase and its n() flag equals isQueryParam.
        /// </summary>
        private int FindParameter(string name, bool isQueryParam)
        {
            name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            for (int index = 0; index < parameters.Count; index++)
            {
                Xzn param = (Xzn)parameters[index];
                if (param.n() == isQueryParam && param.e().Equals(name))
                {
                    return index;
                }
            }
            return -1;
        }

        private void AddQueryParam(string name, string value)
        {
            // An existing query entry is never overwritten and empty values are skipped. Values
            // already present from U or an earlier yb call therefore win over the current field
            // values, and a returnUrl of "" adds no redirect_uri.
            if (this.FindParameter(name, true) < 0 && !IsEmpty(value))
            {
                parameters.Add((object)new Xzn(name, value));
            }
        }

        /// <summary>
        /// A Unix platform that has both /Applications and /System directories is treated as macOS;
        /// any other Unix is treated as Linux, and a non-Unix platform is treated as Windows.
        /// </summary>
        private static string GetBrowserCommand()
        {
            string os = "win";
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                if (System.IO.Directory.Exists("/Applications") && System.IO.Directory.Exists("/System")) os = "mac";
                else os = "linux";
            }

            if (!(os.IndexOf("win", System.StringComparison.Ordinal) < 0))
            {
                return "cmd.exe /C start";
            }
            else if (!(os.IndexOf("mac", System.StringComparison.Ordinal) < 0))
            {
                return "open";
            }
            else
            {
                return "xdg-open";
            }
        }

        /// <summary>
        /// The command and URL are joined and split again at the first space. FileName becomes the
        /// first word and everything after it becomes Arguments. For example, "cmd.exe /C start"
        /// plus a URL gives FileName "cmd.exe" and Arguments " /C start &lt;url&gt;". Only
        /// IOException is rewrapped as XOr; other exceptions propagate unchanged.
        /// </summary>
        private static void RunBrowserCommand(string command, string url, bool waitForExit, bool hideWindow)
        {
            string os = "win";
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                if (System.IO.Directory.Exists("/Applications") && System.IO.Directory.Exists("/System")) os = "mac";
                else os = "linux";
            }

            try
            {
                if (!(os.IndexOf("win", System.StringComparison.Ordinal) < 0))
                {
                    // cmd.exe treats these characters as operators, so each is prefixed with a
                    // caret; for example "a&b" becomes "a^&b". The caret itself is doubled first
                    // so that carets added by the later replacements are not doubled again.
                    url = url.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
                }
                command = command + " " + url;
                url = command.Substring(command.IndexOf(' '));
                command = command.Substring(0, command.IndexOf(' '));
                // When waiting, standard error is collected asynchronously, and any non-empty line
                // written there is turned into an exception after the process exits. Without
                // waiting, the process is started and its result is never checked.
                if (waitForExit)
                {
                    OutputCollector collector = new OutputCollector() { Output = new System.Text.StringBuilder() };
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.WorkingDirectory = System.Environment.SystemDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = command;
                    process.StartInfo.CreateNoWindow = hideWindow;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.Arguments = url;
                    process.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(collector.OnDataReceived);
                    process.Start();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    process.Close();

                    if (collector.Output.ToString() != "")
                    {
                        throw new System.Exception(collector.Output.ToString());
                    }
                }
                else
                {
                    System.Diagnostics.Process.Start (command, url);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new XOr((System.Exception)ex);
            }
        }

        /// <summary>
        /// Appends each token of text, split on separator, to target without clearing target first;
        /// callers clear it when needed.
        /// </summary>
        private void SplitInto(string text, string separator, XOK target)
        {
            Xqz tokenizer = new Xqz(text, separator, false);
            while (tokenizer.H())
            {
                target.i(tokenizer.W());
            }
        }

        /// <summary>
        /// Calls ts repeatedly until timer.n(Xsm.p()) is no longer positive or FZ() sets
        /// interrupted, so a cancel ends the wait early.
        /// </summary>
        private void WaitSeconds(int seconds)
        {
            Xsm timer = new Xsm().i(seconds);
            while (!interrupted && timer.n(Xsm.p()) > 0)
            {
                this.ts();
            }
        }

        /// <summary>
        /// First step of the device flow; yb calls it for clientProfile 2. The device_code is
        /// stored in authorizationCode, which PollDeviceToken later posts back. expires_in sets the
        /// polling budget and interval sets the poll spacing.
        /// </summary>
        private void RequestDeviceCode()
        {
            if (IsEmpty(clientId)) throw new XOr(803, "The ClientId property must be set before calling this method.");
            if (IsEmpty(serverAuthUrl)) throw new XOr(802, "The ServerAuthURL property must be set before calling this method.");
            XOs body = new XOs();
            body.b("client_id=");
            body.bL(clientId);
            if (!IsEmpty(authorizationScope))
            {
                body.b("&scope=");
                body.bL(authorizationScope);
            }
            // throwOnError is true, so an "error" member in the reply or a failed request with an
            // empty body throws here.
            PostTokenRequest(serverAuthUrl, body.f(), true);
            authorizationCode = this.GetResponseValue("device_code");
            this.SetAccessTokenExpiration(this.GetResponseValue("expires_in"));
            string interval = this.GetResponseValue("interval");
            if (!IsEmpty(interval))
            {
                pollingInterval = this.a(interval);
            }
        }

        /// <summary>
        /// Polls the token endpoint with the device code until a token arrives. The loop stops on
        /// interrupt, when the budget runs out, when an access token is set, or when the "error"
        /// value is anything other than authorization_pending. For example, with expires_in 1800
        /// and an interval of 5 there are at most 360 polls.
        /// </summary>
        private void PollDeviceToken()
        {
            if (IsEmpty(clientId)) throw new XOr(803, "The ClientId property must be set before calling this method.");
            if (IsEmpty(serverTokenUrl)) throw new XOr(810, "The ServerTokenURL property must be set before calling this method.");
            if (IsEmpty(authorizationCode)) throw new XOr(809, "No AuthorizationCode specified. Call GetAuthorizationURL first to populate AuthorizationCode automatically.");
            // The body is built once and resent unchanged on every poll.
            XOs body = new XOs();
            body.b("code=");
            body.bL(authorizationCode);
            body.b("&client_id=");
            body.bL(clientId);
            if (!IsEmpty(clientSecret))
            {
                body.b("&client_secret=");
                body.bL(clientSecret);
            }
            body.b("&grant_type=");
            body.b(deviceGrantType);
            // Seeded with "authorization_pending" so that the loop runs at least once. If the loop
            // never runs, or ends by interrupt or an exhausted budget, this value is still set and
            // the method throws 811 with it.
            string error = "authorization_pending";
            while (!interrupted && accessTokenExpiration > 0 && IsEmpty(accessToken) && EqualsIgnoreCase(error, "authorization_pending"))
            {
                WaitSeconds(pollingInterval);
                accessTokenExpiration -= pollingInterval;
                // throwOnError is false here, so the server's error reply is read from "error"
                // instead of throwing, which lets authorization_pending keep the loop going.
                PostTokenRequest(serverTokenUrl, body.f(), false);
                error = this.GetResponseValue("error");
            }
            if (!IsEmpty(error))
            {
                throw new XOr(811, "Error: " + error);
            }
        }

        /// <summary>
        /// Builds the form body for a code exchange, a refresh, or the JWT profile (4) and posts
        /// it. The JWT profile skips the clientId and code checks and ignores refresh. Provider 1
        /// sends a client_credentials grant with a client assertion, provider 0 sends a jwt-bearer
        /// grant, and any other provider value adds no grant fields at all.
        /// </summary>
        private void RequestToken(bool refresh)
        {
            if (!(clientProfile == 4))
            {
                if (IsEmpty(clientId)) throw new XOr(803, "The ClientId property must be set before calling this method.");
                if (!refresh && IsEmpty(authorizationCode)) throw new XOr(809, "No AuthorizationCode specified.");
            }
            if (IsEmpty(serverTokenUrl)) throw new XOr(810, "The ServerTokenURL property must be set before calling this method.");
            XOs body = new XOs();
            if (clientProfile == 4)
            {
                if (jwtServiceProvider == 1)
                {
                    body.b("scope=");
                    body.bL(authorizationScope);
                    body.b("&client_id=");
                    body.bL(clientId);
                    body.b("&client_assertion_type=");
                    body.bL("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
                    body.b("&client_assertion=");
                    body.bL(jwtAssertion);
                    body.b("&grant_type=client_credentials");
                }
                else if (jwtServiceProvider == 0)
                {
                    body.b("grant_type=");
                    body.bL("urn:ietf:params:oauth:grant-type:jwt-bearer");
                    body.b("&assertion=");
                    body.bL(jwtAssertion);
                }
            }
            else
            {
                if (refresh)
                {
                    body.b("refresh_token=");
                    body.bL(refreshToken);
                }
                else
                {
                    body.b("code=");
                    body.bL(authorizationCode);
                    // redirect_uri is sent even when empty unless IncludeEmptyRedirectURI is
                    // turned off, because some servers compare it against the value used in the
                    // authorization URL.
                    if (returnUrl.Length > 0 || includeEmptyRedirectUri)
                    {
                        body.b("&redirect_uri=");
                        body.bL(returnUrl);
                    }
                }
                // With authMethod 1 the credentials go through iH, ip and ii rather than the body;
                // nothing here resets them afterwards.
                if (authMethod == 1)
                {
                    this.iH(0);
                    this.ip(clientId);
                    this.ii(clientSecret);
                }
                else
                {
                    body.b("&client_id=");
                    body.bL(clientId);
                    if (!IsEmpty(clientSecret))
                    {
                        body.b("&client_secret=");
                        body.bL(clientSecret);
                    }
                    else
                    {
                        // With no secret, a configured certificate store and provider 1, a signed
                        // client assertion replaces the secret. A BuildJwt failure is swallowed,
                        // leaving an empty assertion, in which case no assertion fields are added.
                        if (jwtServiceProvider == 1 && !XOV.JZ(jwtCertStore))
                        {
                            string assertion = "";
                            try
                            {
                                assertion = BuildJwt();
                            }
                            catch (System.Exception)
                            {
                            }
                            if (assertion.Length > 0)
                            {
                                jwtAssertion = assertion;
                                body.b("&client_assertion_type=");
                                body.bL("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
                                body.b("&client_assertion=");
                                body.bL(assertion);
                            }
                        }
                    }
                }
                // The verifier is the one stored by the most recent yb call, so the authorization
                // URL must have been built by this instance before the exchange.
                if (this.grantType == 0 && codeChallengeMethod != 0)
                {
                    body.b("&code_verifier=");
                    body.bL(codeVerifier);
                }
                body.b("&grant_type=" + (refresh ? "refresh_token" : "authorization_code"));
            }
            // When an Office 365 service is requested and no resource was given, the first token
            // is requested for the discovery resource. SetResource stores it as a form variable,
            // so it stays set for later requests.
            if (!IsEmpty(office365ServiceCapability) && !IsEmpty(office365ServiceApiVersion) && IsEmpty(GetResource()))
            {
                SetResource("https://api.office.com/discovery/");
            }
            // Extra form variables are appended after the grant fields, in index order; names and
            // values are read by the same index.
            for (int index = 0; index < formVarNames.b(); index++)
            {
                body.b("&");
                body.b(formVarNames.p(index));
                body.b("=");
                body.bL(formVarValues.p(index));
            }
            PostTokenRequest(serverTokenUrl, body.f(), true);
            // Only a fresh code exchange triggers discovery. DiscoverOffice365Service ends with
            // RequestToken(true), which skips this step and so does not loop.
            if (!refresh && !IsEmpty(accessToken) && !IsEmpty(office365ServiceCapability) && !IsEmpty(office365ServiceApiVersion))
            {
                this.DiscoverOffice365Service();
            }
        }

        /// <summary>
        /// Queries the discovery service with the current token and picks the first service whose
        /// capability and serviceApiVersion match the configured ones. Its serviceResourceId
        /// becomes the resource form variable, and a refresh then obtains a token for that
        /// resource. Throws 812 when no match is found.
        /// </summary>
        private void DiscoverOffice365Service()
        {
            XOr error = null;
            // The value from Ax() is saved and handed back to Aw in finally, so the Bearer header
            // set for the discovery call does not stay in place for later requests.
            string savedAuthorization = Ax();
            string resourceId = null;
            string response;
            try
            {
                AI();
                Aw("Bearer " + XOV.sI(3, accessToken));
                this.pr("https://api.office.com/discovery/v2.0/me/services");
                pL(1);
            }
            catch (XOr ex)
            {
                error = ex;
            }
            finally
            {
                Aw(savedAuthorization);
            }
            response = ((XOh)this).f.f(Uv());
            // A failed request is rethrown immediately only if it produced no body. Otherwise the
            // body is parsed first and the saved error is thrown after parsing.
            if (error != null && IsEmpty(response)) throw error;
            response = response.Trim();
            if (response.StartsWith("{", System.StringComparison.Ordinal))
            {
                jsonParser.mg();
                jsonParser.d(true);
                jsonParser.O(true);
                jsonParser.Xd(response);
                string path = "/json/value";
                if (jsonParser.XX(path))
                {
                    jsonParser.XY(path);
                    string capability, apiVersion;
                    int count = jsonParser.AR();
                    int index = 1;
                    // Items are addressed with 1-based indices, from "/json/value/[1]" to
                    // "/json/value/[count]" inclusive.
                    while (!(index > count))
                    {
                        string itemPath = path + "/[" + index.ToString() + "]";
                        jsonParser.XY(itemPath);
                        capability = GetServiceField("capability");
                        apiVersion = GetServiceField("serviceApiVersion");
                        if (XOV.oN(capability, office365ServiceCapability) && XOV.oN(apiVersion, office365ServiceApiVersion))
                        {
                            office365ServiceEndpoint = GetServiceField("serviceEndpointUri");
                            resourceId = GetServiceField("serviceResourceId");
                            break;
                        }
                        index++;
                    }
                }
            }
            else
            {
                throw new XOr(811, "Unexpected response: " + response);
            }
            if (error != null) throw error;
            if (!IsEmpty(resourceId))
            {
                SetResource(resourceId);
                RequestToken(true);
            }
            else
            {
                throw new XOr(812, "An Office 365 service matching the specified capability and API version could not be found.");
            }
        }

        /// <summary>
        /// Reads a child member relative to the current item and then steps back with "..", so the
        /// parser stays on the item for the next lookup. Returns "" when the member is absent.
        /// </summary>
        private string GetServiceField(string name)
        {
            string value = "";
            if (jsonParser.XX(name))
            {
                jsonParser.XY(name);
                value = jsonParser.Av();
                jsonParser.XY("..");
            }
            return value;
        }

        /// <summary>
        /// Posts a form-encoded body and turns the JSON reply into response entries in parameters.
        /// Each top-level member becomes one entry, and the known token members are copied into
        /// fields. A non-JSON reply throws 811 with the body text. With throwOnError false, neither
        /// a transport error nor an "error" member is raised, and the caller inspects the entries
        /// instead.
        /// </summary>
        private void PostTokenRequest(string url, string body, bool throwOnError)
        {
            XOr error = null;
            string response;
            try
            {
                po(XOV.JG(body));
                pk("application/x-www-form-urlencoded");
                this.pr(url);
                pL(2);
            }
            catch (XOr ex)
            {
                error = ex;
            }
            response = ((XOh)this).f.f(Uv());
            if (error != null && IsEmpty(response)) throw error;
            // Clearing here discards any query parameters set earlier with U or AddQueryParam; yb
            // adds the defaults again the next time it runs.
            parameters.Clear();
            response = response.Trim();
            if (response.StartsWith("{", System.StringComparison.Ordinal))
            {
                jsonParser.mg();
                jsonParser.d(true);
                jsonParser.O(true);
                jsonParser.Xd(response);
                jsonParser.XY("/");
                XVd node = jsonParser.pao.i();
                while (node != null)
                {
                    parameters.Add((object)new Xzn(node.p(), node.j(), false));
                    node = node.n();
                }
            }
            else
            {
                throw new XOr(811, "Unexpected response: " + response);
            }
            int index = 0;
            while (index < parameters.Count)
            {
                Xzn param = (Xzn)parameters[index];
                if (!param.n())
                {
                    string name = param.e().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    if (name.Equals("access_token"))
                    {
                        i(param.r());
                        // A token made of three dot-separated parts is treated as a JWT, and its
                        // middle part is decoded into jwtPayload and loaded into jwtParser for the
                        // JWTXPath and JWTXText settings.
                        string[] parts = XOV.oF(accessToken, ".");
                        if (parts.Length == 3 && XOV.JV(XOV.Ji(parts[1])))
                        {
                            // Restores base64 padding that JWTs drop. For example, a length of 10
                            // (10 % 4 == 2) gets "==" to reach 12 and a length of 11 gets "="; a
                            // length with remainder 0 or 1 is left alone.
                            if (parts[1].Length % 4 == 2)
                            {
                                parts[1] += "==";
                            }
                            else if (parts[1].Length % 4 == 3)
                            {
                                parts[1] += "=";
                            }
                            // A decode failure is ignored and the previous jwtPayload and parser
                            // contents stay in place.
                            bool decoded = false;
                            try
                            {
                                jwtPayload = XOV.Jx(XOV.O(parts[1]));
                                decoded = true;
                            }
                            catch (System.Exception)
                            {
                            }
                            if (decoded)
                            {
                                jwtParser.mg();
                                jwtParser.d(true);
                                jwtParser.O(true);
                                jwtParser.Xd(jwtPayload);
                            }
                        }
                    }
                    else if (name.Equals("refresh_token"))
                    {
                        this.b(param.r());
                    }
                    else if (name.Equals("token_type"))
                    {
                        H(param.r());
                    }
                    else if (name.Equals("expires_in"))
                    {
                        this.SetAccessTokenExpiration(param.r());
                    }
                }

                index++;
            }
            if (throwOnError)
            {
                if (error != null) throw error;
                string errorCode = this.GetResponseValue("error");
                if (!IsEmpty(errorCode))
                {
                    // Only the admin-consent grant adds error_description to the message; the
                    // other grants report just the error code.
                    if (this.grantType == 4)
                    {
                        string description = this.GetResponseValue("error_description");
                        throw new XOr(811, "Error: " + errorCode + (description.Length > 0 ? ", description: " + description : ""));
                    }
                    throw new XOr(811, "Error: " + errorCode);
                }
            }
        }

        private void AuthorizeInBrowser(bool allowMissingCode, bool startServer)
        {
            if (!yd()) throw new XOr(816, "AllowLaunchBrowser is false, launch browser failed.");
            if (IsEmpty(returnUrl) | startServer)
            {
                if (!((XzB)webServer).V()) yk();
                if (IsEmpty(returnUrl)) returnUrl = (XT() ? "https" : "http") + "://" + webServerHost + ":" + webServer.tF().ToString();
            }
            // A URL supplied through the AuthorizationURL setting is used once; afterwards the
            // flag is set back to true so that the next launch builds a fresh URL.
            if (autoAuthorizationUrl) authorizationUrl = yb();
            autoAuthorizationUrl = true;
            string[] command = new string[] { GetBrowserCommand() };
            if (clientProfile == 3) command[0] = "";
            string[] url = new string[] { authorizationUrl };
            // j passes url and command by array so that the owner's LaunchBrowser handler can
            // replace either one. An empty command after the handler means no process is started.
            j(url, command);
            authorizationUrl = url[0];
            if (!IsEmpty(command[0]))
            {
                ix("Launching a browser with the authorization URL: " + authorizationUrl);
                RunBrowserCommand(command[0], authorizationUrl, true, createNoWindow);
            }
            if (((XzB)webServer).V())
            {
                webServer.i(true);
                // The deadline is measured in Ytd.U() units by multiplying the timeout by X. A
                // value of zero leaves the loop bounded only by the server and interrupts.
                if (browserResponseTimeout > 0) browserDeadline = Ytd.U() + browserResponseTimeout * ((XCB)this).X;
                // T(string,string) calls webServer.i(false) after answering a request on "/", and
                // this loop runs while webServer.V() is true. On timeout the server is also
                // stopped through yr before 201 is thrown.
                while (webServer.V() && !interrupted)
                {
                    this.ts();
                    webServer.ts();
                    if (interrupted)
                    {
                        webServer.i(false);
                    }
                    if (browserResponseTimeout > 0 && Ytd.U() > browserDeadline)
                    {
                        webServer.i(false);
                        yr();
                        throw new XOr(201, "Timeout.");
                    }
                }
                if (!reuseWebServer) yr();
            }
            else if (!allowMissingCode)
            {
                throw new XOr(809, "The AuthorizationCode property must be set before calling this method.");
            }
        }

        /// <summary>
        /// An existing access token short-circuits the flow. A preset authorizationCode skips the
        /// browser and goes straight to the exchange.
        /// </summary>
        private void GetAuthorizationCodeToken()
        {
            if (!IsEmpty(accessToken)) return;
            if (IsEmpty(authorizationCode))
            {
                this.AuthorizeInBrowser(false, false);
            }
            RequestToken(false);
        }

        /// <summary>
        /// This profile never launches a browser. When the code is missing it still builds
        /// authorizationUrl, so the AuthorizationURL setting can be read after the 809 error, and
        /// the caller can redirect the user and supply the code on a second call.
        /// </summary>
        private void GetWebServerToken()
        {
            if (!IsEmpty(accessToken)) return;
            if (IsEmpty(authorizationCode))
            {
                if (autoAuthorizationUrl) authorizationUrl = yb();
                autoAuthorizationUrl = true;
                throw new XOr(809, "The AuthorizationCode property must be set before calling this method.");
            }
            RequestToken(false);
        }

        private void GetJwtToken()
        {
            if (!IsEmpty(accessToken)) return;
            jwtAssertion = BuildJwt();
            RequestToken(false);
        }

        /// <summary>
        /// Builds the header and claim set as compact JSON, each part passed through XOV.sI(14,
        /// ...), and appends an RS256 signature over "header.payload". Empty claims are omitted.
        /// For example, with issuedAt 1000 and the default validity of 3600, exp is 4600. Any
        /// algorithm other than RS256 throws 814 after both parts have been built.
        /// </summary>
        private string BuildJwt()
        {
            string issuer = jwtIssuer;
            string subject = jwtSubject;
            // With provider 1, an issuer or subject for which XOV.JZ holds falls back to clientId.
            if (jwtServiceProvider == 1)
            {
                if (XOV.JZ(issuer))
                {
                    issuer = clientId;
                }
                if (XOV.JZ(subject))
                {
                    subject = clientId;
                }
            }
            string jwt = "";
            Ytm json = new Ytm();
            BeginJson(json);
            AppendJsonField("typ", (object)"JWT", json);
            AppendJsonField("alg", (object)jwtSignatureAlgorithm, json);
            long issuedAt;
            if (jwtServiceProvider == 1)
            {
                // Provider 1 adds an x5t header derived from the signing certificate, so the same
                // store settings are opened here and again in SignJwt.
                Xsq certificate = new Xsq(jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject);
                AppendJsonField("x5t", (object)XOV.b(XOV.JC(certificate.iH())), json);
            }
            EndJson(json);
            jwt = XOV.sI(14, json.i());
            issuedAt = Xsm.p().H() / 1000L;
            json = new Ytm();
            BeginJson(json);
            AppendJsonField("iss", (object)issuer, json);
            AppendJsonField("scope", (object)authorizationScope, json);
            AppendJsonField("aud", (object)jwtAudience, json);
            AppendJsonField("iat", (object)issuedAt, json);
            AppendJsonField("exp", (object)(issuedAt + jwtValidityTime), json);
            AppendJsonField("sub", (object)subject, json);
            EndJson(json);
            jwt = jwt + "." + XOV.sI(14, json.i());
            if (!IsEmpty(jwtSignatureAlgorithm) && XOV.oN(jwtSignatureAlgorithm, "RS256"))
            {
                jwt = jwt + "." + XOV.JO(XOV.sy(14, SignJwt(jwt, jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject)));
            }
            else
            {
                throw new XOr(814, "Invalid JWT signature algorithm.");
            }
            return jwt;
        }

        /// <summary>
        /// Similar to AuthorizeInBrowser, but the browser process is started without waiting, so
        /// its error output is never checked. No error is raised when no server is running. The
        /// token itself arrives through the fragment-resolver request handled in T(string,string).
        /// </summary>
        private void GetImplicitToken()
        {
            if (!IsEmpty(accessToken)) return;
            if (!yd()) throw new XOr(816, "AllowLaunchBrowser is false, launch browser failed.");
            if (IsEmpty(returnUrl))
            {
                if (!((XzB)webServer).V()) yk();
                returnUrl = (XT() ? "https" : "http") + "://" + webServerHost + ":" + webServer.tF().ToString();
            }
            if (autoAuthorizationUrl) authorizationUrl = yb();
            autoAuthorizationUrl = true;
            string[] command = new string[] { GetBrowserCommand() };
            if (clientProfile == 3) command[0] = "";
            string[] url = new string[] { authorizationUrl };
            j(url, command);
            authorizationUrl = url[0];
            if (!IsEmpty(command[0]))
            {
                ix("Launching a browser with the authorization URL: " + authorizationUrl);
                RunBrowserCommand(command[0], authorizationUrl, false, createNoWindow);
            }
            if (((XzB)webServer).V())
            {
                webServer.i(true);
                if (browserResponseTimeout > 0) browserDeadline = Ytd.U() + browserResponseTimeout * ((XCB)this).X;
                while (webServer.V() && !interrupted)
                {
                    this.ts();
                    webServer.ts();
                    if (interrupted)
                    {
                        webServer.i(false);
                    }
                    if (browserResponseTimeout > 0 && Ytd.U() > browserDeadline)
                    {
                        webServer.i(false);
                        yr();
                        throw new XOr(201, "Timeout.");
                    }
                }
                if (!reuseWebServer) yr();
            }
        }

        /// <summary>
        /// Resource-owner password grant. When passwordGrantUsername is set, it becomes the
        /// username and clientId is sent as client_id; otherwise clientId itself is sent as the
        /// username. clientSecret is always sent as the password.
        /// </summary>
        private void GetPasswordToken()
        {
            XOs body = new XOs();
            body.b("grant_type=password");
            if (passwordGrantUsername.Length > 0)
            {
                body.b("&client_id=");
                body.bL(clientId);
                body.b("&username=");
                body.bL(passwordGrantUsername);
            }
            else
            {
                body.b("&username=");
                body.bL(clientId);
            }
            body.b("&password=");
            body.bL(clientSecret);
            if (authorizationScope.Length > 0)
            {
                body.b("&scope=");
                body.bL(authorizationScope);
            }
            for (int index = 0; index < formVarNames.b(); index++)
            {
                body.b("&");
                body.b(formVarNames.p(index));
                body.b("=");
                body.bL(formVarValues.p(index));
            }
            // ip and ii receive the same username and secret only for the duration of the post and
            // are reset to empty in finally, even when the post throws.
            try
            {
                this.ip(passwordGrantUsername.Length > 0 ? passwordGrantUsername : clientId);
                this.ii(clientSecret);
                PostTokenRequest(serverTokenUrl, body.f(), true);
            }
            finally
            {
                this.ip("");
                this.ii("");
            }
        }

        /// <summary>
        /// The client credentials travel only through ip and ii, not in the body, and are cleared
        /// afterwards exactly as in GetPasswordToken.
        /// </summary>
        private void GetClientCredentialsToken()
        {
            XOs body = new XOs();
            body.b("grant_type=client_credentials");
            if (authorizationScope.Length > 0)
            {
                body.b("&scope=");
                body.bL(authorizationScope);
            }
            for (int index = 0; index < formVarNames.b(); index++)
            {
                body.b("&");
                body.b(formVarNames.p(index));
                body.b("=");
                body.bL(formVarValues.p(index));
            }
            try
            {
                this.ip(clientId);
                this.ii(clientSecret);
                PostTokenRequest(serverTokenUrl, body.f(), true);
            }
            finally
            {
                this.ip("");
                this.ii("");
            }
        }

        /// <summary>
        /// yb builds the admin-consent URL because grantType is 4. autoAuthorizationUrl is forced
        /// to true during the browser step and then restored, so a user-supplied URL is not used
        /// here. The tenant is filled in by T(string,string) from the redirect query; if it is
        /// still empty afterwards, 812 is thrown.
        /// </summary>
        private void GetAdminConsent()
        {
            authorizationUrl = yb();
            bool savedAuto = autoAuthorizationUrl;
            try
            {
                autoAuthorizationUrl = true;
                this.AuthorizeInBrowser(false, true);
            }
            finally
            {
                autoAuthorizationUrl = savedAuto;
            }
            if (adminConsentTenant.Length == 0) throw new XOr(812, "Failed to get tenant");
        }

        /// <summary>
        /// Any failure in loading the certificate or signing is rewrapped as XOr 815 with the inner
        /// message, so callers see a single error code for both.
        /// </summary>
        private static byte[] SignJwt(string data, int storeType, string store, string storePassword, string subject)
        {
            byte[] signature = null;
            try
            {
                Xsq certificate = new Xsq(storeType, store, storePassword, subject);
                signature = Xtn.V(Xsz.mP(certificate), XOV.JG(data), "sha256");
            }
            catch (System.Exception ex)
            {
                throw new XOr(ex, 815, "The JWT signature operation failed: " + XOr.i(ex));
            }
            return signature;
        }

        /// <summary>
        /// Null values and empty strings are skipped entirely, which is how absent claims are
        /// omitted. Strings are quoted; other values such as the long timestamps are written raw.
        /// For example, ("iat", 1000L) appends "iat":1000, with the trailing comma left for EndJson
        /// to drop.
        /// </summary>
        private static void AppendJsonField(string name, object value, Ytm json)
        {
            if (value == null || value is string && "".Equals(value)) return;
            json.NA("\"").NA(name).NA("\":");
            if (value is string)
            {
                json.NA("\"");
            }
            json.NA(EscapeJson(value == null ? "" : value.ToString()));
            if (value is string)
            {
                json.NA("\"");
            }
            json.NA(",");
        }

        private static void BeginJson(Ytm json)
        {
            json.NA("{");
        }

        /// <summary>
        /// Drops a trailing comma before closing, so "{"a":"b"," becomes "{"a":"b"}" and a bare "{"
        /// becomes "{}".
        /// </summary>
        private static void EndJson(Ytm json)
        {
            if (json.d() > 0 && json.W(json.d() - 1) == ',')
            {
                json.e(json.d() - 1);
            }
            json.NA("}");
        }

        /// <summary>
        /// Escapes the quote, the backslash, forward slash and the \n \r \t \b \f controls; other
        /// control characters pass through unchanged. For example, "a/b" becomes "a\/b".
        /// </summary>
        private static string EscapeJson(string text)
        {
            string result = "";
            for (int index = 0; index < text.Length; index++)
            {
                char ch = text[index];
                if (ch == '"') result += "\\\"";
                else if (ch == '\n') result += "\\n";
                else if (ch == '\r') result += "\\r";
                else if (ch == '\t') result += "\\t";
                else if (ch == '\b') result += "\\b";
                else if (ch == '\f') result += "\\f";
                else if (ch == '/') result += "\\/";
                else if (ch == '\\') result += "\\\\";
                else result += ch.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns "" when the path is absent or any exception occurs, and leaves the parser
        /// positioned on the path when it is found.
        /// </summary>
        private static string GetJsonValue(Xnz json, string path)
        {
            try
            {
                if (json.XX(path))
                {
                    json.XY(path);
                    return json.Av();
                }
            }
            catch (System.Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Settings use the name "RSA-SHA256" while the JWT header needs "RS256". These two methods
        /// translate between them, ignoring case, and pass any other name through unchanged.
        /// </summary>
        private string GetJwtAlgorithmName()
        {
            if (EqualsIgnoreCase(jwtSignatureAlgorithm, "RS256")) return "RSA-SHA256";
            else return jwtSignatureAlgorithm;
        }

        private void SetJwtAlgorithmName(string value)
        {
            if (EqualsIgnoreCase(value, "RSA-SHA256")) jwtSignatureAlgorithm = "RS256";
            else jwtSignatureAlgorithm = value;
        }

        /// <summary>
        /// Device flow second step. If yb has not yet stored a device code, it calls yb to request
        /// one, which also fills DeviceUserCode and authorizationUrl with the verification URL, and
        /// then throws 809. The user completes the verification step and yq is called again to
        /// poll.
        /// </summary>
        private void GetDeviceToken()
        {
            if (!IsEmpty(accessToken)) return;
            if (IsEmpty(authorizationCode))
            {
                authorizationUrl = yb();
                throw new XOr(809, "DeviceUserCode must be set before calling this method.");
            }
            PollDeviceToken();
        }

        /// <summary>
        /// The resource travels as the form variable "resource", so it is sent with every token
        /// request. An existing entry's value is replaced; otherwise a name and value pair is
        /// appended at the same index in both lists.
        /// </summary>
        private void SetResource(string value)
        {
            int index = formVarNames.M("resource");
            if (index > -1)
            {
                formVarValues.X(index, value);
            }
            else
            {
                formVarNames.i("resource");
                formVarValues.i(value);
            }
        }

        private string GetResource()
        {
            int index = formVarNames.M("resource");
            if (index > -1)
            {
                return formVarValues.p(index);
            }
            else return "";
        }

        /// <summary>
        /// Creates a new PKCE verifier on every call and stores it for RequestToken. The encoded
        /// value is cut at the first "=" and "+" and "/" are mapped to "-" and "_". Method 1
        /// returns the verifier itself, method 2 returns its SHA-256 hash encoded by XOV.b (or ""
        /// if hashing throws), and other values return "".
        /// </summary>
        private string CreateCodeChallenge()
        {
            codeVerifier = XOV.b(Xtn.Y(32));
            codeVerifier = XOV.oF(codeVerifier, "=")[0];
            codeVerifier = codeVerifier.Replace("+", "-");
            codeVerifier = codeVerifier.Replace("/", "_");
            if (codeChallengeMethod == 1)
            {
                return codeVerifier;
            }
            else if (codeChallengeMethod == 2)
            {
                string challenge = "";
                try
                {
                    byte[] hash = Xtn.XB("SHA256", XOV.JR(codeVerifier));
                    challenge = XOV.b(hash);
                }
                catch (System.Exception)
                {
                }
                return challenge;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Unlike AddQueryParam, this overwrites an existing query entry. yb uses it for
        /// code_challenge so that each URL carries the challenge for the new verifier.
        /// </summary>
        public void U(string name, string value)
        {
            name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            int index = this.FindParameter(name, true);
            if (!(index < 0))
            {
                ((Xzn)parameters[index]).W(value);
            }
            else
            {
                parameters.Add((object)new Xzn(name.ToLower(System.Globalization.CultureInfo.InvariantCulture), value));
            }
        }

        public string tU(string name)
        {
            return iA(name);
        }

        /// <summary>
        /// Runs the flow selected by clientProfile and grantType, or a refresh whenever
        /// refreshToken is set, whatever the profile. The admin-consent grant returns "" without
        /// any token checks. Otherwise a missing token throws 801 when requireAccessToken is set, a
        /// non-Bearer token type throws 806, and the result is "Bearer " plus the token, passed
        /// through XOV.sI(3, ...) when encodeBearerToken is set.
        /// </summary>
        public virtual string yq()
        {
            interrupted = false;
            if (IsEmpty(refreshToken))
            {
                switch (clientProfile)
                {
                    case 0:
                    case 3:
                        // An unlisted grantType value, including 0, falls to the
                        // authorization-code flow. An unlisted clientProfile value runs no flow,
                        // so only the checks after the switch apply.
                        switch (this.grantType)
                        {
                            case 1:
                                GetImplicitToken();
                                break;
                            case 2:
                                GetPasswordToken();
                                break;
                            case 3:
                                GetClientCredentialsToken();
                                break;
                            case 4:
                                GetAdminConsent();
                                return "";
                            default:
                                this.GetAuthorizationCodeToken();
                                break;
                        }
                        break;
                    case 1:
                        GetWebServerToken();
                        break;
                    case 2:
                        GetDeviceToken();
                        break;
                    case 4:
                        GetJwtToken();
                        break;
                }
            }
            else
            {
                RequestToken(true);
            }
            if (this.XV() && IsEmpty(accessToken)) throw new XOr(801, "The server did not return an access token.");
            if (tokenType != 0) throw new XOr(806, "Unsupported token type. Only the Bearer token type is allowed.");
            return "Bearer " + (encodeBearerToken ? XOV.sI(3, accessToken) : accessToken);
        }

        /// <summary>
        /// Builds the authorization URL from the query entries in parameters after adding defaults
        /// that are not already present. Each entry is written as name=value&amp; and the final
        /// character is dropped. For the device profile it instead performs the device-code request
        /// and returns verification_url, or verification_uri when the former is empty.
        /// </summary>
        public string yb()
        {
            if (IsEmpty(clientId)) throw new XOr(803, "The ClientId property must be set before calling this method.");
            XOs url = new XOs();
            if (this.grantType == 4)
            {
                // The admin-consent grant uses a fixed endpoint and ignores serverAuthUrl, scope,
                // response_type and PKCE.
                url.p("https://login.microsoftonline.com/common/adminconsent?");
                AddQueryParam("client_id", clientId);
                AddQueryParam("redirect_uri", returnUrl);
                AddQueryParam("state", state);
                for (int index = 0; index < parameters.Count; index++)
                {
                    Xzn param = (Xzn)parameters[index];
                    if (param.n())
                    {
                        url.bL(param.e());
                        url.d('=');
                        url.bL(param.r());
                        url.d('&');
                    }
                }
                url.bA(url.V() - 1);
                return url.f();
            }
            else
            {
                if (IsEmpty(serverAuthUrl)) throw new XOr(802, "The ServerAuthURL property must be set before calling this method.");
                if (clientProfile == 2)
                {
                    RequestDeviceCode();
                    if (XOV.JZ(this.GetResponseValue("verification_url")))
                    {
                        return this.GetResponseValue("verification_uri");
                    }
                    else
                    {
                        return this.GetResponseValue("verification_url");
                    }
                }
                else
                {
                    url.p(serverAuthUrl);
                    // '&' is used when serverAuthUrl already has a query, so a base ending in
                    // "?x=1" becomes "?x=1&client_id=...".
                    url.d(serverAuthUrl.IndexOf("?", System.StringComparison.Ordinal) < 0 ? '?' : '&');
                    AddQueryParam("client_id", clientId);
                    if (XOV.JZ(this.responseType))
                    {
                        // Without an explicit responseType, "token" is sent only when the implicit
                        // grant applies to this profile; everything else asks for "code".
                        AddQueryParam("response_type", IsGrant(1) ? "token" : "code");
                    }
                    else
                    {
                        AddQueryParam("response_type", this.responseType);
                    }
                    AddQueryParam("redirect_uri", returnUrl);
                    AddQueryParam("scope", authorizationScope);
                    AddQueryParam("state", state);
                    if (this.grantType == 0 && codeChallengeMethod != 0)
                    {
                        U("code_challenge", CreateCodeChallenge());
                        if (codeChallengeMethod == 2) AddQueryParam("code_challenge_method", "S256");
                    }
                    for (int index = 0; index < parameters.Count; index++)
                    {
                        Xzn param = (Xzn)parameters[index];
                        if (param.n())
                        {
                            url.bL(param.e());
                            url.d('=');
                            url.bL(param.r());
                            url.d('&');
                        }
                    }
                    // client_id is always present, so at least one "name=value&" was written and
                    // the dropped character is the trailing '&'.
                    url.bA(url.V() - 1);
                    return url.f();
                }
            }
        }

        public bool yN()
        {
            return useRelayRedirect;
        }

        public bool yd()
        {
            return allowLaunchBrowser;
        }

        public void tk(bool value)
        {
            allowLaunchBrowser = value;
        }

        /// <summary>
        /// Returns a cached token while it is younger than 90% of its lifetime; otherwise it runs
        /// yq (as a refresh when a cached refresh token exists) and caches the result. For example,
        /// with expiresIn 3600 the cached token is reused until timestamp + 3600 * 1000 * 0.9 =
        /// timestamp + 3,240,000. The work runs under a lock on omw.
        /// </summary>
        public string te(bool startServer)
        {
            lock (omw)
            {
                string[] cachedToken = new string[] { "" };
                string[] cachedRefreshToken = new string[] { "" };
                long[] timestamp = new long[1];
                long[] expiresIn = new long[1];
                LoadCachedToken(cachedToken, cachedRefreshToken, timestamp, expiresIn);
                // The X hook receives the key fields and the arrays, so a subclass can supply or
                // replace the cached values before the freshness check.
                this.X(this.b(), f(), this.l(), S(), p(), c(), cachedToken, cachedRefreshToken, timestamp, expiresIn);
                if (cachedToken[0].Length > 0 && Ytd.U() < timestamp[0] + expiresIn[0] * 1000L * 0.9) return cachedToken[0];
                string token, logMessage;
                if (startServer)
                {
                    // With relay redirect on, the redirect goes to a fixed relay address and the
                    // local port is carried in state as an encoded localhost address. Without it,
                    // the local server is started here only when returnUrl is already set; an
                    // empty returnUrl is handled by the browser flow itself.
                    if (yN())
                    {
                        this.l("https://oauth.nsoftware.com/oauth");
                        yk();
                        string relayState = XOV.G(XOV.JG("http://localhost:" + this.XX().ToString()));
                        iR(relayState);
                    }
                    else
                    {
                        if (!this.r().Equals(""))
                        {
                            yk();
                            string localState = XOV.G(XOV.JG("http://localhost:" + this.XX().ToString()));
                            iR(localState);
                        }
                    }
                }
                // The cached refresh token is used only when there is no cached access token or it
                // is past the 90% point, so that yq takes the refresh branch.
                if (cachedRefreshToken[0].Length > 0 && (cachedToken[0].Length == 0 || Ytd.U() >= timestamp[0] + expiresIn[0] * 1000L * 0.9))
                {
                    ix("Refreshing OAuth token.");
                    this.b(cachedRefreshToken[0]);
                }
                else
                {
                    ix("Getting OAuth token.");
                }
                token = yq();
                // The cache stores the token without the "Bearer " prefix; any XOV.sI encoding
                // applied by yq is kept.
                if (token.StartsWith("Bearer ", System.StringComparison.Ordinal)) token = XOV.oA(token, "Bearer ".Length);
                timestamp[0] = Ytd.U();
                expiresIn[0] = O();
                logMessage = XOs.bW("OAuth token obtained. (timestamp=%lld, expire=%lld)", new object[] { timestamp[0], expiresIn[0] });
                ix(logMessage);
                this.StoreCachedToken(GetCacheKey(), token, k(), timestamp[0], expiresIn[0], true);
                this.Y(this.b(), f(), this.l(), S(), p(), c(), token, k(), timestamp[0], expiresIn[0]);
                // When this call started the server it also stops it after the token is obtained.
                if (startServer && ((XzB)webServer).V())
                {
                    yr();
                }

                return token;
            }
        }

        /// <summary>
        /// Replaces any entry for key by removing the key and its four values, highest index first
        /// so the lower indices do not shift; index 2 removes values 11, 10, 9 and then 8. The new
        /// entry is then appended at the end.
        /// </summary>
        private void StoreCachedToken(string key, string token, string refresh, long timestamp, long expiresIn, bool persist)
        {
            int index = cacheKeys.IndexOf(key);
            if (!(index < 0))
            {
                cacheKeys.RemoveAt(index);
                cacheValues.RemoveAt(index * 4 + 3);
                cacheValues.RemoveAt(index * 4 + 2);
                cacheValues.RemoveAt(index * 4 + 1);
                cacheValues.RemoveAt(index * 4);
            }
            cacheKeys.Add(key);
            cacheValues.Add(token);
            cacheValues.Add(refresh);
            cacheValues.Add((string)(timestamp.ToString() ?? ""));
            cacheValues.Add((string)(expiresIn.ToString() ?? ""));
            if (persist) this.WriteTokenCache(key);
        }

        /// <summary>
        /// Writes the key block (which ends with CRLF) followed by the four value lines for a
        /// single entry. That entry replaces the whole file, so the file holds one entry at a time.
        /// The file is locked around the write, and the finally block unlocks it if an exception
        /// left it locked.
        /// </summary>
        private void WriteTokenCache(string key)
        {
            if (tokenCacheFile.Length == 0) return;
            bool locked = false;
            ix("Writing OAuth token information to file '" + tokenCacheFile + "'.");
            try
            {
                int index = cacheKeys.IndexOf(key);
                string content = key + "OauthToken=" + cacheValues[index * 4] + "\r\nOauthRefreshToken=" + cacheValues[index * 4 + 1] + "\r\nOauthTokenTimestamp=" + cacheValues[index * 4 + 2] + "\r\nOauthTokenExpiresIn=" + cacheValues[index * 4 + 3];
                LockFile(tokenCacheFile);
                locked = true;
                WriteFile(XOV.Ji(content), tokenCacheFile);
                this.UnlockFile(tokenCacheFile);
                locked = false;
            }
            catch (System.Exception ex)
            {
                throw new XOr(304, "Failed to write OAuth token information to file '" + tokenCacheFile + "'. " + XOr.i(ex));
            }
            finally
            {
                if (locked) this.UnlockFile(tokenCacheFile);
            }
        }

        /// <summary>
        /// Any existing file is passed to Q first, and YgY then opens the path in "w" mode. Any
        /// failure is rewrapped as XOr, while an IOException from the writer's final e() call is
        /// ignored.
        /// </summary>
        private static void WriteFile(byte[] data, string path)
        {
            YgY writer = null;
            try
            {
                Ytg file = new Ytg(path);
                if (file.W()) file.Q();
                writer = new YgY(path, "w");
                writer.W(data, 0, data.Length);
            }
            catch (System.Exception ex)
            {
                throw new XOr(ex);
            }
            finally
            {
                if (writer != null)
                {
                    try
                    {
                        writer.e();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Retries for up to 2000 Ytd.U() units, calling ts between passes. A true result from
        /// lockFile.e() on an absent lock file counts as acquiring the lock. A lock file whose k()
        /// value is more than 2000 below Ytd.U() is passed to Q with failures ignored, so an
        /// abandoned lock can be taken on a later pass. The first error seen is kept for the final
        /// XOr(0, ...).
        /// </summary>
        private void LockFile(string path)
        {
            string lockPath = path + ".lock";
            long deadline = Ytd.U() + 2000L;
            string error = null;
            while (Ytd.U() < deadline)
            {
                Ytg lockFile = new Ytg(lockPath);
                if (!lockFile.W())
                {
                    try
                    {
                        if (lockFile.e())
                        {
                            ix("Locked file '" + path + "' successfully.");
                            return;
                        }
                        else
                        {
                            if ((object)error == null) error = "Lock file '" + path + "' failed.";
                        }
                    }
                    catch (System.IO.IOException ex)
                    {
                        if ((object)error == null) error = XOr.i((System.Exception)ex);
                    }
                }
                else if (lockFile.k() < Ytd.U() - 2000L)
                {
                    try
                    {
                        lockFile.Q();
                    }
                    catch (System.Exception)
                    {
                    }
                }
                this.ts();
            }
            if ((object)error == null) error = "The file '" + path + "' is already locked by another process.";
            throw new XOr(0, error);
        }

        /// <summary>
        /// Returns at once when the lock file is absent; otherwise it retries Q on it until it
        /// succeeds or 2000 Ytd.U() units pass, then throws XOr 0 with the first error.
        /// </summary>
        private void UnlockFile(string path)
        {
            string lockPath = path + ".lock";
            string error = null;
            long deadline = Ytd.U() + 2000L;
            while (Ytd.U() < deadline)
            {
                Ytg lockFile = new Ytg(lockPath);
                if (lockFile.W())
                {
                    try
                    {
                        if (lockFile.Q())
                        {
                            ix("Unlocked file '" + path + "' successfully.");
                            return;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if ((object)error == null) error = XOr.i(ex);
                    }
                }
                else
                {
                    return;
                }
                this.ts();
            }
            if ((object)error == null) error = "Unlocking file '" + path + "' failed.";
            throw new XOr(0, error);
        }

        private string GetCacheKey()
        {
            return BuildCacheKey(this.b(), f(), this.l(), S(), p(), c());
        }

        /// <summary>
        /// The key is the exact text block written at the head of the cache file, so any change in
        /// grant, client, secret, URLs or scope selects a different entry. For example, grant 0 and
        /// client "abc" start with "OauthGrantType=0\r\nOauthClientID=abc\r\n", and the block ends
        /// with CRLF.
        /// </summary>
        private string BuildCacheKey(int grant, string id, string secret, string authUrl, string tokenUrl, string scope)
        {
            return "OauthGrantType=" + grant.ToString() + "\r\nOauthClientID=" + id + "\r\nOauthClientSecret=" + secret + "\r\nOauthServerAuthURL=" + authUrl + "\r\nOauthServerTokenURL=" + tokenUrl + "\r\nOauthAuthorizationScope=" + scope + "\r\n";
        }

        /// <summary>
        /// The file is read only when the in-memory cache is empty. On a miss the output arrays are
        /// left as the caller initialized them.
        /// </summary>
        private void LoadCachedToken(string[] token, string[] refresh, long[] timestamp, long[] expiresIn)
        {
            if (cacheKeys.Count == 0) ReadTokenCache();
            int index = cacheKeys.IndexOf(GetCacheKey());
            if (index < 0) return;
            token[0] = cacheValues[index * 4];
            refresh[0] = cacheValues[index * 4 + 1];
            timestamp[0] = long.Parse(cacheValues[index * 4 + 2]);
            expiresIn[0] = long.Parse(cacheValues[index * 4 + 3]);
        }

        /// <summary>
        /// Loads the single entry stored in the cache file. Lines are split on CRLF into name and
        /// value pairs, and the last occurrence of each name wins. Grant, client ID, secret, both
        /// URLs, timestamp and expires-in must be non-empty, together with at least one of the two
        /// tokens; scope may be empty. Every failure is reported through FireError 305 rather than
        /// thrown, leaving the cache empty.
        /// </summary>
        private void ReadTokenCache()
        {
            cacheKeys.Clear();
            cacheValues.Clear();
            if (tokenCacheFile.Length == 0) return;
            bool locked = false;
            ix("Reading OAuth token information from file '" + tokenCacheFile + "'.");
            try
            {
                Ytg file = new Ytg(tokenCacheFile);
                if (!file.W() || !file.M())
                {
                    ix("File '" + tokenCacheFile + "' doesn't exist.");
                    return;
                }
                LockFile(tokenCacheFile);
                locked = true;
                byte[] data = Xsz.AD(tokenCacheFile);
                this.UnlockFile(tokenCacheFile);
                locked = false;
                string content = XOV.Jx(data);
                string grant = "";
                string id = "";
                string secret = "";
                string authUrl = "";
                string tokenUrl = "";
                string scope = "";
                string token = "";
                string refresh = "";
                string timestamp = "";
                string expiresIn = "";
                string[] lines = XOV.l(content, "\r\n", true);
                string key;
                int index = 0;
                while (index < lines.Length)
                {
                    string line = lines[index];
                    // A line ending in "=" gets a trailing space, so XOV.c is given a non-empty
                    // value part for an empty setting such as an empty scope.
                    if (lines[index].Length > 0 && line.EndsWith("=", System.StringComparison.Ordinal))
                    {
                        lines[index] = line + " ";
                    }
                    string[] pair = XOV.c(lines[index], "=", true, true);
                    if (!(pair.Length == 2))
                    {
                        ix("Invalid OAuth cache file line '" + lines[index] + "', ignoring it.");
                    }
                    else
                    {
                        if (pair[0].Equals("OauthGrantType")) grant = pair[1];
                        if (pair[0].Equals("OauthClientID")) id = pair[1];
                        if (pair[0].Equals("OauthClientSecret")) secret = pair[1];
                        if (pair[0].Equals("OauthServerAuthURL")) authUrl = pair[1];
                        if (pair[0].Equals("OauthServerTokenURL")) tokenUrl = pair[1];
                        if (pair[0].Equals("OauthAuthorizationScope")) scope = pair[1];
                        if (pair[0].Equals("OauthToken")) token = pair[1];
                        if (pair[0].Equals("OauthRefreshToken")) refresh = pair[1];
                        if (pair[0].Equals("OauthTokenTimestamp")) timestamp = pair[1];
                        if (pair[0].Equals("OauthTokenExpiresIn")) expiresIn = pair[1];
                    }
                    index++;
                }
                if (grant.Length == 0) throw new System.Exception("'OauthGrantType' is missing.");
                if (id.Length == 0) throw new System.Exception("'OauthClientID' is missing.");
                if (secret.Length == 0) throw new System.Exception("'OauthClientSecret' is missing.");
                if (authUrl.Length == 0) throw new System.Exception("'OauthServerAuthURL' is missing.");
                if (tokenUrl.Length == 0) throw new System.Exception("'OauthServerTokenURL' is missing.");
                if (timestamp.Length == 0) throw new System.Exception("'OauthTokenTimestamp' is missing.");
                if (expiresIn.Length == 0) throw new System.Exception("'OauthTokenExpiresIn' is missing.");
                if (token.Length == 0 && refresh.Length == 0) throw new System.Exception("'OauthToken' and'OauthRefreshToken' is missing.");
                key = BuildCacheKey(int.Parse(grant), id, secret, authUrl, tokenUrl, scope);
                this.StoreCachedToken(key, token, refresh, long.Parse(timestamp), long.Parse(expiresIn), false);
                ix("Loaded OAuth cache file '" + tokenCacheFile + "' successfully.");
            }
            catch (System.Exception ex)
            {
                FireError(305, "Failed to read OAuth token information from file '" + tokenCacheFile + "'. " + XOr.i(ex));
            }
            finally
            {
                if (locked) this.UnlockFile(tokenCacheFile);
            }
        }

        /// <summary>
        /// Empty hooks around the cache. X runs after the cache lookup in te and can change the
        /// looked-up values through the arrays; Y runs after a new token has been stored.
        /// </summary>
        public virtual void X(int grant, string id, string secret, string authUrl, string tokenUrl, string scope, string[] token, string[] refresh, long[] timestamp, long[] expiresIn)
        {

        }

        public virtual void Y(int grant, string id, string secret, string authUrl, string tokenUrl, string scope, string token, string refresh, long timestamp, long expiresIn)
        {
        }

        /// <summary>
        /// yk hands webServerHost and the port from XX() to webServer.c; the flows call it when
        /// ((XzB)webServer).V() is false.
        /// </summary>
        public void yk()
        {
            webServer.c(webServerHost, this.XX());
        }

        public void yr()
        {
            webServer.U();
        }

        /// <summary>
        /// Clears the OAuth state through Reset before delegating with po and base.pL.
        /// </summary>
        public override void to()
        {
            this.Reset();
            po(XOh.v);
            base.pL(4);
        }

        /// <summary>
        /// Setting interrupted before delegating lets WaitSeconds, PollDeviceToken and the browser
        /// wait loops end on their next pass.
        /// </summary>
        public override void FZ()
        {
            interrupted = true;
            base.FZ();
        }

        /// <summary>
        /// Sends the current token to tokenInfoUrl and records every top-level member of the JSON
        /// reply, with its name lowercased, for the TokenInfoField* settings. A non-JSON reply
        /// throws 811. When the request itself failed but returned a body, the parse still happens
        /// and the error is rethrown with its code and the reply's "error" text.
        /// </summary>
        public void yS()
        {
            tokenInfoFieldValues.Clear();
            tokenInfoFieldNames.Clear();
            XOr error = null;
            string response, errorText;
            try
            {
                po(XOh.v);
                this.pr(tokenInfoUrl + "?access_token=" + T());
                pL(1);
            }
            catch (XOr ex)
            {
                error = ex;
            }
            response = ((XOh)this).f.f(Uv());
            if (error != null && IsEmpty(response)) throw error;
            errorText = "";
            response = response.Trim();
            if (response.StartsWith("{", System.StringComparison.Ordinal))
            {
                jsonParser.mg();
                jsonParser.d(true);
                jsonParser.O(true);
                jsonParser.Xd(response);
                jsonParser.XY("/");
                XVd node = jsonParser.pao.i();
                while (node != null)
                {
                    string name = node.p().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                    string value = node.j();
                    if (name.Equals("error"))
                    {
                        errorText = value;
                    }
                    tokenInfoFieldNames.Add((object)name);
                    tokenInfoFieldValues.Add((object)value);
                    node = node.n();
                }
            }
            else
            {
                throw new XOr(811, "Unexpected response: " + response);
            }
            if (error != null) throw new XOr(error.i(), errorText);
        }

        /// <summary>
        /// Each branch returns the current value when setting.U() is true; otherwise it stores the
        /// value from setting.f(), c(), e() or n() and falls through to return "". Names not listed
        /// here go to the base class.
        /// </summary>
        protected internal override string Fh(XOi setting)
        {
            if (setting.d("AuthorizationURL"))
            {
                if (setting.U()) return authorizationUrl;
                authorizationUrl = setting.f();
                // A non-empty value disables automatic URL building for the next launch; an empty
                // value turns it back on.
                autoAuthorizationUrl = IsEmpty(authorizationUrl);
            }
            else if (setting.d("WebServerHost"))
            {
                if (setting.U()) return webServerHost;
                webServerHost = setting.f();
            }
            else if (setting.d("ReUseWebServer"))
            {
                if (setting.U()) return (string)(reuseWebServer.ToString() ?? "");
                reuseWebServer = setting.e();
            }
            else if (setting.d("AuthorizationTokenType"))
            {
                if (setting.U()) return this.e();
                H(setting.f());
            }
            else if (setting.d("WebServerResponse"))
            {
                if (setting.U()) return Xc();
                iP(setting.f());
            }
            else if (setting.d("WebServerFailedResponse"))
            {
                if (setting.U()) return Xf();
                iQ(setting.f());
            }
            else if (setting.d("PollingInterval"))
            {
                if (setting.U()) return (string)(pollingInterval.ToString() ?? "");
                // RequestDeviceCode overwrites this with the server's "interval" when the reply
                // contains one.
                pollingInterval = setting.n();
            }
            else if (setting.d("BrowserResponseTimeout"))
            {
                if (setting.U()) return (string)(browserResponseTimeout.ToString() ?? "");
                browserResponseTimeout = setting.n();
            }
            else if (setting.d("DeviceUserCode") && setting.U())
            {
                return this.GetResponseValue("user_code");
            }
            else if (setting.d("TokenInfoURL"))
            {
                if (setting.U())
                {
                    return tokenInfoUrl ?? "";
                }
                tokenInfoUrl = setting.c();
            }
            else if (setting.d("ValidateToken"))
            {
                // Runs token validation whether the setting is read or written.
                yS();
            }
            else if (setting.d("TokenInfoFieldCount"))
            {
                if (setting.U())
                {
                    return (string)(tokenInfoFieldNames.Count.ToString() ?? "");
                }
            }
            else if (setting.d("TokenInfoFieldName"))
            {
                if (setting.U())
                {
                    return (string)(tokenInfoFieldNames[setting.Q()]?.ToString() ?? "");
                }
            }
            else if (setting.d("TokenInfoFieldValue"))
            {
                if (setting.U())
                {
                    return (string)(tokenInfoFieldValues[setting.Q()]?.ToString() ?? "");
                }
            }
            else if (setting.d("JWTCertStoreType"))
            {
                if (setting.U()) return (string)(jwtCertStoreType.ToString() ?? "");
                jwtCertStoreType = setting.n();
            }
            else if (setting.d("JWTCertStore"))
            {
                if (setting.U()) return jwtCertStore;
                jwtCertStore = setting.f();
            }
            else if (setting.d("JWTCertStorePassword"))
            {
                if (setting.U()) return jwtCertStorePassword;
                jwtCertStorePassword = setting.f();
            }
            else if (setting.d("JWTCertSubject"))
            {
                if (setting.U()) return jwtCertSubject;
                jwtCertSubject = setting.f();
            }
            else if (setting.d("JWTIssuer"))
            {
                if (setting.U()) return jwtIssuer;
                jwtIssuer = setting.f();
            }
            else if (setting.d("JWTAudience"))
            {
                if (setting.U()) return jwtAudience;
                jwtAudience = setting.f();
            }
            else if (setting.d("JWTSubject"))
            {
                if (setting.U()) return jwtSubject;
                jwtSubject = setting.f();
            }
            else if (setting.d("JWTSignatureAlgorithm"))
            {
                if (setting.U()) return GetJwtAlgorithmName();
                SetJwtAlgorithmName(setting.f());
            }
            else if (setting.d("JWTValidityTime"))
            {
                if (setting.U()) return (string)(jwtValidityTime.ToString() ?? "");
                jwtValidityTime = setting.n();
            }
            else if (setting.d("JWTVersion"))
            {
                if (setting.U()) return this.z();
                // Setting JWTVersion also goes through iv, so it can load a key file and replace
                // the certificate store and issuer.
                iv(setting.f());
            }
            else if (setting.d("JWTServiceProvider"))
            {
                if (setting.U()) return (string)(jwtServiceProvider.ToString() ?? "");
                jwtServiceProvider = setting.n();
            }
            else if (setting.d("JWTPayload"))
            {
                if (setting.U())
                {
                    return jwtPayload;
                }
            }
            else if (setting.d("JWTXPath"))
            {
                if (setting.U()) return jwtParser.AB();
                // Moves jwtParser's position; JWTXText then reads the text at that position.
                jwtParser.XY(setting.f());
            }
            else if (setting.d("JWTXText"))
            {
                if (setting.U())
                {
                    return jwtParser.Av();
                }
            }
            else if (setting.d("FormVarCount"))
            {
                if (setting.U()) return (string)(formVarNames.b().ToString() ?? "");
                int count = setting.n();
                // The same count is applied to both lists, keeping names and values index-aligned.
                formVarNames.H(count);
                formVarValues.H(count);
            }
            else if (setting.d("FormVarValue"))
            {
                int valueIndex = setting.Q();
                // An index at or beyond the current count returns "" and ignores a write, so
                // FormVarCount must be raised first.
                if (!(valueIndex < formVarValues.b())) return "";
                if (setting.U())
                {
                    return formVarValues.p(valueIndex);
                }
                formVarValues.X(valueIndex, setting.f());
                return "";
            }
            else if (setting.d("FormVarName"))
            {
                int nameIndex = setting.Q();
                if (!(nameIndex < formVarNames.b())) return "";
                if (setting.U())
                {
                    return formVarNames.p(nameIndex);
                }
                formVarNames.X(nameIndex, setting.f());
                return "";
            }
            else if (setting.d("Office365Resource"))
            {
                if (setting.U())
                {
                    return GetResource();
                }
                SetResource(setting.f());
                return "";
            }
            else if (setting.d("Office365ServiceCapability"))
            {
                if (setting.U())
                {
                    return office365ServiceCapability;
                }
                office365ServiceCapability = setting.f();
                return "";
            }
            else if (setting.d("Office365ServiceAPIVersion"))
            {
                if (setting.U())
                {
                    return office365ServiceApiVersion;
                }
                office365ServiceApiVersion = setting.f();
                return "";
            }
            else if (setting.d("Office365ServiceEndpoint"))
            {
                if (setting.U())
                {
                    return office365ServiceEndpoint;
                }
                return "";
            }
            else if (setting.d("IncludeEmptyRedirectURI"))
            {
                if (setting.U())
                {
                    return includeEmptyRedirectUri ? "True" : "False";
                }
                includeEmptyRedirectUri = setting.e();
            }
            else if (setting.d("AccessTokenExp") && setting.U())
            {
                return (string)(O().ToString() ?? "");
            }
            else if (setting.d("AuthMethod"))
            {
                if (setting.U()) return (string)(authMethod.ToString() ?? "");
                authMethod = setting.n();
            }
            else if (setting.d("CodeChallengeMethod") || setting.d("PKCEChallengeEncoding"))
            {
                // Both names map to the same raw value: 0 none, 1 plain, 2 S256.
                if (setting.U()) return (string)(codeChallengeMethod.ToString() ?? "");
                codeChallengeMethod = setting.n();
            }
            else if (setting.d("DeviceGrantType"))
            {
                if (setting.U()) return deviceGrantType;
                deviceGrantType = setting.f();
            }
            else if (setting.d("CreateNoWindow"))
            {
                if (setting.U()) return (string)(createNoWindow.ToString() ?? "");
                createNoWindow = setting.e();
            }
            else if (setting.d("EncodeBearerToken"))
            {
                if (setting.U())
                {
                    return encodeBearerToken ? "True" : "False";
                }
                encodeBearerToken = setting.e();
            }
            else if (setting.d("ResponseSuccessHeading"))
            {
                if (setting.U()) return successHeading;
                successHeading = setting.c();
                // Clearing the cached page makes T(string,string) rebuild it with the new text.
                // This also discards any page set directly through WebServerResponse.
                this.webServerResponse = "";
            }
            else if (setting.d("ResponseSuccessMessage"))
            {
                if (setting.U()) return successMessage;
                successMessage = setting.c();
                this.webServerResponse = "";
            }
            else if (setting.d("ResponseFailureHeading"))
            {
                if (setting.U()) return failureHeading;
                failureHeading = setting.c();
                webServerFailedResponse = "";
            }
            else if (setting.d("ResponseFailureMessage"))
            {
                if (setting.U()) return failureMessage;
                failureMessage = setting.c();
                webServerFailedResponse = "";
            }
            else if (setting.d("ResponseHelpURL"))
            {
                if (setting.U()) return helpUrl;
                helpUrl = setting.c();
                // Links and images appear on both pages, so both cached pages are cleared.
                ClearResponses();
            }
            else if (setting.d("ResponseLicenseURL"))
            {
                if (setting.U()) return licenseUrl;
                licenseUrl = setting.c();
                ClearResponses();
            }
            else if (setting.d("ResponseCompanyURL"))
            {
                if (setting.U()) return companyUrl;
                companyUrl = setting.c();
                ClearResponses();
            }
            else if (setting.d("ResponseProductURL"))
            {
                if (setting.U()) return productUrl;
                productUrl = setting.c();
                ClearResponses();
            }
            else if (setting.d("ResponseProductImage"))
            {
                if (setting.U()) return productImage;
                productImage = setting.c();
                ClearResponses();
            }
            else if (setting.d("ResponseCompanyImage"))
            {
                if (setting.U()) return companyImage;
                companyImage = setting.c();
                ClearResponses();
            }
            else if (setting.d("Microsoft365AdminConsentTenant") && setting.U())
            {
                return adminConsentTenant;
            }
            else if (setting.d("Microsoft365AdminConsentError") && setting.U())
            {
                return adminConsentError;
            }
            else if (setting.d("Microsoft365AdminConsentErrorDesc") && setting.U())
            {
                return adminConsentErrorDescription;
            }
            else if (setting.d("Username") || setting.d("PasswordGrantUsername"))
            {
                if (setting.U()) return passwordGrantUsername;
                passwordGrantUsername = setting.c();
            }
            else
            {
                return base.Fh(setting);
            }
            return "";
        }

        /// <summary>
        /// T(string,string) running on a thread other than o hands the request to
        /// requestDispatcher.e and waits in WaitForDispatch until requestDispatcher.W() is true.
        /// This override is one place where requestDispatcher.i() is called on thread o, and the
        /// finally block makes that happen even when base.FZ throws.
        /// </summary>
        internal override void FZ(int value)
        {
            try

            {
                base.FZ(value);
            }
            finally
            {
                if (XOj.Y() == ((XCB)this).o && !requestDispatcher.W())
                {
                    requestDispatcher.i();
                }
            }
        }

        /// <summary>
        /// Holds omw and rechecks requestDispatcher.W() on each pass, with XOj.b(omw, 20) between
        /// checks, and calls XOj.U(omw) before and after the wait.
        /// </summary>
        private void WaitForDispatch()
        {
            lock (omw)
            {
                XOj.U(omw);
                while (!requestDispatcher.W())
                {
                    XOj.b(omw, 20);
                }
                XOj.U(omw);
            }
        }

        private void ClearResponses()
        {
            this.webServerResponse = "";
            webServerFailedResponse = "";
        }

        /// <summary>
        /// heading and message are inserted into the markup as given, both in the title and in the
        /// body. The product block, company logo and Help and License links are added only when
        /// their settings are non-empty.
        /// </summary>
        private string BuildResponsePage(string heading, string message)
        {
            string productBlock = "";
            string logoBlock = "";
            string helpLink = helpUrl.Length > 0 ? "            <a href=\"" + helpUrl + "\" target=\"_blank\">Help</a>\n" : "";
            string licenseLink = licenseUrl.Length > 0 ? "            <a href=\"" + licenseUrl + "\" target=\"_blank\">License</a>\n" : "";
            if (productImage.Length > 0)
            {
                productBlock = "            <div class=\"product-icon\">\n              <a href=\"" + productUrl + "\">\n                " + this.Xw() + "\n              </a>\n            </div>\n";
            }
            if (companyImage.Length > 0)
            {
                logoBlock = "            <div class=\"logo\">\n              <a href=\"" + companyUrl + "\">\n                " + XJ() + "\n              </a>\n            </div>\n";
            }
            return "<!DOCTYPE html>\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\n<head>\n  <title>" + heading + "</title>\n  <style>\n      body {\n        font: 16px \"Segoe UI\", \"Helvetica Neue\", Tahoma, Arial, Verdana, sans-serif;\n        color: #373f43;\n        margin: 0;\n        padding: 0;\n        width: 100%;\n        height: 100%;\n      }\n      img {\n        width: 100%;\n      }\n      #header_container {\n        height: 70px;\n        position: fixed;\n        top: 0;\n        border-bottom: solid 1px gainsboro;\n        background-color: #fff;\n        z-index: 900;\n      }\n      #main .container {\n        width: 100vw;\n        height: 100vh;\n        text-align: center;\n      }\n      .menu-row {\n        display: flex;\n        align-items: center;\n        justify-content: space-between;\n        flex-flow: wrap;\n        min-height: 70px;\n        padding: 0 15px;\n        position: relative;\n      }\n      .row *,\n      .row ::after,\n      .row ::before {\n        -webkit-box-sizing: border-box;\n        -moz-box-sizing: border-box;\n        box-sizing: border-box;\n      }\n      .section-menu {\n        width: 100%;\n      }\n      .section-menu .row,\n      #submenu_container .row {\n        margin: 0;\n      }\n      .menu-logo-column {\n        width: 20% \\9;\n      }\n      a {\n        color: #177cb8;\n        text-decoration: none;\n      }\n      #footer {\n        position: absolute;\n        bottom: 0;\n        width: 100%;\n        height: 2.5rem;\n      }\n      .fixed-footer {\n        width: 100%;\n        position: fixed;\n        bottom: 0;\n        border-top: solid 1px #f1f1f1;\n        padding: 1em 0;\n      }\n      .result {\n        width: calc(100% - 40px);\n        max-width: 500px;\n        left: 0;\n        right: 0;\n        margin-left: auto;\n        margin-right: auto;\n        position: absolute;\n        top: calc(50% - 50px);\n        -ms-transform: translateY(-50%);\n        transform: translateY(-50%);\n        padding: 20px;\n      }\n      @media screen and (max-width: 901px) {\n        .result {\n          top: 50%;\n        }\n      }\n      .result-container {\n        width: 100%;\n        height: 100%;\n        border-radius: 5px;\n        border: 1px #cecece solid;\n      }\n      .result-header {\n        padding: 15px 30px;\n        border-bottom: 1px #cecece solid;\n        text-align: center;\n        font-weight: bolder;\n      }\n      .result-body {\n        padding: 50px 30px 30px;\n      }\n      .product-icon {\n        width: 150px;\n        height: auto;\n        margin: 30px auto 60px;\n      }\n      .result-body p {\n        font-size: 15px;\n        text-align: center;\n        margin: 0 0 5px 0;\n      }\n      .result-legal {\n        padding: 10px;\n        font-size: 13px;\n      }\n      .result-legal .left {\n        float: left;\n      }\n      .result-legal .left .logo {\n        width: 120px;\n        display: block;\n      }\n      .result-legal .left .logo > svg {\n        width: 100%;\n      }\n      .result-legal .right {\n        text-align: right;\n      }\n      .result-legal .right a {\n        color: #aeaeae;\n        margin: 0 5px;\n      }\n    </style>\n</head>\n<body>\n  <div id=\"main\">\n    <div class=\"container\">\n      <div class=\"result\">\n        <div class=\"result-container\">\n          <div class=\"result-header\">" + heading + "</div>\n          <div class=\"result-body\">\n" + productBlock + "            <div class=\"result-text\">\n              <p>" + message + "</p>\n            </div>\n          </div>\n        </div>\n        <div class=\"result-legal\">\n          <div class=\"left\">\n" + logoBlock + "          </div>\n          <div class=\"right\">\n" + helpLink + licenseLink + "          </div>\n        </div>\n      </div>\n    </div>\n  </div>\n</body>\n</html>";
        }

        /// <summary>
        /// Handles one request received by the embedded server, identified by the connection and
        /// the request path with its query. It stores the code, the implicit token fields or the
        /// admin-consent results from the query, answers with the success, failure or 404 page, and
        /// on "/" ends the wait in the browser flows.
        /// </summary>
        internal void T(string connection, string request)
        {
            if (((XCB)this).o != null && !(XOj.Y() == ((XCB)this).o))
            {
                requestDispatcher.e(connection, request);
                WaitForDispatch();
            }
            else
            {
                string path = request;
                string query = "";
                int queryStart = request.IndexOf("?", System.StringComparison.Ordinal);
                // Only a '?' after position 0 splits path from query; a request starting with '?'
                // keeps everything as the path.
                if (queryStart > 0)
                {
                    path = XOV.H(request, 0, queryStart);
                    query = XOV.oA(request, queryStart + 1);
                }
                bool success = false;
                XOK pairs = new XOK();
                SplitInto(query, "&", pairs);
                parameters.Clear();
                XOK pair = new XOK();
                bool notFound;
                string[] headers, body;
                string response;
                int index = 0;
                while (index < pairs.b())
                {
                    pair.W();
                    SplitInto(pairs.p(index), "=", pair);
                    // Only pairs that split into exactly two parts are kept, so "a=b=c" and a bare
                    // "flag" are dropped; each kept value is passed through XOV.a.
                    if (!(pair.b() == 2))
                    {
                    }
                    else
                    {
                        pair.X(1, XOV.a(pair.p(1)));
                        parameters.Add((object)new Xzn(pair.p(0), pair.p(1), false));
                    }
                    index++;
                }
                if (this.grantType == 4)
                {
                    for (int paramIndex = 0; paramIndex < parameters.Count; paramIndex++)
                    {
                        string name = ((Xzn)parameters[paramIndex]).e().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        string value = ((Xzn)parameters[paramIndex]).r();
                        if (name.Equals("tenant"))
                        {
                            adminConsentTenant = value;
                        }
                        else if (name.Equals("admin_consent"))
                        {
                            // admin_consent counts as success only when XOV.oN matches it with
                            // "true"; the tenant is recorded either way.
                            success = XOV.oN(value, "true");
                            adminConsentGranted = success;
                        }
                        else if (name.Equals("error"))
                        {
                            adminConsentError = value;
                        }
                        else if (name.Equals("error_description"))
                        {
                            adminConsentErrorDescription = value;
                        }
                    }
                }
                else if (IsGrant(1))
                {
                    // The implicit token arrives in the URL fragment, which the browser does not
                    // send. The first request therefore receives a script page that sends the
                    // fragment back as a query to the resolver path on this server. The second
                    // request carries the token fields and is treated as "/".
                    if (!path.Equals("/nsoftwareURLFragmentResolver"))
                    {
                        string page = "<!DOCTYPE html>\n<html lang=\"en\">\n    <HEAD>\n      <script>\n          window.onload = function(e) {\n              var url = window.location.href\n              var pos = url.indexOf('#')\n              var para = url.substring(pos + 1)\n              var getUrl = '" + (webServer.eG() ? "https://" : "http://") + webServer.tE() + ":" + webServer.tF().ToString() + "/nsoftwareURLFragmentResolver?' + para\n              var http = new(this.XMLHttpRequest || ActiveXObject)('MSXML2.XMLHTTP.3.0');\n              http.open('GET', getUrl, true);\n              http.send(null);\n          }\n      </script>\n    </HEAD>\n    <body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body>\n</HTML>";
                        string reply = "HTTP/1.1 200 OK\r\nContent-Length: " + page.Length.ToString() + "\r\nContent-Type: text/html\r\n";
                        reply = reply + "\r\n" + page;
                        webServer.W((object)connection, XOV.Ji(reply));
                        return;
                    }
                    path = "/";
                    for (int paramIndex = 0; paramIndex < parameters.Count; paramIndex++)
                    {
                        string name = ((Xzn)parameters[paramIndex]).e().ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        string value = ((Xzn)parameters[paramIndex]).r();
                        if (name.Equals("access_token"))
                        {
                            i(value);
                            success = true;
                        }
                        else if (name.Equals("refresh_token"))
                        {
                            this.b(value);
                        }
                        else if (name.Equals("token_type"))
                        {
                            H(value);
                        }
                        else if (name.Equals("expires_in"))
                        {
                            this.SetAccessTokenExpiration(value);
                        }
                        else if (name.Equals("code"))
                        {
                            W(value);
                        }
                    }
                }
                else
                {
                    // Only the first "code" parameter is used, matched ignoring case; an error
                    // redirect without a code leaves success false.
                    for (int paramIndex = 0; paramIndex < parameters.Count; paramIndex++)
                    {
                        if (EqualsIgnoreCase(((Xzn)parameters[paramIndex]).e(), "code"))
                        {
                            authorizationCode = ((Xzn)parameters[paramIndex]).r();
                            success = true;
                            break;
                        }
                    }
                }
                notFound = false;
                // Any path other than "/" gets 404 and leaves the server waiting. For example, a
                // browser's "/favicon.ico" request is answered "Not Found" and the flow keeps
                // listening for the redirect.
                if ((object)path != null && !path.Equals("/"))
                {
                    notFound = true;
                }
                if (this.webServerResponse.Length == 0) this.webServerResponse = BuildResponsePage(successHeading, successMessage);
                if (webServerFailedResponse.Length == 0) webServerFailedResponse = BuildResponsePage(failureHeading, failureMessage);
                headers = new string[] { "Content-Type: text/html\r\n" };
                body = new string[] { success ? this.webServerResponse : webServerFailedResponse };
                if (notFound)
                {
                    headers[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
                    body[0] = "Not Found";
                }
                ix("Redirecting to the embedded web server with the QueryString: " + query);
                // The owner's ReturnURL handler can replace the header block and the body through
                // these arrays before they are sent.
                k(path, query, headers, body);
                response = headers[0];
                // Normalizes the header block. A status line is added if missing, CRLF is ensured
                // at the end, and Content-Length is taken from body[0].Length when absent. For
                // example, "Content-Type: text/html\r\n" with a 500-character body becomes
                // "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: 500\r\n".
                if (!response.StartsWith("HTTP/", System.StringComparison.Ordinal))
                {
                    response = "HTTP/1.1 200 OK\r\n" + response;
                }
                if (!response.EndsWith("\r\n", System.StringComparison.Ordinal))
                {
                    response += "\r\n";
                }
                if (response.IndexOf("Content-Length", System.StringComparison.Ordinal) < 0)
                {
                    response = response + "Content-Length: " + body[0].Length.ToString() + "\r\n";
                }
                response = response + "\r\n" + body[0];
                webServer.W((object)connection, XOV.JG(response));
                webServer.X(connection);
                // The wait ends after any answered request on "/", including a failed one. For
                // example, an access_denied redirect leaves authorizationCode empty, and
                // RequestToken then throws 809.
                if (!notFound)
                {
                    webServer.i(false);
                    ((XzB)webServer).c();
                }
            }
        }

        /// <summary>
        /// Virtual hooks that forward to the owner when there is one; a subclass can override them
        /// instead.
        /// </summary>
        public virtual void k(string path, string query, string[] headers, string[] body)
        {
            if (owner != null) owner.FireReturnURL(path, query, headers, body);
        }

        public virtual void j(string[] url, string[] command)
        {
            if (owner != null) owner.FireLaunchBrowser(url, command);
        }

        public override void sv(int code, string description)
        {
            if (owner != null) owner.FireConnected(code, description);
        }

        public override void sK(string eventName, int code, string description, string extra)
        {
            if (owner != null) owner.FireConnectionStatus(eventName, code, description);
        }

        public override void om(string location, bool[] accept)
        {
            if (owner != null) owner.FireRedirect(location, accept);
        }

        /// <summary>
        /// The base handler runs before the owner is notified.
        /// </summary>
        public override void sI(int code, string description)
        {
            base.sI(code, description);
            if (owner != null)
            {
                owner.FireDisconnected(code, description);
            }
        }

        public override void FireHeader(string field, string value)
        {
            if (owner != null) owner.FireHeader(field, value);
        }

        public override void J(string name, string value, string expires, string domain, string path, bool secure)
        {
            if (owner != null) owner.FireSetCookie(name, value, expires, domain, path, secure);
        }

        /// <summary>
        /// Only direction 1 transfer events are forwarded; the other direction is not reported to
        /// the owner.
        /// </summary>
        public override void FireStartTransfer(int direction)
        {
            if (direction == 1)
                if (owner != null) owner.FireStartTransfer(direction);
        }

        public override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (direction == 1)
                if (owner != null) owner.FireTransfer(direction, bytesTransferred, percentDone, text);
        }

        public override void FireEndTransfer(int direction)
        {
            if (direction == 1)
                if (owner != null) owner.FireEndTransfer(direction);
        }

        public override void FireError(int code, string description)
        {
            if (owner != null) owner.FireError(code, description);
        }

        public override void sg(string httpVersion, int statusCode, string description)
        {
            if (owner != null) owner.FireStatus(httpVersion, statusCode, description);
        }

        public override void FireLog(int logLevel, string message, string logType)
        {
            if (owner != null)
            {
                owner.FireLog(logLevel, message, logType);
            }
        }

        /// <summary>
        /// Collects the standard-error lines of a launched browser process for RunBrowserCommand.
        /// </summary>
        private sealed class OutputCollector
        {
            public System.Text.StringBuilder Output;

            public OutputCollector() { }

            /// <summary>
            /// Data is null at the end of the stream, and empty lines are skipped too, so only real
            /// error text makes the collected output non-empty.
            /// </summary>
            internal void OnDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    Output.Append(e.Data + System.Environment.NewLine);
                }
            }
        }
    }
}
