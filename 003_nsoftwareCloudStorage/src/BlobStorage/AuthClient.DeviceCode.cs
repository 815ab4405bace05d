/*
 * Runs the client side of OAuth token flows: the device authorization flow (request a device code,
 * then poll the token endpoint), plus code, refresh and JWT-based token requests. The requests all
 * end in SendTokenRequestAsync, and GetResponseValue reads the fields of its answer. State is
 * shared through fields: the device code is stored in authorizationCode, and expiresIn and
 * pollInterval drive the polling loop. Transport events are passed on to an optional listener. A
 * helper turns an image path into an HTML fragment.
 */
using System;
using System.Threading.Tasks;

namespace BlobStorage {
internal partial class AuthClient : HttpClientSession {
  /// <summary>
  /// Empty by default; does nothing unless a subclass overrides it.
  /// </summary>
  public virtual void OnTokenReceived(int grantType, string clientId, string clientSecret, string serverAuthUrl,
      string tokenUrl, string scope, string[] accessToken, string[] refreshToken, long[] issuedAt,
      long[] expiresIn) {}

  public virtual void OnAuthorizationComplete(int grantType, string clientId, string clientSecret, string serverAuthUrl,
      string tokenUrl, string scope, string accessToken, string refreshToken, long issuedAt,
      long expiresIn) { }

  public override void Reinitialize() {
    ClearSettings();
    SetRequestBody(Defaults.bbw);
    TaskHelper.a(base.SendRequestAsync(4));
  }

  internal override async Task PollAsync(int timeout) {
    await base.PollAsync(timeout);
  }

  /// <summary>
  /// Pulses the shared object t, then waits on it in rounds of 20 until completionWaiter is empty.
  /// The final pulse wakes anything that started waiting during the loop.
  /// </summary>
  private void WaitForCompletion() {
    ThreadUtil.PulseAll(((Defaults)this).t);

    while(!completionWaiter.IsEmpty()) {
      TaskHelper.a(ThreadUtil.WaitOrDelay(((Defaults)this).t, 20));
    }

    ThreadUtil.PulseAll(((Defaults)this).t);
  }

  /// <summary>
  /// Sets both pages to empty strings, not null.
  /// </summary>
  private void ClearResponsePages() {
    SuccessPage = "";
    FailurePage = "";
  }

  /// <summary>
  /// The forwarding methods below all skip the call when no listener is attached, so those events
  /// are then dropped.
  /// </summary>
  public virtual void RaiseReturnUrl(string url, string state, string[] names, string[] values) {
    if (this.listener != null) this.listener.FireReturnURL(url, state, names, values);
  }

  public virtual void RaiseLaunchBrowser(string[] names, string[] values) {
    if (this.listener != null) this.listener.FireLaunchBrowser(names, values);
  }

  /// <summary>
  /// The extra argument is not passed on to the listener.
  /// </summary>
  public virtual void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
    if (this.listener != null) this.listener.FireConnectionStatus(connectionEvent, statusCode, description);
  }

  public override void FireBits(string location, bool[] accept) {
    if (this.listener != null) this.listener.FireRedirect(location, accept);
  }

  public override void FireHeader(string field, string value) {
    if (this.listener != null) this.listener.FireHeader(field, value);
  }

  public override void FireEntry(string name, string value, string expires, string domain, string path, bool secure) {
    if (this.listener != null) this.listener.FireSetCookie(name, value, expires, domain, path, secure);
  }

  /// <summary>
  /// Only direction 1 is forwarded; transfer events for any other direction are dropped here and in
  /// the two methods below.
  /// </summary>
  public override void FireStartTransfer(int direction) {
    if (direction == 1) if (this.listener != null) this.listener.FireStartTransfer(direction);
  }

