namespace BlobStorage {
    internal partial class AuthClient : global::BlobStorage.HttpClientSession {
        private async global::System.Threading.Tasks.Task RequestPasswordTokenAsync() {
            global::BlobStorage.TextBuffer3 form;
            form = new global::BlobStorage.TextBuffer3();
            form.Append("grant_type=password");
            if (this.username.Length > 0) {
                form.Append("&client_id=");
                form.AppendUrlEncoded(this.clientId);
                form.Append("&username=");
                form.AppendUrlEncoded(this.username);
            } else {
                form.Append("&username=");
                form.AppendUrlEncoded(this.clientId);
            }
            form.Append("&password=");
            form.AppendUrlEncoded(this.clientSecret);
            if (this.scope.Length > 0) {
                form.Append("&scope=");
                form.AppendUrlEncoded(this.scope);
            }
            int i;
            for (i = 0; i < this.extraParamNames.GetCount(); i++) {
                form.Append("&");
                form.Append(this.extraParamNames.GetString(i));
                form.Append("=");
                form.AppendUrlEncoded(this.extraParamValues.GetString(i));
            }
            try {
                this.SetAuthUser((this.username.Length > 0 ? this.username : this.clientId));
                this.SetAuthPassword(this.clientSecret);
                await this.SendTokenRequestAsync(this.tokenUrl, form.GetText(), true);
            }
            finally {
                this.SetAuthUser("");
                this.SetAuthPassword("");
            }
        }
        private async global::System.Threading.Tasks.Task RequestClientCredentialsTokenAsync() {
            global::BlobStorage.TextBuffer3 form;
            form = new global::BlobStorage.TextBuffer3();
            form.Append("grant_type=client_credentials");
            if (this.scope.Length > 0) {
                form.Append("&scope=");
                form.AppendUrlEncoded(this.scope);
            }
            int i;
            for (i = 0; i < this.extraParamNames.GetCount(); i++) {
                form.Append("&");
                form.Append(this.extraParamNames.GetString(i));
                form.Append("=");
                form.AppendUrlEncoded(this.extraParamValues.GetString(i));
            }
            try {
                if (this.credentialsInBody) {
                    form.Append("&client_id=");
                    form.AppendUrlEncoded(this.clientId);
                    form.Append("&client_secret=");
                    form.AppendUrlEncoded(this.clientSecret);
                }
                else {
                    this.SetAuthUser(this.clientId);
                    this.SetAuthPassword(this.clientSecret);
                }
                await this.SendTokenRequestAsync(this.tokenUrl, form.GetText(), true);
            }
            finally {
                this.SetAuthUser("");
                this.SetAuthPassword("");
            }
        }
        public async global::System.Threading.Tasks.Task LoadTenantAsync() {
            this.authorizationUrl = await this.GetAuthorizationUrlAsync();
            bool savedRetryFlag;
            savedRetryFlag = this.retryEnabled;
            try {
                this.retryEnabled = false;
                await this.RequestTokenAsync(false);
            }
            finally {
                this.retryEnabled = savedRetryFlag;
            }
            if (this.Tenant.Length == 0) {
                throw new global::BlobStorage.MailException(812, "Failed to get tenant");
            }
        }
        public async global::System.Threading.Tasks.Task RequestDeviceTokenAsync() {
            if (global::BlobStorage.AuthClient.IsEmpty(this.accessToken)) {
                if (global::BlobStorage.AuthClient.IsEmpty(this.authorizationCode)) {
                    this.authorizationUrl = await this.GetAuthorizationUrlAsync();
                    throw new global::BlobStorage.MailException(809, "DeviceUserCode must be set before calling this method.");
                }
                else {
                    await this.PollDeviceTokenAsync();
                }
            }
        }
        public async global::System.Threading.Tasks.Task<string> GetAuthorizationAsync() {
            this.cancelled = false;
            if (global::BlobStorage.AuthClient.IsEmpty(this.refreshToken)) {
                switch (this.grantType) {
                case 3:
                    await this.RequestClientCredentialsTokenAsync();
                    break;
                case 2:
                    await this.RequestPasswordTokenAsync();
                    break;
                case 0:
                case 1:
                    switch (this.ResponseMode) {
                    case 1:
                        await this.AcquireAccessTokenAsync();
                        break;
                    case 2:
                        await this.RequestDeviceTokenAsync();
                        break;
                    case 3:
                        await this.AuthorizeBrowserAsync();
                        break;
                    case 4:
                        await this.LoadTenantAsync();
                        return "";
                    default:
                        await this.RefreshIfNeededAsync();
                        break;
                    }
                    break;
                }
            }
            else {
                await this.RequestTokenAsync(true);
            }
            if (this.ExpectsAccessToken() && global::BlobStorage.AuthClient.IsEmpty(this.accessToken)) {
                throw new global::BlobStorage.MailException(801, "The server did not return an access token.");
            }
            if (this.tokenType != 0) {
                throw new global::BlobStorage.MailException(806, "Unsupported token type. Only the Bearer token type is allowed.");
            }
            return "Bearer " + (this.encodeToken ? global::BlobStorage.ByteSlicer.EncodeText(3, this.accessToken) : this.accessToken);
        }
        public async global::System.Threading.Tasks.Task<string> TransformValueAsync(string input) {
            return this.TransformValue(input);
        }
        public async global::System.Threading.Tasks.Task<string> GetAuthorizationUrlAsync() {
            if (global::BlobStorage.AuthClient.IsEmpty(this.clientId)) {
                throw new global::BlobStorage.MailException(803, "The ClientId property must be set before calling this method.");
            }
            global::BlobStorage.TextBuffer3 sbUrl;
            sbUrl = new global::BlobStorage.TextBuffer3();
            if (this.ResponseMode == 4) {
                sbUrl.AppendText("https://login.microsoftonline.com/common/adminconsent?");
                this.SetParam("client_id", this.clientId);
                this.SetParam("redirect_uri", this.redirectUri);
                this.SetParam("state", this.state);
                for (int i = 0; i < this.Pairs.Count; i++) {
                    global::BlobStorage.NameValuePair param;
                    param = (global::BlobStorage.NameValuePair)this.Pairs[i];
                    if (param.IsEncoded()) {
                        sbUrl.AppendUrlEncoded(param.Name());
                        sbUrl.AppendChar('=');
                        sbUrl.AppendUrlEncoded(param.Value());
                        sbUrl.AppendChar('&');
                    }
                }
                sbUrl.SetLength(sbUrl.GetLength() - 1);
                return sbUrl.GetText();
            }
            if (global::BlobStorage.AuthClient.IsEmpty(this.serverAuthUrl)) {
                throw new global::BlobStorage.MailException(802, "The ServerAuthURL property must be set before calling this method.");
            }
            if (this.ResponseMode == 2) {
                await this.RequestDeviceCodeAsync();
                if (global::BlobStorage.StringUtil.IsNullOrEmpty(this.GetResponseValue("verification_url"))) {
                    return this.GetResponseValue("verification_uri");
                }
                else {
                    return this.GetResponseValue("verification_url");
                }
            }
            else {
                sbUrl.AppendText(this.serverAuthUrl);
            }
            sbUrl.AppendChar(this.serverAuthUrl.IndexOf("?", System.StringComparison.Ordinal) < 0 ? '?' : '&');
            this.SetParam("client_id", this.clientId);
            if (global::BlobStorage.StringUtil.IsNullOrEmpty(this.responseType)) {
                this.SetParam("response_type", this.UsesGrantType(1) ? "token" : "code");
            }
            else {
                this.SetParam("response_type", this.responseType);
            }
            this.SetParam("redirect_uri", this.redirectUri);
            this.SetParam("scope", this.scope);
            this.SetParam("state", this.state);
            if (this.ResponseMode == 0 && this.pkceMode != 0) {
                this.SetParam("code_challenge", this.GetCodeChallenge());
                if (this.pkceMode == 2) this.SetParam("code_challenge_method", "S256");
            }
            for (int i = 0; i < this.Pairs.Count; i++) {
                global::BlobStorage.NameValuePair param;
                param = (global::BlobStorage.NameValuePair)this.Pairs[i];
                if (param.IsEncoded()) {
                    sbUrl.AppendUrlEncoded(param.Name());
                    sbUrl.AppendChar('=');
                    sbUrl.AppendUrlEncoded(param.Value());
                    sbUrl.AppendChar('&');
                }
            }
            sbUrl.SetLength(sbUrl.GetLength() - 1);
            return sbUrl.GetText();
        }
        public async global::System.Threading.Tasks.Task AddParamAsync(string key, string value) {
            key = key.ToLower(System.Globalization.CultureInfo.InvariantCulture);
            int index;
            index = this.FindParamIndex(key, true);
            if (index >= 0) {
                ((global::BlobStorage.NameValuePair)this.Pairs[index]).SetValue(value);
            }
            else {
                this.Pairs.Add(new global::BlobStorage.NameValuePair(key.ToLower(System.Globalization.CultureInfo.InvariantCulture), value));
            }
        }
        public async global::System.Threading.Tasks.Task<string> GetAccessTokenAsync(bool useInteractive) {
            string[] accessTokens;
            accessTokens = new string[] { "" };
            string[] refreshTokens;
            refreshTokens = new string[] { "" };
            long[] issuedAt;
            issuedAt = new long[1];
            long[] expiresIn;
            expiresIn = new long[1];
            await this.GetTokenFieldsAsync(accessTokens, refreshTokens, issuedAt, expiresIn);
            this.OnTokenReceived(this.GetGrantType(), this.GetClientId(), this.GetClientSecret(), this.GetServerAuthUrl(), this.GetTokenUrl(), this.GetScope(), accessTokens, refreshTokens, issuedAt, expiresIn);
            if ((accessTokens[0].Length > 0) && ((global::BlobStorage.Clock.GetMilliseconds() < (issuedAt[0] + ((expiresIn[0] * 1000L) * 0.9))))) {
                return accessTokens[0];
            }
            if (useInteractive) {
                if (this.UsesHostedRedirect()) {
                    this.SetRedirectUri("https://oauth.nsoftware.com/oauth");
                    await this.InitializeAsync();
                    this.SetState(global::BlobStorage.ByteSlicer.ToBase64Text(global::BlobStorage.ByteSlicer.ToUtf8Bytes("http://localhost:" + this.GetWebServerPort().ToString())));
                }
                else {
                    if (!this.GetRedirectUri().Equals("")) {
                        await this.InitializeAsync();
                        this.SetState(global::BlobStorage.ByteSlicer.ToBase64Text(global::BlobStorage.ByteSlicer.ToUtf8Bytes("http://localhost:" + this.GetWebServerPort().ToString())));
                    }
                }
            }
            if (refreshTokens[0].Length > 0 && (accessTokens[0].Length == 0 || (global::BlobStorage.Clock.GetMilliseconds() >= (issuedAt[0] + ((expiresIn[0] * 1000L) * 0.9))))) {
                this.cm("Refreshing OAuth token.");
                this.SetRefreshToken(refreshTokens[0]);
            }
            else {
                this.cm("Getting OAuth token.");
            }
            string accessToken;
            accessToken = await this.GetAuthorizationAsync();
            if (accessToken.StartsWith("Bearer ", System.StringComparison.Ordinal)) accessToken = global::BlobStorage.ByteSlicer.SubstringFrom(accessToken, "Bearer ".Length);
            issuedAt[0] = global::BlobStorage.Clock.GetMilliseconds();
            expiresIn[0] = this.GetExpiresIn();
            string logMessage;
            logMessage = global::BlobStorage.TextBuffer3.Format("OAuth token obtained. (timestamp=%lld, expire=%lld)", issuedAt[0], expiresIn[0]);
            this.cm(logMessage);
            await this.StoreTokenAsync(this.GetCacheKey(), accessToken, this.GetRefreshToken(), issuedAt[0], expiresIn[0], true);
            this.OnAuthorizationComplete(this.GetGrantType(), this.GetClientId(), this.GetClientSecret(), this.GetServerAuthUrl(), this.GetTokenUrl(), this.GetScope(), accessToken, this.GetRefreshToken(), issuedAt[0], expiresIn[0]);
            if (useInteractive && ((global::BlobStorage.ServerSocketBase)this.Server).GetTimeout()) {
                await this.BeginLoginAsync();
            }
            return accessToken;
        }
    }
}
