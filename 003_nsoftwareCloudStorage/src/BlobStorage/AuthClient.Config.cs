/*
 * Extends an HTTP session with OAuth token checking, a key-based settings handler and the HTML
 * page shown in the browser after authorization. ValidateTokenAsync sends the current token to
 * tokenInfoUrl and stores each top-level JSON field of the reply in two parallel lists.
 * ConfigAsync reads those lists back through the TokenInfoField* keys, so ValidateToken has to run
 * before those reads return anything. ConfigAsync also stores the page texts, links and images
 * that BuildResponsePageAsync assembles into HTML. Changing any of them clears the stored page
 * strings.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace BlobStorage {
	internal partial class AuthClient : HttpClientSession {

		/// <summary>
		/// Checks the current token and collects the reply's fields. A request error is held back
		/// so that an error body can still be parsed. It is rethrown only after the fields are
		/// recorded, carrying the reply's "error" text.
		/// </summary>
		public async Task ValidateTokenAsync() {
			// Both lists are cleared together so that a name and its value share an index. After a
			// failed call they hold only the fields from this reply.
			this.tokenInfoNames.Clear();
			this.tokenInfoValues.Clear();
			// Remains null unless the request throws; the steps below test it to decide which
			// exception to raise.
			MailException ex = null;
			try
			{
				this.SetRequestBody(Defaults.bbw);
				// The token is appended directly after "?access_token=" on whatever URL was
				// configured through TokenInfoURL.
				this.SetRequestUrl(this.tokenInfoUrl + "?access_token=" + this.GetOAuthToken());
				await this.SendRequestAsync(1);
			}
			catch (MailException e) {
				ex = e;
			}
			// The reply text is read whether or not the request succeeded, because an error reply
			// may still carry a JSON body.
			string xml = this.bcj.V(this.IsAutomatic());
			// With a failed request and no body there is nothing to report, so the original
			// exception is raised unchanged.
			if (ex != null && IsEmpty(xml)) {
				throw ex;
			}
			string err_msg = "";
			xml = xml.Trim();
			// Only a body that starts with "{" after trimming is parsed. Any other body is
			// rejected below, including an empty body from a request that did not throw.
			if (xml.StartsWith("{", StringComparison.Ordinal)) {
				this.responseJson.Reset();
				this.responseJson.SetStreamingEnabled(true);
				this.responseJson.SetUseMasterThread(true);
				this.responseJson.SetSourceText(xml); await this.responseJson.ReadInputAsync();
				this.responseJson.SetPendingError("/json");
				// Walks the parsed nodes starting from the first one returned. Each pass moves on
				// with o() until it yields null.
				XmlTreeNode elem = this.responseJson.GetUseMasterThread().U();
				while (elem != null) {
					// Names are lowercased with the invariant culture, so "Error" and "ERROR" both
					// match the check below and are stored as "error".
					string name = elem.r().ToLower(CultureInfo.InvariantCulture);
					string content = elem.pp();
					// If several fields are named error, the last one seen sets the message.
					if (name.Equals("error")) {
						err_msg = content;
					}
					this.tokenInfoNames.Add(name);
					this.tokenInfoValues.Add(content);
					elem = elem.o();
				}
			}
			else {
				// unexpected response format
				throw new MailException(811, "Unexpected response: " + xml);
			}
			// Example: the request fails with some code and the body is {"error":"invalid_token"}.
			// The new exception then keeps that code and has the message "invalid_token". With no
			// error field, the message is empty.
			if (ex != null) {
				throw new MailException(ex.GetCode(), err_msg);
			}
		}

		/// <summary>
		/// Keys are tested in order and the first match wins. A key-only entry returns the current
		/// value. An entry with a value stores it and returns "". Keys that are not matched here go
		/// to the base handler. Bool settings come back as "True" or "False".
		/// </summary>
		public async Task<String> ConfigAsync(ConfigEntry2 entry) {
			if (entry.MatchesKey("AuthorizationURL")) {
				if (entry.IsKeyOnly())  { return this.authorizationUrl; }
				this.authorizationUrl = entry.RawValue();
				// Storing an empty URL sets rebuildAuthorizationUrl to true, and storing a
				// non-empty URL sets it to false.
				this.rebuildAuthorizationUrl = IsEmpty(this.authorizationUrl);
				return "";
			}
			else if (entry.MatchesKey("WebServerHost")) {
				if (entry.IsKeyOnly())  { return this.webServerHost; }
				this.webServerHost = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("ReUseWebServer")) {
				if (entry.IsKeyOnly())  { return "" + this.reuseWebServer; }
				this.reuseWebServer = entry.AsBool();
				return "";
			}
			else if (entry.MatchesKey("AuthorizationTokenType")) {
				if (entry.IsKeyOnly())  { return this.GetTokenType(); }
				this.SetTokenType(entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("WebServerResponse")) {
				if (entry.IsKeyOnly())  { return this.GetWebServerResponse(); }
				this.SetWebServerResponse(entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("WebServerFailedResponse")) {
				if (entry.IsKeyOnly())  { return this.GetWebServerFailedResponse(); }
				this.SetWebServerFailedResponse(entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("PollingInterval")) {
				if (entry.IsKeyOnly())  { return "" + this.pollInterval; }
				this.pollInterval = entry.AsInt();
				return "";
			}
			else if (entry.MatchesKey("BrowserResponseTimeout")) {
				if (entry.IsKeyOnly())  { return "" + this.browserResponseTimeout; }
				this.browserResponseTimeout = entry.AsInt();
				return "";
			}
			else if (entry.MatchesKey("DeviceUserCode") && entry.IsKeyOnly()) {
				// Returns the user_code field of the last response, as GetResponseValue reads it.
				return this.GetResponseValue("user_code");
			}
			else if (entry.MatchesKey("TokenInfoURL")) {
				if (entry.IsKeyOnly())  { return "" + this.tokenInfoUrl; }
				this.tokenInfoUrl = entry.Value();
				return "";
			}
			else if (entry.MatchesKey("ValidateToken")) {
				// Runs the token request whether or not the entry carries a value. Exceptions from
				// ValidateTokenAsync propagate to the caller.
				await this.ValidateTokenAsync();
				return "";
			}
			else if (entry.MatchesKey("TokenInfoFieldCount")) {
				// Read-only: an entry with a value skips the return and reaches the final return
				// "". The same applies to the other read-only keys below.
				if (entry.IsKeyOnly())  { return "" + this.tokenInfoNames.Count; }
			}
			else if (entry.MatchesKey("TokenInfoFieldName")) {
				// Indices run from 0 to TokenInfoFieldCount - 1, in the order the fields appeared
				// in the last validated reply. The name and value at the same index belong
				// together.
				if (entry.IsKeyOnly())  { return "" + this.tokenInfoNames[entry.ParsedIndex()]; }
			}
			else if (entry.MatchesKey("TokenInfoFieldValue")) {
				if (entry.IsKeyOnly())  { return "" + this.tokenInfoValues[entry.ParsedIndex()]; }
			}
			else if (entry.MatchesKey("JWTCertStoreType")) {
				if (entry.IsKeyOnly())  { return "" + this.jwtCertStoreType; }
				this.jwtCertStoreType = entry.AsInt();
				return "";
			}
			else if (entry.MatchesKey("JWTCertStore")) {
				if (entry.IsKeyOnly())  { return this.jwtCertStore; }
				this.jwtCertStore = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("JWTCertStorePassword")) {
				if (entry.IsKeyOnly())  { return this.jwtCertStorePassword; }
				this.jwtCertStorePassword = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("JWTCertSubject")) {
				if (entry.IsKeyOnly())  { return this.jwtCertSubject; }
				this.jwtCertSubject = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("JWTIssuer")) {
				if (entry.IsKeyOnly())  { return this.jwtIssuer; }
				this.jwtIssuer = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("JWTAudience")) {
				if (entry.IsKeyOnly())  { return this.jwtAudience; }
				this.jwtAudience = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("JWTSubject")) {
				if (entry.IsKeyOnly())  { return this.jwtSubject; }
				this.jwtSubject = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("JWTSignatureAlgorithm")) {
				if (entry.IsKeyOnly())  { return this.GetJwtSignatureAlgorithm(); }
				this.SetJwtSignatureAlgorithm(entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("JWTValidityTime")) {
				if (entry.IsKeyOnly())  { return "" + this.jwtValidityTime; }
				this.jwtValidityTime = entry.AsInt();
				return "";
			}
			else if (entry.MatchesKey("JWTHeader")) {
				if (entry.IsKeyOnly())  { return this.GetJwtHeader(); }
				this.SetJwtHeader(entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("JWTServiceProvider")) {
				if (entry.IsKeyOnly())  { return "" + this.jwtServiceProvider; }
				this.jwtServiceProvider = entry.AsInt();
				return "";
			}
			else if (entry.MatchesKey("JWTPayload")) {
				if (entry.IsKeyOnly())  { return this.jwtPayload; }
			}
			else if (entry.MatchesKey("JWTXPath")) {
				// JWTXPath reads GetLastToken but writes through SetPendingError. The JWTX* keys
				// below all read from the same jwtJson instance.
				if (entry.IsKeyOnly())  { return this.jwtJson.GetLastToken(); }
				this.jwtJson.SetPendingError(entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("JWTXText")) {
				if (entry.IsKeyOnly())  { return this.jwtJson.GetErrorMessage(); }
			}
			else if (entry.MatchesKey("JWTXChildCount")) {
				if (entry.IsKeyOnly())  { return "" + this.jwtJson.GetIndentLevel(); }
			}
			else if (entry.MatchesKey("JWTXChildName")) {
				if (entry.IsKeyOnly()) {
					int index = entry.ParsedIndex();
					// Index limits come from GetIndentLevel, which is also what JWTXChildCount
					// reports. An index outside 0..count-1 falls through to the final return "".
					if (index >= 0 && index < this.jwtJson.GetIndentLevel()) {
						return ((XmlTreeNode)this.jwtJson.GetEvents()[index]).r();
					}
				}
			}
			else if (entry.MatchesKey("JWTXChildXText")) {
				if (entry.IsKeyOnly()) {
					int index = entry.ParsedIndex();
					if (index >= 0 && index < this.jwtJson.GetIndentLevel()) {
						return ((XmlTreeNode)this.jwtJson.GetEvents()[index]).pp();
					}
				}
			}
			else if (entry.MatchesKey("JWTXElement")) {
				if (entry.IsKeyOnly())  { return this.jwtJson.GetTimeout(); }
			}
			else if (entry.MatchesKey("JWTXParent")) {
				if (entry.IsKeyOnly())  { return this.jwtJson.GetRecordFileName(); }
			}
			else if (entry.MatchesKey("JWTXSubTree")) {
				if (entry.IsKeyOnly())  { return this.jwtJson.ResetState3(); }
			}
			else if (entry.MatchesKey("FormVarCount")) {
				// Resizes both form-variable lists to the given count, padding with "" or dropping
				// from the end. Example: going from 3 to 1 calls DropAt(1) twice on each list,
				// which leaves only index 0.
				if (entry.IsKeyOnly())  { return "" + this.extraParamNames.GetCount(); }
				int count = entry.AsInt();
				while (this.extraParamNames.GetCount() < count) { this.extraParamNames.AddText(""); }
				while (this.extraParamNames.GetCount() > count) { this.extraParamNames.DropAt(count); }
				while (this.extraParamValues.GetCount() < count) { this.extraParamValues.AddText(""); }
				while (this.extraParamValues.GetCount() > count) { this.extraParamValues.DropAt(count); }
				return "";
			}
			else if (entry.MatchesKey("FormVarValue")) {
				int index = entry.ParsedIndex();
				// An index at or beyond the current count returns "" for both reads and writes.
				// FormVarCount therefore has to be set large enough before names or values are
				// assigned.
				if (index >= this.extraParamValues.GetCount()) { return ""; }
				if (entry.IsKeyOnly())  { return this.extraParamValues.GetString(index); }
				this.extraParamValues.InsertAt(index, entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("FormVarName")) {
				// Uses the same bounds rule as FormVarValue. Names and values are kept in separate
				// lists that FormVarCount keeps the same length.
				int index = entry.ParsedIndex();
				if (index >= this.extraParamNames.GetCount()) { return ""; }
				if (entry.IsKeyOnly())  { return this.extraParamNames.GetString(index); }
				this.extraParamNames.InsertAt(index, entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("Office365Resource")) {
				if (entry.IsKeyOnly())  { return this.GetOffice365Resource(); }
				this.SetOffice365Resource(entry.RawValue());
				return "";
			}
			else if (entry.MatchesKey("Office365ServiceCapability")) {
				if (entry.IsKeyOnly())  { return this.office365Capability; }
				this.office365Capability = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("Office365ServiceAPIVersion")) {
				if (entry.IsKeyOnly())  { return this.office365ApiVersion; }
				this.office365ApiVersion = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("Office365ServiceEndpoint")) {
				// Read-only in effect: an entry with a value is accepted but changes nothing.
				if (entry.IsKeyOnly())  { return this.office365Endpoint; }
				return "";
			}
			else if (entry.MatchesKey("IncludeEmptyRedirectURI")) {
				// Written out explicitly, this produces the same "True"/"False" text as the other
				// bool settings.
				if (entry.IsKeyOnly())  { return "" + ((this.includeEmptyRedirectUri) ? "True" : "False"); }
				this.includeEmptyRedirectUri = entry.AsBool();
				return "";
			}
			else if (entry.MatchesKey("AccessTokenExp") && entry.IsKeyOnly()) {
				return "" + this.GetExpiresIn();
			}
			else if (entry.MatchesKey("AuthMethod")) {
				if (entry.IsKeyOnly())  { return "" + this.authMode; }
				this.authMode = entry.AsInt();
				return "";
			}
			else if (entry.MatchesKey("CodeChallengeMethod") || entry.MatchesKey("PKCEChallengeEncoding")) {
				if (entry.IsKeyOnly())  { return "" + this.codeChallengeMethod; }
				this.codeChallengeMethod = entry.AsInt();
				return "";
			}
			else if (entry.MatchesKey("DeviceGrantType")) {
				if (entry.IsKeyOnly())  { return this.deviceGrantType; }
				this.deviceGrantType = entry.RawValue();
				return "";
			}
			else if (entry.MatchesKey("CreateNoWindow")) {
				if (entry.IsKeyOnly())  { return "" + ((this.createNoWindow) ? "True" : "False"); }
				this.createNoWindow = entry.AsBool();
				return "";
			}
			else if (entry.MatchesKey("EncodeBearerToken")) {
				if (entry.IsKeyOnly())  { return "" + ((this.encodeToken) ? "True" : "False"); }
				this.encodeToken = entry.AsBool();
				return "";
			}
			else if (entry.MatchesKey("ResponseSuccessHeading")) {
				// A change to the heading or message clears only SuccessPage. The failure-page
				// keys below clear only FailurePage.
				if (entry.IsKeyOnly())  { return this.SuccessTitle; }
				this.SuccessTitle = entry.Value();
				this.SuccessPage = "";
				return "";
			}
			else if (entry.MatchesKey("ResponseSuccessMessage")) {
				if (entry.IsKeyOnly())  { return this.SuccessBody; }
				this.SuccessBody = entry.Value();
				this.SuccessPage = "";
				return "";
			}
			else if (entry.MatchesKey("ResponseFailureHeading")) {
				if (entry.IsKeyOnly())  { return this.ErrorTitle; }
				this.ErrorTitle = entry.Value();
				this.FailurePage = "";
				return "";
			}
			else if (entry.MatchesKey("ResponseFailureMessage")) {
				if (entry.IsKeyOnly())  { return this.ErrorBody; }
				this.ErrorBody = entry.Value();
				this.FailurePage = "";
				return "";
			}
			else if (entry.MatchesKey("ResponseHelpURL")) {
				if (entry.IsKeyOnly())  { return this.responseHelpUrl; }
				this.responseHelpUrl = entry.Value();
				// Help and license links and both images appear on every page
				// BuildResponsePageAsync builds, so these keys clear both stored pages rather than
				// one.
				this.ClearResponsePages();
				return "";
			}
			else if (entry.MatchesKey("ResponseLicenseURL")) {
				if (entry.IsKeyOnly())  { return this.responseLicenseUrl; }
				this.responseLicenseUrl = entry.Value();
				this.ClearResponsePages();
				return "";
			}
			else if (entry.MatchesKey("ResponseCompanyURL")) {
				if (entry.IsKeyOnly())  { return this.responseCompanyUrl; }
				this.responseCompanyUrl = entry.Value();
				this.ClearResponsePages();
				return "";
			}
			else if (entry.MatchesKey("ResponseProductURL")) {
				if (entry.IsKeyOnly())  { return this.responseProductUrl; }
				this.responseProductUrl = entry.Value();
				this.ClearResponsePages();
				return "";
			}
			else if (entry.MatchesKey("ResponseProductImage")) {
				if (entry.IsKeyOnly())  { return this.responseProductImage; }
				this.responseProductImage = entry.Value();
				this.ClearResponsePages();
				return "";
			}
			else if (entry.MatchesKey("ResponseCompanyImage")) {
				if (entry.IsKeyOnly())  { return this.responseCompanyImage; }
				this.responseCompanyImage = entry.Value();
				this.ClearResponsePages();
				return "";
			}
			else if (entry.MatchesKey("Microsoft365AdminConsentTenant") && entry.IsKeyOnly()) {
				return this.Tenant;
			}
			else if (entry.MatchesKey("Microsoft365AdminConsentError") && entry.IsKeyOnly()) {
				return this.Error;
			}
			else if (entry.MatchesKey("Microsoft365AdminConsentErrorDesc") && entry.IsKeyOnly()) {
				return this.ErrorDescription;
			}
			else if (entry.MatchesKey("Username") || entry.MatchesKey("PasswordGrantUsername")) {
				if (entry.IsKeyOnly())  { return this.username; }
				this.username = entry.Value();
				return "";
			}
			else if (entry.MatchesKey("IncludeClientCredsInBody")) {
				if (entry.IsKeyOnly())  { return "" + (this.credentialsInBody ? "True" : "False"); }
				this.credentialsInBody = entry.AsBool();
				return "";
			}
			else if (entry.MatchesKey("PKCEVerifier")) {
				if (entry.IsKeyOnly())  { return this.GetPkceVerifier(); }
				this.SetPkceVerifier(entry.RawValue());
				return "";
			}
			else {
				// Every key not matched above, including keyed-only names given a value, is
				// handled by the base class.
				return await base.HandleOptionAsync(entry);
			}
			// Reached by read-only keys given a value and by JWTXChild* lookups with an index out
			// of range.
			return "";
		}

		/// <summary>
		/// Waits for authorization and then resets the completion waiter. The finally block makes
		/// the reset happen even when WaitAuthAsync throws.
		/// </summary>
		public async Task WaitAuthAndReleaseAsync(int index) {
			try
			{
				await this.WaitAuthAsync(index);
			}
			finally
			{
				// The reset happens only when the current thread is the one stored as OwnerKey and
				// the waiter is not empty. Calls from other threads leave it untouched.
				if (ReferenceEquals(ThreadUtil.GetCurrentThread(), this.OwnerKey) && !this.completionWaiter.IsEmpty()) {
					await this.completionWaiter.ResetAsync();
				}
			}
		}

		/// <summary>
		/// Assembles a complete HTML page. The title appears in both the &lt;title&gt; element and
		/// the result header. The message goes into a single paragraph. Optional fragments are
		/// empty strings when their settings are empty.
		/// </summary>
		public async Task<String> BuildResponsePageAsync(string title, string message) {
			string productIconHtml = "";
			string logoHtml = "";
			// Help and license links are each emitted only when their URL is non-empty, and each
			// opens in a new tab. Both go in the right-hand legal area.
			string helpLinkHtml = (this.responseHelpUrl.Length > 0) ? "            <a href=\"" + this.responseHelpUrl + "\" target=\"_blank\">Help</a>\n" : "";
			string licenseLinkHtml = (this.responseLicenseUrl.Length > 0) ? "            <a href=\"" + this.responseLicenseUrl + "\" target=\"_blank\">License</a>\n" : "";
			// The product icon block is built only when a product image is set. Its link uses
			// responseProductUrl even if that URL is empty.
			if (this.responseProductImage.Length > 0) {
				string productUrl = this.responseProductUrl;
				string productIcon = await this.EmbedProductImageAsync();
				productIconHtml = "            <div class=\"product-icon\">\n              <a href=\"" + productUrl + "\">\n                " + productIcon + "\n              </a>\n            </div>\n";
			}
			// The company logo works the same way and goes in the left-hand legal area, linked to
			// responseCompanyUrl.
			if (this.responseCompanyImage.Length > 0) {
				string companyUrl = this.responseCompanyUrl;
				string companyLogo = await this.EmbedCompanyImageAsync();
				logoHtml = "            <div class=\"logo\">\n              <a href=\"" + companyUrl + "\">\n                " + companyLogo + "\n              </a>\n            </div>\n";
			}
			// Layout: a centered result box holds the header, then the body with the optional icon
			// and the message. A legal row below holds the logo on the left and the links on the
			// right. Empty fragments leave those containers present but empty.
			return "<!DOCTYPE html>\n" + "<html xmlns=\"http://www.w3.org/1999/xhtml\">" + "\n" + "<head>\n  <title>" + title + "</title>\n  <style>\n      body {\n        font: 16px \"Segoe UI\", \"Helvetica Neue\", Tahoma, Arial, Verdana, sans-serif;\n        color: #373f43;\n        margin: 0;\n        padding: 0;\n        width: 100%;\n        height: 100%;\n      }\n      img {\n        width: 100%;\n      }\n      #header_container {\n        height: 70px;\n        position: fixed;\n        top: 0;\n        border-bottom: solid 1px gainsboro;\n        background-color: #fff;\n        z-index: 900;\n      }\n      #main .container {\n        width: 100vw;\n        height: 100vh;\n        text-align: center;\n      }\n      .menu-row {\n        display: flex;\n        align-items: center;\n        justify-content: space-between;\n        flex-flow: wrap;\n        min-height: 70px;\n        padding: 0 15px;\n        position: relative;\n      }\n      .row *,\n      .row ::after,\n      .row ::before {\n        -webkit-box-sizing: border-box;\n        -moz-box-sizing: border-box;\n        box-sizing: border-box;\n      }\n      .section-menu {\n        width: 100%;\n      }\n      .section-menu .row,\n      #submenu_container .row {\n        margin: 0;\n      }\n      .menu-logo-column {\n        width: 20% \\9;\n      }\n      a {\n        color: #177cb8;\n        text-decoration: none;\n      }\n      #footer {\n        position: absolute;\n        bottom: 0;\n        width: 100%;\n        height: 2.5rem;\n      }\n      .fixed-footer {\n        width: 100%;\n        position: fixed;\n        bottom: 0;\n        border-top: solid 1px #f1f1f1;\n        padding: 1em 0;\n      }\n      .result {\n        width: calc(100% - 40px);\n        max-width: 500px;\n        left: 0;\n        right: 0;\n        margin-left: auto;\n        margin-right: auto;\n        position: absolute;\n        top: calc(50% - 50px);\n        -ms-transform: translateY(-50%);\n        transform: translateY(-50%);\n        padding: 20px;\n      }\n      @media screen and (max-width: 901px) {\n        .result {\n          top: 50%;\n        }\n      }\n      .result-container {\n        width: 100%;\n        height: 100%;\n        border-radius: 5px;\n        border: 1px #cecece solid;\n      }\n      .result-header {\n        padding: 15px 30px;\n        border-bottom: 1px #cecece solid;\n        text-align: center;\n        font-weight: bolder;\n      }\n      .result-body {\n        padding: 50px 30px 30px;\n      }\n      .product-icon {\n        width: 150px;\n        height: auto;\n        margin: 30px auto 60px;\n      }\n      .result-body p {\n        font-size: 15px;\n        text-align: center;\n        margin: 0 0 5px 0;\n      }\n      .result-legal {\n        padding: 10px;\n        font-size: 13px;\n      }\n      .result-legal .left {\n        float: left;\n      }\n      .result-legal .left .logo {\n        width: 120px;\n        display: block;\n      }\n      .result-legal .left .logo > svg {\n        width: 100%;\n      }\n      .result-legal .right {\n        text-align: right;\n      }\n      .result-legal .right a {\n        color: #aeaeae;\n        margin: 0 5px;\n      }\n    </style>\n</head>\n" + "<body>\n" + "  <div id=\"main\">\n" + "    <div class=\"container\">\n" + "      <div class=\"result\">\n" + "        <div class=\"result-container\">\n" + "          <div class=\"result-header\">" + title + "</div>\n" + "          <div class=\"result-body\">\n" + productIconHtml + "            <div class=\"result-text\">\n" + "              <p>" + message + "</p>\n" + "            </div>\n" + "          </div>\n" + "        </div>\n" + "        <div class=\"result-legal\">\n" + "          <div class=\"left\">\n" + logoHtml + "          </div>\n" + "          <div class=\"right\">\n" + helpLinkHtml + licenseLinkHtml + "          </div>\n" + "        </div>\n" + "      </div>\n" + "    </div>\n" + "  </div>\n" + "</body>\n" + "</html>";
		}
	}
}
