using System;
using System.Globalization;
using System.Threading.Tasks;

namespace BlobStorage {
	internal partial class AuthClient : HttpClientSession {

		public async Task ValidateTokenAsync() {
			this.tokenInfoNames.Clear();
			this.tokenInfoValues.Clear();
			MailException ex = null;
			try
			{
				this.SetRequestBody(Defaults.bbw);
				this.SetRequestUrl(this.tokenInfoUrl + "?access_token=" + this.GetOAuthToken());
				await this.SendRequestAsync(1);
			}
			catch (MailException e) {
				ex = e;
			}
			string xml = this.bcj.V(this.IsAutomatic());
			if (ex != null && IsEmpty(xml)) {
				throw ex;
			}
			string err_msg = "";
			xml = xml.Trim();
			if (xml.StartsWith("{", StringComparison.Ordinal)) {
				this.responseJson.Reset();
				this.responseJson.SetStreamingEnabled(true);
				this.responseJson.SetUseMasterThread(true);
				this.responseJson.SetSourceText(xml); await this.responseJson.ReadInputAsync();
				this.responseJson.SetPendingError("/json");
				XmlTreeNode elem = this.responseJson.GetUseMasterThread().U();
				while (elem != null) {
					string name = elem.r().ToLower(CultureInfo.InvariantCulture);
					string content = elem.pp();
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
			if (ex != null) {
				throw new MailException(ex.GetCode(), err_msg);
			}
		}

		public async Task<String> ConfigAsync(ConfigEntry2 t) {
			if (t.MatchesKey("AuthorizationURL")) {
				if (t.IsKeyOnly())  { return this.authorizationUrl; }
				this.authorizationUrl = t.RawValue();
				this.rebuildAuthorizationUrl = IsEmpty(this.authorizationUrl);
				return "";
			}
			else if (t.MatchesKey("WebServerHost")) {
				if (t.IsKeyOnly())  { return this.webServerHost; }
				this.webServerHost = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("ReUseWebServer")) {
				if (t.IsKeyOnly())  { return "" + this.reuseWebServer; }
				this.reuseWebServer = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("AuthorizationTokenType")) {
				if (t.IsKeyOnly())  { return this.GetTokenType(); }
				this.SetTokenType(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("WebServerResponse")) {
				if (t.IsKeyOnly())  { return this.GetWebServerResponse(); }
				this.SetWebServerResponse(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("WebServerFailedResponse")) {
				if (t.IsKeyOnly())  { return this.GetWebServerFailedResponse(); }
				this.SetWebServerFailedResponse(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("PollingInterval")) {
				if (t.IsKeyOnly())  { return "" + this.pollInterval; }
				this.pollInterval = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("BrowserResponseTimeout")) {
				if (t.IsKeyOnly())  { return "" + this.browserResponseTimeout; }
				this.browserResponseTimeout = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("DeviceUserCode") && t.IsKeyOnly()) {
				return this.GetResponseValue("user_code");
			}
			else if (t.MatchesKey("TokenInfoURL")) {
				if (t.IsKeyOnly())  { return "" + this.tokenInfoUrl; }
				this.tokenInfoUrl = t.Value();
				return "";
			}
			else if (t.MatchesKey("ValidateToken")) {
				await this.ValidateTokenAsync();
				return "";
			}
			else if (t.MatchesKey("TokenInfoFieldCount")) {
				if (t.IsKeyOnly())  { return "" + this.tokenInfoNames.Count; }
			}
			else if (t.MatchesKey("TokenInfoFieldName")) {
				if (t.IsKeyOnly())  { return "" + this.tokenInfoNames[t.ParsedIndex()]; }
			}
			else if (t.MatchesKey("TokenInfoFieldValue")) {
				if (t.IsKeyOnly())  { return "" + this.tokenInfoValues[t.ParsedIndex()]; }
			}
			else if (t.MatchesKey("JWTCertStoreType")) {
				if (t.IsKeyOnly())  { return "" + this.jwtCertStoreType; }
				this.jwtCertStoreType = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("JWTCertStore")) {
				if (t.IsKeyOnly())  { return this.jwtCertStore; }
				this.jwtCertStore = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTCertStorePassword")) {
				if (t.IsKeyOnly())  { return this.jwtCertStorePassword; }
				this.jwtCertStorePassword = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTCertSubject")) {
				if (t.IsKeyOnly())  { return this.jwtCertSubject; }
				this.jwtCertSubject = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTIssuer")) {
				if (t.IsKeyOnly())  { return this.jwtIssuer; }
				this.jwtIssuer = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTAudience")) {
				if (t.IsKeyOnly())  { return this.jwtAudience; }
				this.jwtAudience = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTSubject")) {
				if (t.IsKeyOnly())  { return this.jwtSubject; }
				this.jwtSubject = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTSignatureAlgorithm")) {
				if (t.IsKeyOnly())  { return this.GetJwtSignatureAlgorithm(); }
				this.SetJwtSignatureAlgorithm(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("JWTValidityTime")) {
				if (t.IsKeyOnly())  { return "" + this.jwtValidityTime; }
				this.jwtValidityTime = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("JWTHeader")) {
				if (t.IsKeyOnly())  { return this.GetJwtHeader(); }
				this.SetJwtHeader(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("JWTServiceProvider")) {
				if (t.IsKeyOnly())  { return "" + this.jwtServiceProvider; }
				this.jwtServiceProvider = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("JWTPayload")) {
				if (t.IsKeyOnly())  { return this.jwtPayload; }
			}
			else if (t.MatchesKey("JWTXPath")) {
				if (t.IsKeyOnly())  { return this.jwtJson.GetLastToken(); }
				this.jwtJson.SetPendingError(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("JWTXText")) {
				if (t.IsKeyOnly())  { return this.jwtJson.GetErrorMessage(); }
			}
			else if (t.MatchesKey("JWTXChildCount")) {
				if (t.IsKeyOnly())  { return "" + this.jwtJson.GetIndentLevel(); }
			}
			else if (t.MatchesKey("JWTXChildName")) {
				if (t.IsKeyOnly()) {
					int index = t.ParsedIndex();
					if (index >= 0 && index < this.jwtJson.GetIndentLevel()) {
						return ((XmlTreeNode)this.jwtJson.GetEvents()[index]).r();
					}
				}
			}
			else if (t.MatchesKey("JWTXChildXText")) {
				if (t.IsKeyOnly()) {
					int index = t.ParsedIndex();
					if (index >= 0 && index < this.jwtJson.GetIndentLevel()) {
						return ((XmlTreeNode)this.jwtJson.GetEvents()[index]).pp();
					}
				}
			}
			else if (t.MatchesKey("JWTXElement")) {
				if (t.IsKeyOnly())  { return this.jwtJson.GetTimeout(); }
			}
			else if (t.MatchesKey("JWTXParent")) {
				if (t.IsKeyOnly())  { return this.jwtJson.GetRecordFileName(); }
			}
			else if (t.MatchesKey("JWTXSubTree")) {
				if (t.IsKeyOnly())  { return this.jwtJson.ResetState3(); }
			}
			else if (t.MatchesKey("FormVarCount")) {
				if (t.IsKeyOnly())  { return "" + this.extraParamNames.GetCount(); }
				int count = t.AsInt();
				this.extraParamNames.DropAt(count);
				this.extraParamValues.DropAt(count);
				return "";
			}
			else if (t.MatchesKey("FormVarValue")) {
				int index = t.ParsedIndex();
				if (index >= this.extraParamValues.GetCount()) { return ""; }
				if (t.IsKeyOnly())  { return this.extraParamValues.GetString(index); }
				this.extraParamValues.InsertAt(index, t.RawValue());
				return "";
			}
			else if (t.MatchesKey("FormVarName")) {
				int index = t.ParsedIndex();
				if (index >= this.extraParamNames.GetCount()) { return ""; }
				if (t.IsKeyOnly())  { return this.extraParamNames.GetString(index); }
				this.extraParamNames.InsertAt(index, t.RawValue());
				return "";
			}
			else if (t.MatchesKey("Office365Resource")) {
				if (t.IsKeyOnly())  { return this.GetOffice365Resource(); }
				this.SetOffice365Resource(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("Office365ServiceCapability")) {
				if (t.IsKeyOnly())  { return this.office365Capability; }
				this.office365Capability = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("Office365ServiceAPIVersion")) {
				if (t.IsKeyOnly())  { return this.office365ApiVersion; }
				this.office365ApiVersion = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("Office365ServiceEndpoint")) {
				if (t.IsKeyOnly())  { return this.office365Endpoint; }
				return "";
			}
			else if (t.MatchesKey("IncludeEmptyRedirectURI")) {
				if (t.IsKeyOnly())  { return "" + ((this.includeEmptyRedirectUri) ? "True" : "False"); }
				this.includeEmptyRedirectUri = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("AccessTokenExp") && t.IsKeyOnly()) {
				return "" + this.GetExpiresIn();
			}
			else if (t.MatchesKey("AuthMethod")) {
				if (t.IsKeyOnly())  { return "" + this.authMode; }
				this.authMode = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("CodeChallengeMethod") || t.MatchesKey("PKCEChallengeEncoding")) {
				if (t.IsKeyOnly())  { return "" + this.codeChallengeMethod; }
				this.codeChallengeMethod = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("DeviceGrantType")) {
				if (t.IsKeyOnly())  { return this.deviceGrantType; }
				this.deviceGrantType = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("CreateNoWindow")) {
				if (t.IsKeyOnly())  { return "" + ((this.createNoWindow) ? "True" : "False"); }
				this.createNoWindow = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("EncodeBearerToken")) {
				if (t.IsKeyOnly())  { return "" + ((this.encodeToken) ? "True" : "False"); }
				this.encodeToken = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("ResponseSuccessHeading")) {
				if (t.IsKeyOnly())  { return this.SuccessTitle; }
				this.SuccessTitle = t.Value();
				this.SuccessPage = "";
				return "";
			}
			else if (t.MatchesKey("ResponseSuccessMessage")) {
				if (t.IsKeyOnly())  { return this.SuccessBody; }
				this.SuccessBody = t.Value();
				this.SuccessPage = "";
				return "";
			}
			else if (t.MatchesKey("ResponseFailureHeading")) {
				if (t.IsKeyOnly())  { return this.ErrorTitle; }
				this.ErrorTitle = t.Value();
				this.FailurePage = "";
				return "";
			}
			else if (t.MatchesKey("ResponseFailureMessage")) {
				if (t.IsKeyOnly())  { return this.ErrorBody; }
				this.ErrorBody = t.Value();
				this.FailurePage = "";
				return "";
			}
			else if (t.MatchesKey("ResponseHelpURL")) {
				if (t.IsKeyOnly())  { return this.responseHelpUrl; }
				this.responseHelpUrl = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseLicenseURL")) {
				if (t.IsKeyOnly())  { return this.responseLicenseUrl; }
				this.responseLicenseUrl = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseCompanyURL")) {
				if (t.IsKeyOnly())  { return this.responseCompanyUrl; }
				this.responseCompanyUrl = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseProductURL")) {
				if (t.IsKeyOnly())  { return this.responseProductUrl; }
				this.responseProductUrl = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseProductImage")) {
				if (t.IsKeyOnly())  { return this.responseProductImage; }
				this.responseProductImage = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseCompanyImage")) {
				if (t.IsKeyOnly())  { return this.responseCompanyImage; }
				this.responseCompanyImage = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("Microsoft365AdminConsentTenant") && t.IsKeyOnly()) {
				return this.Tenant;
			}
			else if (t.MatchesKey("Microsoft365AdminConsentError") && t.IsKeyOnly()) {
				return this.Error;
			}
			else if (t.MatchesKey("Microsoft365AdminConsentErrorDesc") && t.IsKeyOnly()) {
				return this.ErrorDescription;
			}
			else if (t.MatchesKey("Username") || t.MatchesKey("PasswordGrantUsername")) {
				if (t.IsKeyOnly())  { return this.username; }
				this.username = t.Value();
				return "";
			}
			else if (t.MatchesKey("IncludeClientCredsInBody")) {
				if (t.IsKeyOnly())  { return "" + (this.credentialsInBody ? "True" : "False"); }
				this.credentialsInBody = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("PKCEVerifier")) {
				if (t.IsKeyOnly())  { return this.GetPkceVerifier(); }
				this.SetPkceVerifier(t.RawValue());
				return "";
			}
			else {
				return await base.HandleOptionAsync(t);
			}
			return "";
		}

		public async Task WaitAuthAndReleaseAsync(int index) {
			try
			{
				await this.WaitAuthAsync(index);
			}
			finally
			{
				if (ReferenceEquals(ThreadUtil.GetCurrentThread(), this.OwnerKey) && !this.completionWaiter.IsEmpty()) {
					await this.completionWaiter.ResetAsync();
				}
			}
		}

		public async Task<String> BuildResponsePageAsync(string title, string message) {
			string productIconHtml = "";
			string logoHtml = "";
			string helpLinkHtml = (this.responseHelpUrl.Length > 0) ? "            <a href=\"" + this.responseHelpUrl + "\" target=\"_blank\">Help</a>\n" : "";
			string licenseLinkHtml = (this.responseLicenseUrl.Length > 0) ? "            <a href=\"" + this.responseLicenseUrl + "\" target=\"_blank\">License</a>\n" : "";
			if (this.responseProductImage.Length > 0) {
				string productUrl = this.responseProductUrl;
				string productIcon = await this.FetchStringAsync();
				productIconHtml = "            <div class=\"product-icon\">\n              <a href=\"" + productUrl + "\">\n                " + productIcon + "\n              </a>\n            </div>\n";
			}
			if (this.responseCompanyImage.Length > 0) {
				string companyUrl = this.responseCompanyUrl;
				string companyLogo = await this.FetchTokenAsync();
				logoHtml = "            <div class=\"logo\">\n              <a href=\"" + companyUrl + "\">\n                " + companyLogo + "\n              </a>\n            </div>\n";
			}
			return "<!DOCTYPE html>\n" + "<html xmlns=\"http://www.w3.org/1999/xhtml\">" + "\n" + "<head>\n  <title>" + title + "</title>\n  <style>\n      body {\n        font: 16px \"Segoe UI\", \"Helvetica Neue\", Tahoma, Arial, Verdana, sans-serif;\n        color: #373f43;\n        margin: 0;\n        padding: 0;\n        width: 100%;\n        height: 100%;\n      }\n      img {\n        width: 100%;\n      }\n      #header_container {\n        height: 70px;\n        position: fixed;\n        top: 0;\n        border-bottom: solid 1px gainsboro;\n        background-color: #fff;\n        z-index: 900;\n      }\n      #main .container {\n        width: 100vw;\n        height: 100vh;\n        text-align: center;\n      }\n      .menu-row {\n        display: flex;\n        align-items: center;\n        justify-content: space-between;\n        flex-flow: wrap;\n        min-height: 70px;\n        padding: 0 15px;\n        position: relative;\n      }\n      .row *,\n      .row ::after,\n      .row ::before {\n        -webkit-box-sizing: border-box;\n        -moz-box-sizing: border-box;\n        box-sizing: border-box;\n      }\n      .section-menu {\n        width: 100%;\n      }\n      .section-menu .row,\n      #submenu_container .row {\n        margin: 0;\n      }\n      .menu-logo-column {\n        width: 20% \\9;\n      }\n      a {\n        color: #177cb8;\n        text-decoration: none;\n      }\n      #footer {\n        position: absolute;\n        bottom: 0;\n        width: 100%;\n        height: 2.5rem;\n      }\n      .fixed-footer {\n        width: 100%;\n        position: fixed;\n        bottom: 0;\n        border-top: solid 1px #f1f1f1;\n        padding: 1em 0;\n      }\n      .result {\n        width: calc(100% - 40px);\n        max-width: 500px;\n        left: 0;\n        right: 0;\n        margin-left: auto;\n        margin-right: auto;\n        position: absolute;\n        top: calc(50% - 50px);\n        -ms-transform: translateY(-50%);\n        transform: translateY(-50%);\n        padding: 20px;\n      }\n      @media screen and (max-width: 901px) {\n        .result {\n          top: 50%;\n        }\n      }\n      .result-container {\n        width: 100%;\n        height: 100%;\n        border-radius: 5px;\n        border: 1px #cecece solid;\n      }\n      .result-header {\n        padding: 15px 30px;\n        border-bottom: 1px #cecece solid;\n        text-align: center;\n        font-weight: bolder;\n      }\n      .result-body {\n        padding: 50px 30px 30px;\n      }\n      .product-icon {\n        width: 150px;\n        height: auto;\n        margin: 30px auto 60px;\n      }\n      .result-body p {\n        font-size: 15px;\n        text-align: center;\n        margin: 0 0 5px 0;\n      }\n      .result-legal {\n        padding: 10px;\n        font-size: 13px;\n      }\n      .result-legal .left {\n        float: left;\n      }\n      .result-legal .left .logo {\n        width: 120px;\n        display: block;\n      }\n      .result-legal .left .logo > svg {\n        width: 100%;\n      }\n      .result-legal .right {\n        text-align: right;\n      }\n      .result-legal .right a {\n        color: #aeaeae;\n        margin: 0 5px;\n      }\n    </style>\n</head>\n" + "<body>\n" + "  <div id=\"main\">\n" + "    <div class=\"container\">\n" + "      <div class=\"result\">\n" + "        <div class=\"result-container\">\n" + "          <div class=\"result-header\">" + title + "</div>\n" + "          <div class=\"result-body\">\n" + productIconHtml + "            <div class=\"result-text\">\n" + "              <p>" + message + "</p>\n" + "            </div>\n" + "          </div>\n" + "        </div>\n" + "        <div class=\"result-legal\">\n" + "          <div class=\"left\">\n" + logoHtml + "          </div>\n" + "          <div class=\"right\">\n" + helpLinkHtml + licenseLinkHtml + "          </div>\n" + "        </div>\n" + "      </div>\n" + "    </div>\n" + "  </div>\n" + "</body>\n" + "</html>";
		}
	}
}
