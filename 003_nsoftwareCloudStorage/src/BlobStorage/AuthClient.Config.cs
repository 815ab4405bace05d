using System;
using System.Globalization;
using System.Threading.Tasks;

namespace BlobStorage {
	internal partial class AuthClient : HttpClientSession {

		public async Task ValidateTokenAsync() {
			this.hhq.Clear();
			this.hhr.Clear();
			MailException ex = null;
			try
			{
				this.BZ(Defaults.bbw);
				this.BF(this.G + "?access_token=" + this.I());
				await this.Bj(1);
			}
			catch (MailException e) {
				ex = e;
			}
			string xml = this.bcj.V(this.IsAutomatic());
			if (ex != null && KY(xml)) {
				throw ex;
			}
			string err_msg = "";
			xml = xml.Trim();
			if (xml.StartsWith("{", StringComparison.Ordinal)) {
				this.hhf.Reset();
				this.hhf.SetStreamingEnabled(true);
				this.hhf.SetUseMasterThread(true);
				this.hhf.SetSourceText(xml); await this.hhf.ReadInputAsync();
				this.hhf.SetPendingError("/json");
				XmlTreeNode elem = this.hhf.GetUseMasterThread().U();
				while (elem != null) {
					string name = elem.r().ToLower(CultureInfo.InvariantCulture);
					string content = elem.pp();
					if (name.Equals("error")) {
						err_msg = content;
					}
					this.hhq.Add(name);
					this.hhr.Add(content);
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
				if (t.IsKeyOnly())  { return this.E; }
				this.E = t.RawValue();
				this.hgw = KY(this.E);
				return "";
			}
			else if (t.MatchesKey("WebServerHost")) {
				if (t.IsKeyOnly())  { return this.hhe; }
				this.hhe = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("ReUseWebServer")) {
				if (t.IsKeyOnly())  { return "" + this.hhc; }
				this.hhc = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("AuthorizationTokenType")) {
				if (t.IsKeyOnly())  { return this.pI(); }
				this.KK(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("WebServerResponse")) {
				if (t.IsKeyOnly())  { return this.pD(); }
				this.KX(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("WebServerFailedResponse")) {
				if (t.IsKeyOnly())  { return this.pH(); }
				this.KU(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("PollingInterval")) {
				if (t.IsKeyOnly())  { return "" + this.pollInterval; }
				this.pollInterval = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("BrowserResponseTimeout")) {
				if (t.IsKeyOnly())  { return "" + this.d; }
				this.d = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("DeviceUserCode") && t.IsKeyOnly()) {
				return this.Kz("user_code");
			}
			else if (t.MatchesKey("TokenInfoURL")) {
				if (t.IsKeyOnly())  { return "" + this.G; }
				this.G = t.Value();
				return "";
			}
			else if (t.MatchesKey("ValidateToken")) {
				await this.ValidateTokenAsync();
				return "";
			}
			else if (t.MatchesKey("TokenInfoFieldCount")) {
				if (t.IsKeyOnly())  { return "" + this.hhq.Count; }
			}
			else if (t.MatchesKey("TokenInfoFieldName")) {
				if (t.IsKeyOnly())  { return "" + this.hhq[t.ParsedIndex()]; }
			}
			else if (t.MatchesKey("TokenInfoFieldValue")) {
				if (t.IsKeyOnly())  { return "" + this.hhr[t.ParsedIndex()]; }
			}
			else if (t.MatchesKey("JWTCertStoreType")) {
				if (t.IsKeyOnly())  { return "" + this.hhu; }
				this.hhu = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("JWTCertStore")) {
				if (t.IsKeyOnly())  { return this.F; }
				this.F = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTCertStorePassword")) {
				if (t.IsKeyOnly())  { return this.baseUrl; }
				this.baseUrl = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTCertSubject")) {
				if (t.IsKeyOnly())  { return this.hhv; }
				this.hhv = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTIssuer")) {
				if (t.IsKeyOnly())  { return this.hhx; }
				this.hhx = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTAudience")) {
				if (t.IsKeyOnly())  { return this.hhy; }
				this.hhy = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTSubject")) {
				if (t.IsKeyOnly())  { return this.hhw; }
				this.hhw = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("JWTSignatureAlgorithm")) {
				if (t.IsKeyOnly())  { return this.IU(); }
				this.Es(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("JWTValidityTime")) {
				if (t.IsKeyOnly())  { return "" + this.hia; }
				this.hia = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("JWTHeader")) {
				if (t.IsKeyOnly())  { return this.pg(); }
				this.Kh(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("JWTServiceProvider")) {
				if (t.IsKeyOnly())  { return "" + this.hib; }
				this.hib = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("JWTPayload")) {
				if (t.IsKeyOnly())  { return this.hht; }
			}
			else if (t.MatchesKey("JWTXPath")) {
				if (t.IsKeyOnly())  { return this.hhg.GetLastToken(); }
				this.hhg.SetPendingError(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("JWTXText")) {
				if (t.IsKeyOnly())  { return this.hhg.GetErrorMessage(); }
			}
			else if (t.MatchesKey("JWTXChildCount")) {
				if (t.IsKeyOnly())  { return "" + this.hhg.GetIndentLevel(); }
			}
			else if (t.MatchesKey("JWTXChildName")) {
				if (t.IsKeyOnly()) {
					int index = t.ParsedIndex();
					if (index >= 0 && index < this.hhg.GetIndentLevel()) {
						return ((XmlTreeNode)this.hhg.GetEvents()[index]).r();
					}
				}
			}
			else if (t.MatchesKey("JWTXChildXText")) {
				if (t.IsKeyOnly()) {
					int index = t.ParsedIndex();
					if (index >= 0 && index < this.hhg.GetIndentLevel()) {
						return ((XmlTreeNode)this.hhg.GetEvents()[index]).pp();
					}
				}
			}
			else if (t.MatchesKey("JWTXElement")) {
				if (t.IsKeyOnly())  { return this.hhg.GetTimeout(); }
			}
			else if (t.MatchesKey("JWTXParent")) {
				if (t.IsKeyOnly())  { return this.hhg.GetRecordFileName(); }
			}
			else if (t.MatchesKey("JWTXSubTree")) {
				if (t.IsKeyOnly())  { return this.hhg.ResetState3(); }
			}
			else if (t.MatchesKey("FormVarCount")) {
				if (t.IsKeyOnly())  { return "" + this.hic.GetCount(); }
				int count = t.AsInt();
				this.hic.DropAt(count);
				this.hid.DropAt(count);
				return "";
			}
			else if (t.MatchesKey("FormVarValue")) {
				int index = t.ParsedIndex();
				if (index >= this.hid.GetCount()) { return ""; }
				if (t.IsKeyOnly())  { return this.hid.GetString(index); }
				this.hid.InsertAt(index, t.RawValue());
				return "";
			}
			else if (t.MatchesKey("FormVarName")) {
				int index = t.ParsedIndex();
				if (index >= this.hic.GetCount()) { return ""; }
				if (t.IsKeyOnly())  { return this.hic.GetString(index); }
				this.hic.InsertAt(index, t.RawValue());
				return "";
			}
			else if (t.MatchesKey("Office365Resource")) {
				if (t.IsKeyOnly())  { return this.Io(); }
				this.EB(t.RawValue());
				return "";
			}
			else if (t.MatchesKey("Office365ServiceCapability")) {
				if (t.IsKeyOnly())  { return this.TT; }
				this.TT = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("Office365ServiceAPIVersion")) {
				if (t.IsKeyOnly())  { return this.Tr; }
				this.Tr = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("Office365ServiceEndpoint")) {
				if (t.IsKeyOnly())  { return this.TE; }
				return "";
			}
			else if (t.MatchesKey("IncludeEmptyRedirectURI")) {
				if (t.IsKeyOnly())  { return "" + ((this.hif) ? "True" : "False"); }
				this.hif = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("AccessTokenExp") && t.IsKeyOnly()) {
				return "" + this.pE();
			}
			else if (t.MatchesKey("AuthMethod")) {
				if (t.IsKeyOnly())  { return "" + this.authMode; }
				this.authMode = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("CodeChallengeMethod") || t.MatchesKey("PKCEChallengeEncoding")) {
				if (t.IsKeyOnly())  { return "" + this.hih; }
				this.hih = t.AsInt();
				return "";
			}
			else if (t.MatchesKey("DeviceGrantType")) {
				if (t.IsKeyOnly())  { return this.Tm; }
				this.Tm = t.RawValue();
				return "";
			}
			else if (t.MatchesKey("CreateNoWindow")) {
				if (t.IsKeyOnly())  { return "" + ((this.him) ? "True" : "False"); }
				this.him = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("EncodeBearerToken")) {
				if (t.IsKeyOnly())  { return "" + ((this.hil) ? "True" : "False"); }
				this.hil = t.AsBool();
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
				if (t.IsKeyOnly())  { return this.pendingCode; }
				this.pendingCode = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseLicenseURL")) {
				if (t.IsKeyOnly())  { return this.pendingState; }
				this.pendingState = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseCompanyURL")) {
				if (t.IsKeyOnly())  { return this.TW; }
				this.TW = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseProductURL")) {
				if (t.IsKeyOnly())  { return this.TG; }
				this.TG = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseProductImage")) {
				if (t.IsKeyOnly())  { return this.TJ; }
				this.TJ = t.Value();
				this.ClearTokens();
				return "";
			}
			else if (t.MatchesKey("ResponseCompanyImage")) {
				if (t.IsKeyOnly())  { return this.TF; }
				this.TF = t.Value();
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
				if (t.IsKeyOnly())  { return this.y; }
				this.y = t.Value();
				return "";
			}
			else if (t.MatchesKey("IncludeClientCredsInBody")) {
				if (t.IsKeyOnly())  { return "" + (this.w ? "True" : "False"); }
				this.w = t.AsBool();
				return "";
			}
			else if (t.MatchesKey("PKCEVerifier")) {
				if (t.IsKeyOnly())  { return this.Q(); }
				this.Q(t.RawValue());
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
				if (ReferenceEquals(ThreadUtil.v(), this.OwnerKey) && !this.completionWaiter.r()) {
					await this.completionWaiter.P();
				}
			}
		}

		public async Task<String> BuildResponsePageAsync(string title, string message) {
			string productIconHtml = "";
			string logoHtml = "";
			string helpLinkHtml = (this.pendingCode.Length > 0) ? "            <a href=\"" + this.pendingCode + "\" target=\"_blank\">Help</a>\n" : "";
			string licenseLinkHtml = (this.pendingState.Length > 0) ? "            <a href=\"" + this.pendingState + "\" target=\"_blank\">License</a>\n" : "";
			if (this.TJ.Length > 0) {
				string productUrl = this.TG;
				string productIcon = await this.FetchStringAsync();
				productIconHtml = "            <div class=\"product-icon\">\n              <a href=\"" + productUrl + "\">\n                " + productIcon + "\n              </a>\n            </div>\n";
			}
			if (this.TF.Length > 0) {
				string companyUrl = this.TW;
				string companyLogo = await this.FetchTokenAsync();
				logoHtml = "            <div class=\"logo\">\n              <a href=\"" + companyUrl + "\">\n                " + companyLogo + "\n              </a>\n            </div>\n";
			}
			return "<!DOCTYPE html>\n" + "<html xmlns=\"http://www.w3.org/1999/xhtml\">" + "\n" + "<head>\n  <title>" + title + "</title>\n  <style>\n      body {\n        font: 16px \"Segoe UI\", \"Helvetica Neue\", Tahoma, Arial, Verdana, sans-serif;\n        color: #373f43;\n        margin: 0;\n        padding: 0;\n        width: 100%;\n        height: 100%;\n      }\n      img {\n        width: 100%;\n      }\n      #header_container {\n        height: 70px;\n        position: fixed;\n        top: 0;\n        border-bottom: solid 1px gainsboro;\n        background-color: #fff;\n        z-index: 900;\n      }\n      #main .container {\n        width: 100vw;\n        height: 100vh;\n        text-align: center;\n      }\n      .menu-row {\n        display: flex;\n        align-items: center;\n        justify-content: space-between;\n        flex-flow: wrap;\n        min-height: 70px;\n        padding: 0 15px;\n        position: relative;\n      }\n      .row *,\n      .row ::after,\n      .row ::before {\n        -webkit-box-sizing: border-box;\n        -moz-box-sizing: border-box;\n        box-sizing: border-box;\n      }\n      .section-menu {\n        width: 100%;\n      }\n      .section-menu .row,\n      #submenu_container .row {\n        margin: 0;\n      }\n      .menu-logo-column {\n        width: 20% \\9;\n      }\n      a {\n        color: #177cb8;\n        text-decoration: none;\n      }\n      #footer {\n        position: absolute;\n        bottom: 0;\n        width: 100%;\n        height: 2.5rem;\n      }\n      .fixed-footer {\n        width: 100%;\n        position: fixed;\n        bottom: 0;\n        border-top: solid 1px #f1f1f1;\n        padding: 1em 0;\n      }\n      .result {\n        width: calc(100% - 40px);\n        max-width: 500px;\n        left: 0;\n        right: 0;\n        margin-left: auto;\n        margin-right: auto;\n        position: absolute;\n        top: calc(50% - 50px);\n        -ms-transform: translateY(-50%);\n        transform: translateY(-50%);\n        padding: 20px;\n      }\n      @media screen and (max-width: 901px) {\n        .result {\n          top: 50%;\n        }\n      }\n      .result-container {\n        width: 100%;\n        height: 100%;\n        border-radius: 5px;\n        border: 1px #cecece solid;\n      }\n      .result-header {\n        padding: 15px 30px;\n        border-bottom: 1px #cecece solid;\n        text-align: center;\n        font-weight: bolder;\n      }\n      .result-body {\n        padding: 50px 30px 30px;\n      }\n      .product-icon {\n        width: 150px;\n        height: auto;\n        margin: 30px auto 60px;\n      }\n      .result-body p {\n        font-size: 15px;\n        text-align: center;\n        margin: 0 0 5px 0;\n      }\n      .result-legal {\n        padding: 10px;\n        font-size: 13px;\n      }\n      .result-legal .left {\n        float: left;\n      }\n      .result-legal .left .logo {\n        width: 120px;\n        display: block;\n      }\n      .result-legal .left .logo > svg {\n        width: 100%;\n      }\n      .result-legal .right {\n        text-align: right;\n      }\n      .result-legal .right a {\n        color: #aeaeae;\n        margin: 0 5px;\n      }\n    </style>\n</head>\n" + "<body>\n" + "  <div id=\"main\">\n" + "    <div class=\"container\">\n" + "      <div class=\"result\">\n" + "        <div class=\"result-container\">\n" + "          <div class=\"result-header\">" + title + "</div>\n" + "          <div class=\"result-body\">\n" + productIconHtml + "            <div class=\"result-text\">\n" + "              <p>" + message + "</p>\n" + "            </div>\n" + "          </div>\n" + "        </div>\n" + "        <div class=\"result-legal\">\n" + "          <div class=\"left\">\n" + logoHtml + "          </div>\n" + "          <div class=\"right\">\n" + helpLinkHtml + licenseLinkHtml + "          </div>\n" + "        </div>\n" + "      </div>\n" + "    </div>\n" + "  </div>\n" + "</body>\n" + "</html>";
		}
	}
}
