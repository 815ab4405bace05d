using System;
using System.ComponentModel;
using System.Threading;
using BlobStorage;

#pragma warning disable 1591

namespace nsoftware.CloudStorage {
  [DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(OauthExtraValues))]
  public class Oauth : System.ComponentModel.Component, BlobStorage.IBrowserEvents, BlobStorage.ISslEvents {
    private static object httpCtx = null;
    private static readonly object licenseManagerLock = new object();

    private BlobStorage.OAuthAuthorizer obj;
    private object syncObj;

    public Oauth() 
      : this(null, null) {}

    public Oauth(string rtk)
      : this(null, rtk) {}

    public Oauth(System.ComponentModel.IContainer container) 
      : this(container, null) {}

    private static object GetHttpContext() {
      try { return httpCtx ?? GetHttpContextBase(); } catch { return null;}
    }

    private static object GetHttpContextBase() {
      return null;
    }

    bool rtk_pass = false;

    public Oauth(System.ComponentModel.IContainer container, string rtk) {
      if (container != null) container.Add(this);
      
      try {
        syncObj = new object();
        obj = new BlobStorage.OAuthAuthorizer(this, syncObj);
        obj.SetText("CloudStorage");
        obj.SetTag("8669");

        // set default property values //
         obj.AccessToken("");
         obj.Scope("");
         obj.ClientId("");
         obj.AuthMode(0);
         obj.ClientSecret("");
         obj.SetFollowRedirects(0);
         obj.GrantType(0);
         obj.RefreshToken("");
         obj.RedirectUri("");
         obj.Head("");
         obj.ServerTokenUrl("");
         obj.SetSslProvider(0);
         obj.SetTimeout(60);
         obj.UsesPkce(false);
         obj.ServerPort(0);
         obj.UseHttps(false);
      } catch (BlobStorage.MailProtocolException ce) {
      }

      // Runtime LicenseKey //
      if (rtk != null) {
        this.rtk = rtk;
        RTKCheck();
      } else if (GetHttpContext() != null & LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) { 
        lock (typeof(LicenseManager)) {
          LicenseContext ctx = LicenseManager.CurrentContext;
          try {
            LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
            LicenseManager.LockContext(licenseManagerLock);
            LicenseManager.Validate(typeof(Oauth), this);
          } catch {
            /* suppress exception */
          } finally {
            LicenseManager.UnlockContext(licenseManagerLock);
            LicenseManager.CurrentContext = ctx;
          }
        }
      } else {
        this.lob = LicenseManager.Validate(typeof(Oauth), this);
      }
    }
    
    [Editor("nsoftware.CloudStorage.AboutOauthTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("Cloud Storage 2022 - www.componentvendor.example")]
    [ParenthesizePropertyName(true)]
    public string About {
      get { return "Cloud Storage 2022 [Build 8669]"; }
      set { }
    }

    string rtk;

    [Description("Runtime license key (derived automatically from the development license).")]
    [Browsable(false)]
    [Category("OAuth")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense {
      get {
        if (rtk != null && rtk.Length > 0) return rtk;
        try {
          int c = 0;
          rtk = BlobStorage.LicenseKeyHelper.GetRuntimeLicense(75, typeof(Oauth), ref c);
        } catch (Exception e) {}
        return rtk != null ? rtk : "";
      }
      set { if (value != null && value.Length > 0) {
              rtk = value;
            } if(value == "-") rtk = null;}
    }
    void RTKCheck() {
      if (!rtk_pass) {
        BlobStorage.LicenseKeyHelper.CheckRuntimeLicense(75, typeof(Oauth), rtk);
        rtk_pass = true;
      }
    }

    System.ComponentModel.License lob;
    void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
            if (obj != null) obj.Dispose();
    }

    protected override void Dispose(bool disposing) {
      try{ MyDispose();} finally {base.Dispose(disposing);}
    }

    

    [Description("This event is fired immediately after a connection completes (or fails).")]
    public event OnConnectedHandler OnConnected;
    public delegate void OnConnectedHandler(object sender, OauthConnectedEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnected(int statusCode, string description) {
      if (OnConnected != null) {
        OauthConnectedEventArgs e = new OauthConnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode; e._Description = description;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnConnected, e);
        } else OnConnected(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Connected event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired to indicate changes in the connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus;
    public delegate void OnConnectionStatusHandler(object sender, OauthConnectionStatusEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      if (OnConnectionStatus != null) {
        OauthConnectionStatusEventArgs e = new OauthConnectionStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._ConnectionEvent = connectionEvent; e._StatusCode = statusCode; e._Description = description;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnConnectionStatus, e);
        } else OnConnectionStatus(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired when a connection is closed.")]
    public event OnDisconnectedHandler OnDisconnected;
    public delegate void OnDisconnectedHandler(object sender, OauthDisconnectedEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDisconnected(int statusCode, string description) {
      if (OnDisconnected != null) {
        OauthDisconnectedEventArgs e = new OauthDisconnectedEventArgs();
        e.Charset = obj.GetCharset();
        e._StatusCode = statusCode; e._Description = description;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnDisconnected, e);
        } else OnDisconnected(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Disconnected event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    public delegate void OnEndTransferHandler(object sender, OauthEndTransferEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        OauthEndTransferEventArgs e = new OauthEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnEndTransfer, e);
        } else OnEndTransfer(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the EndTransfer event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, OauthErrorEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        OauthErrorEventArgs e = new OauthErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode; e._Description = description;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnError, e);
        } else OnError(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Error event handler: " + exc.Message); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    public delegate void OnHeaderHandler(object sender, OauthHeaderEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        OauthHeaderEventArgs e = new OauthHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field; e._Value = value;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnHeader, e);
        } else OnHeader(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Header event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event fires before launching a browser with the authorization URL.")]
    public event OnLaunchBrowserHandler OnLaunchBrowser;
    public delegate void OnLaunchBrowserHandler(object sender, OauthLaunchBrowserEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLaunchBrowser(string[] URL, string[] command) {
      if (OnLaunchBrowser != null) {
        OauthLaunchBrowserEventArgs e = new OauthLaunchBrowserEventArgs();
        e.Charset = obj.GetCharset();
        e._URL = URL[0]; e._Command = command[0];

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnLaunchBrowser, e);
        } else OnLaunchBrowser(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the LaunchBrowser event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
        URL[0] = e._URL; command[0] = e._Command;
      }
    }

    [Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, OauthLogEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        OauthLogEventArgs e = new OauthLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel; e._Message = message; e._LogType = logType;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnLog, e);
        } else OnLog(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Log event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired when a redirection is received from the server.")]
    public event OnRedirectHandler OnRedirect;
    public delegate void OnRedirectHandler(object sender, OauthRedirectEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireRedirect(string location, bool[] accept) {
      if (OnRedirect != null) {
        OauthRedirectEventArgs e = new OauthRedirectEventArgs();
        e.Charset = obj.GetCharset();
        e._Location = location; e._Accept = accept[0];

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnRedirect, e);
        } else OnRedirect(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Redirect event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
        accept[0] = e._Accept;
      }
    }

    [Description("This event fires when the user is redirected to the embedded web server.")]
    public event OnReturnURLHandler OnReturnURL;
    public delegate void OnReturnURLHandler(object sender, OauthReturnURLEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireReturnURL(string URLPath, string queryString, string[] responseHeaders, string[] responseBody) {
      if (OnReturnURL != null) {
        OauthReturnURLEventArgs e = new OauthReturnURLEventArgs();
        e.Charset = obj.GetCharset();
        e._URLPath = URLPath; e._QueryString = queryString; e._ResponseHeaders = responseHeaders[0]; e._ResponseBody = responseBody[0];

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnReturnURL, e);
        } else OnReturnURL(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the ReturnURL event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
        responseHeaders[0] = e._ResponseHeaders; responseBody[0] = e._ResponseBody;
      }
    }

    [Description("This event is fired for every cookie set by the server.")]
    public event OnSetCookieHandler OnSetCookie;
    public delegate void OnSetCookieHandler(object sender, OauthSetCookieEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
      if (OnSetCookie != null) {
        OauthSetCookieEventArgs e = new OauthSetCookieEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name; e._Value = value; e._Expires = expires; e._Domain = domain; e._Path = path; e._Secure = secure;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnSetCookie, e);
        } else OnSetCookie(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the SetCookie event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, OauthSSLServerAuthenticationEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        OauthSSLServerAuthenticationEventArgs e = new OauthSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded; e._CertSubject = certSubject; e._CertIssuer = certIssuer; e._Status = status; e._Accept = accept[0];

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnSSLServerAuthentication, e);
        } else OnSSLServerAuthentication(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
        accept[0] = e._Accept;
      }
    }

    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, OauthSSLStatusEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        OauthSSLStatusEventArgs e = new OauthSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnSSLStatus, e);
        } else OnSSLStatus(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the SSLStatus event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    public delegate void OnStartTransferHandler(object sender, OauthStartTransferEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        OauthStartTransferEventArgs e = new OauthStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnStartTransfer, e);
        } else OnStartTransfer(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the StartTransfer event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired when the HTTP status line is received from the server.")]
    public event OnStatusHandler OnStatus;
    public delegate void OnStatusHandler(object sender, OauthStatusEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStatus(string HTTPVersion, int statusCode, string description) {
      if (OnStatus != null) {
        OauthStatusEventArgs e = new OauthStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._HTTPVersion = HTTPVersion; e._StatusCode = statusCode; e._Description = description;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnStatus, e);
        } else OnStatus(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Status event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    [Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    public delegate void OnTransferHandler(object sender, OauthTransferEventArgs e);
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        OauthTransferEventArgs e = new OauthTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction; e._BytesTransferred = bytesTransferred; e._PercentDone = percentDone; e._TextB = text;

        try { if (invoker != null & invoker != SynchronizationContext.Current) {
          InvokeEvent(OnTransfer, e);
        } else OnTransfer(this, e);
        } catch (Exception exc) { BlobStorage.MailProtocolException comEx = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Transfer event handler: " + exc.Message); ReportEventError(comEx); obj.SetError(comEx);}
      }
    }

    private void ReportEventError(BlobStorage.MailProtocolException ce) {
      if (OnError != null) {
        OauthErrorEventArgs e = new OauthErrorEventArgs();
                e._ErrorCode = ce.GetErrorCode();
                e._Description = ce.GetErrorText();

        OnError(this, e);
      }
    }

    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    [Browsable(true)]
    [DefaultValue(null)]
    public SynchronizationContext InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }

    private SynchronizationContext invoker;

    private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
      lock (syncObj)
      {
        bool finished = false;
        System.Exception error = null;
        invoker.Post(delegate {
          try {
            onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
          } catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
            finished = true;
          }
        }, null);
        while (!finished) BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
        if (error != null) throw error;
      }
    }

    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }




    [DefaultValue("")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("This property includes the access token returned by the authorization server.")]
    [Category("OAuth")]
    public string AccessToken {
      get {
        try { return obj.AccessToken(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.AccessToken(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // AccessToken

    [Description("This property includes the lifetime of the access token.")]
    [Category("OAuth")]
    [DefaultValue(0)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public int AccessTokenExp {
      get {
        try { return obj.AccessTokenLifetime(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // AccessTokenExp

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("OAuth")]
    [Browsable(false)]
    [DefaultValue("")]
    [Description("This property includes the authorization code that is exchanged for an access token.")]
    public string AuthorizationCode {
      get {
        try { return obj.AuthorizationCode(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.AuthorizationCode(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // AuthorizationCode

    [DefaultValue("")]
    [Browsable(true)]
    [Description("This property includes the scope request or response parameter used during authorization.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("OAuth")]
    public string AuthorizationScope {
      get {
        try { return obj.Scope(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.Scope(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // AuthorizationScope

    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [Category("OAuth")]
    [Description("This property includes the Id of the client assigned when registering the application.")]
    public string ClientId {
      get {
        try { return obj.ClientId(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.ClientId(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // ClientId

    [DefaultValue(OauthClientProfiles.ocpApplication)]
    [Category("OAuth")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [Description("This property includes the type of client that is requesting authorization.")]
    public OauthClientProfiles ClientProfile {
      get {
        try { return (OauthClientProfiles)obj.AuthMode(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.AuthMode((int)value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // ClientProfile

    [Description("This property includes the secret value for the client assigned when registering the application.")]
    [Browsable(true)]
    [DefaultValue("")]
    [Category("OAuth")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string ClientSecret {
      get {
        try { return obj.ClientSecret(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.ClientSecret(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // ClientSecret

    [Category("OAuth")]
    [Description("This shows whether the component is connected.")]
    [DefaultValue(false)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Connected {
      get {
        try { return obj.IsConnected(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetConnectionState(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // Connected

    [Description("This property includes a collection of cookies.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    [Category("OAuth")]
    public HTTPCookieList Cookies {
      get {
        try { return new HTTPCookieList(obj.GetCookies(), false); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // Cookies

    [Description("A set of properties related to firewall access.")]
    [Category("OAuth")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Firewall Firewall {
      get {
        try {
          BlobStorage.FirewallSettings2 ret = ((BlobStorage.ISslCertificateSettings)obj).GetFirewall();
          return ret != null ? new Firewall(ret) : null;
        }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetFirewall(value != null ? value.Unwrap() : null); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // Firewall
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return this.Firewall != null; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("OAuth")]
    [DefaultValue(OauthFollowRedirects.frNever)]
    [Description("This property determines what happens when the server issues a redirect.")]
    [Browsable(true)]
    public OauthFollowRedirects FollowRedirects {
      get {
        try { return (OauthFollowRedirects)obj.GetFollowRedirects(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetFollowRedirects((int)value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // FollowRedirects

    [Browsable(true)]
    [DefaultValue(OauthGrantTypes.ogtAuthorizationCode)]
    [Category("OAuth")]
    [Description("This property includes the OAuth grant type used to acquire an OAuth access token.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public OauthGrantTypes GrantType {
      get {
        try { return (OauthGrantTypes)obj.GrantType(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.GrantType((int)value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // GrantType

    [DefaultValue(true)]
    [Description("The current status of the component.")]
    [Category("OAuth")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [ReadOnly(true)]
    public bool Idle {
      get {
        try { return obj.IsIdle(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // Idle

    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("OAuth")]
    [Browsable(true)]
    public string LocalHost {
      get {
        try { return obj.GetLocalHost(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetLocalHost(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // LocalHost

    [Description("This property includes other headers as determined by the user (optional).")]
    [Category("OAuth")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [DefaultValue("")]
    public string OtherHeaders {
      get {
        try { return obj.GetOtherHeaders(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetOtherHeaders(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // OtherHeaders

    [Description("This property includes the parameters to be included in the request to the authorization server or received in the response.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    [Category("OAuth")]
    public OAuthParamList Params {
      get {
        try { return new OAuthParamList(obj.CustomParams(), false); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // Params

    [Description("This property includes a set of properties related to proxy access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("OAuth")]
    [Browsable(true)]
    public Proxy Proxy {
      get {
        try {
          BlobStorage.ProxySettings ret = obj.GetProxy();
          return ret != null ? new Proxy(ret) : null;
        }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetProxySettings(value != null ? value.Unwrap() : null); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // Proxy
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return this.Proxy != null; }

    [Browsable(true)]
    [Category("OAuth")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("This property specifies the refresh token received from or sent to the authorization server.")]
    public string RefreshToken {
      get {
        try { return obj.RefreshToken(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.RefreshToken(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // RefreshToken

    [Description("This property includes the URL where the user (browser) returns after authenticating.")]
    [Category("OAuth")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue("")]
    [Browsable(true)]
    public string ReturnURL {
      get {
        try { return obj.ResetState(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.RedirectUri(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // ReturnURL

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue("")]
    [Category("OAuth")]
    [Description("This property includes the URL of the authorization server.")]
    public string ServerAuthURL {
      get {
        try { return obj.ServerAuthUrl(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.Head(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // ServerAuthURL

    [Description("This property includes the URL used to obtain the access token.")]
    [Category("OAuth")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string ServerTokenURL {
      get {
        try { return obj.ServerTokenUrl(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.ServerTokenUrl(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // ServerTokenURL

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Browsable(true)]
    [Category("OAuth")]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          BlobStorage.CertificateHandle ret = ((BlobStorage.ISslCertificateSettings)obj).GetSslAcceptServerCert();
          return ret != null ? new Certificate(ret) : null;
        }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // SSLAcceptServerCert
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

    [Browsable(true)]
    [Category("OAuth")]
    [Description("The certificate to be used during SSL negotiation.")]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Certificate SSLCert {
      get {
        try {
          BlobStorage.CertificateHandle ret = ((BlobStorage.ISslCertificateSettings)obj).GetSslCert();
          return ret != null ? new Certificate(ret) : null;
        }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { ((BlobStorage.ISslCertificateSettings)obj).SetSslCert(value != null ? value.Unwrap() : null); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // SSLCert
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() { return SSLCert != null; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("This specifies the SSL/TLS implementation to use.")]
    [DefaultValue(OauthSSLProviders.sslpAutomatic)]
    [Category("OAuth")]
    public OauthSSLProviders SSLProvider {
      get {
        try { return (OauthSSLProviders)((BlobStorage.ISslCertificateSettings)obj).GetSslProvider(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetSslProvider((int)value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // SSLProvider

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [ReadOnly(true)]
    [Browsable(true)]
    [Category("OAuth")]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get {
        try {
          BlobStorage.CertificateHandle ret = ((BlobStorage.ISslCertificateSettings)obj).GetSslServerCert();
          return ret != null ? new Certificate(ret) : null;
        }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // SSLServerCert
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() { return false; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(60)]
    [Category("OAuth")]
    [Description("A timeout for the component.")]
    public int Timeout {
      get {
        try { return ((BlobStorage.ITimeoutSettings)obj).GetTimeout(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SetTimeout(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // Timeout

    [Description("This property includes the contents of the last response from the server.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [ReadOnly(true)]
    [Category("OAuth")]
    [Browsable(false)]
    public byte[] TransferredDataB {
      get {
        try { return obj.GetResponseBody(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // TransferredDataB

    [Description("This property includes the contents of the last response from the server.")]
    [Browsable(false)]
    [Category("OAuth")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string TransferredData {
      get {
        try { return BlobStorage.TextEncoding.GetString(obj.GetResponseBody(), obj.GetCharset()); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // TransferredData

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("This property includes the full set of headers as received from the server.")]
    [Category("OAuth")]
    [ReadOnly(true)]
    [DefaultValue("")]
    [Browsable(false)]
    public string TransferredHeaders {
      get {
        try { return obj.GetTransferredHeaders(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // TransferredHeaders

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(false)]
    [Category("OAuth")]
    [Description("This property specifies if Proof Key for Code Exchange (PKCE) should be used.")]
    public bool UsePKCE {
      get {
        try { return obj.UsesPkce(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.UsesPkce(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // UsePKCE

    [Description("This property includes the local port on which the embedded web server listens.")]
    [Category("OAuth")]
    [DefaultValue(0)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public int WebServerPort {
      get {
        try { return obj.ServerPort(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.ServerPort(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // WebServerPort

    [Browsable(true)]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("OAuth")]
    [Description("This property includes the certificate with the private key to use when a Secure Sockets Layer (SSL) is enabled.")]
    public Certificate WebServerSSLCert {
      get {
        try {
          BlobStorage.CertificateHandle ret = obj.SslCertificate();
          return ret != null ? new Certificate(ret) : null;
        }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.SslCertificate(value != null ? value.Unwrap() : null); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // WebServerSSLCert
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeWebServerSSLCert() { return WebServerSSLCert != null; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(false)]
    [Category("OAuth")]
    [Description("This property specifies whether the web server requires Secure Sockets Layer (SSL) connections.")]
    public bool WebServerSSLEnabled {
      get {
        try { return obj.UseHttps(); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
      set {
        try { obj.UseHttps(value); }
        catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
      }
    } // WebServerSSLEnabled

    public void AddCookie(string cookieName, string cookieValue) {
      RTKCheck();
      try { obj.SetCookie(cookieName, cookieValue); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // AddCookie

    public void AddParam(string paramName, string paramValue) {
      RTKCheck();
      try { obj.SetParam(paramName, paramValue); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // AddParam

    public string Config(string configurationString) {
      if (configurationString == "NodeID") return BlobStorage.NodeIdentity.GetNodeId();
      else if (configurationString == "BuildInfo") return "22.0.8669";
      else if (configurationString == "MajorVersion") return "22";
      else if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.GetLicenseInfo(75, typeof(Oauth), rtk, "");

      if (configurationString != null && configurationString.TrimStart(new char[]{}).StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) BlobStorage.LicenseKeyHelper.CheckFipsLicense(rtk);

      RTKCheck();
      try { return obj.ApplyConfig(configurationString); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    }

    public void DoEvents() {
      RTKCheck();
      try { obj.DoEvents(); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // DoEvents

    public string GetAuthorization() {
      RTKCheck();
      try { return obj.GetAuthorizationHeader(); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // GetAuthorization

    public string GetAuthorizationURL() {
      RTKCheck();
      try { return obj.BuildAuthorizationUrl(); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // GetAuthorizationURL

    public string GetParam(string paramName) {
      RTKCheck();
      try { return obj.GetParamValue(paramName); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // GetParam

    public void Interrupt() {
      RTKCheck();
      try { obj.Cancel(); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // Interrupt

    public void Reset() {
      RTKCheck();
      try { obj.Reset(); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // Reset

    public void StartWebServer() {
      RTKCheck();
      try { obj.StartWebServer(); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // StartWebServer

    public void StopWebServer() {
      RTKCheck();
      try { obj.StopWebServer(); }
      catch(BlobStorage.MailProtocolException ce) { throw new CloudStorageOauthException(ce); }
    } // StopWebServer

  }

}

#pragma warning restore 1591