  public override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
    if (direction == 1) if (this.listener != null) this.listener.FireTransfer(direction, bytesTransferred, percentDone, text);
  }

  public override void FireEndTransfer(int direction) {
    if (direction == 1) if (this.listener != null) this.listener.FireEndTransfer(direction);
  }

  public override void FireError(int errorCode, string description) {
    if (this.listener != null) this.listener.FireError(errorCode, description);
  }

  public override void FireStatusLine(string httpVersion, int statusCode, string description) {
    if (this.listener != null) this.listener.FireStatus(httpVersion, statusCode, description);
  }

  public override void FireLog(int logLevel, string message, string logType) {
    if (this.listener != null) {
      this.listener.FireLog(logLevel, message, logType);
    }
  }

  private async Task<string> EmbedProductImageAsync() {
    return await EmbedImageAsync(responseProductImage);
  }

  private async Task<string> EmbedCompanyImageAsync() {
    return await EmbedImageAsync(responseCompanyImage);
  }

  private async Task<string> EmbedImageAsync(string path) {
    FileInfoHelper file;
    ByteBuffer2 data;
    byte[] chunk;
    int count = 0;
    FileReadStream reader = null;

    if (path.StartsWith("http://", StringComparison.Ordinal) || path.StartsWith("https://", StringComparison.Ordinal)) { return "<img src=\"" + path + "\" />"; }
    file = new FileInfoHelper(path);
    if (!file.e()) { return null; }
    data = new ByteBuffer2();
    //Create the byte buffer to store a maximum of 65,536 bytes each read.
    chunk = new byte[65536];
    try {
      //Read all of the data from the file stream.
      reader = new FileReadStream(path);
      while ((count = await reader.CA(chunk)) > 0) { data.AppendRange(chunk, 0, count); }
      reader.qv();
    } catch (Exception) {
      // Any read failure is rethrown as error 305, which names the path.
      throw new MailException(305, "Could not read file (" + path + ").");
    } finally {
      if (reader != null) {
        try {
          // Close is attempted again in case the read loop threw first; errors from this second
          // close are ignored.
          reader.qv();
        } catch (Exception) {
        }
      }
    }
    // The match is ordinal, so ".SVG" does not count and that file is base64-encoded instead.
    if (path.EndsWith(".svg", StringComparison.Ordinal)) {
      return ByteSlicer.GetDefaultString(data.ToArray());
    }
    string encoded;
    // Every non-SVG file is tagged image/png in the data URI, whatever its real format.
    encoded = ByteSlicer.ToBase64Text(data.ToArray());
    return "<img src=\"data:image/png;base64," + encoded + "\" />";
  }

  /// <summary>
  /// Loops until cancelled or until the deadline minus Clock.a() is no longer positive. timeout
  /// must be in the same units as the value Clock.a() returns.
  /// </summary>
  private async Task PollLoopAsync(int timeout) {
    long deadline = Clock.a() + timeout;
    while (!this.cancelled && deadline - Clock.a() > 0) {
      await WaitForTimeoutAsync();
    }
  }

  /// <summary>
  /// Step one of the device flow. It needs clientId and serverAuthUrl and sends scope only when it
  /// is set.
  /// </summary>
  private async Task RequestDeviceCodeAsync() {
    TextBuffer3 form;
    string interval;
    if (IsEmpty(clientId)) throw new MailException(803, "The ClientId property must be set before calling this method.");
    if (IsEmpty(serverAuthUrl)) throw new MailException(802, "The ServerAuthURL property must be set before calling this method.");
    form = new TextBuffer3();
    form.a("client_id=");
    form.TF(clientId);
    if (!IsEmpty(scope)) {
      form.a("&scope=");
      form.TF(scope);
    }
    await SendTokenRequestAsync(serverAuthUrl, form.T(), true);
    // The device code is kept in authorizationCode, which PollDeviceTokenAsync requires and sends
    // as "code".
    authorizationCode = GetResponseValue("device_code");
    SetExpiresIn(GetResponseValue("expires_in"));
    interval = GetResponseValue("interval");
    // pollInterval keeps its earlier value when the server omits interval.
    if (!IsEmpty(interval)) { pollInterval = StringUtil.ParseInt(interval); }
  }

  /// <summary>
  /// Step two of the device flow: it polls until a token is present, cancellation, expiry, or any
  /// error other than authorization_pending.
  /// </summary>
  private async Task PollDeviceTokenAsync() {
    TextBuffer3 form;
    string status;
    if (IsEmpty(clientId)) throw new MailException(803, "The ClientId property must be set before calling this method.");
    if (IsEmpty(tokenUrl)) throw new MailException(810, "The ServerTokenURL property must be set before calling this method.");
    if (IsEmpty(authorizationCode)) throw new MailException(809, "No AuthorizationCode specified. Call GetAuthorizationURL first to populate AuthorizationCode automatically.");
    form = new TextBuffer3();
    form.a("code=");
    form.TF(authorizationCode);
    form.a("&client_id=");
    form.TF(clientId);
    if (!IsEmpty(clientSecret)) {
      form.a("&client_secret=");
      form.TF(clientSecret);
    }
    form.a("&grant_type=");
    form.a(deviceGrantType);
    status = "authorization_pending";
    // Each round waits pollInterval seconds before it sends. With expiresIn 900 and interval 5, at
    // most 180 requests go out, and the last one is sent as expiresIn reaches 0.
    while (!this.cancelled && expiresIn > 0 && IsEmpty(accessToken) && AreEqual(status, "authorization_pending")) {
      await WaitSecondsAsync(pollInterval);
      expiresIn = expiresIn - pollInterval;
      await SendTokenRequestAsync(tokenUrl, form.T(), false);
      status = GetResponseValue("error");
    }
    // An error such as slow_down stops polling at once and throws. If the loop ends by
    // cancellation or expiry, status is still authorization_pending, so that throws too.
    if (!IsEmpty(status)) { throw new MailException(811, "Error: " + status); }
  }

  /// <summary>
  /// Builds and sends a token request. clientProfile 4 uses a JWT assertion; any other profile
  /// exchanges an authorization code or, when refresh is true, a refresh token.
  /// </summary>
  private async Task RequestTokenAsync(bool refresh) {
    TextBuffer3 form;
    string assertion;
    int index;

    // The JWT profile skips the clientId and authorization-code checks.
    if (!(clientProfile == 4)) {
      if (IsEmpty(clientId)) throw new MailException(803, "The ClientId property must be set before calling this method.");
      if ((!refresh && IsEmpty(authorizationCode))) throw new MailException(809, "No AuthorizationCode specified.");
    }
    if (IsEmpty(tokenUrl)) throw new MailException(810, "The ServerTokenURL property must be set before calling this method.");
    form = new TextBuffer3();
    if (clientProfile == 4) {
      // Provider 1 sends a client_credentials grant with a client assertion, and provider 0 sends
      // a jwt-bearer grant. With any other value, no grant fields are written.
      if ((jwtServiceProvider == 1)) {
        form.a("scope=");
        form.TF(scope);
        form.a("&client_id=");
        form.TF(clientId);
        form.a("&client_assertion_type=");
        form.TF("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
        form.a("&client_assertion=");
        form.TF(jwtAssertion);
        form.a("&grant_type=client_credentials");
      } else if ((jwtServiceProvider == 0)) {
        form.a("grant_type=");
        form.TF("urn:ietf:params:oauth:grant-type:jwt-bearer");
        form.a("&assertion=");
        form.TF(jwtAssertion);
      }
    } else {
      if (refresh) {
        form.a("refresh_token=");
        form.TF(refreshToken);
      } else {
        form.a("code=");
        form.TF(authorizationCode);
        // An empty redirect_uri is still sent when includeEmptyRedirectUri is set.
        if (redirectUri.Length > 0 || includeEmptyRedirectUri) {
          form.a("&redirect_uri=");
          form.TF(redirectUri);
        }
      }
      // With authMode 1, the client credentials go to SetAuthUser and SetAuthPassword and are left
      // out of the form.
      if (authMode == 1) {
        cG(0);
        SetAuthUser(clientId);
        SetAuthPassword(clientSecret);
      } else {
        form.a("&client_id=");
        form.TF(clientId);
        if (!IsEmpty(clientSecret)) {
          form.a("&client_secret=");
          form.TF(clientSecret);
        } else {
          // A JWT client assertion stands in only when there is no secret, provider is 1 and a
          // cert store is named.
          if (jwtServiceProvider == 1 && !StringUtil.IsNullOrEmpty(jwtCertStore)) {
            assertion = "";
            try {
              assertion = CreateJwt();
            } catch (Exception) {
            }
            if (assertion.Length > 0) {
              jwtAssertion = assertion;
              form.a("&client_assertion_type=");
              form.TF("urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
              form.a("&client_assertion=");
              form.TF(assertion);
            }
          }
        }
      }
      // The PKCE verifier is added only for grantType 0 with a challenge method other than 0.
      if ((grantType == 0 && codeChallengeMethod != 0)) {
        form.a("&code_verifier=");
        form.TF(pkceVerifier);
      }
      form.a("&grant_type=" + (refresh ? "refresh_token" : "authorization_code"));
    }
    // When both Office 365 settings are present and no resource is set, the discovery resource is
    // filled in before sending.
    if (!(IsEmpty(office365Capability) || IsEmpty(office365ApiVersion)) && IsEmpty(GetOffice365Resource())) { SetOffice365Resource("https://api.office.com/discovery/"); }
    // Extra parameters are appended on every path, after the built-in fields.
    for (index = 0; index < extraParamNames.GetCount(); index++) {
      form.a("&");
      form.a(extraParamNames.GetString(index));
      form.a("=");
      form.TF(extraParamValues.GetString(index));
    }
    await SendTokenRequestAsync(tokenUrl, form.T(), true);
    // Service discovery runs only after a first-time code or JWT exchange that returned a token,
    // never after a refresh.
    if (!refresh && !IsEmpty(accessToken) && !IsEmpty(office365Capability) && !IsEmpty(office365ApiVersion)) {
      await DiscoverServiceAsync();
    }
  }
}
}
