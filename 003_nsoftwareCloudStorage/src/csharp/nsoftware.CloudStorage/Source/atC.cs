/*
 * Runs an OAuth 2.0 client that turns configured client credentials, endpoint URLs, scope and
 * extra form variables into an access token, which hA returns as a "Bearer" authorization value.
 * hA picks a flow from clientProfile and grantType: browser authorization code with a local
 * redirect listener, implicit, password, client credentials, device code, signed JWT assertion or
 * admin consent, or a refresh when a refresh token is set. Every token request goes through
 * PostTokenRequest, which parses the JSON reply into the shared parameters list and copies
 * access_token, refresh_token, token_type and expires_in into fields. Bc answers requests that
 * reach the redirect listener and captures the code, token or consent result. IT wraps hA in a
 * lock with an in-memory token cache that can be mirrored to a file, while Xd reads and writes
 * named settings and the overridable hooks forward events to owner when one is set.
 */
using System.Text;
using System;

namespace cs220U {
	internal class atC : Gya{
		/// <summary>
		/// Request method selectors passed to Uo: GET for the discovery and token info calls, POST
		/// for token requests, HEAD from iO.
		/// </summary>
		private const int HttpGet = 1;
		private const int HttpPost = 2;
		private const int HttpHead = 4;
		/// <summary>
		/// Values of challengeMethod: none adds no PKCE parameters, plain sends the verifier itself
		/// as code_challenge, and S256 sends GFh.M of its SHA-256 hash together with
		/// code_challenge_method=S256.
		/// </summary>
		private const int ChallengeNone = 0;
		private const int ChallengePlain = 1;
		private const int ChallengeS256 = 2;
		/// <summary>
		/// Matches case 1 of the grant switch in hA; UsesGrant(GrantImplicit) makes ho ask for
		/// response_type=token and makes Bc take the URL fragment path.
		/// </summary>
		private const int GrantImplicit = 1;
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
		private Gxw responseJson;
		private Gxw jwtJson;
		private string jwtAssertion;
		private aGj owner = null;
		/// <summary>
		/// When true, each browser launch regenerates authorizationUrl with ho. The
		/// AuthorizationURL setter in Xd clears it only for a non-empty value, and the flows set it
		/// back to true after one use, so a supplied URL applies to a single launch.
		/// </summary>
		private bool rebuildAuthorizationUrl = true;
		private string passwordGrantUsername = "";
		/// <summary>
		/// Selects the flow in hA: 0 and 3 dispatch on grantType, 1 requires a supplied code, 2
		/// runs the device flow and 4 the JWT assertion flow. Profile 3 also blanks the browser
		/// command, so nothing is launched unless BO supplies one.
		/// </summary>
		private int clientProfile = 0;
		/// <summary>
		/// Shared list of atd entries. It holds request parameters that ho writes into the
		/// authorization URL (E() true) and response parameters created with false by
		/// PostTokenRequest and Bc. Both of those clear the whole list, which discards any request
		/// parameters set through OF.
		/// </summary>
		private aet parameters = new aet();
		private atu webServer = null;
		private atR worker = null;
		private bool reuseWebServer = true;
		private bool allowLaunchBrowser = true;
		private string webServerHost = "localhost";
		/// <summary>
		/// 0 is Bearer and 1 is MAC, as mapped by E and NP; hA throws 806 for any value other than
		/// 0.
		/// </summary>
		private int tokenType = 0;
		private string successResponse = "";
		private string failedResponse = "";
		/// <summary>
		/// Seconds between device-token polls, replaced by the interval field of the device-code
		/// response.
		/// </summary>
		private int pollingInterval = 5;
		/// <summary>
		/// Lifetime from expires_in. PollDeviceToken also counts it down by pollingInterval as its
		/// overall budget, so with 1000 and 5 it polls at most 200 times.
		/// </summary>
		private int expiresIn = 1000;
		/// <summary>
		/// Seconds to wait for the redirect, where 0 waits without limit. browserDeadline holds
		/// aps.C() plus this value scaled by pbf and is computed once, when the wait starts.
		/// </summary>
		private int browserResponseTimeout = 0;
		private long browserDeadline = 0;
		/// <summary>
		/// Set by Xz() and cleared at the start of hA; WaitSeconds, PollDeviceToken and both
		/// redirect wait loops stop when it is true.
		/// </summary>
		private bool interrupted = false;
		private int grantType = 0;
		private string state = "";
		private string responseType = "";
		private string tokenInfoUrl = "";
		private aet tokenInfoNames = new aet();
		private aet tokenInfoValues = new aet();
		private string jwtPayload = "";
		private int jwtCertStoreType = 0;
		private string jwtCertStore = "";
		private string jwtCertStorePassword = "";
		private string jwtCertSubject = "*";
		private string jwtSubject = "";
		private string jwtIssuer = "";
		private string jwtAudience = "";
		private string jwtAlgorithm = "";
		private int jwtValidityTime = 3600;
		private string jwtJsonKey = "";
		private int jwtServiceProvider = 0;
		/// <summary>
		/// Parallel lists: the name at each index pairs with the value at the same index. Every
		/// pair is appended to the token request bodies, and SetResource keeps the resource entry
		/// here.
		/// </summary>
		private GFN formVarNames = new GFN();
		private GFN formVarValues = new GFN();
		private string office365Capability = "";
		private string office365ApiVersion = "";
		private string office365Endpoint = "";
		private string adminConsentTenant = "";
		private bool adminConsentGranted = false;
		private string adminConsentError = "";
		private string adminConsentErrorDesc = "";
		private bool includeEmptyRedirectUri = true;
		private bool flag = false;
		private bool requireAccessToken = true;
		/// <summary>
		/// When 1, RequestToken passes clientId and clientSecret through wS(0), wp and wF instead
		/// of writing them into the body.
		/// </summary>
		private int authMethod = 0;
		private int challengeMethod = 0;
		private string codeVerifier = "";
		private string tokenCacheFile = "";
		private bool useHostedRedirect = false;
		/// <summary>
		/// Parallel cache: the key at index i owns the four values at i*4 to i*4+3, which are
		/// token, refresh token, obtain timestamp and lifetime. StoreCachedToken is the only code
		/// that adds entries, and it keeps that ratio.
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
		private bool includeClientCredsInBody = false;
		/// <summary>
		/// Creates the listener, the worker and two JSON parsers bound to this instance, sets the
		/// default headings and messages, and prebuilds both pages. The help, license and image
		/// fields are still empty at that point, so those pages carry no links or images.
		/// ResetState then fills the remaining defaults.
		/// </summary>
		public atC(Object component, Object context) : base(component, context) {
			if (component is aGj){
				owner = (aGj)component;
			}
			this.webServer = new atu(this, context);
			this.worker = new atR(this, context);
			this.responseJson = new Gxw(this, context);
			this.jwtJson = new Gxw(this, context);
			this.wl(1);
			this.successHeading = "Authorization Successful";
			this.successMessage = "Access to your account was successfully authorized. You may now close this window.";
			this.failureHeading = "Authorization Failed";
			this.failureMessage = "Access to your account could not be authorized. Please check your user and connection details and try again.";
			this.successResponse = this.BuildResponsePage(this.successHeading, this.successMessage);
			this.failedResponse = this.BuildResponsePage(this.failureHeading, this.failureMessage);
			this.ResetState();
		}
		public String N() {
			return accessToken;
		}
		/// <summary>
		/// Setters of this shape assign only when the value differs and have no other side effect.
		/// </summary>
		public void f(String value){
			if (value != accessToken){
				accessToken = value;
			}
		}
		public int l() {
			return this.Nh();
		}
		public String Y() {
			return authorizationCode;
		}
		public void I(String value){
			if (value != authorizationCode){
				authorizationCode = value;
			}
		}
		public String v() {
			return authorizationScope;
		}
		public void b(String value){
			if (value != authorizationScope){
				authorizationScope = value;
			}
		}
		public String o() {
			return this.clientId;
		}
		public void r(String value){
			this.clientId= value;
		}
		public int C() {
			return this.clientProfile;
		}
		public void D(int value){
			this.clientProfile= value;
		}
		public String D() {
			return clientSecret;
		}
		public void C(String value){
			if (value != clientSecret){
				clientSecret = value;
			}
		}
		public virtual int I() {
			return grantType;
		}
		/// <summary>
		/// Out-of-range values fall back to 0, the authorization code grant handled by the default
		/// branch of hA; for example M(7) stores 0. The check sits inside the inequality test, so
		/// passing the current value does nothing.
		/// </summary>
		public virtual void M(int value){
			if (value != grantType){
				grantType = value;
				if ((grantType < 0) || (grantType > 4)) grantType = 0;
			}
		}
		public aet f() {
			return parameters;
		}
		public String G() {
			return refreshToken;
		}
		public void u(String value){
			if (value != refreshToken){
				refreshToken = value;
			}
		}
		public String Z() {
			return returnUrl;
		}
		public void Q(String value){
			if (value != returnUrl){
				returnUrl = value;
			}
		}
		public String NU() {
			return serverAuthUrl;
		}
		public void p(String value){
			if (value != serverAuthUrl){
				serverAuthUrl = value;
			}
		}
		public String NN() {
			return serverTokenUrl;
		}
		public void v(String value){
			if (value != serverTokenUrl){
				serverTokenUrl = value;
			}
		}
		/// <summary>
		/// Matching ignores case, so 'Bearer' and 'BEARER' both give 0. Any other text leaves
		/// tokenType unchanged, and a null value throws from ToLower.
		/// </summary>
		public void E(String value) {
			value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (value.Equals("bearer")){
				tokenType = 0;
			}
			else if (value.Equals("mac")){
				tokenType = 1;
			}
		}
		public String NP() {
			switch(tokenType){
				case 0:
					return "Bearer";
				case 1:
					return "MAC";
			}
			return "Unknown";
		}
		public int Nh() {
			return expiresIn;
		}
		/// <summary>
		/// Null or empty input keeps the previous lifetime, so a reply without expires_in leaves
		/// the last known value in place.
		/// </summary>
		private void SetExpiresIn(String value){
			if(!IsEmpty(value)){
				expiresIn = base.p(value);
			}
		}
		public String Nl() {
			return this.jwtJsonKey;
		}
		/// <summary>
		/// Accepts either JSON text or a path to a file that holds it: when apL over the value
		/// reports a() true, the file content is read and decoded first. A private_key member
		/// replaces the certificate store settings with type 7, an empty password and subject "*",
		/// and client_email becomes jwtIssuer. Members that are absent leave earlier values alone.
		/// Any failure is swallowed, and jwtJsonKey keeps the raw value either way.
		/// </summary>
		public void Z(String value) {
			this.jwtJsonKey = value;
			string json = value;
			aex reader = null;
			try {
				try {
					apL file = new apL(json);
					if (file.a()){
						reader= new aex(file);
						byte[] data = new byte[reader.iq()];
						reader.cA(data, 0, data.Length);
						json = GFh.Cd(data);
					}
					Gxw parser = new Gxw(null,new object());
					parser.v(true);
					parser.C(true);
					parser.Nv(json);
					string privateKey = ReadJsonValue(parser,"/json/private_key");
					if (privateKey.Length > 0){
						jwtCertStore = privateKey;
						jwtCertStoreType = 7;
						jwtCertStorePassword = "";
						jwtCertSubject = "*";
					}
					string clientEmail = ReadJsonValue(parser,"/json/client_email");
					if (clientEmail.Length > 0){
						jwtIssuer = clientEmail;
					}
				}
				catch(Exception){}
			} finally{
				// The reader is closed whether or not parsing succeeded; errors while closing are
				// ignored.
				if(reader!= null){
					try{
						reader.@is();
					}
					catch(Exception){}
					reader= null;
				}
			}
		}
		public bool Ns() {
			return webServer.Pq();
		}
		public void fk(bool value){
			this.webServer.TM(value);
		}
		public int NY() {
			return webServer.iX();
		}
		public void ff(int value){
			this.webServer.iO(value);
		}
		public Gud Nv() {
			return webServer.Pd();
		}
		public void fI(Gud value){
			webServer.Tg(value);
		}
		public void fw(string value){
			if (value != state){
				state = value;
			}
		}
		public virtual string Ne() {
			return responseType;
		}
		public virtual void fJ(String value){
			if (value != responseType){
				responseType = value;
			}
		}
		public bool NA() {
			return requireAccessToken;
		}
		public String No() {
			return successResponse;
		}
		public void fn(string value){
			if (value != successResponse){
				successResponse = value;
			}
		}
		public String NC() {
			return failedResponse;
		}
		public void fT(string value){
			if (value != failedResponse){
				failedResponse = value;
			}
		}
		public string Nk() {
			return this.fh(this.productImage);
		}
		public string Nm() {
			return this.fh(this.companyImage);
		}
		/// <summary>
		/// True for both plain and S256; fb(true) selects S256 and fb(false) turns PKCE off.
		/// </summary>
		public bool ND() {
			return (challengeMethod!= ChallengeNone);
		}
		public void fb(bool value){
			challengeMethod= value ? ChallengeS256 : ChallengeNone;
		}
		protected internal int NX() {
			return browserResponseTimeout;
		}
		protected internal void fr(int value){
			browserResponseTimeout = value;
		}
		protected internal bool NB() {
			return includeEmptyRedirectUri;
		}
		protected internal void fL(bool value){
			includeEmptyRedirectUri = value;
		}
		protected internal String Nw() {
			return jwtPayload;
		}
		protected internal string Nq() {
			return jwtJson.Jv();
		}
		protected internal string NR() {
			return jwtJson.JH();
		}
		protected internal void fD(String value){
			jwtJson.Ns(value);
		}
		protected internal int NI() {
			return jwtJson.JM();
		}
		protected internal string fC(int index) {
			return ((Gxs)jwtJson.Jy()[index]).W();
		}
		protected internal string fM(int index) {
			return ((Gxs)jwtJson.Jy()[index]).p();
		}
		protected internal string NT() {
			return jwtJson.JS();
		}
		protected internal String NJ() {
			return jwtJson.Jr();
		}
		protected internal string Nf() {
			return jwtJson.Jk();
		}
		protected internal String NG() {
			return passwordGrantUsername;
		}
		protected internal void fg(string value){
			if (value != passwordGrantUsername){
				passwordGrantUsername = value;
			}
		}
		protected internal int NZ() {
			return challengeMethod;
		}
		protected internal void fO(int value){
			challengeMethod= value;
		}
		protected internal bool PN() {
			return reuseWebServer;
		}
		protected internal void fA(bool value){
			if (value != reuseWebServer){
				reuseWebServer = value;
			}
		}
		protected internal String Pl() {
			return webServerHost;
		}
		protected internal void fu(string value){
			if (value != webServerHost){
				webServerHost = value;
			}
		}
		protected internal bool PY() {
			return webServer.D();
		}
		/// <summary>
		/// Renders an image setting as HTML. An http or https URL becomes an img tag pointing at
		/// it, while a local file is read in 65536-byte chunks. A file name ending in ".svg" is
		/// inlined as decoded text; the check is case-sensitive, so ".SVG" takes the other branch.
		/// Anything else becomes a base64 data URI tagged image/png. A path for which apL does not
		/// report a() returns null, a read failure throws 305, and a null argument throws from
		/// StartsWith.
		/// </summary>
		public string fh(String image) {
			if ((image.StartsWith("http://", StringComparison.Ordinal)) || image.StartsWith("https://", StringComparison.Ordinal)){
				return "<img src=\"" + image + "\" />";
			}
			else{
				apL file = new apL(image);
				if (file.a()){
					GFd content = new GFd();
					byte[] chunk = new byte[65536];
					int read = 0;
					aex reader = null;
					try {
						try {
							reader= new aex(file);
							while ((read = reader.iP(chunk)) > 0) {
								content.W(chunk, 0, read);
							}
							reader.@is();
						}
						catch (Exception){
							throw new GFF(305, "Could not read file (" + file.S() + ").");
						}
					} finally {
						if (reader != null) {
							try {
								reader.@is();
							}
							catch (Exception) {
							}
						}
					}
					if (image.EndsWith(".svg", StringComparison.Ordinal)) {
						return GFh.Cd(content.S());
					}
					else {
						string encoded = GFh.W(content.S());
						return "<img src=\"data:image/png;base64," + encoded + "\" />";
					}
				}
				else return null;
			}
		}
		/// <summary>
		/// Returns the value of the first parameter, request or response, whose name GFh.Ne
		/// matches, or "" when none does; IJ forwards here.
		/// </summary>
		public string fQ(String name) {
			for (int index= 0; index < this.parameters.Count; index++) {
				atd param = (atd)this.parameters[index];
				if (GFh.Ne(param.M(), name)) {
					return param.K();
				}
			}
			return "";
		}
		/// <summary>
		/// Restores per-session defaults, including the JWT, form variable, PKCE and token-cache
		/// fields. It leaves clientId, clientSecret, both server URLs, clientProfile,
		/// webServerHost, expiresIn, pollingInterval, authMethod and the response pages untouched,
		/// so that configuration survives iO. Because tokenCacheFile and the cache lists are
		/// cleared, a later LoadCachedToken finds nothing until a file name is set again.
		/// </summary>
		private void ResetState() {
			accessToken= "";
			authorizationCode= "";
			authorizationScope= "";
			authorizationUrl= "";
			rebuildAuthorizationUrl= true;
			parameters.Clear();
			refreshToken= "";
			returnUrl= "";
			interrupted= false;
			browserResponseTimeout= 0;
			browserDeadline= 0;
			tokenInfoNames.Clear();
			tokenInfoValues.Clear();
			tokenInfoUrl= "https://www.googleapis.com/oauth2/v1/tokeninfo";
			deviceGrantType= "http://oauth.net/grant_type/device/1.0";
			createNoWindow= true;
			jwtCertStore= "";
			jwtCertStoreType= 0;
			jwtCertStorePassword= "";
			jwtCertSubject= "*";
			jwtSubject= "";
			jwtIssuer= "";
			jwtAudience= "";
			jwtValidityTime= 3600;
			jwtAlgorithm= "RS256";
			jwtPayload= "";
			jwtAssertion= "";
			jwtServiceProvider= 0;
			this.formVarNames.K();
			this.formVarValues.K();
			office365Capability= "";
			office365ApiVersion= "";
			office365Endpoint= "";
			grantType= 0;
			state= "";
			responseType= "";
			flag= false;
			requireAccessToken= true;
			encodeBearerToken= true;
			allowLaunchBrowser= true;
			challengeMethod= 0;
			codeVerifier= "";
			tokenCacheFile= "";
			this.cacheKeys.Clear();
			this.cacheValues.Clear();
		}
		/// <summary>
		/// True only when grantType equals grant and the profile is 0 or 3, the two profiles for
		/// which hA dispatches on grantType.
		/// </summary>
		private bool UsesGrant(int grant) {
			return ((grant== grantType) && ((this.clientProfile== 0) || (this.clientProfile== 3)));
		}
		private static bool IsEmpty(String value) {
			return ((value== null) || (!(value.Length> 0)));
		}
		/// <summary>
		/// Returns false when either side is null or empty, so two empty strings do not count as
		/// equal. PollDeviceToken relies on this to leave its loop once the error field is empty.
		/// </summary>
		private static bool EqualsIgnoreCase(String first, String second) {
			if (((IsEmpty(first))|| (IsEmpty(second)))){
				return false;
			}
			else return (first.ToLower(System.Globalization.CultureInfo.InvariantCulture)).Equals(second.ToLower(System.Globalization.CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Looks only at response parameters. FindParam lowercases the search name but compares
		/// stored names exactly, so a reply key such as "Access_Token" would not be found under
		/// "access_token".
		/// </summary>
		private string GetResponseParam(String name) {
			int index= FindParam(name,false);
			if (index< 0){
				return "";
			} else {
				atd param = (atd)(this.parameters[index]);
				return param.K();
			}
		}
		/// <summary>
		/// Returns the index of the first entry whose E() flag equals isRequestParam and whose name
		/// equals the lowercased name, or -1 if there is none; a null name throws from ToLower.
		/// </summary>
		private int FindParam(String name, bool isRequestParam) {
			name= name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			for (int index = 0; index < this.parameters.Count; index++) {
				atd param= (atd)(this.parameters[index]);
				if ((((param.E() == isRequestParam))&& ((param.M().Equals(name))))) {
					return index;
				}
			}
			return -1;
		}
		/// <summary>
		/// Adds a default request parameter only when no request parameter of that name exists and
		/// the value is non-empty. Values set earlier through OF therefore win, and an empty
		/// redirect URI, scope or state is left out of the URL.
		/// </summary>
		private void AddRequestParam(String name, String value) {
			if ((FindParam(name,true)< 0)&&(!IsEmpty(value))){
				this.parameters.Add(new atd(name, value));
			}
		}
		/// <summary>
		/// A Unix platform with both /Applications and /System present is treated as macOS and uses
		/// open. Other Unix systems use xdg-open, and every other platform goes through cmd.exe /C
		/// start.
		/// </summary>
		private static string GetBrowserCommand(){
			string os= "win";
			if (System.Environment.OSVersion.Platform == System.PlatformID.Unix){
				if (System.IO.Directory.Exists("/Applications") && System.IO.Directory.Exists("/System")) os = "mac"; else os = "linux";
			}
			if (os.IndexOf("win", StringComparison.Ordinal)>= 0){
				return "cmd.exe /C start";
			}
			else if (os.IndexOf("mac", StringComparison.Ordinal)>= 0){
				return "open";
			}
			return "xdg-open";
		}
		/// <summary>
		/// Splits command plus URL at the first space into FileName and Arguments. "cmd.exe /C
		/// start" with url U gives FileName "cmd.exe" and Arguments " /C start U", while "open"
		/// gives "open" and " U". On Windows each '&amp;' first becomes '^&amp;' so that cmd does
		/// not split the URL into several commands. With waitForExit, stderr is collected and any
		/// output makes the method throw. IOException is wrapped in GFF, and other exceptions pass
		/// through.
		/// </summary>
		private static void RunCommand(String command, String url, bool waitForExit, bool noWindow) {
			string os= "win";
			if (System.Environment.OSVersion.Platform == System.PlatformID.Unix){
				if (System.IO.Directory.Exists("/Applications") && System.IO.Directory.Exists("/System")) os = "mac"; else os = "linux";
			}
			try {
				if (os.IndexOf("win", StringComparison.Ordinal)>= 0){
					url = url.Replace("&","^&");
				}
				command +=" "+ url;
				// The arguments are cut out before command is shortened; swapping these two lines
				// would search a string with no space and make Substring throw.
				url = command.Substring(command.IndexOf(' '));
				command = command.Substring(0, (command.IndexOf(' ')-0));
				if (waitForExit) {
					System.Diagnostics.Process p = new System.Diagnostics.Process();
					StringBuilder errorOut = new StringBuilder();
					p.ErrorDataReceived += (object sender,System.Diagnostics.DataReceivedEventArgs args) => {
						if (!String.IsNullOrEmpty(args.Data)){ 
							errorOut.Append(args.Data + Environment.NewLine);
						}
					};
					p.StartInfo.WorkingDirectory = System.Environment.SystemDirectory;
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.FileName = command;
					p.StartInfo.CreateNoWindow = noWindow;
					p.StartInfo.RedirectStandardError = true;
					p.StartInfo.Arguments = url;
					p.Start();
					p.BeginErrorReadLine();
					p.WaitForExit();
					p.Close();
					if (errorOut.ToString() != "") {
						throw new Exception(errorOut.ToString());
					}
				} else {
					System.Diagnostics.Process.Start(command, url);
				}
			}
			catch (System.IO.IOException ex) {
				throw new GFF(ex);
			}
		}
		/// <summary>
		/// Each token of text, split on separator by Gzx, is passed to target.t; target is not
		/// reset here.
		/// </summary>
		private void SplitInto(String text, String separator, GFN target) {
			Gzx tokenizer = new Gzx(text, separator, false);
			while (tokenizer.a()) {
				target.t(tokenizer.v());
			}
		}
		/// <summary>
		/// Calls base.ic repeatedly until the deadline built from seconds has passed or interrupted
		/// is set.
		/// </summary>
		private void WaitSeconds(int seconds){
			Guu deadline= new Guu().f(seconds);
			while (!interrupted && (deadline.E(Guu.M()))>0){
				base.ic();
			}
		}
		/// <summary>
		/// Posts client_id, plus scope if set, to serverAuthUrl. It then keeps device_code in
		/// authorizationCode for PollDeviceToken and copies expires_in and interval into the
		/// polling budget and pace. ho calls it for profile 2, so each call of ho for that profile
		/// starts a new device authorization.
		/// </summary>
		private void RequestDeviceCode(){
			if (IsEmpty(clientId)){
				throw new GFF(803, "The ClientId property must be set before calling this method.");
			}
			if (IsEmpty(serverAuthUrl)){
				throw new GFF(802, "The ServerAuthURL property must be set before calling this method.");
			}
			GFk body = new GFk();
			body.M("client_id=");
			body.wA(clientId);
			if (!IsEmpty(authorizationScope)){
				body.M("&scope=");
				body.wA(authorizationScope);
			}
			PostTokenRequest(serverAuthUrl, body.M(), true);
			authorizationCode = GetResponseParam("device_code");
			SetExpiresIn(GetResponseParam("expires_in"));
			String interval = GetResponseParam("interval");
			if (!IsEmpty(interval)){
				pollingInterval = base.p(interval);
			}
		}
		/// <summary>
		/// Each round waits pollingInterval, subtracts it from expiresIn and posts the device code
		/// with checkError false, so a failed request that still returns JSON does not throw and
		/// the error field can be read. The loop ends when a token arrives, when the error is
		/// anything other than authorization_pending (an empty error included), when the budget
		/// reaches zero, or when interrupted is set. Any error left at that point throws 811,
		/// including a pending one after the budget runs out.
		/// </summary>
		private void PollDeviceToken(){
			if (IsEmpty(clientId)){
				throw new GFF(803, "The ClientId property must be set before calling this method.");
			}
			if (IsEmpty(serverTokenUrl)){
				throw new GFF(810, "The ServerTokenURL property must be set before calling this method.");
			}
			if (IsEmpty(authorizationCode)){
				throw new GFF(809, "No AuthorizationCode specified. Call GetAuthorizationURL first to populate AuthorizationCode automatically.");
			}
			GFk body = new GFk();
			body.M("code=");
			body.wA(authorizationCode);
			body.M("&client_id=");
			body.wA(clientId);
			if (! (IsEmpty(clientSecret))){
				body.M("&client_secret=");
				body.wA(clientSecret);
			}
			body.M("&grant_type=");
			body.M(deviceGrantType);
			// Starting from the pending value makes the first round run whenever the other loop
			// conditions hold.
			string error = "authorization_pending";
			while (  !interrupted && expiresIn > 0 && IsEmpty(accessToken) && EqualsIgnoreCase (error, "authorization_pending")) {
				this.WaitSeconds(pollingInterval);
				expiresIn -= pollingInterval;
				PostTokenRequest(serverTokenUrl, body.M(), false);
				error = GetResponseParam("error");
			}
			if (!IsEmpty(error)) {
				throw new GFF(811, "Error: " + error);
			}
		}
		/// <summary>
		/// Builds the token request body in one of three shapes. Profile 4 sends the prepared
		/// jwtAssertion and skips the client id and code checks: it goes as a client assertion with
		/// grant_type=client_credentials when jwtServiceProvider is 1, or as a jwt-bearer grant
		/// when it is 0. Other profiles send refresh_token or code, add redirect_uri when returnUrl
		/// is non-empty or includeEmptyRedirectUri is true, and follow with client authentication
		/// and the grant type. Form variables come last in every case.
		/// </summary>
		private void RequestToken(bool refresh){
			if(!(this.clientProfile== 4)){
				if (IsEmpty(this.clientId)){
					throw new GFF(803, "The ClientId property must be set before calling this method.");
				}
				if(!(refresh)&&IsEmpty(authorizationCode)){
					throw new GFF(809, "No AuthorizationCode specified.");
				}
			}
			if (IsEmpty(serverTokenUrl)){
				throw new GFF(810, "The ServerTokenURL property must be set before calling this method.");
			}
			GFk body= new GFk();
			if(this.clientProfile== 4){
				if(jwtServiceProvider== 1){
					body.M("scope=");
					body.wA(authorizationScope);
					body.M("&client_id=");
					body.wA(clientId);
					body.M("&client_assertion_type=");
					body.wA("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
					body.M("&client_assertion=");
					body.wA(jwtAssertion);
					body.M("&grant_type=client_credentials");
				}
				else if(jwtServiceProvider== 0){
					body.M("grant_type=");
					body.wA("urn:ietf:params:oauth:grant-type:jwt-bearer");
					body.M("&assertion=");
					body.wA(jwtAssertion);
				}
			}
			else{
				if(refresh){
					body.M("refresh_token=");
					body.wA(refreshToken);
				} else {
					body.M("code=");
					body.wA(authorizationCode);
					// With the default includeEmptyRedirectUri of true, an empty returnUrl still
					// sends redirect_uri with no value.
					if ((Z().Length > 0)||includeEmptyRedirectUri){
						body.M("&redirect_uri=");
						body.wA(Z());
					}
				}
				if(authMethod== 1){
					wS(0);
					this.wp(clientId);
					this.wF(clientSecret);
				}
				else{
					body.M("&client_id=");
					body.wA(clientId);
					if(!IsEmpty(clientSecret)){
						body.M("&client_secret=");
						body.wA(clientSecret);
					}
					else{
						if(jwtServiceProvider== 1 && !GFh.Cz(jwtCertStore)){
							string assertion= "";
							try{
								assertion= CreateJwt();
							}catch(Exception){}
							if(assertion.Length > 0){
								jwtAssertion = assertion;
								body.M("&client_assertion_type=");
								body.wA("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
								body.M("&client_assertion=");
								body.wA(assertion);
							}
						}
					}
				}
				// With grant 0 and PKCE on, the verifier from the last CreateCodeChallenge is
				// sent, refresh requests included. It matches the challenge only if ho built the
				// URL in this session.
				if(grantType== 0&& challengeMethod!= ChallengeNone){
					body.M("&code_verifier=");
					body.wA(codeVerifier);
				}
				body.M("&grant_type=" + (refresh ? "refresh_token" : "authorization_code"));
			}
			// When an Office 365 capability and API version are set but no resource is, the first
			// exchange targets the discovery resource; DiscoverOffice365Service later swaps in the
			// resource of the matching service.
			if(!IsEmpty(office365Capability)&&!IsEmpty(office365ApiVersion)&&IsEmpty(GetResource())){
				SetResource("https://api.office.com/discovery/");
			}
			for (int index = 0; index < formVarNames.M(); index++) {
				body.M("&");
				body.M(formVarNames.E(index));
				body.M("=");
				body.wA(formVarValues.E(index));
			}
			PostTokenRequest(serverTokenUrl, body.M(), true);
			// Discovery runs only after a successful code exchange. Its own follow-up call is a
			// refresh, so this branch does not recurse.
			if (!refresh && (!IsEmpty(accessToken))&&(!IsEmpty(office365Capability))&&(!IsEmpty(office365ApiVersion))){
				DiscoverOffice365Service ();
			}
		}
		/// <summary>
		/// Calls the discovery endpoint with the new access token as a Bearer value. It picks the
		/// first listed service whose capability and serviceApiVersion match the settings, stores
		/// that service's endpoint and uses its resource id for a refresh. The value read through
		/// wh is restored with wq in finally, so the temporary Bearer value is not left behind. A
		/// request failure is rethrown at once only when the body is empty, otherwise after the
		/// body is parsed, and a missing match throws 812.
		/// </summary>
		private void DiscoverOffice365Service () {
			GFF failure= null;
			string savedAuthorization=this.wh();
			String resourceId=null;
			try{
				this.wU();
				this.wq("Bearer "+GFh.o(3, accessToken));
				this.Ut("https://api.office.com/discovery/v2.0/me/services");
				Uo(HttpGet);
			}catch(GFF ex){
				failure=ex;
			}finally{
				this.wq(savedAuthorization);
			}
			string response=pae.iV(Jg ());
			if (failure != null && IsEmpty(response))
				throw failure;
			response = response.Trim();
			if (response.StartsWith("{", StringComparison.Ordinal)) {
				this.responseJson.S();
				this.responseJson.v(true);
				this.responseJson.C(true);
				this.responseJson.Nv(response);
				string valuePath = "/json/value";
				if (this.responseJson.Nl(valuePath)) {
					this.responseJson.Ns(valuePath);
					int count=this.responseJson.JM();
					// Array items are addressed from 1, as in "/json/value/[1]", up to the child
					// count of the value node, and the first matching item ends the search.
					for (int index = 1; index <= count; index++) {
						string itemPath=valuePath + "/[" + index + "]";
						this.responseJson.Ns(itemPath);
						string capability= this.ReadServiceField("capability");
						string apiVersion= this.ReadServiceField("serviceApiVersion");
						if (GFh.Ne(capability, office365Capability) && GFh.Ne(apiVersion, office365ApiVersion)) {
							office365Endpoint = this.ReadServiceField("serviceEndpointUri");
							resourceId = this.ReadServiceField("serviceResourceId");
							break;
						}
					}
				}
			}
			else{
				throw new GFF(811, "Unexpected response: " + response);
			}
			if (failure != null)
				throw failure;		
			if (!IsEmpty(resourceId)){
				SetResource(resourceId);
				this.RequestToken(true);
			}
			else{
				throw new GFF(812, "An Office 365 service matching the specified capability and API version could not be found.");
			}
		}
		/// <summary>
		/// Reads a child of the current item, then steps back with ".." so the next read is again
		/// relative to the same item; a missing child gives "".
		/// </summary>
		private string ReadServiceField(string name){
			string value= "";
			if(this.responseJson.Nl(name)){
				responseJson.Ns(name);
				value = responseJson.Jv();
				responseJson.Ns("..");
			}
			return value;
		}
		/// <summary>
		/// Posts body as a form to url and parses the reply even when Uo raised GFF, since error
		/// replies can carry JSON details; the saved failure is rethrown at once only when no body
		/// came back. A body that does not start with '{' after trimming throws 811. Each top-level
		/// member becomes a response parameter, and access_token, refresh_token, token_type and
		/// expires_in, matched without regard to case, are copied into fields.
		/// </summary>
		private void PostTokenRequest(String url, String body, bool checkError) {
			GFF failure= null;
			try {
				this.UC(GFh.Ci(body));
				this.Ux("application/x-www-form-urlencoded");
				this.Ut(url);
				Uo(HttpPost);
			} catch (GFF ex) {
				failure = ex;
			}
			string response= pae.iV(Jg ());
			if (failure != null && IsEmpty(response))
				throw failure;
			// The list is cleared before parsing, so request parameters from ho and OF are gone
			// after every token request.
			this.parameters.Clear();
			response= response.Trim();
			if (response.StartsWith("{",StringComparison.Ordinal)) {
				responseJson.S();
				responseJson.v(true);
				responseJson.C(true);
				responseJson.Nv(response);
				responseJson.Ns("/");
				Gxs node= this.responseJson.pnh.j();
				while (node != null) {
					parameters.Add(new atd(node.W(), node.p(), false));
					node = node.t();
				}
			}
			else{
				throw new GFF(811, "Unexpected response: " + response);
			}
			for (int index=0;index<parameters.Count;index++){
				atd param= (atd)parameters[index];
				if (!param.E()) {
					string name= param.M().ToLower(System.Globalization.CultureInfo.InvariantCulture);
					if (name.Equals("access_token")) {
						f(param.K());
						string[] parts= GFh.Nh(accessToken, ".");
						// An access token that splits into three dot-separated parts whose middle
						// passes GFh.CN is treated as a JWT, and its payload is decoded into
						// jwtPayload and jwtJson for the JWTX settings. Padding brings the length
						// to a multiple of four: a 22-character middle gets "==" and a
						// 23-character one gets "=". A decode failure skips the parse and moves on
						// to the next parameter.
						if (parts.Length == 3 && GFh.CN(GFh.CM(parts[1]))) {
							if (parts[1].Length % 4 == 2) {
								parts[1] += "==";
							} else if (parts[1].Length % 4 == 3) {
								parts[1] += "=";
							}
							try {
								jwtPayload = GFh.CO(GFh.b(parts[1]));
							} catch (System.Exception) {
								continue;
							}
							this.jwtJson.S();
							this.jwtJson.v(true);
							this.jwtJson.C(true);
							this.jwtJson.Nv(jwtPayload);
						}
					} else if (name.Equals("refresh_token")) {
						u(param.K());
					} else if (name.Equals("token_type")) {
						E(param.K());
					} else if (name.Equals("expires_in")) {
						SetExpiresIn(param.K());
					}
				}
			}
			// With checkError true, the saved transport failure takes precedence over the error
			// field. For grant type 4, error_description is appended when present.
			if (checkError){
				if (failure != null)
					throw failure;
				string error=GetResponseParam("error");
				if (!IsEmpty(error)){
					if (grantType== 4) {
						string description= GetResponseParam("error_description");
						throw new GFF(811, "Error: " + error + (description.Length > 0 ? ", description: " + description : ""));
					}else{
						throw new GFF(811, "Error: " + error);
					}
				}
			}
		}
		private void AuthorizeWithBrowser(bool codeOptional, bool forceWebServer){
			if(!this.hk()){
				throw new GFF(816, "AllowLaunchBrowser is false, launch browser failed.");
			}
			if(IsEmpty(returnUrl)|forceWebServer){
				if (!PY()) hX();
				if(IsEmpty(returnUrl)){
					returnUrl = (Ns() ? "https" : "http") + "://" + webServerHost + ":" + webServer.iX().ToString();
				}
			}
			if(rebuildAuthorizationUrl){
				authorizationUrl= ho();
			}
			// The flag goes back to true after each use, so a URL set through the AuthorizationURL
			// setting serves one launch only.
			rebuildAuthorizationUrl= true;
			string[] command= new string[]{GetBrowserCommand()};
			if(this.clientProfile== 3) command[0] = "";
			string[] url= new string[]{authorizationUrl};
			BO(url, command);
			authorizationUrl= url[0];
			if (!IsEmpty(command[0])) {
				Jn("Launching a browser with the authorization URL: " + authorizationUrl);
				RunCommand(command[0], authorizationUrl, true, createNoWindow);
			}
			// The wait runs only when PY() is true: Ai(true) is set, and ic and webServer.ic are
			// pumped until webServer.N() turns false or interrupted is set. Otherwise no redirect
			// can be received here, and 809 is thrown unless codeOptional is set.
			if (PY()){
				webServer.Ai(true);
				// The deadline is fixed once before the loop. A timeout of 0 never sets one, so
				// only webServer.N() or interrupted ends the wait; past the deadline the listener
				// is stopped and 201 is thrown.
				if(browserResponseTimeout>0) browserDeadline= aps.C() + browserResponseTimeout * pbf;
				while (webServer.N() && !interrupted){
					ic();
					webServer.ic();
					if (interrupted){
						webServer.Ai(false);
					}
					if((browserResponseTimeout>0)&&(aps.C()> browserDeadline)){
						webServer.Ai(false);
						hB();
						throw new GFF(201, "Timeout.");
					}
				}
				// With reuseWebServer false the listener is stopped after each completed wait; the
				// timeout path stops it in either case.
				if (!reuseWebServer) hB();
			}
			else if (!codeOptional) {
				throw new GFF(809, "The AuthorizationCode property must be set before calling this method.");
			}
		}
		/// <summary>
		/// Does nothing when a token is already present. Otherwise it launches the browser only
		/// when no code was supplied, then exchanges the code.
		/// </summary>
		private void GetTokenWithAuthorizationCode(){
			if (IsEmpty(accessToken)) {
				if(IsEmpty(authorizationCode)){
					AuthorizeWithBrowser(false, false);
				}
				RequestToken(false);
			}
		}
		/// <summary>
		/// Profile 1 never launches a browser. Without a code it prepares authorizationUrl, which
		/// can be read through the AuthorizationURL setting, and throws 809 so the caller can send
		/// the user there and set the code before calling again.
		/// </summary>
		private void GetTokenWebServer(){
			if (IsEmpty(accessToken)) {
				if(IsEmpty(authorizationCode)){
					if(rebuildAuthorizationUrl){
						authorizationUrl = ho();
					}
					rebuildAuthorizationUrl= true;
					throw new GFF(809, "The AuthorizationCode property must be set before calling this method.");
				}
				RequestToken(false);
			}
		}
		private void GetTokenWithJwt(){
			if (IsEmpty(accessToken)) {
				jwtAssertion = CreateJwt();
				RequestToken(false);
			}
		}
		/// <summary>
		/// Builds header.payload.signature. The header has typ, alg and, for provider 1, an x5t
		/// value taken from the certificate through GFh.Cl and GFh.M. The payload has iss, scope,
		/// aud, iat, exp and sub, and AppendJsonField drops empty strings. For provider 1 a blank
		/// issuer or subject falls back to clientId. exp is iat plus jwtValidityTime, so iat
		/// 1700000000 with the default 3600 gives 1700003600.
		/// </summary>
		private string CreateJwt(){
			string issuer= jwtIssuer;
			string subject= jwtSubject;
			if(jwtServiceProvider== 1){
				if(GFh.Cz(issuer)){ issuer = clientId; }
				if(GFh.Cz(subject)) { subject = clientId; }
			}
			string jwt="";
			aeR json=new aeR();
			BeginJson(json);
			AppendJsonField("typ", "JWT", json);
			AppendJsonField("alg", jwtAlgorithm, json);
			if(jwtServiceProvider== 1){
				Gud certificate= new Gud(jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject);
				AppendJsonField("x5t", GFh.M(GFh.Cl(certificate.va())), json);
			}
			EndJson(json);
			jwt=GFh.o(14, json.Y());
			// The Guu value is divided by 1000 before it is used as iat.
			long issuedAt= Guu.M().Y()/1000;
			json= new aeR();
			BeginJson(json);
			AppendJsonField("iss", issuer, json);
			AppendJsonField("scope", authorizationScope, json);
			AppendJsonField("aud", jwtAudience, json);
			AppendJsonField("iat", issuedAt, json);
			AppendJsonField("exp", issuedAt + jwtValidityTime, json);
			AppendJsonField("sub", subject, json);
			EndJson(json);
			jwt +=("." + GFh.o(14, json.Y()));
			// The header and payload are signed through SignJwt only in the branch where
			// GFh.Ne(jwtAlgorithm, "RS256") holds; every other case throws 814.
			if(!IsEmpty(jwtAlgorithm) && GFh.Ne(jwtAlgorithm, "RS256")){
				jwt +=(".");
				jwt +=(GFh.Cd(GFh.D(14, SignJwt(jwt, jwtCertStoreType, jwtCertStore, jwtCertStorePassword, jwtCertSubject))));
			}
			else{
				throw new GFF(814, "Invalid JWT signature algorithm.");
			}
			return jwt;
		}
		/// <summary>
		/// Works like AuthorizeWithBrowser with three differences: returnUrl is defaulted only when
		/// empty, RunCommand does not wait for the launcher, and no 809 is thrown when there is no
		/// listener. The token arrives through Bc, which reads it from the fragment the helper page
		/// forwards and sets accessToken directly.
		/// </summary>
		private void GetTokenImplicit(){
			if (IsEmpty(accessToken)) {
				if(!this.hk()){
					throw new GFF(816, "AllowLaunchBrowser is false, launch browser failed.");
				}
				if(IsEmpty(returnUrl)){
					if (!PY()) hX();
					returnUrl = (Ns() ? "https" : "http") + "://" + webServerHost + ":" + webServer.iX().ToString();
				}
				if(rebuildAuthorizationUrl){
					authorizationUrl = ho();
				}
				rebuildAuthorizationUrl = true;
				string[] command = new string[]{GetBrowserCommand()};
				if(this.clientProfile == 3) command[0] = "";
				string[] url = new string[]{authorizationUrl};
				BO(url, command);
				authorizationUrl = url[0];
				if (!IsEmpty(command[0])) {
					Jn("Launching a browser with the authorization URL: " + authorizationUrl);
					RunCommand(command[0], authorizationUrl, false, createNoWindow);
				}
				if (PY()){
					webServer.Ai(true);
					if(browserResponseTimeout>0) browserDeadline = aps.C() + browserResponseTimeout * pbf;
					while (webServer.N() && !interrupted){
						ic();
						webServer.ic();
						if (interrupted){
							webServer.Ai(false);
						}
						if((browserResponseTimeout>0)&&(aps.C()> browserDeadline)){
							webServer.Ai(false);
							hB();
							throw new GFF(201, "Timeout.");
						}
					}
					if (!reuseWebServer) hB();
				}
			}
		}
		/// <summary>
		/// Sends the password grant. With passwordGrantUsername set, client_id carries clientId and
		/// username carries that user name; without it, clientId itself is the username.
		/// clientSecret is the password in both cases, and the same user and secret go to wp and wF
		/// for this request only, being cleared in finally. authorizationScope must not be null
		/// here, which ResetState ensures by setting "".
		/// </summary>
		private void GetTokenWithPassword(){
			GFk body = new GFk();
			body.M("grant_type=password");
			if (passwordGrantUsername.Length > 0) {
				body.M("&client_id=");
				body.wA(clientId);
				body.M("&username=");
				body.wA(passwordGrantUsername);
			} else {
				body.M("&username=");
				body.wA(clientId);
			}
			body.M("&password=");
			body.wA(clientSecret);
			if (authorizationScope.Length > 0) {
				body.M("&scope=");
				body.wA(authorizationScope);
			}
			for (int index = 0; index < formVarNames.M(); index++) {
				body.M("&");
				body.M(formVarNames.E(index));
				body.M("=");
				body.wA(formVarValues.E(index));
			}
			try {
				this.wp(passwordGrantUsername.Length > 0 ? passwordGrantUsername : clientId);
				this.wF(clientSecret);
				PostTokenRequest(serverTokenUrl, body.M(), true);
			} finally {
				this.wp("");
				this.wF("");
			}
		}
		/// <summary>
		/// Client credentials go in the body when includeClientCredsInBody is set and to wp and wF
		/// otherwise; either way, wp and wF are emptied afterwards. In the body, scope and form
		/// variables come before the credentials.
		/// </summary>
		private void GetTokenWithClientCredentials(){
			GFk body = new GFk();
			body.M("grant_type=client_credentials");
			if (authorizationScope.Length > 0) {
				body.M("&scope=");
				body.wA(authorizationScope);
			}
			for (int index = 0; index < formVarNames.M(); index++) {
				body.M("&");
				body.M(formVarNames.E(index));
				body.M("=");
				body.wA(formVarValues.E(index));
			}
			try {
				if (includeClientCredsInBody) {
					body.M("&client_id=");
					body.wA(clientId);
					body.M("&client_secret=");
					body.wA(clientSecret);
				} else {
					this.wp(clientId);
					this.wF(clientSecret);
				}
				PostTokenRequest(serverTokenUrl, body.M(), true);
			} finally {
				this.wp("");
				this.wF("");
			}
		}
		/// <summary>
		/// Opens the admin consent page and forces the listener, so that Bc can record the tenant,
		/// admin_consent and error fields; the previous rebuild flag is restored afterwards. If the
		/// redirect brings no tenant it throws 812, and for this grant hA returns "" instead of a
		/// token.
		/// </summary>
		private void GetAdminConsent() {
			authorizationUrl = this.ho();
			bool savedRebuild = rebuildAuthorizationUrl;
			try {
				rebuildAuthorizationUrl = true;
				AuthorizeWithBrowser(false, true);
			} finally {
				rebuildAuthorizationUrl = savedRebuild;
			}
			if (adminConsentTenant.Length== 0) throw new GFF(812, "Failed to get tenant");
		}
		/// <summary>
		/// Loads the certificate described by the four store values and signs data with sha256
		/// through Gej.S; any exception is rethrown as 815 with the inner message.
		/// </summary>
		private static byte[] SignJwt(String data, int storeType, String store, String password, String subject){
			byte[] signature= null;
			try{
				Gud certificate = new Gud(storeType, store, password, subject);
				signature = Gej.S(GuM.Q(certificate), GFh.Ci(data), "sha256");
			}
			catch(Exception ex){
				throw new GFF(ex, 815, "The JWT signature operation failed: " + GFF.j(ex));
			}
			return signature;
		}
		/// <summary>
		/// Writes "name":value followed by a comma. Strings are quoted and escaped, other values
		/// such as the long iat are written bare, and null or "" values are skipped entirely;
		/// EndJson removes the last comma.
		/// </summary>
		private static void AppendJsonField(string name, Object value, aeR json) {
			if (value == null || ((value is string)&&("".Equals(value)))) return;
			json.Aw("\"").Aw(name).Aw("\":");
			if(value is string){
				json.Aw("\"");
			}
			json.Aw(EscapeJson(value == null ? "" : value.ToString()));
			if(value is string){
				json.Aw("\"");
			}
			json.Aw(",");
		}
		private static void BeginJson(aeR json) {
			json.Aw("{");
		}
		/// <summary>
		/// Drops a single trailing comma before closing, so "{" with no fields becomes "{}" and a
		/// full object does not end in ",}".
		/// </summary>
		private static void EndJson(aeR json) {
			if (json.N() > 0) {
				if (json.C(json.N() - 1)== ',') {
					json.I(json.N() - 1);
				}
			}
			json.Aw("}");
		}
		/// <summary>
		/// Escapes quote, backslash, forward slash, newline, carriage return, tab, backspace and
		/// form feed. All other characters, other control characters included, are copied
		/// unchanged; for example a/b"c becomes a\/b\"c.
		/// </summary>
		private static String EscapeJson(String text){
			string escaped = "";
			for (int index= 0; index < text.Length; index++) {
				char ch = text[index];
				if (ch== '"') escaped += "\\\"";
				else if (ch== '\n') escaped += "\\n";
				else if (ch== '\r') escaped += "\\r";
				else if (ch== '\t') escaped += "\\t";
				else if (ch== '\b') escaped += "\\b";
				else if (ch== '\f') escaped += "\\f";
				else if (ch== '/') escaped += "\\/";
				else if (ch== '\\') escaped += "\\\\";
				else escaped += (ch.ToString());
			}
			return escaped;
		}
		/// <summary>
		/// Returns "" when the path is missing or the parser throws.
		/// </summary>
		private static string ReadJsonValue(Gxw parser, String path) {
			try {
				if (parser.Nl(path)) {
					parser.Ns(path);
					return parser.Jv();
				}
			} catch (Exception) {
			}
			return "";
		}
		/// <summary>
		/// RS256 is reported as "RSA-SHA256", and SetJwtAlgorithm maps that name back, so either
		/// spelling can be set; any other name is kept as given.
		/// </summary>
		private string GetJwtAlgorithmName() {
			if (EqualsIgnoreCase (jwtAlgorithm, "RS256"))
				return "RSA-SHA256";
			else return jwtAlgorithm;
		}
		private void SetJwtAlgorithm(String value){
			if (EqualsIgnoreCase (value, "RSA-SHA256"))
				jwtAlgorithm= "RS256";
			else jwtAlgorithm= value;
		}
		/// <summary>
		/// On the first call there is no device code yet: ho requests one for profile 2, stores the
		/// verification URL in authorizationUrl, and 809 is thrown so the caller can show that URL
		/// and the DeviceUserCode setting. On the next call authorizationCode holds the device
		/// code, and the method polls for the token.
		/// </summary>
		private void GetTokenWithDevice(){
			if (IsEmpty(accessToken)) {
				if (IsEmpty(authorizationCode)) {
					authorizationUrl = ho();
					throw new GFF(809, "DeviceUserCode must be set before calling this method.");
				}
				PollDeviceToken();
			}
		}
		/// <summary>
		/// Updates the existing resource form variable in place, or appends a new name and value
		/// pair so both lists stay aligned.
		/// </summary>
		private void SetResource(String resource){
			int index= formVarNames.j("resource");
			if (index >- 1) {
				formVarValues.E(index, resource);
			}
			else {
				formVarNames.t("resource");
				formVarValues.t(resource);
			}
		}
		private string GetResource(){
			int index= formVarNames.j("resource");
			if (index > -1) {
				return formVarValues.E(index);
			}
			else return "";
		}
		/// <summary>
		/// Makes a fresh verifier on every call: 32 bytes from Gej.AK are encoded by GFh.M, cut at
		/// the first '=', and have '+' and '/' changed to '-' and '_'. Plain returns the verifier,
		/// S256 returns GFh.M of its SHA-256 hash (or "" if hashing throws), and any other method
		/// returns "".
		/// </summary>
		private String CreateCodeChallenge() {
			codeVerifier= GFh.M(Gej.AK(32));
			codeVerifier= GFh.Nh(codeVerifier,"=")[0];
			codeVerifier= codeVerifier.Replace("+","-");
			codeVerifier= codeVerifier.Replace("/","_");
			if (challengeMethod== ChallengePlain) {
				return codeVerifier;
			} else if (challengeMethod== ChallengeS256) {
				string challenge= "";
				try {
					byte[] hash = Gej.p("SHA256" , GFh.CR(codeVerifier));
					challenge = GFh.M(hash);
				} catch (Exception) {
				}
				return challenge;
			} else {
				return "";
			}
		}
		/// <summary>
		/// Sets a request parameter, adding it when absent, and stores the name lowercased. Because
		/// AddRequestParam skips names that are already present, calling OF("Scope", "x") before ho
		/// keeps "x" instead of authorizationScope.
		/// </summary>
		public void OF(String name, String value){
			name= name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			int index= FindParam(name,true);
			if (index >= 0) {
				((atd)parameters[index]).K(value);
			} else {
				parameters.Add(new atd(name.ToLower(System.Globalization.CultureInfo.InvariantCulture), value));
			}
		}
		public string IJ(String name) {
			return fQ(name);
		}
		/// <summary>
		/// Returns the Authorization value for the current settings. A non-empty refreshToken takes
		/// the refresh path whatever the profile; otherwise the profile and grant switches pick the
		/// flow. The code, web-server, device, JWT and implicit flows skip their work when
		/// accessToken is already set. An empty token throws 801 while requireAccessToken is true,
		/// a non-Bearer type throws 806, and the token is passed through GFh.o(3, ...) when
		/// encodeBearerToken is set.
		/// </summary>
		public virtual string hA(){
			interrupted= false;
			if(IsEmpty(refreshToken)){
				switch(this.clientProfile){
					case 0:
					case 3:
						switch(grantType){
							case 1:
								this.GetTokenImplicit();
								break;
							case 2:
								this.GetTokenWithPassword();
								break;
							case 3:
								this.GetTokenWithClientCredentials();
								break;
							case 4:
								GetAdminConsent();
								return "";
							default:
								this.GetTokenWithAuthorizationCode();
								break;
						}
						break;
					case 1:
						GetTokenWebServer();
						break;
					case 2:
						GetTokenWithDevice();
						break;
					case 4:
						GetTokenWithJwt();
						break;
				}
			}
			else{
				RequestToken(true);
			}
			if (NA() && (IsEmpty(accessToken))){
				throw new GFF(801, "The server did not return an access token.");
			}
			if(tokenType != 0){
				throw new GFF(806, "Unsupported token type. Only the Bearer token type is allowed.");
			}
			return "Bearer " + (encodeBearerToken ? GFh.o(3,accessToken) : accessToken);
		}
		/// <summary>
		/// Builds the authorization URL from the request parameters, adding defaults for client_id,
		/// response_type, redirect_uri, scope and state only where they are not already set. Grant
		/// type 4 uses the fixed admin consent endpoint and needs no serverAuthUrl. Profile 2
		/// instead requests a device code and returns verification_uri when GFh.Cz holds for
		/// verification_url, and verification_url otherwise.
		/// </summary>
		public string ho(){
			if (IsEmpty(clientId)){
				throw new GFF(803, "The ClientId property must be set before calling this method.");
			}
			GFk url = new GFk();
			if (grantType == 4) {
				url.f("https://login.microsoftonline.com/common/adminconsent?");
				AddRequestParam("client_id", clientId);
				AddRequestParam("redirect_uri", returnUrl);
				AddRequestParam("state", state);
				for (int index = 0; index < parameters.Count; index++) {
					atd param = (atd)(parameters[index]);
					if (param.E()) {
						url.wA(param.M());
						url.N('=');
						url.wA(param.K());
						url.N('&');
					}
				}
				// The last character removed is the trailing '&' left after the final parameter.
				url.wR(url.I() - 1);
				return url.M();
			} else {
				if (IsEmpty(serverAuthUrl)){
					throw new GFF(802, "The ServerAuthURL property must be set before calling this method.");
				}
				if(this.clientProfile== 2){
					RequestDeviceCode();
					if (GFh.Cz(GetResponseParam("verification_url"))) {
						return GetResponseParam("verification_uri");
					} else {
						return GetResponseParam("verification_url");
					}
				}
				else{
					url.f(serverAuthUrl);
					// The separator is '&' when serverAuthUrl already contains a query, so the
					// added parameters extend it.
					url.N(serverAuthUrl.IndexOf("?",StringComparison.Ordinal) < 0 ? '?' : '&');
					AddRequestParam("client_id", clientId);
					// With no explicit responseType, the implicit grant on profile 0 or 3 asks for
					// "token" and every other case asks for "code".
					if (GFh.Cz(responseType)) {
						AddRequestParam("response_type", UsesGrant(GrantImplicit) ? "token" : "code");
					} else {
						AddRequestParam("response_type", responseType);
					}
					AddRequestParam("redirect_uri", returnUrl);
					AddRequestParam("scope", authorizationScope);
					AddRequestParam("state", state);
					// PKCE is added only with grant 0. OF replaces any earlier code_challenge, so
					// each rebuilt URL carries the challenge for the verifier that RequestToken
					// will send.
					if (grantType== 0 && challengeMethod!= ChallengeNone) {
						OF("code_challenge", this.CreateCodeChallenge());
						if (challengeMethod== ChallengeS256) AddRequestParam("code_challenge_method", "S256");
					}
					for (int index = 0; index < parameters.Count; index++) {
						atd param = (atd)(parameters[index]);
						if (param.E()) {
							url.wA(param.M());
							url.N('=');
							url.wA(param.K());
							url.N('&');
						}
					}
					url.wR((url.I() - 1));
					return url.M();
				}
			}
		}
		public bool hC() {
			return useHostedRedirect;
		}
		public bool hk() {
			return allowLaunchBrowser;
		}
		public void In (bool value){
			if (value != allowLaunchBrowser)
				allowLaunchBrowser = value;
		}
		/// <summary>
		/// Returns a raw access token under the pai lock, using the cache when it can. The U hook
		/// can replace the loaded values before the freshness test. A token counts as fresh until
		/// obtainedAt plus 90% of lifetime*1000, so a lifetime of 3600 gives 3,240,000 units after
		/// it was obtained. Otherwise hA runs, and the result has its "Bearer " prefix stripped, is
		/// stored with the current time and Nh(), written to the cache file and passed to the N
		/// hook. The listener is then stopped when useWebServer is set and PY() is true.
		/// </summary>
		public String IT (bool useWebServer){
			lock(pai){
				string[] cachedToken= new string[]{""};
				string[] cachedRefreshToken= new string[]{""};
				long[] obtainedAt= new long[1];
				long[] lifetime= new long[1];
				LoadCachedToken(cachedToken, cachedRefreshToken, obtainedAt, lifetime);
				U(I(), this.o(), this.D(), this.NU(), this.NN(), this.v(), cachedToken, cachedRefreshToken, obtainedAt, lifetime);
				if(cachedToken[0].Length > 0 && aps.C() < obtainedAt[0]+lifetime[0]*1000* 0.9) return cachedToken[0];
				if (useWebServer) {
					// With a hosted redirect, returnUrl is set to the hosted page, the local
					// listener is started, and state carries GFh.W of the local listener address.
					// A non-empty returnUrl also starts the listener with the same kind of state.
					if (this.hC()) {
						Q("https://oauth.nsoftware.com/oauth");
						hX();
						string hostedState = GFh.W(GFh.Ci("http://localhost:" + this.NY().ToString()));
						this.fw(hostedState);
					} else if (!this.Z().Equals("")) {
						hX();
						string localState = GFh.W(GFh.Ci("http://localhost:" + this.NY().ToString()));
						this.fw(localState);
					}
				}
				// A cached refresh token is used when there is no cached token or the cached one
				// has passed the 90% mark; otherwise hA runs its normal flow.
				if (cachedRefreshToken[0].Length > 0 && (cachedToken[0].Length == 0 || aps.C() >= obtainedAt[0] + lifetime[0] * 1000 * 0.9)) {
					Jn("Refreshing OAuth token.");
					this.u(cachedRefreshToken[0]);
				} else {
					Jn("Getting OAuth token.");
				}
				string token = this.hA();
				// The stored and returned token is exactly what hA produced after the prefix, so
				// with encodeBearerToken on it is the GFh.o-encoded form.
				if (token.StartsWith("Bearer ", System.StringComparison.Ordinal)) token = GFh.Nv(token, "Bearer ".Length);
				obtainedAt[0] = aps.C();
				lifetime[0] = this.Nh();
				string message=GFk.wL("OAuth token obtained. (timestamp=%lld, expire=%lld)", new object[] {
					obtainedAt[0],
					lifetime[0]
				});
				Jn(message);
				StoreCachedToken(GetCacheKey(), token, this.G(), obtainedAt[0], lifetime[0], true);
				this.N(I(), this.o(), this.D(), this.NU(), this.NN(), this.v(), token, this.G(), obtainedAt[0], lifetime[0]);
				if (useWebServer && PY()) {
					this.hB();
				}
				return token;
			}
		}
		/// <summary>
		/// Replaces any entry for key. The key and its four values are removed highest index first,
		/// so earlier removals do not shift the later ones; index 1 removes 7, 6, 5 and then 4. The
		/// new entry is appended at the end.
		/// </summary>
		private void StoreCachedToken(String key, String token, String refresh, long obtainedAt, long lifetime, bool writeFile) {
			int index= this.cacheKeys.IndexOf(key);
			if (index >= 0) {
				cacheKeys.RemoveAt(index);
				cacheValues.RemoveAt(index * 4 + 3);
				cacheValues.RemoveAt(index * 4 + 2);
				cacheValues.RemoveAt(index * 4 + 1);
				cacheValues.RemoveAt(index * 4);
			}
			this.cacheKeys.Add(key);
			this.cacheValues.Add(token);
			cacheValues.Add(refresh);
			cacheValues.Add(obtainedAt.ToString() ?? "");
			cacheValues.Add(lifetime.ToString() ?? "");
			if (writeFile) WriteTokenCache(key);
		}
		/// <summary>
		/// Writes only the entry for key: the key lines, which already end in CRLF, then the
		/// OauthToken, OauthRefreshToken, OauthTokenTimestamp and OauthTokenExpiresIn lines. The
		/// write is guarded by LockFile, any failure throws 304, and finally releases a lock that
		/// is still held.
		/// </summary>
		private void WriteTokenCache(String key) {
			if (tokenCacheFile.Length== 0) return;
			bool locked = false;
			Jn("Writing OAuth token information to file '" + tokenCacheFile + "'.");
			try {
				int index = cacheKeys.IndexOf(key);
				string content = key + "OauthToken=" + cacheValues[index * 4] + "\r\nOauthRefreshToken=" + cacheValues[index * 4 + 1] + "\r\nOauthTokenTimestamp=" + cacheValues[index * 4 + 2] + "\r\nOauthTokenExpiresIn=" + cacheValues[index * 4 + 3];
				LockFile(tokenCacheFile);
				locked = true;
				WriteFileBytes(GFh.CM(content), tokenCacheFile);
				UnlockFile(tokenCacheFile);
				locked = false;
			} catch (Exception ex) {
				throw new GFF(304, "Failed to write OAuth token information to file '" + tokenCacheFile + "'. " + GFF.j(ex));
			} finally {
				if (locked) UnlockFile(tokenCacheFile);
			}
		}
		/// <summary>
		/// Calls N() on a file that a() reports before opening an aeV writer in mode "w" for all
		/// the bytes. Errors are wrapped in GFF, and the writer is closed in finally.
		/// </summary>
		private static void WriteFileBytes(byte[] data, String path) {
			aeV writer = null;
			try {
				apL file = new apL(path);
				if (file.a()) file.N();
				writer = new aeV(path, "w");
				writer.E(data, 0, data.Length);
			} catch (Exception ex) {
				throw new GFF(ex);
			} finally {
				if (writer != null) {
					try {
						writer.H();
					} catch (System.IO.IOException) {
					}
				}
			}
		}
		/// <summary>
		/// Takes the lock by creating path plus ".lock", retrying with ic for up to 2000 units of
		/// aps.C(). An existing lock file whose b() is more than 2000 units old is removed so that
		/// a later round can take the lock. On timeout it throws GFF(0) with the first error seen,
		/// or with a message that another process holds the lock.
		/// </summary>
		private void LockFile(String path) {
			string lockPath = path + ".lock";
			long deadline = aps.C() + 2000L;
			String error = null;
			while(aps.C() < deadline) {
				apL lockFile = new apL(lockPath);
				if (!lockFile.a()) {
					try {
						if (lockFile.l()) {
							Jn("Locked file '" + path + "' successfully.");
							return;
						}
						if (error == null) error = "Lock file '" + path + "' failed.";
					} catch (System.IO.IOException ex) {
						if (error == null) error = GFF.j(ex);
					}
				} else if (lockFile.b() < aps.C() - 2000L) {
					try {
						lockFile.N();
					} catch (Exception) {
					}
				}
				ic();
			}
			if (error == null) error = "The file '" + path + "' is already locked by another process.";
			throw new GFF(0, error);
		}
		/// <summary>
		/// Removes the lock file, retrying for up to 2000 units. An absent lock file counts as
		/// unlocked, and a lock that cannot be removed in time throws GFF(0).
		/// </summary>
		private void UnlockFile(String path) {
			string lockPath = path + ".lock";
			string error = null;
			long deadline = aps.C() + 2000L;
			while (aps.C() < deadline) {
				apL lockFile = new apL(lockPath);
				if (lockFile.a()) {
					try {
						if (lockFile.N()) {
							Jn("Unlocked file '" + path + "' successfully.");
							return;
						}
					} catch (System.Exception ex) {
						if (error == null) error = GFF.j(ex);
					}
				} else {
					return;
				}
				ic();
			}
			if (error == null) error = "Unlocking file '" + path + "' failed.";
			throw new GFF(0, error);
		}
		private String GetCacheKey() {
			return BuildCacheKey(I(), this.o(), this.D(), this.NU(), this.NN(), this.v());
		}
		/// <summary>
		/// Key text for the cache. Any change to the grant type, client id, secret, either URL or
		/// the scope gives a different key, so tokens are not reused across configurations. The key
		/// ends with CRLF, for example
		/// "OauthGrantType=0\r\nOauthClientID=abc\r\n...OauthAuthorizationScope=\r\n" for an empty
		/// scope.
		/// </summary>
		private String BuildCacheKey(int grant, String id, String secret, String authUrl, String tokenUrl, String scope) {
			return "OauthGrantType=" + grant + "\r\nOauthClientID=" + id + "\r\nOauthClientSecret=" + secret + "\r\nOauthServerAuthURL=" + authUrl + "\r\nOauthServerTokenURL=" + tokenUrl + "\r\nOauthAuthorizationScope=" + scope + "\r\n";
		}
		/// <summary>
		/// Reads the file only while the memory cache is empty. When no entry matches the current
		/// key, the output arrays keep their initial values; stored numbers are parsed with
		/// long.Parse.
		/// </summary>
		private void LoadCachedToken(string[] token, string[] refresh, long[] obtainedAt, long[] lifetime){
			if (this.cacheKeys.Count== 0) ReadTokenCache();
			int index= this.cacheKeys.IndexOf(GetCacheKey());
			if (index < 0) return;
			token[0] = cacheValues[(index * 4)];
			refresh[0] = cacheValues[(index * 4 + 1)];
			obtainedAt[0] = long.Parse(cacheValues[(index * 4 + 2)]);
			lifetime[0] = long.Parse(cacheValues[(index * 4 + 3)]);
		}
		/// <summary>
		/// Loads at most one entry from the file, whose lines are name=value pairs separated by
		/// CRLF. Grant type, client id, secret, both URLs, timestamp and lifetime are required, and
		/// so is at least one of token and refresh token; scope may be empty. Failures, a missing
		/// field included, are reported through FireError 305 rather than thrown, and a held lock
		/// is released in finally.
		/// </summary>
		private void ReadTokenCache() {
			this.cacheKeys.Clear();
			cacheValues.Clear();
			if (tokenCacheFile.Length== 0) return;
			bool locked= false;
			Jn("Reading OAuth token information from file '" + tokenCacheFile + "'.");
			try {
				apL file = new apL(tokenCacheFile);
				if (!file.a() || !file.t()) {
					Jn("File '" + tokenCacheFile + "' doesn't exist.");
					return;
				}
				LockFile(tokenCacheFile);
				locked = true;
				byte[] data= GuM.wg(tokenCacheFile);
				UnlockFile(tokenCacheFile);
				locked = false;
				int index= 0;
				string content= GFh.CO(data);
				string cachedGrantType= "";
				string cachedClientId= "";
				string cachedClientSecret= "";
				string cachedAuthUrl= "";
				string cachedTokenUrl= "";
				string cachedScope= "";
				string cachedToken= "";
				string cachedRefreshToken= "";
				string cachedTimestamp= "";
				string cachedExpiresIn= "";
				string[] lines= GFh.W(content, "\r\n", true);
				for (; index < lines.Length; index++) {
					string line = (String)lines[index];
					// A line ending in '=' gets a trailing space before splitting, so an empty
					// value such as "OauthRefreshToken=" still forms a name and value pair.
					if (lines[index].Length > 0 && line.EndsWith("=", StringComparison.Ordinal)) {
						lines[index] = line + " ";
					}
					string[] pair= GFh.cP(lines[index], "=", true, true);
					if (!(pair.Length== 2)) {
						Jn("Invalid OAuth cache file line '" + lines[index] + "', ignoring it.");
					} else {
						if (pair[0].Equals("OauthGrantType")) cachedGrantType = pair[1];
						if (pair[0].Equals("OauthClientID")) cachedClientId = pair[1];
						if (pair[0].Equals("OauthClientSecret")) cachedClientSecret = pair[1];
						if (pair[0].Equals("OauthServerAuthURL")) cachedAuthUrl = pair[1];
						if (pair[0].Equals("OauthServerTokenURL")) cachedTokenUrl = pair[1];
						if (pair[0].Equals("OauthAuthorizationScope")) cachedScope = pair[1];
						if (pair[0].Equals("OauthToken")) cachedToken = pair[1];
						if (pair[0].Equals("OauthRefreshToken")) cachedRefreshToken = pair[1];
						if (pair[0].Equals("OauthTokenTimestamp")) cachedTimestamp = pair[1];
						if (pair[0].Equals("OauthTokenExpiresIn")) cachedExpiresIn = pair[1];
					}
				}
				if(cachedGrantType.Length == 0) throw new Exception("'OauthGrantType' is missing.");
				if(cachedClientId.Length == 0) throw new Exception("'OauthClientID' is missing.");
				if(cachedClientSecret.Length == 0) throw new Exception("'OauthClientSecret' is missing.");
				if(cachedAuthUrl.Length == 0) throw new Exception("'OauthServerAuthURL' is missing.");
				if(cachedTokenUrl.Length == 0) throw new Exception("'OauthServerTokenURL' is missing.");
				if(cachedTimestamp.Length == 0) throw new Exception("'OauthTokenTimestamp' is missing.");
				if(cachedExpiresIn.Length == 0) throw new Exception("'OauthTokenExpiresIn' is missing.");
				if(cachedToken.Length == 0 && cachedRefreshToken.Length == 0) throw new Exception("'OauthToken' and'OauthRefreshToken' is missing.");
				string key= BuildCacheKey(int.Parse(cachedGrantType), cachedClientId, cachedClientSecret, cachedAuthUrl, cachedTokenUrl, cachedScope);
				StoreCachedToken(key, cachedToken, cachedRefreshToken, long.Parse(cachedTimestamp), long.Parse(cachedExpiresIn), false);
				Jn("Loaded OAuth cache file '" + tokenCacheFile + "' successfully.");
			} catch (System.Exception ex) {
				FireError(305, "Failed to read OAuth token information from file '" + tokenCacheFile + "'. " + GFF.j(ex));
			} finally {
				if (locked) UnlockFile(tokenCacheFile);
			}
		}
		/// <summary>
		/// Overridable hook that IT calls after loading; through the arrays an override can supply
		/// or replace the cached token, refresh token, timestamp and lifetime. The base does
		/// nothing.
		/// </summary>
		public virtual void U(int grant, string id, string secret, string authUrl, string tokenUrl, string scope, string[] token, string[] refresh, long[] obtainedAt, long[] lifetime) {
		}
		/// <summary>
		/// Overridable hook that IT calls after a new token is stored; the base does nothing.
		/// </summary>
		public virtual void N(int grant, string id, string secret, string authUrl, string tokenUrl, String scope, string token, String refresh, long obtainedAt, long lifetime) {
		}
		/// <summary>
		/// Passes webServerHost and the port from NY() to webServer.b; the default returnUrl is
		/// built from the same host and port.
		/// </summary>
		public void hX(){
			webServer.b(webServerHost, NY());
		}
		public void hB(){
			webServer.l();
		}
		/// <summary>
		/// Clears session state through ResetState, keeping the client and server settings, before
		/// a HEAD request through base.Uo.
		/// </summary>
		public override void iO(){
			this.ResetState();
			this.UC(GFe.X);
			base.Uo(HttpHead);
		}
		/// <summary>
		/// Setting interrupted first lets the polling and redirect loops exit at their next check.
		/// </summary>
		public override void Xz(){ 
			interrupted = true;
			base.Xz();
		}
		/// <summary>
		/// Validates the access token with a GET to tokenInfoUrl followed by ?access_token= and the
		/// raw token. Each top-level member of the reply is stored, with its name lowercased, in
		/// the parallel tokenInfo lists read by the TokenInfoField settings. A non-JSON reply
		/// throws 811. If the request failed but returned JSON, the failure code is rethrown with
		/// the error field of the reply as its text, which may be empty.
		/// </summary>
		public void hw(){
			this.tokenInfoValues.Clear();
			this.tokenInfoNames.Clear();
			GFF failure = null;
			try {
				this.UC(GFe.X);
				this.Ut(tokenInfoUrl + "?access_token=" + N());
				Uo(HttpGet);
			} catch (GFF ex) {
				failure = ex;
			}
			string response=pae.iV(Jg ());
			if (failure != null && IsEmpty(response))
				throw failure;
			string error= "";
			response = response.Trim();
			if (response.StartsWith("{",StringComparison.Ordinal)) {
				responseJson.S();
				responseJson.v(true);
				responseJson.C(true);
				responseJson.Nv(response);
				responseJson.Ns("/");
				Gxs node= this.responseJson.pnh.j();
				while (node != null) {
					string name= node.W().ToLower(System.Globalization.CultureInfo.InvariantCulture);
					string value= node.p();
					if (name.Equals("error")) {
						error = value;
					}
					tokenInfoNames.Add(name);
					tokenInfoValues.Add(value);
					node = node.t();
				}
			}
			else{
				throw new GFF(811, "Unexpected response: " + response);
			}
			if (failure != null)
				throw new GFF(failure.C(), error);
		}
		/// <summary>
		/// Reads a named setting when setting.S() is true and assigns it otherwise; names not
		/// listed here go to base.Xd, and assignments return "". Setting AuthorizationURL to a
		/// non-empty value stops the next launch from rebuilding it, and an empty value restores
		/// rebuilding.
		/// </summary>
		protected internal override String Xd(GFB setting){
			if(setting.E("AuthorizationURL")){
				if(setting.S()){
					return authorizationUrl;
				} else {
					authorizationUrl = setting.N();
					rebuildAuthorizationUrl= (IsEmpty(authorizationUrl));
				}
			}
			else if(setting.E("WebServerHost")){
				if(setting.S()){
					return webServerHost;
				} else {
					webServerHost= setting.N();
				}
			}
			else if(setting.E("ReUseWebServer")){
				if(setting.S()){
					return reuseWebServer.ToString() ?? "";
				} else {
					reuseWebServer= setting.b();
				}
			}
			else if(setting.E("AuthorizationTokenType")){
				if(setting.S()){
					return NP();
				} else {
					E(setting.N());
				}
			}
			else if(setting.E("WebServerResponse")){
				if(setting.S()){
					return No();
				} else {
					fn(setting.N());
				}
			}
			else if(setting.E("WebServerFailedResponse")){
				if(setting.S()){
					return NC();
				} else {
					fT(setting.N());
				}
			}
			else if(setting.E("PollingInterval")){
				if(setting.S()){
					return pollingInterval.ToString() ?? "";
				} else {
					pollingInterval= setting.l();
				}
			}
			else if(setting.E("BrowserResponseTimeout")){
				if(setting.S()){
					return browserResponseTimeout.ToString() ?? "";
				} else {
					browserResponseTimeout= setting.l();
				}
			}
			else if(setting.E("DeviceUserCode") && setting.S()){
				return this.GetResponseParam("user_code");
			}
			else if(setting.E("TokenInfoURL")){
				if(setting.S()){
					return tokenInfoUrl ?? "";
				} else {
					tokenInfoUrl= setting.f();
				}
			}
			else if(setting.E("ValidateToken")){
				hw ();
			}
			else if(setting.E("TokenInfoFieldCount")){
				if(setting.S()){
					return tokenInfoNames.Count.ToString() ?? "";
				}
			}
			else if(setting.E("TokenInfoFieldName")){
				if(setting.S()){
					return tokenInfoNames[setting.C()]?.ToString() ?? "";
				}
			}
			else if(setting.E("TokenInfoFieldValue")){
				if(setting.S()){
					return tokenInfoValues[setting.C()]?.ToString() ?? "";
				}
			}
			else if(setting.E("JWTCertStoreType")){
				if(setting.S()){
					return jwtCertStoreType.ToString() ?? "";
				} else {
					jwtCertStoreType= setting.l();
				}
			}
			else if(setting.E("JWTCertStore")){
				if(setting.S()){
					return jwtCertStore;
				} else {
					jwtCertStore= setting.N();
				}
			}
			else if(setting.E("JWTCertStorePassword")){
				if(setting.S()){
					return jwtCertStorePassword;
				} else {
					jwtCertStorePassword= setting.N();
				}
			}
			else if(setting.E("JWTCertSubject")){
				if(setting.S()){
					return jwtCertSubject;
				} else {
					jwtCertSubject= setting.N();
				}
			}
			else if(setting.E("JWTIssuer")){
				if(setting.S()){
					return jwtIssuer;
				} else {
					jwtIssuer= setting.N();
				}
			}
			else if(setting.E("JWTAudience")){
				if(setting.S()){
					return jwtAudience;
				} else {
					jwtAudience= setting.N();
				}
			}
			else if(setting.E("JWTSubject")){
				if(setting.S()){
					return jwtSubject;
				} else {
					jwtSubject= setting.N();
				}
			}
			else if(setting.E("JWTSignatureAlgorithm")){
				if(setting.S()){
					return this.GetJwtAlgorithmName();
				} else {
					SetJwtAlgorithm(setting.N());
				}
			}
			else if(setting.E("JWTValidityTime")){
				if(setting.S()){
					return jwtValidityTime.ToString() ?? "";
				} else {
					jwtValidityTime= setting.l();
				}
			}
			else if(setting.E("")){
				if(setting.S()){
					return Nl();
				} else {
					Z(setting.N());
				}
			}
			else if(setting.E("JWTServiceProvider")){
				if(setting.S()){
					return jwtServiceProvider.ToString() ?? "";
				} else {
					jwtServiceProvider= setting.l();
				}
			}
			else if(setting.E("JWTPayload")){
				if(setting.S()){
					return jwtPayload;
				}
			}
			else if(setting.E("JWTXPath")){
				if(setting.S()){
					return jwtJson.JH();
				} else {
					jwtJson.Ns(setting.N());
				}
			}
			else if(setting.E("JWTXText")){
				if(setting.S()){
					return jwtJson.Jv();
				}
			}
			else if(setting.E("JWTXChildCount")){
				if(setting.S()){
					return jwtJson.JM().ToString() ?? "";
				}
			}
			else if(setting.E("JWTXChildName")){
				if(setting.S()){
					int childIndex = setting.C();
					if((childIndex >= 0)&&(childIndex < jwtJson.JM())) return ((Gxs)jwtJson.Jy()[childIndex]).W();
				}
			}
			else if(setting.E("JWTXChildXText")){
				if(setting.S()){
					int childIndex = setting.C();
					if((childIndex >= 0)&&(childIndex < jwtJson.JM())) return ((Gxs)jwtJson.Jy()[childIndex]).p();
				}
			}
			else if(setting.E("JWTXElement")){
				if(setting.S()){
					return jwtJson.JS();
				}
			}
			else if(setting.E("JWTXParent")){
				if(setting.S()){
					return jwtJson.Jr();
				}
			}
			else if(setting.E("JWTXSubTree")){
				if(setting.S()){
					return jwtJson.Jk();
				}
			}
			else if(setting.E("FormVarCount")){
				if(setting.S()){
					return formVarNames.M().ToString() ?? "";
				} else {
					// Resizes both form variable lists together to the given count through W.
					int count= setting.l();
					formVarNames.W(count);
					formVarValues.W(count);
				}
			}
			else if(setting.E("FormVarValue")){
				// An index at or past the count returns "" for both reading and writing.
				int varIndex= setting.C();
				if(!(varIndex < formVarValues.M())) return "";
				if(setting.S()){
					return formVarValues.E(varIndex);
				} else {
					formVarValues.E(varIndex, setting.N());
					return "";
				}
			}
			else if(setting.E("FormVarName")){
				int varIndex= setting.C();
				if(!(varIndex < formVarNames.M())) return "";
				if(setting.S()){
					return formVarNames.E(varIndex);
				} else {
					formVarNames.E(varIndex, setting.N());
					return "";
				}
			}
			else if(setting.E("Office365Resource")){
				if(setting.S()){
					return GetResource();
				} else {
					SetResource(setting.N());
					return "";
				}
			}
			else if(setting.E("Office365ServiceCapability")){
				if(setting.S()){
					return office365Capability;
				} else {
					office365Capability= setting.N();
					return "";
				}
			}
			else if(setting.E("Office365ServiceAPIVersion")){
				if(setting.S()){
					return office365ApiVersion;
				} else {
					office365ApiVersion= setting.N();
					return "";
				}
			}
			else if(setting.E("Office365ServiceEndpoint")){
				// Read-only; DiscoverOffice365Service fills it.
				if(setting.S()){
					return office365Endpoint;
				} else {
					return "";
				}
			}
			else if(setting.E("IncludeEmptyRedirectURI")){
				if(setting.S()){
					return includeEmptyRedirectUri ? "True" : "False";
				} else {
					includeEmptyRedirectUri= setting.b();
				}
			}
			else if(setting.E("AccessTokenExp") && setting.S()){
				return Nh().ToString() ?? "";
			}
			else if(setting.E("AuthMethod")){
				if(setting.S()){
					return authMethod.ToString() ?? "";
				} else {
					authMethod= setting.l();
				}
			}
			else if(setting.E("CodeChallengeMethod") || setting.E("PKCEChallengeEncoding")){
				if(setting.S()){
					return challengeMethod.ToString() ?? "";
				} else {
					challengeMethod= setting.l();
				}
			}
			else if(setting.E("DeviceGrantType")){
				if(setting.S()){
					return deviceGrantType;
				} else {
					deviceGrantType= setting.N();
				}
			}
			else if(setting.E("CreateNoWindow")){
				if(setting.S()){
					return createNoWindow.ToString() ?? "";
				} else {
					createNoWindow= setting.b();
				}
			}
			else if(setting.E("EncodeBearerToken")){
				if(setting.S()){
					return encodeBearerToken ? "True" : "False";
				} else {
					encodeBearerToken= setting.b();
				}
			}
			else if(setting.E("ResponseSuccessHeading")){
				// Changing a heading or message clears the cached page, so Bc rebuilds it on the
				// next redirect; the link and image settings clear both pages through
				// ResetResponses.
				if(setting.S()){
					return successHeading;
				} else {
					successHeading= setting.f();
					successResponse= "";
				}
			}
			else if(setting.E("ResponseSuccessMessage")){
				if(setting.S()){
					return successMessage;
				} else {
					successMessage= setting.f();
					successResponse= "";
				}
			}
			else if(setting.E("ResponseFailureHeading")){
				if(setting.S()){
					return failureHeading;
				} else {
					failureHeading= setting.f();
					failedResponse= "";
				}
			}
			else if(setting.E("ResponseFailureMessage")){
				if(setting.S()){
					return failureMessage;
				} else {
					failureMessage= setting.f();
					failedResponse= "";
				}
			}
			else if(setting.E("ResponseHelpURL")){
				if(setting.S()){
					return helpUrl;
				} else {
					helpUrl= setting.f();
					this.ResetResponses();
				}
			}
			else if(setting.E("ResponseLicenseURL")){
				if(setting.S()){
					return licenseUrl;
				} else {
					licenseUrl= setting.f();
					this.ResetResponses();
				}
			}
			else if(setting.E("ResponseCompanyURL")){
				if(setting.S()){
					return companyUrl;
				} else {
					companyUrl= setting.f();
					this.ResetResponses();
				}
			}
			else if(setting.E("ResponseProductURL")){
				if(setting.S()){
					return productUrl;
				} else {
					productUrl= setting.f();
					this.ResetResponses();
				}
			}
			else if(setting.E("ResponseProductImage")){
				if(setting.S()){
					return productImage;
				} else {
					productImage= setting.f();
					this.ResetResponses();
				}
			}
			else if(setting.E("ResponseCompanyImage")){
				if(setting.S()){
					return companyImage;
				} else {
					companyImage= setting.f();
					this.ResetResponses();
				}
			}
			else if(setting.E("Microsoft365AdminConsentTenant") && setting.S()){
				return adminConsentTenant;
			}
			else if(setting.E("Microsoft365AdminConsentError") && setting.S()){
				return adminConsentError;
			}
			else if(setting.E("Microsoft365AdminConsentErrorDesc") && setting.S()){
				return adminConsentErrorDesc;
			}
			else if(setting.E("Username") || setting.E("PasswordGrantUsername")){
				if(setting.S()){
					return passwordGrantUsername;
				} else {
					passwordGrantUsername= setting.f();
				}
			}
			else if(setting.E("IncludeClientCredsInBody")){
				if(setting.S()){
					return includeClientCredsInBody.ToString() ?? "";
				} else {
					includeClientCredsInBody= setting.b();
				}
			}
			else{
				return base.Xd(setting);
			}
			return "";
		}
		internal override void Xz(int code) {
			try{
				base.Xz(code);
			} finally{ 
				if( Object.ReferenceEquals(GFC.K(), base.h) && !worker.v()){
					worker.C();
				}
			}
		}
		/// <summary>
		/// Polls worker.v() under the pai lock, calling GFC.j(pai, 20) between checks, until it
		/// returns true.
		/// </summary>
		private void WaitForWorker () {
			lock(pai){
				GFC.M(pai);
				while( !worker.v()){
					GFC.j(pai, 20);
				}
				GFC.M(pai);
			}
		}
		/// <summary>
		/// Clearing both pages makes Bc rebuild them from the current headings, messages, links and
		/// images.
		/// </summary>
		private void ResetResponses(){
			successResponse = "";
			failedResponse = "";
		}
		/// <summary>
		/// Heading and message go into the HTML as given. Help and license links appear only when
		/// their URLs are set, and image blocks only when an image path is set; a null from Nk or
		/// Nm concatenates as an empty string.
		/// </summary>
		private string BuildResponsePage(string heading, string message){
			string productBlock = "";
			string companyBlock = "";
			string helpLink = this.helpUrl.Length > 0 ? "            <a href=\"" + this.helpUrl + "\" target=\"_blank\">Help</a>\n" : "";
			string licenseLink = this.licenseUrl.Length > 0 ? "            <a href=\"" + this.licenseUrl + "\" target=\"_blank\">License</a>\n" : "";
			if (this.productImage.Length > 0) {
				productBlock = "            <div class=\"product-icon\">\n              <a href=\"" + this.productUrl + "\">\n                " + this.Nk() + "\n              </a>\n            </div>\n";
			}
			if (this.companyImage.Length > 0) {
				companyBlock = "            <div class=\"logo\">\n              <a href=\"" + this.companyUrl + "\">\n                " + Nm() + "\n              </a>\n            </div>\n";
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
		           "          <div class=\"result-body\">\n" + productBlock +
		           "            <div class=\"result-text\">\n" +
		           "              <p>" + message + "</p>\n" +
		           "            </div>\n" +
		           "          </div>\n" +
		           "        </div>\n" +
		           "        <div class=\"result-legal\">\n" +
		           "          <div class=\"left\">\n" + companyBlock + "          </div>\n" +
		           "          <div class=\"right\">\n"+ helpLink + licenseLink + "          </div>\n" +
		           "        </div>\n" +
		           "      </div>\n" +
		           "    </div>\n" +
		           "  </div>\n" +
		           "</body>\n" +
		           "</html>";
		}
		/// <summary>
		/// Handles one request on the redirect listener. When called on a thread other than base.h,
		/// it hands the request to worker and waits. On that thread it parses the query into
		/// response parameters, records the result for the current grant and writes an HTTP reply
		/// to the connection; for the root path it ends the wait with Ai(false) and r(), the same
		/// Ai(false) the wait loops use on interrupt.
		/// </summary>
		internal void Bc(String connection, String requestPath) {
			if (base.h != null && !Object.ReferenceEquals(GFC.K(), base.h)) {
				worker.N(connection, requestPath);
				WaitForWorker();
			} else {
				string path= requestPath;
				string query= "";
				int separator= requestPath.IndexOf("?",StringComparison.Ordinal);
				// Only a '?' after the first character splits the request; "/?code=1" gives path
				// "/" and query "code=1".
				if (separator > 0){
					path= GFh.t(requestPath, 0, separator);
					query= GFh.Nv(requestPath, separator + 1);
				}
				bool authorized = false;
				GFN pairs = new GFN();
				SplitInto(query, "&", pairs);
				// Clearing here drops the request parameters, so the next ho call adds its
				// defaults again.
				parameters.Clear();
				GFN pair = new GFN();
				for (int index= 0;index<pairs.M();index++){
					pair.K();
					SplitInto(pairs.E(index), "=", pair);
					// Pieces that do not form exactly a name and a value are skipped, and the
					// value is passed through GFh.t before it is stored.
					if(!(pair.M()== 2))continue;
					pair.E(1, GFh.t(pair.E(1)));
					parameters.Add(new atd(pair.E(0), pair.E(1), false));
				}
				// Admin consent records tenant, error and error_description, and counts as
				// authorized when admin_consent matches "true" under GFh.Ne.
				if(grantType== 4){
					for (int index=0;index<parameters.Count;index++){
						string name= ((atd)parameters[index]).M().ToLower(System.Globalization.CultureInfo.InvariantCulture);
						string value= ((atd)parameters[index]).K();
						if(name.Equals("tenant")){
							adminConsentTenant = value;
						}else if(name.Equals("admin_consent")){
							authorized = GFh.Ne(value, "true");
							adminConsentGranted = authorized;
						}else if(name.Equals("error")){
							adminConsentError = value;
						}else if(name.Equals("error_description")){
							adminConsentErrorDesc = value;
						}
					}
				}
				else if(UsesGrant(GrantImplicit)){
					// For the implicit grant the token sits in the URL fragment, which browsers do
					// not send to the server. The first request therefore gets a script page that
					// calls the resolver path on the listener with the fragment as query, and only
					// that second request is parsed for tokens.
					if(!path.Equals("/nsoftwareURLFragmentResolver")){
						string page= "<!DOCTYPE html>\n" +
			            "<html lang=\"en\">\n" +
			            "    <HEAD>\n" +
			            "      <script>\n" +
			            "          window.onload = function(e) {\n" +
			            "              var url = window.location.href\n" +
			            "              var pos = url.indexOf('#')\n" +
			            "              var para = url.substring(pos + 1)\n" +
			            "              var getUrl = '" + (this.webServer.Pq() ? "https://" : "http://") + this.webServer.ig() + ":" + this.webServer.iX().ToString() + "/nsoftwareURLFragmentResolver?' + para\n" +
			            "              var http = new(this.XMLHttpRequest || ActiveXObject)('MSXML2.XMLHTTP.3.0');\n" +
			            "              http.open('GET', getUrl, true);\n" +
			            "              http.send(null);\n" +
			            "          }\n" +
			            "      </script>\n" +
			            "    </HEAD>\n" +
			            "    <body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body>\n" +
			            "</HTML>";
						string reply= "HTTP/1.1 200 OK\r\nContent-Length: " + page.Length.ToString() + "\r\nContent-Type: text/html\r\n";
						reply += "\r\n" + page;
						this.webServer.K(connection, GFh.CM(reply));
						return;
					}
					// The resolver request is treated as the root path, so it gets the normal
					// reply and ends the wait.
					path = "/";
					for (int index=0;index<parameters.Count;index++){
						string name= ((atd)parameters[index]).M().ToLower(System.Globalization.CultureInfo.InvariantCulture);
						string value= ((atd)parameters[index]).K();
						if(name.Equals("access_token")){
							f(value);
							authorized = true;
						}else if(name.Equals("refresh_token")){
							u(value);
						}else if(name.Equals("token_type")){
							E(value);
						}else if(name.Equals("expires_in")){
							SetExpiresIn(value);
						}else if(name.Equals("code")){
							I(value);
						}
					}
				}
				else{
					// Other grants take the first parameter named code, compared without regard to
					// case; without one, the failure page is sent.
					for (int index=0;index<parameters.Count;index++){
						if (EqualsIgnoreCase (((atd)parameters[index]).M(), "code")) {
							authorizationCode = ((atd)parameters[index]).K();
							authorized = true;
							break;
						}
					}
				}
				bool notFound= false;
				// Any path other than "/" gets a 404 and leaves the listener waiting, so an
				// unrelated request does not end the flow.
				if((path!= null && !path.Equals("/"))){
					notFound = true;
				}
				if(successResponse.Length== 0) successResponse = BuildResponsePage(successHeading, successMessage);
				if(failedResponse.Length== 0) failedResponse = BuildResponsePage(failureHeading, failureMessage);
				String[] headers= new String[]{"Content-Type: text/html\r\n"};
				String[] body= new String[]{authorized ? successResponse : failedResponse};
				if(notFound){
					headers[0] = "HTTP/1.1 404 Not Found\r\n"
					+ "Connection: Close\r\n";
					body[0] = "Not Found";
				}
				Jn("Redirecting to the embedded web server.");
				// W lets owner replace the header and body before the reply is completed. A
				// missing status line gets "HTTP/1.1 200 OK", a missing final CRLF is added, and
				// when Content-Length is absent it is taken from body[0].Length.
				W(path, query, headers, body);
				string response= headers[0];
				if (!response.StartsWith("HTTP/", StringComparison.Ordinal)) {
					response = ("HTTP/1.1 200 OK\r\n" + response);
				}
				if (!response.EndsWith("\r\n", StringComparison.Ordinal)) {
				    response += "\r\n";
				}
				if (response.IndexOf("Content-Length", StringComparison.Ordinal) < 0) {  
					response += ("Content-Length: " + body[0].Length.ToString() + "\r\n");
				}
				response += ("\r\n" + body[0]);
				this.webServer.K(connection, GFh.Ci(response));
				webServer.N(connection);
				if (!notFound) {
					this.webServer.Ai(false);
					this.webServer.r();
				}
			}
		}
		/// <summary>
		/// These hooks pass the arrays to owner so its handler can change them in place; without
		/// owner they are left as they are.
		/// </summary>
		public virtual void W(String path, String query, String[] headers, String[] body){
			if(owner != null)owner.FireReturnURL(path, query, headers, body);
		}
		public virtual void BO(String[] url,String[] command){
			if(owner != null)owner.FireLaunchBrowser(url, command);
		}
		public override void cL(int code, String description) {
			if(owner != null)owner.FireConnected(code, description);
		}
		public override void cB(string connectionEvent, int code, String description, String extra) {
			if(owner != null)owner.FireConnectionStatus(connectionEvent, code, description);
		}
		public override void Ow(string location, bool[] accept){
			if(owner != null)owner.FireRedirect(location, accept);
		}
		/// <summary>
		/// The base handler runs before owner is notified.
		/// </summary>
		public override void cU(int code, String description) {
			base.cU(code, description);
			if(owner != null){
				owner.FireDisconnected(code, description);
			}
		}
		public override void FireHeader(String field, String value) {
			if(owner != null)owner.FireHeader(field, value);
		}
		public override void J(string name, string value, string expires, string domain, string path, bool secure) {
			if(owner != null)owner.FireSetCookie(name, value, expires, domain, path, secure);
		}
		/// <summary>
		/// Transfer events are forwarded only for direction 1.
		/// </summary>
		public override void FireStartTransfer(int direction){
			if(direction == 1) if(owner != null)owner.FireStartTransfer(direction);
		}
		public override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text){
			if(direction == 1) if(owner != null)owner.FireTransfer(direction, bytesTransferred, percentDone, text);
		}
		public override void FireEndTransfer(int direction){
			if(direction == 1) if(owner != null)owner.FireEndTransfer(direction);
		}
		public override void FireError(int code, String description){
			if(owner != null)owner.FireError(code, description);
		}
		public override void cR(string httpVersion, int statusCode, String description){
			if(owner != null)owner.FireStatus(httpVersion, statusCode, description);
		}
		public override void FireLog(int level, String message, String logType) {
			if(owner != null){
				owner.FireLog(level, message, logType);
			}
		}
	}
}
