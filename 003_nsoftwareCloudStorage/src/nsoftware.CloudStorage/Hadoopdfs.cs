using System;
using System.ComponentModel;
using System.IO;

using BlobStorage;

namespace nsoftware.CloudStorage {
  /// <summary>
  /// The Hadoopdfs component is used for directly accessing an HDFS filesystem.
  ///
  /// <para> The Hadoopdfs component provides access to an HDFS filesystem via HttpFS. This component supports HttpFS servers programmed to use Kerberos, OAuth, or SIMPLE authentication. </para>
  ///
  /// <para> To access HDFS in this way, the HttpFS service must be active on your HDFS server. The Hadoopdfs component will be able to communicate with the HttpFS Rest API. </para>
  ///
  /// <para> For tips on setting up the HttpFs service see <a target="_blank" href="http://blog.cloudera.com/blog/2013/03/how-to-use-hdfs-fs-commands-for-hadoop-file-system-command/">this</a> blog post or consult the official <a target="_blank" href="http://hadoop.apache.org/docs/current/hadoop-hdfs-httpfs/index.html">Apache HttpFS documentation</a>. 
  /// </para>
  /// 
  /// <para>
  /// In this documentation when we use WebHDFS, we refer to the HttpFS server, the default port of which is 14000, not the WebHDFS server.
  /// </para>
  /// 
  /// <para> <b>Working with Resources</b> </para>
  /// 
  /// <para> In HDFS everything is a resource, the information of which is accessed through the same API methods. It is possible to list, move, delete, or obtain information for any resource in an HDFS filesystem. To upload or download file resources, however, it is necessary to use the UploadFile and DownloadFile methods. These transfer methods differ only slightly from other methods in HDFS. To simply upload or download to a stream, rather than a file, please see the SetUploadStream and SetDownloadStream methods. </para>
  /// 
  /// <para> <b>Firewalls</b> </para>
  ///
  /// <para> If your component is behind a firewall that uses the SOCKS protocol, you can set the Firewall.Type property to specify how the connection is to be routed through the firewall. Set the Firewall.Host, Firewall.Port, Firewall.User, and Firewall.Password properties to match your firewall settings. </para>
  ///
  /// <para> To connect through a specific network interface or IP, please specify its name in the LocalHost property. </para>
  /// 
  /// </summary>
  [DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(HadoopdfsExtraValues))]
  public class Hadoopdfs : System.ComponentModel.Component, IResourceCountEventsV2, IBaseTransferEvents, ISslEvents {
    /// <summary>
    /// Key object passed to both LockContext and UnlockContext; the two calls must use the same
    /// object. Because the field is static, every instance shares it.
    /// </summary>
    static object licenseManagerLock = new object();

    WebHdfsClient obj;
    /// <summary>
    /// Shared with the client at construction and used as the lock and wait object in InvokeEvent.
    /// </summary>
    object syncObj;
    string rtk;
    /// <summary>
    /// License returned by LicenseManager.Validate, held until disposal. It is null when
    /// construction took the runtime-key path.
    /// </summary>
    System.ComponentModel.License lob;
    
    #region HttpContext Handling
    static object httpCtx = null;

    /// <summary>
    /// Any failure while resolving the context is treated as having no context, which sends the
    /// constructor down the ordinary Validate path. With httpCtx and GetHttpContextBase as they are
    /// here, the result is null.
    /// </summary>
    static object GetHttpContext() {
      try {
        return httpCtx ?? GetHttpContextBase();
      }
      catch {
        return null;
      }
    }

    static object GetHttpContextBase() {
      return null;
    }
    #endregion
    
    //default constructor
    public Hadoopdfs() : this((System.ComponentModel.IContainer) null, null) {
    }

    public Hadoopdfs(string rtk) : this((System.ComponentModel.IContainer) null, rtk) {
    }


    //add to container constructor
    public Hadoopdfs(System.ComponentModel.IContainer container) : this(container, null) {
    }

    /// <summary>
    /// Set once the runtime key has been applied and never cleared afterwards.
    /// </summary>
    bool rtk_pass = false;
    /// <summary>
    /// The container is joined before anything else, so the instance is already registered with it
    /// even if the license check below throws. The client defaults set next match the DefaultValue
    /// attributes: AuthMechanism 0 (amNone), SSLProvider 0 (sslpAutomatic), Overwrite false,
    /// Timeout 60, and an empty LocalFile and Authorization. As a result, the designer does not
    /// serialize properties that were never touched.
    /// </summary>
    public Hadoopdfs(System.ComponentModel.IContainer container, string rtk) {

      //required by WinForms
      if (container != null) container.Add(this);
      
      // A MailProtocolException while applying the defaults is swallowed, leaving whatever
      // defaults were applied before the failure.
      try {
        syncObj = new object();
        obj = new WebHdfsClient(this, syncObj);
        obj.SetText("CloudStorage");
        obj.SetTag("8669");
        obj.SetAuthMechanism(0);
        obj.SetDelegationToken("");
        obj.SetEncryptionAlgorithm(0);
        obj.SetLocalFile("");
        obj.SetOverwrite(false);
        obj.SetSSLProvider(0);
        obj.SetTimeout(60);
      }
      catch(MailProtocolException) {}
      // An explicit runtime key is applied right away and marks the instance as checked. On this
      // path no LicenseManager validation happens and lob stays null.
      if (rtk != null) {
        this.rtk = rtk;
        RTKCheck();
      } else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        //ASP .NET - instance level locking is not sufficient - the validation is done for each instance - so a lock on the type
        lock (typeof(System.ComponentModel.LicenseManager)) {
          // Inside the type lock, the process-wide LicenseManager context is swapped for a
          // RuntimeLicenseContext. LockContext then stops other code from changing it until
          // UnlockContext. On this path any validation failure is swallowed and the returned
          // license is not kept, so lob stays null.
          System.ComponentModel.LicenseContext prev = System.ComponentModel.LicenseManager.CurrentContext;
          try {
            System.ComponentModel.LicenseManager.CurrentContext = new RuntimeLicenseContext();
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.Validate(typeof(nsoftware.CloudStorage.Hadoopdfs), this);
          } catch(System.Exception) {
          } finally {
            // Unlocking must come before restoring, because LicenseManager refuses to change
            // CurrentContext while it is locked. Both steps run in finally, so a failed Validate
            // cannot leave the global context replaced or locked.
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = prev;
          }
        }
      } else {
        // Validate throws a LicenseException when no valid license is found, so construction fails
        // here. The returned license is held in lob and released in MyDispose.
        lob = System.ComponentModel.LicenseManager.Validate(typeof(nsoftware.CloudStorage.Hadoopdfs), this);
      }
    
    }

    #region Properties
    
    /// <summary>
    /// This property displays the name and version information of the component.
    /// </summary>
    [ParenthesizePropertyName(true)]
    [DefaultValue("Cloud Storage 2022 - www.nsoftware.com")]
    [Description("Information about the component. Click to visit the product web page.")]
    [Editor("nsoftware.CloudStorage.AboutHadoopdfsTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf" , "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public string About {
      get { return "Cloud Storage 2022 [Build 8669]"; }
      // Any assigned value is discarded; the getter always returns the fixed string.
      set {  }
    }

    /// <summary>
    /// A runtime license key set by the user to use this component on a designer-free system.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DefaultValue("")]
    [Category("HadoopDFS")]
    public string RuntimeLicense {
      // A non-empty explicit key is returned as is. Otherwise a key is derived and cached in rtk.
      // A failed derivation is swallowed and yields "", and the next read tries again.
      get {
        if (rtk != null && rtk.Length > 0) return rtk; else {
          try {
            int l = 0;
            rtk = LicenseKeyHelper.GetRuntimeLicense(61, typeof(Hadoopdfs), ref l);
          } catch (System.Exception) {}
          return (rtk == null) ? "" : rtk; 
        }
      }
      // Null or empty assignments are ignored. "-" acts as a reset: it is stored first and then
      // cleared to null, so the next read derives a key again.
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        if (value == "-") rtk = null;
      }
    }

    /// <summary>
    /// Applies rtk at most once per instance. Because rtk_pass is never cleared, a key assigned
    /// through RuntimeLicense after this has run is not applied by it. Every public method calls
    /// this outside its try, so failures here are not wrapped in CloudStorageHadoopdfsException.
    /// </summary>
    private void RTKCheck() {
      if (!rtk_pass) {
        LicenseKeyHelper.ApplyRuntimeLicense(61, typeof(Hadoopdfs), rtk);
        rtk_pass = true;
      }
    }

    private void MyDispose(){
      // Cleared after disposal so a second Dispose does not release the license again.
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null) obj.Dispose();
           
    }

    /// <summary>
    /// MyDispose runs inside try so that base.Dispose, which removes the component from its site's
    /// container, still runs if releasing the license or the client throws.
    /// </summary>
    protected override void Dispose(bool disposing){
      try{
        MyDispose();
      }
      finally{
        base.Dispose(disposing);
      }
    }
    
  

    #endregion
    
    #region Events
    public delegate void OnEndTransferHandler(object sender, HadoopdfsEndTransferEventArgs e);
    /// <summary>
    /// This event fires when a document finishes transferring.
    /// 
    /// <para> After the document has transferred successfully or unsuccessfully, this event is fired. The Direction parameter indicates whether an upload or download was performed. </para>
    /// 
    /// <para> The EndTransfer event may not fire under certain error conditions. Use the Error event to catch any errors that occur. </para>
    ///
    /// </summary>
    [Description("This event fires when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        HadoopdfsEndTransferEventArgs e = new HadoopdfsEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          // Marshals through InvokeThrough only when one is set and the firing thread is not
          // already running under that same context. If InvokeEvent ran on the context's own
          // thread, it would post work to that thread and then block it. With no InvokeThrough the
          // handler runs inline on the firing thread. Both operands of & are evaluated, and
          // neither has side effects.
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnEndTransfer, e);
          } else OnEndTransfer(this, e);
        } catch (System.Exception ex) {

          // A handler exception never reaches the caller of this method. It is reported through
          // OnError with code -1 and then passed to the client through SetError. The other Fire
          // methods follow the same pattern.
          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnErrorHandler(object sender, HadoopdfsErrorEventArgs e);
    /// <summary>
    /// Information about errors during data delivery.
    /// 
    /// <para> The Error event is fired in case of exceptional conditions during message processing. </para>
    /// 
    /// <para> ErrorCode is an integer indicating the error code, and Description is a textual description of the code. </para>
    /// 
    /// </summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        HadoopdfsErrorEventArgs e = new HadoopdfsErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnError, e);
          } else OnError(this, e);
        } catch (System.Exception ex) {

          // Unlike the other Fire methods, this one does not call ReportEventError, since that
          // would invoke the same OnError handler that just threw.
          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnHeaderHandler(object sender, HadoopdfsHeaderEventArgs e);
    /// <summary>
    /// This event is fired every time a header line comes in.
    /// 
    /// <para> When using HTTP, the response header(s) are made available through this event. Read the value of the Value parameter for the HTTP response header value. The Field parameter specifies the header field that the value belongs to. This event may fire several times - once for each header returned in the response. </para>
    /// 
    /// </summary>
    [Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        HadoopdfsHeaderEventArgs e = new HadoopdfsHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnHeader, e);
          } else OnHeader(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnLogHandler(object sender, HadoopdfsLogEventArgs e);
    /// <summary>
    /// This event fires once for each log message.
    /// 
    /// <para> This event may be useful when debugging new applications or deployments. </para>
    /// 
    /// </summary>
    [Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        HadoopdfsLogEventArgs e = new HadoopdfsLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnLog, e);
          } else OnLog(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnProgressHandler(object sender, HadoopdfsProgressEventArgs e);
    /// <summary>
    /// Fires during an upload or download to indicate transfer progress.
    ///
    /// <para> During a document transfer, this event is fired after transferring each block of bytes. It reports the total number of bytes transferred as well as the total percent completed. </para>
    /// <para> Direction will be either 0 (download) or 1 (upload). BytesTransferred reports the number of bytes transferred thus far, and PercentDone reports the percentage of the data which has been transferred. TotalBytes reports the total number of bytes transferred during the operation. </para>
    ///
    ///
    /// </summary>
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (OnProgress != null) {
        HadoopdfsProgressEventArgs e = new HadoopdfsProgressEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnProgress, e);
          } else OnProgress(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnResourceListHandler(object sender, HadoopdfsResourceListEventArgs e);
    /// <summary>
    /// Fires once for each resource returned when listing resources.
    /// 
    /// <para> This event is fired once for each resource returned when listing resources (through the ListResources method). It allows the resource name, path, permission, owner, group, size, and more to be parsed. For more detail on this data and what it means, refer to the HDFS documentation. </para>
    /// 
    /// <para> HDFS specifies users and groups as required properties of every file stored in its filesystem. If your HDFS server does not support this property, these fields will have default values. </para>
    ///
    /// </summary>
    [Description("Fires once for each resource returned when listing resources.")]
    public event OnResourceListHandler OnResourceList;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResourceList(string name, string path, int resourceType, long modifiedTime, long accessTime, long size, string permission, string owner, string group, int replication) {
      if (OnResourceList != null) {
        HadoopdfsResourceListEventArgs e = new HadoopdfsResourceListEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Path = path;
        e._ResourceType = resourceType;
        e._ModifiedTime = modifiedTime;
        e._AccessTime = accessTime;
        e._Size = size;
        e._Permission = permission;
        e._Owner = owner;
        e._Group = group;
        e._Replication = replication;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnResourceList, e);
          } else OnResourceList(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnSSLServerAuthenticationHandler(object sender, HadoopdfsSSLServerAuthenticationEventArgs e);
    /// <summary>
    /// Fired after the server presents its certificate to the client.
    /// 
    /// <para> This event is fired after the server presents its certificate to the client. The client may choose to accept the certificate or accept it but with errors.
    /// Typically if the client does not accept the server certificate will it refuse to proceed further with the connection, unless an event handler for this event sets accept to true. </para>
    /// 
    /// <para> Applicable firewall, HTTP/S proxy, or socks server SSL certificates will trigger this event as well. </para>
    /// 
    /// <para> The CertEncoded parameter contains the server certificate received. It is guaranteed to be present. CertSubject, CertIssuer, and Status are populated with textual information describing the certificate. Accept is initially true if the certificate is valid, or initially false if the certificate is invalid or could not be validated. Applications can override this by explicitly accepting or rejecting the certificate by setting Accept to true/false respectively. </para>
    /// 
    /// </summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        HadoopdfsSSLServerAuthenticationEventArgs e = new HadoopdfsSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // accept is a one-element in/out slot. Element 0 seeds the event's Accept and then
        // receives the handler's decision, so the array must hold at least one element.
        e._Accept = accept[0];
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnSSLServerAuthentication, e);
          } else OnSSLServerAuthentication(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
        // Copied back outside the try, so if the handler threw, whatever Accept held at that
        // moment is still returned to the caller.
        accept[0] = e.Accept;
      }
    }
    
    public delegate void OnSSLStatusHandler(object sender, HadoopdfsSSLStatusEventArgs e);
    /// <summary>
    /// Shows the progress of the secure connection.
    /// 
    /// <para> This event shows the progress of secure connection. The Message parameter contains the status message received. </para>
    /// 
    /// </summary>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        HadoopdfsSSLStatusEventArgs e = new HadoopdfsSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnSSLStatus, e);
          } else OnSSLStatus(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnStartTransferHandler(object sender, HadoopdfsStartTransferEventArgs e);
    /// <summary>
    /// This event fires when a document starts transferring (after the headers).
    /// 
    /// <para> After the headers have transferred successfully this event is fired. The event indicates the Direction (either upload or download). Processing on the file may begin after this event. </para>
    /// 
    /// </summary>
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        HadoopdfsStartTransferEventArgs e = new HadoopdfsStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnStartTransfer, e);
          } else OnStartTransfer(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    public delegate void OnTransferHandler(object sender, HadoopdfsTransferEventArgs e);
    /// <summary>
    /// This event is fired while a document transfers (delivers document).
    /// 
    /// <para>
    /// During a document download, this event is fired after receiving each block of bytes (the size of the block depends on the network transfer rate). The Text parameter contains the block of bytes. During an upload the event will report the percent uploaded in the PercentDone parameter. BytesTransferred reports the actual number of bytes transferred and Direction indicates whether an upload or a download was performed (0 - download, 1 - upload).
    /// </para>
    /// 
    /// </summary>
    [Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        HadoopdfsTransferEventArgs e = new HadoopdfsTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          if (invoker != null & invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(OnTransfer, e);
          } else OnTransfer(this, e);
        } catch (System.Exception ex) {

          MailProtocolException ipwe = new MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(ipwe);
          obj.SetError(ipwe);
        }
      }
    }
    
    /// <summary>
    /// Invokes OnError directly on the current thread, bypassing InvokeThrough, and leaves Charset
    /// unset on the args. An exception thrown by this handler is not caught here, so it propagates
    /// out of the calling Fire method's catch block.
    /// </summary>
    private void ReportEventError(MailProtocolException ce) {
      if (OnError != null) {
        HadoopdfsErrorEventArgs e = new HadoopdfsErrorEventArgs();
        e._ErrorCode = ce.GetErrorCode();
        e._Description = ce.GetErrorText();
        OnError(this, e);
      }
    }

    #endregion
    
    #region Object Lifetime
    System.Threading.SynchronizationContext invoker;

    /// <summary>
    /// If set to a valid Control, all event calls are synchronized through it.
    /// </summary>
    [DefaultValue(null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public System.Threading.SynchronizationContext InvokeThrough {
      get { return invoker; }
      // Null, the default, makes handlers run on whichever thread fires them. Each Fire method
      // reads this value afresh, so a change takes effect from the next event.
      set { invoker = value; }
    }

    /// <summary>
    /// Runs a handler on the InvokeThrough context and blocks the firing thread until the handler
    /// has returned. The lock on syncObj, which is also the object handed to the client at
    /// construction, lets only one marshaled event per instance be in flight at a time. An
    /// exception from the handler is rethrown here on the firing thread, and the calling Fire
    /// method catches it.
    /// </summary>
    void InvokeEvent(System.Delegate onEventDelegate,object onEventArgs) {
      lock (syncObj) {
        bool finished = false;
        System.Exception error = null;
        // Post returns at once, so completion is signalled through the captured finished flag
        // rather than a return value. The anonymous method's obj parameter is the posted argument
        // array { this, args }, not the client field of the same name.
        invoker.Post(delegate(object obj) {
          try {
            // DynamicInvoke wraps anything the handler throws in a TargetInvocationException, so
            // the inner exception is kept to surface the handler's own error.
            onEventDelegate.DynamicInvoke((object[])obj);
          }
          catch (System.Exception ex) { error = ex.InnerException ?? ex; }
          finally {
            // Set in finally so the wait loop below ends even when the handler throws.
            finished = true;
          }
        }, new object[]{ this, onEventArgs });

        // Polls in 10 ms slices until the posted callback has run. The InvokeThrough context must
        // keep processing posted work while this thread waits, because the loop only ends once
        // that callback has run.
        while (!finished) {
          PlatformUtil.WaitOnMonitor(syncObj, 10);
        }
        // Rethrown only after the wait, so the handler has fully finished before the Fire method's
        // catch reports the failure.
        if (error != null) throw error;
      }
    }

    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      // Stored on the client rather than in this wrapper.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }
    #endregion

    #region Runtime Properties
    /// <summary>
    /// The authentication mechanism to use when connecting to the server.
    /// 
    /// <para> When connecting to HDFS servers, you can use one of the following authentication mechanisms: </para>
    /// 
    /// <list type="table">
    /// <listheader>
    ///   <term>Value</term>
    ///   <description>Description</description>
    /// </listheader>
    /// <item>
    ///   <term> 0 (amNone - default) </term>
    ///   <description> No Authentication. No connection credentials are sent to the server. Use this mechanism when accessing file systems that do not support authentication. </description>
    /// </item>
    /// <item>
    ///   <term> 1 (amBasic) </term>
    ///   <description> Uses the server's SIMPLE mode authentication. Enter your username in the User property. </description>
    /// </item>
    /// <item>
    ///   <term> 2 (amKerberos) </term>
    ///   <description> Uses the server's Kerberos mode authentication. Read further instructions below on how to configure the HttpFS server. </description>
    /// </item>
    /// <item>
    ///   <term> 3 (amOAuth) </term>
    ///   <description> Uses the server's WebHDFS OAuth module for 2-legged OAuth. Supply a valid Bearer token in the Authorization property and the component will use it to authenticate. </description>
    /// </item>
    /// </list>
    /// 
    /// <para> To configure the HttpFS Kerberos authentication mechanism, set the following properties and restart the HttpFS server: </para>
    /// 
    /// <para> <B>httpfs-site.xml:</B> </para>
    /// 
    /// <para>
    /// Note: The following property is only for enabling Kerberos authentication on the HttpFS server. By default HttpFS uses "httpfs.authentication.signature.secret.file" to read the secret. To read this value from Zookeeper instead, specify "zk-dt-secret-manager.enable".
    /// &lt;br&gt;&lt;code&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;httpfs.authentication.type&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;kerberos&#060;/value&#062;
    /// &#060;/property&#062;
    /// &lt;br&gt;&lt;br&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;httpfs.hadoop.authentication.type&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;kerberos&#060;/value&#062;
    /// &#060;/property&#062;
    /// &lt;br&gt;&lt;br&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;httpfs.authentication.signature.secret.file&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;/path/to/secret_zk&#060;/value&#062;
    /// &#060;/property&#062;
    /// &lt;br&gt;&lt;br&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;hadoop.http.authentication.kerberos.keytab&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;path/to/keytab/hdfs.service.1.keytab&#060;/value&#062;
    /// &#060;/property&#062;
    /// &lt;br&gt;&lt;br&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;hadoop.http.authentication.kerberos.principal&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;HTTP/yourserver.company@EXAMPLE.COM&#060;/value&#062;
    /// &#060;/property&#062;&lt;/code&gt;&lt;br&gt;&lt;br&gt;
    /// </para>
    /// 
    /// <para> <B>core-site.xml:</B> </para>
    /// 
    /// <para>
    /// &lt;br&gt;&lt;code&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;hadoop.proxyuser.httpfs.hosts&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;&#060;/value&#062;
    /// &#060;/property&#062;
    /// &lt;br&gt;&lt;br&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;hadoop.proxyuser.httpfs.groups&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;users&#060;/value&#062;
    /// &#060;/property&#062;
    /// &lt;br&gt;&lt;br&gt;
    /// &#060;property&#062;
    /// &nbsp;&nbsp;&#060;name&#062;hadoop.security.authentication&#060;/name&#062;
    /// &nbsp;&nbsp;&#060;value&#062;simple&#060;/value&#062;
    /// &#060;/property&#062;&lt;/code&gt;&lt;br&gt;&lt;br&gt;
    /// </para>
    /// 
    /// </summary>
    [Browsable(true)]
    [DefaultValue(HadoopdfsAuthMechanisms.amNone)]
    [Category("HadoopDFS")]
    [Description("The authentication mechanism to use when connecting to the server.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public HadoopdfsAuthMechanisms AuthMechanism {
      // The client's int is cast to the enum without a range check, so an unknown value comes back
      // as an undefined member rather than an error. Every property and method here converts
      // MailProtocolException into CloudStorageHadoopdfsException; other exception types pass
      // through unchanged.
      get {
        try {
          return (HadoopdfsAuthMechanisms) obj.GetAuthMechanism();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetAuthMechanism((int) value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// OAuth 2.0 Authorization Token.
    /// 
    /// <para> This property should include the token used to perform 2-legged OAuth authorization. Only to be used with WebHDFS servers programmed to use OAuth, for example CDH by Cloudera. </para>
    /// 
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [DefaultValue("")]
    [Category("HadoopDFS")]
    [Description("OAuth 2.0 Authorization Token.")]
    public string Authorization {
      get {
        try {
          return obj.GetDelegationToken();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetDelegationToken(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// Directory content summary information.
    /// 
    /// <para> Contains additional information about a given directory, after the GetDirSummary method is called. This property contains an instance of HDFSDirSummary. </para>
    /// 
    /// </summary>
    [Description("Directory content summary information.")]
    [Category("HadoopDFS")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [ReadOnly(true)]
    public HDFSDirSummary DirSummary {
      get {
        try {
          ContentSummary val = obj.LastContentSummary();
          // A null summary from the client comes back as null, not as an empty HDFSDirSummary.
          return (val == null) ? null : new HDFSDirSummary(val);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeDirSummary()  { 
        // Runtime-only data; returning false keeps the designer from writing it into generated
        // code.
        return false;
      }
    /// <summary>
    /// The encryption algorithm.
    /// 
    /// <para> This property controls which encryption algorithm to use when encrypting the data sent through the component. </para>
    ///
    /// </summary>
    [Category("HadoopDFS")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(HadoopdfsEncryptionAlgorithms.eaAES)]
    [Browsable(true)]
    [Description("The encryption algorithm.")]
    public HadoopdfsEncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          return (HadoopdfsEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetEncryptionAlgorithm((int) value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The encryption password.
    /// 
    /// <para> This property specifies the password that is used to generate a key for encryption when using any of the symmetric encryption algorithms specified in the EncryptionAlgorithm property. </para>
    ///
    /// </summary>
    [DefaultValue("")]
    [Description("The encryption password.")]
    [Browsable(false)]
    [Category("HadoopDFS")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string EncryptionPassword {
      get {
        try {
          return obj.GetEncryptionPassword();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetEncryptionPassword(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// A set of properties related to firewall access.
    /// 
    /// <para> This property contains information about a firewall, including firewall type, host/port, and login credentials. Set the properties of the Firewall object to connect through a firewall. </para>
    ///
    /// <para> The properties of the Firewall object configure the component to send outgoing connections through the specified firewall, proxy, or SOCKS host.
    /// The Type property controls the type of the firewall. </para>
    /// </summary>
    [Category("HadoopDFS")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings2 val = obj.GetFirewall();
          return (val == null) ? null : new Firewall(val);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          // Null is handed to the client as null; otherwise the unwrapped settings object is
          // passed.
          obj.SetFirewall( (value==null) ? null : value.Unwrap());
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall()  { 
      // Serialized only when a firewall object exists. The getter maps a null client setting to
      // null.
      return Firewall != null;       
    }
    /// <summary>
    /// The current status of the component.
    /// 
    /// <para> Idle can be used to know if the component has completed an operation. True indicates the component is idle, while False indicates it is busy performing some processing. </para>
    ///
    /// </summary>
    [ReadOnly(true)]
    [Category("HadoopDFS")]
    [Description("The current status of the component.")]
    [DefaultValue(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The location of the local file.
    /// 
    /// <para> The LocalFile property is used by the component to set the location of any local data. It can be used both to upload and download data. Set the path to the local data on the machine, beginning with the drive volume. </para>
    ///
    /// </summary>
    [Description("The location of the local file.")]
    [Category("HadoopDFS")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string LocalFile {
      get {
        try {
          return obj.GetLocalFileSource();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetLocalFile(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// 
    /// <para> LocalHost (when set to a non-empty string) specifies the name of the local host or IP address assigned to a network interface through which connections are initiated or accepted. The LocalHost property is useful in multi-homed hosts where it is necessary to specify an interface. </para>
    /// 
    /// <para> To connect through a specific network interface or IP, please specify its name in the LocalHost property. </para>
    /// 
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    [Browsable(true)]
    [Category("HadoopDFS")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// This property includes other headers as determined by the user (optional).
    /// 
    /// <para> Use this property to send non-standard HTTP headers, or to set the value of standard headers such as User-Agent. </para>
    ///
    /// <para> The format of the string is "Field: Value" as described in the HTTP specification: </para>
    ///
    /// <para> Field1: Value1&lt;CRLF&gt;
    /// Field2: Value2&lt;CRLF&gt;&lt;CRLF&gt; </para>
    ///
    /// <para> where &lt;CRLF&gt; is a carriage return and line feed (ASCII 13 and 10). </para>
    ///
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("This property includes other headers as determined by the user (optional).")]
    [Category("HadoopDFS")]
    [Browsable(false)]
    [DefaultValue("")]
    public string OtherHeaders {
      get {
        try {
          return obj.GetOtherHeaders();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetOtherHeaders(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// Whether to overwrite the local or remote file.
    /// 
    /// <para> This property specifies whether to overwrite existing local or remote files when a download or upload is performed, respectively. </para>
    ///
    /// <para> On upload, when Overwrite is true, the existing remote file will be overwritten. When Overwrite is false, an error will occur if a remote file with the same name already exists. This is to avoid unintentionally overwriting other remote files . </para>
    ///
    /// <para> On download, when Overwrite is true, the existing local file will be overwritten. When Overwrite is false, an error will occur if a local file with the same name already exists. This is to avoid unintentionally overwriting other local files . </para>
    ///
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(false)]
    [Category("HadoopDFS")]
    [Description("Whether to overwrite the local or remote file.")]
    [Browsable(true)]
    public bool Overwrite {
      get {
        try {
          return obj.GetOverwrite();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetOverwrite(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// This property includes a collection of headers returned from the last request.
    /// 
    /// <para> Up-to-date response headers can be obtained after a method has completed, or in the OnHeader event. </para>
    ///
    /// <para> Note: Duplicate response headers are not parsed and so they will occur only once in the collection. Use the OnHeader event to access all headers for applications where duplicate headers are expected. </para>
    ///
    /// </summary>
    [Description("This property includes a collection of headers returned from the last request.")]
    [Category("HadoopDFS")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public HeaderList ParsedHeaders {
      get {
        try {
          // A new HeaderList is built on every read, so keep the returned list rather than
          // re-reading the property inside a loop.
          return new HeaderList(obj.GetResponseHeaders(), true);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The password to use for authentication.
    /// 
    /// This is used when connecting to servers that require a username and password.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("The password to use for authentication.")]
    [Category("HadoopDFS")]
    [DefaultValue("")]
    [Browsable(false)]
    public string Password {
      get {
        try {
          return obj.GetPassword2();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetPassword2(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }

    /// <summary>
    /// This property includes a set of properties related to proxy access.
    ///
    /// <para> This property contains information about a proxy, including proxy type, host/port, and login credentials. Set the properties of the Proxy object to connect through a proxy.
    /// See the Proxy type for details on available settings. </para>
    ///
    /// <para> To connect through HTTP/S Proxy, SOCKS, or Tunneling proxy set the Proxy.Server and Proxy.Port and supply credentials if necessary via Proxy.User and Proxy.Password. </para>
    /// </summary>
    [Browsable(true)]
    [Category("HadoopDFS")]
    [Description("This property includes a set of properties related to proxy access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Proxy Proxy {
      get {
        try {
          ProxySettings val = obj.GetProxy();
          return (val == null) ? null : new Proxy(val);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          // Null is handed to the client as null; otherwise the unwrapped settings object is
          // passed.
          obj.SetProxySettings( (value==null) ? null : value.Unwrap());
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy()  { 
      // Serialized only when a proxy object exists; the getter maps a null client setting to null.
      return Proxy != null;       
    }
    /// <summary>
    /// Additional query parameters to be included in the request.
    /// 
    /// <para> This property is a collection of QueryParams. It can be used to send additional query string parameters to the HTTPFS server. All additionally provided query string parameters will be appended to each request, when calling a WebHDFS method. </para>
    ///
    /// <para> To add additional query string parameters use the AddQueryParam method or add them in to the QueryParams collection. </para>
    ///
    /// </summary>
    [Browsable(true)]
    [Category("HadoopDFS")]
    [Description("Additional query parameters to be included in the request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public QueryParamList QueryParams {
      get {
        try {
          // A new QueryParamList is built over the client's state on every read.
          return new QueryParamList(obj.GetResponseState(), false);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The number of bytes to read when downloading a file.
    /// 
    /// <para> This property can be used to define the number of bytes to read when downloading a file from an HDFS filesystem. The component will not download more bytes than specified by this property. If set to -1 (default), the rest of the file from the start byte will be downloaded. Set the StartByte property if a starting byte for the file is needed. </para>
    ///
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("The number of bytes to read when downloading a file.")]
    [Category("HadoopDFS")]
    [Browsable(false)]
    [DefaultValue(-1L)]
    public long ReadBytes {
      get {
        try {
          return obj.GetReadLength();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetReadLength(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The data that was downloaded, or that should be uploaded.
    ///
    /// <para> This property returns the data that was downloaded, or sets the data to be uploaded, as a byte array. It is the equivalent of the ResourceData property, which accepts the data as a string. Use ResourceDataB for data with embedded null characters. </para>
    ///
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("HadoopDFS")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public byte[] ResourceDataB {
      get {
        try {
          return obj.GetBodyMode();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          // The array is cloned, so later writes by the caller into its own array do not alter the
          // pending upload. Null is passed through.
          obj.SetPayload(value != null ? (byte[]) value.Clone() : null);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The data that was downloaded, or that should be uploaded.
    ///
    /// <para> This property returns the data that was downloaded, or sets the data to be uploaded, as a string. It is the equivalent of the ResourceDataB property, which accepts the data as a byte array. Use ResourceDataB for data with embedded null characters. </para>
    ///
    /// </summary>
    [Description("The data that was downloaded, or that should be uploaded.")]
    [Browsable(false)]
    [Category("HadoopDFS")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ResourceData {
      get {
        try {
          // Decoded with the client's charset at the time of the read, so the same downloaded
          // bytes can read differently after the charset changes.
          return TextEncoding.BytesToString(obj.GetBodyMode(), obj.GetCharset());
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          // Encoded with the client's current charset; set ResourceDataB instead when the exact
          // bytes matter.
          obj.SetPayload(TextEncoding.StringToBytes(value, obj.GetCharset()));
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    public void SetResourceData(byte[] value, int offset, int length) {
      try {
        // Sends length bytes of value starting at offset. For example, offset 4 and length 10 give
        // a payload of value[4] through value[13].
        obj.SetPayload(ByteSlicer.CopyBytes(value, offset, length));
      }
      catch(MailProtocolException e) {
        throw new CloudStorageHadoopdfsException(e);
      }
    }
    
    /// <summary>
    /// A collection of resources.
    /// 
    /// <para> This property contains the information describing each resource that is fetched when ListResources is invoked. This property contains a collection of HDFSResource objects. </para>
    /// 
    /// <para> If only the information for a single resource needs to be obtained, call GetResourceInfo directly. The collection is static once retrieved, and must be updated by listing the resources again. </para>
    ///
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("A collection of resources.")]
    [Category("HadoopDFS")]
    public HDFSResourceList Resources {
      get {
        try {
          // A new HDFSResourceList is built on every read. Its contents only change after another
          // ListResources call.
          return new HDFSResourceList(obj.GetFileStatuses(), true);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
    /// 
    /// <para> This property should be set to an application-supplied Certificate.
    /// It contains the X.509 certificate that the component expects the server to have.
    /// If the server presents a certificate with the same fingerprint as that provided in this property, it will be accepted unconditionally, without executing additional validation
    /// and without firing the <B>OnSSLServerAuthentication</B> event. </para>
    /// <para> A fingerprint or thumbprint of a certificate is a hash of the public part of this certificate, which uniquely identifies it. </para>
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("HadoopDFS")]
    [Browsable(true)]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          CertificateHandle val = obj.GetSSLAcceptServerCert();
          return (val == null) ? null : new Certificate(val);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetSSLAcceptServerCert( (value==null) ? null : value.Unwrap());
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert()  { 
      // Serialized only when a certificate has been set.
      return (SSLAcceptServerCert != null);       
    }
    /// <summary>
    /// The certificate to be used during SSL negotiation.
    /// 
    /// <para> This property should be set to an application-supplied Certificate object.
    /// It contains the X.509 certificate that the component will use during negotiation of an SSL connection.</para>
    /// 
    /// <para> A fingerprint or thumbprint of a certificate is a hash of the public part of this certificate, which uniquely identifies it. To create and load a certificate, use the Certificate member. </para>
    ///
    /// </summary>
    [Description("The certificate to be used during SSL negotiation.")]
    [Category("HadoopDFS")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLCert {
      get {
        try {
          CertificateHandle val = obj.GetSSLCert();
          return (val == null) ? null : new Certificate(val);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          ((ISslCertificateSettings)obj).SetSSLCert( (value==null) ? null : value.Unwrap());
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert () {
      // Serialized only when a certificate has been set.
      return (SSLCert != null);
    }
    
    /// <summary>
    /// This specifies the SSL/TLS implementation to use.
    /// 
    /// <para> The following options are available: </para>
    /// 
    /// <list type="table">
    /// <listheader>
    ///   <term>Value</term>
    ///   <description>Description</description>
    /// </listheader>
    /// <item>
    ///   <term> 0 (sslpAutomatic - default) </term>
    ///   <description> The component will automatically select the SSL/TLS implementation to use. </description>
    /// </item>
    /// <item>
    ///   <term> 1 (sslpPlatform) </term>
    ///   <description> The component makes use of platform-native SSL functionality. </description>
    /// </item>
    /// <item>
    ///   <term> 2 (sslpInternal) </term>
    ///   <description> The component makes use of its own internal SSL implementation. </description>
    /// </item>
    /// </list>
    ///
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("This specifies the SSL/TLS implementation to use.")]
    [Category("HadoopDFS")]
    [Browsable(true)]
    [DefaultValue(HadoopdfsSSLProviders.sslpAutomatic)]
    public HadoopdfsSSLProviders SSLProvider {
      get {
        try {
          return (HadoopdfsSSLProviders) obj.GetSSLProvider();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetSSLProvider((int) value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The server certificate for the last established connection.
    /// 
    /// <para> This is the certificate that the server sent to the client during the SSL handshake. </para>
    ///
    /// </summary>
    [Browsable(true)]
    [Description("The server certificate for the last established connection.")]
    [Category("HadoopDFS")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [ReadOnly(true)]
    public Certificate SSLServerCert {
      get {
        try {
          CertificateHandle val = obj.GetSSLServerCert();
          return (val == null) ? null : new Certificate(val);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
      private bool ShouldSerializeSSLServerCert()  { 
        // Runtime-only data from the last handshake; never written by the designer.
        return false;       
      }
    /// <summary>
    /// The byte offset from which to start downloading a file.
    /// 
    /// <para> This property can be used to set the starting read byte offset for a file. The download will start from that position of the file. If ReadBytes is set too, no more than that many bytes will be downloaded in the entire operation. </para>
    ///
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("The byte offset from which to start downloading a file.")]
    [Category("HadoopDFS")]
    [Browsable(false)]
    [DefaultValue(0L)]
    public long StartByte {
      get {
        try {
          return obj.GetStartByte();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetStartByte(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// A timeout for the component.
    /// 
    /// <para> This property specifies the amount of time (in seconds) a method will wait to complete before throwing an exception. </para>
    ///
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Description("A timeout for the component.")]
    [Category("HadoopDFS")]
    [DefaultValue(60)]
    [Browsable(true)]
    public int Timeout {
      get {
        try {
          return ((ITimeoutSettings)obj).GetTimeout();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The URL of the Hadoop WebHDFS server.
    /// 
    /// <para> This property contains the URI of the HttpFS (or WebHDFS) endpoint in Hadoop. Use the following template to set this property: </para>
    /// 
    /// <para> http://&lt;httpfs_endpoint_hostname&gt;:&lt;httpfs_endpoint_port&gt;/webhdfs/v1 </para>
    /// 
    /// <para> The default port for WebHDFS is 50070; for httpfs, to which the component primarily connects, it is 14000. E.g. http://hadoop.example:14000/webhdfs/v1 </para>
    ///
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("The URL of the Hadoop WebHDFS server.")]
    [DefaultValue("")]
    [Browsable(false)]
    [Category("HadoopDFS")]
    public string URL {
      get {
        try {
          return obj.GetBasePath();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.SetBasePath(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    
    /// <summary>
    /// The user name to use for authentication.
    /// 
    /// This is used when connecting to servers that require a username and password.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("HadoopDFS")]
    [Description("The user name to use for authentication.")]
    [DefaultValue("")]
    public string User {
      get {
        try {
          return obj.GetUserName();
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
      set {
        try {
          obj.Delete(value);
        }
        catch(MailProtocolException e) {
          throw new CloudStorageHadoopdfsException(e);
        }
      }
    }
    

    #endregion
    
    #region Methods
    
    /// <summary>
    /// Adds a new query field to the QueryParams properties collection.
    /// 
    /// <para> This method adds a new query field to the QueryParams properties collection. This method can be used when a WebHDFS operation requires extra query parameters. It will append the new Name - Value pair to the HTTP requests for all methods executed. </para>
    ///
    /// </summary>
    public void AddQueryParam(string name, string value) {
  
      RTKCheck();
      try {
        obj.AddQueryParam(name, value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Appends a local file to a remote file.
    /// 
    /// <para> This method appends a local file to a remote file in HDFS. Note that the remote file must have been created in HDFS prior to the invocation of this method. </para>
    ///
    /// </summary>
    public void AppendFile(string filePath) {
  
      RTKCheck();
      try {
        obj.WriteEmpty(filePath);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Builds the correct Authorization header for the chosen authentication method.
    /// 
    /// <para> This method constructs the authorization header according to the authentication mechanism chosen with the AuthMechanism property. </para>
    ///
    /// </summary>
    public void CalcAuthorization() {
  
      RTKCheck();
      try {
        obj.ApplyAuthMechanism();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    public string Config(string configurationString) {
      // These four keys are answered locally, before RTKCheck and without touching the client.
      // They are matched exactly and case-sensitively. "LicenseInfo" passes rtk, which may still
      // be null at this point.
      if (configurationString == "NodeID") return NodeIdentity.GetNodeId(); else if (configurationString == "BuildInfo") return "22.0.8669"; else if (configurationString == "MajorVersion") return "22"; else if (configurationString == "LicenseInfo") return LicenseKeyHelper.GetLicenseInfo(61, typeof(Hadoopdfs), rtk, "");
      // An assignment to UseFIPSCompliantAPI applies the license key before the setting reaches
      // the client. The name must come first, and leading white space and case are ignored;
      // TrimStart with an empty array trims white space. The string must also contain "=", so a
      // plain query of the name skips this step.
      if (configurationString != null && configurationString.TrimStart(new char[]{}).StartsWith("UseFIPSCompliantAPI", System.StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
        LicenseKeyHelper.ApplyLicenseKey(rtk);
      }
      RTKCheck();
      try {
        // Any other string, including null, goes to the client, and a MailProtocolException from
        // it is rewrapped.
        return obj.ApplyConfig(configurationString);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Deletes a resource from HDFS.
    /// 
    /// <para> This method is used to delete a resource (file or directory) from HDFS. </para>
    ///
    /// </summary>
    public void DeleteResource(string path) {
  
      RTKCheck();
      try {
        obj.DeleteFile(path);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Performs a custom HttpFs DFS HTTP method on the provided resource path.
    /// 
    /// <para> This method performs any of the HttpFs DFS HTTP methods on a given resource path, without regard for return type. The full method implied by HttpFs is constructed from the provided path. You can give the path as the relative path of the resource on the DFS file system. E.g. DoCustomOp("GET", "myfile.txt"); or provide a full valid HttpFs path. E.g. DoCustomOp("GET", "/webhdfs/v1/tmp/myfile.txt"); </para>
    ///
    /// <para> For ease of use, it is recommended that you use this method with any of the DFS methods not covered in-depth in the Hadoopdfs component. This includes the filesystem, FileStatus, Xattrs, Snapshot, QuotaUsage, and Delegation tokens methods. Please refer to the official HttpFs DFS documentation for more details (http://hadoop.apache.org/docs/current/hadoop-project-dist/hadoop-hdfs/WebHDFS.html). </para>
    ///
    /// </summary>
    public void DoCustomOp(string httpMethod, string requestPath, string op) {
  
      RTKCheck();
      try {
        obj.CallOperation(httpMethod, requestPath, op);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Downloads a file from an HDFS server.
    /// 
    /// <para> This method downloads a document from an HDFS server to a local file or stream. The StartByte and ReadBytes properties can be used to download only part of the file. Additional query parameters can be set with the AddQueryParam method. For more information on the OPEN operation see the "Open and Read a File" heading of the HDFS documentation. </para>
    ///
    /// </summary>
    public void DownloadFile(string filePath) {
  
      RTKCheck();
      try {
        // The range comes from StartByte and ReadBytes. StartByte 100 with ReadBytes 50 fetches
        // bytes 100 through 149, and ReadBytes -1 reads from StartByte to the end of the file.
        obj.OpenFile(filePath);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Get directory content summary.
    /// 
    /// <para> This method returns the information on a directory content and usage. It is returned in the DirSummary property. </para>
    ///
    /// </summary>
    public void GetDirSummary(string dirPath) {
  
      RTKCheck();
      try {
        obj.GetContentSummary(dirPath);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Get resource information.
    /// 
    /// <para> This method returns information about a resource. This information is stored in its properties once the method is called. </para>
    ///
    /// </summary>
    public void GetResourceInfo(string path) {
  
      RTKCheck();
      try {
        obj.Post(path);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Interrupt the current method.
    /// 
    /// <para> This method interrupts the current method. </para>
    ///
    /// </summary>
    public void Interrupt() {
  
      RTKCheck();
      try {
        obj.Cancel();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Joins file blocks into a target file.
    /// 
    /// <para> This method allows to join a list of files in a directory on the HDFS server. This method can be used to combine multiple file blocks into a single target file. </para>
    ///
    /// </summary>
    public void JoinFileBlocks(string targetFilePath, string sourceFilePaths) {
  
      RTKCheck();
      try {
        obj.ConcatFiles(targetFilePath, sourceFilePaths);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Lists resources in a directory.
    /// 
    /// <para> The method lists the resources in a directory. The Resources property must be accessed in order to obtain the resource information. The OnResourceList event can be used while the method has not completed. </para>
    ///
    /// </summary>
    public void ListResources(string dirPath) {
  
      RTKCheck();
      try {
        obj.ListStatus(dirPath);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Creates a new directory on an HDFS server.
    /// 
    /// <para> This method creates a new directory on the HDFS server. </para>
    ///
    /// </summary>
    public string MakeDirectory(string newDirPath) {
  
      RTKCheck();
      try {
        return obj.MakeDirectories(newDirPath);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Moves a resource on an HDFS Server.
    /// 
    /// <para> This method allows to move a resource to a new location on the same server. The toPath must be fully qualified (e.g. /user/newpath). </para>
    ///
    /// </summary>
    public void MoveResource(string fromPath, string toPath) {
  
      RTKCheck();
      try {
        obj.RenameFile(fromPath, toPath);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Resets the component.
    /// 
    /// <para> This method is used to reset the state of the component. </para>
    ///
    /// </summary>
    public void Reset() {
  
      RTKCheck();
      try {
        obj.Reset();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Sets a stream to download to.
    /// 
    /// <para> This method is used to set the stream to which the downloaded data is written. </para>
    ///
    /// </summary>
    public void SetDownloadStream(Stream downloadStream) {
  
      RTKCheck();
      try {
        // The explicit cast requires the stream to implement IStreamAdapter. Any other Stream
        // throws InvalidCastException, which is not caught by the MailProtocolException handler
        // below. Null passes through the cast.
        obj.SetDownloadStream((IStreamAdapter)downloadStream);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Sets the replication factor of a file.
    /// 
    /// <para> This method is used to set the replication values of a file on a server. A replication value is the number of replicas of the file stored within the file system. For more information please see the HDFS documentation for the SETREPLICATION operation. </para>
    ///
    /// </summary>
    public void SetFileReplication(string filePath, int replication) {
  
      RTKCheck();
      try {
        obj.SetReplication(filePath, replication);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Modify the owner and group of a resource .
    /// 
    /// <para> This method is used to set the owner (user and group) of a resource on the server. </para>
    ///
    /// </summary>
    public void SetOwner(string path, string owner, string group) {
  
      RTKCheck();
      try {
        obj.SetOwner(path, owner, group);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Modify the permission of a resource .
    /// 
    /// <para> This method is used to set the permission on a resource. </para>
    ///
    /// </summary>
    public void SetPermission(string path, string permission) {
  
      RTKCheck();
      try {
        obj.SetPermission(path, permission);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Set file data modified time and access time.
    /// 
    /// <para> This method sets the modification time and the access time of a resource. </para>
    ///
    /// </summary>
    public void SetTimes(string path, long modifiedTime, long accessTime) {
  
      RTKCheck();
      try {
        obj.SetTimes(path, modifiedTime, accessTime);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Sets a stream to use to upload a file.
    /// 
    /// <para> This method is used to set the upload stream to be uploaded to the server. </para>
    ///
    /// </summary>
    public void SetUploadStream(Stream uploadStream) {
  
      RTKCheck();
      try {
        // Same cast rule as SetDownloadStream: the stream must implement IStreamAdapter or an
        // unwrapped InvalidCastException escapes.
        obj.SetUploadStream2((IStreamAdapter)uploadStream);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Truncates a file to a specified size.
    /// 
    /// <para> This method truncates the specified file to the given new size. </para>
    ///
    /// </summary>
    public bool TruncateFile(string filePath, long newSize) {
  
      RTKCheck();
      try {
        return obj.TruncateFile(filePath, newSize);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    /// <summary>
    /// Uploads a local or remote file.
    /// 
    /// <para> This method uploads a document on the local machine to an HDFS server. Additional query parameters can be set with the AddQueryParam method. </para>
    ///
    /// </summary>
    public string UploadFile(string newFilePath) {
  
      RTKCheck();
      try {
        return obj.CreateFile(newFilePath);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageHadoopdfsException(ex);
      }
    }

    #endregion

  }
}

#region Event Arg Classes
namespace nsoftware.CloudStorage {
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnEndTransfer event handler.
  /// </summary>
  public class HadoopdfsEndTransferEventArgs : System.EventArgs {
    /// <summary>
    /// Fields are internal so that only the firing code sets them; handlers see read-only
    /// properties.
    /// </summary>
    internal int _Direction;
    /// <summary>
    /// Indicates the direction of the transfer.
    /// </summary>
    public int Direction{ get { return _Direction; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnError event handler.
  /// </summary>
  public class HadoopdfsErrorEventArgs : System.EventArgs {
    internal int _ErrorCode;
    /// <summary>
    /// The error code.
    /// </summary>
    public int ErrorCode{ get { return _ErrorCode; } }
    internal string _Description;
    /// <summary>
    /// A description of the error.
    /// </summary>
    public string Description{ get { return _Description; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnHeader event handler.
  /// </summary>
  public class HadoopdfsHeaderEventArgs : System.EventArgs {
    internal string _Field;
    /// <summary>
    /// The HTTP header field.
    /// </summary>
    public string Field{ get { return _Field; } }
    internal string _Value;
    /// <summary>
    /// The contents of the header.
    /// </summary>
    public string Value{ get { return _Value; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnLog event handler.
  /// </summary>
  public class HadoopdfsLogEventArgs : System.EventArgs {
    internal int _LogLevel;
    /// <summary>
    /// An indication of the importance of the entry.
    /// </summary>
    public int LogLevel{ get { return _LogLevel; } }
    internal string _Message;
    /// <summary>
    /// The log message.
    /// </summary>
    public string Message{ get { return _Message; } }
    internal string _LogType;
    /// <summary>
    /// The type of log entry.
    /// </summary>
    public string LogType{ get { return _LogType; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnProgress event handler.
  /// </summary>
  public class HadoopdfsProgressEventArgs : System.EventArgs {
    internal int _Direction;
    /// <summary>
    /// 0 indicates a download, 1 indicates an upload.
    /// </summary>
    public int Direction{ get { return _Direction; } }
    internal long _BytesTransferred;
    /// <summary>
    /// The number of bytes transferred.
    /// </summary>
    public long BytesTransferred{ get { return _BytesTransferred; } }
    internal long _TotalBytes;
    /// <summary>
    /// The total number of bytes in the transfer.
    /// </summary>
    public long TotalBytes{ get { return _TotalBytes; } }
    internal int _PercentDone;
    /// <summary>
    /// The percent of the transmission that has been completed.
    /// </summary>
    public int PercentDone{ get { return _PercentDone; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnResourceList event handler.
  /// </summary>
  public class HadoopdfsResourceListEventArgs : System.EventArgs {
    internal string _Name;
    /// <summary>
    /// The name of the listed resource.
    /// </summary>
    public string Name{ get { return _Name; } }
    internal string _Path;
    /// <summary>
    /// The path of the listed resource.
    /// </summary>
    public string Path{ get { return _Path; } }
    internal int _ResourceType;
    /// <summary>
    /// The resource types of the listed resource.
    /// </summary>
    public int ResourceType{ get { return _ResourceType; } }
    internal long _ModifiedTime;
    /// <summary>
    /// The last modified time of the listed resource in milliseconds.
    /// </summary>
    public long ModifiedTime{ get { return _ModifiedTime; } }
    internal long _AccessTime;
    /// <summary>
    /// The last access time of the listed resource in milliseconds.
    /// </summary>
    public long AccessTime{ get { return _AccessTime; } }
    internal long _Size;
    /// <summary>
    /// The size of the listed resource in bytes.
    /// </summary>
    public long Size{ get { return _Size; } }
    internal string _Permission;
    /// <summary>
    /// The octal-based permission of the listed resource.
    /// </summary>
    public string Permission{ get { return _Permission; } }
    internal string _Owner;
    /// <summary>
    /// The name of the owner of the listed resource.
    /// </summary>
    public string Owner{ get { return _Owner; } }
    internal string _Group;
    /// <summary>
    /// The name of the group of the listed resource.
    /// </summary>
    public string Group{ get { return _Group; } }
    internal int _Replication;
    /// <summary>
    /// The number of replications of the file in the server.
    /// </summary>
    public int Replication{ get { return _Replication; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnSSLServerAuthentication event handler.
  /// </summary>
  public class HadoopdfsSSLServerAuthenticationEventArgs : System.EventArgs {
    internal byte[] _CertEncodedB;
    /// <summary>
    /// The certificate presented by the server.
    /// </summary>
    public byte[] CertEncoded{ get { return _CertEncodedB; } }
    internal string _CertSubject;
    /// <summary>
    /// The subject of the certificate presented by the server.
    /// </summary>
    public string CertSubject{ get { return _CertSubject; } }
    internal string _CertIssuer;
    /// <summary>
    /// The issuer of the certificate presented by the server.
    /// </summary>
    public string CertIssuer{ get { return _CertIssuer; } }
    internal string _Status;
    /// <summary>
    /// The validity status of the certificate presented by the server.
    /// </summary>
    public string Status{ get { return _Status; } }
    /// <summary>
    /// The only writable value in these args. FireSSLServerAuthentication copies it back to its
    /// caller after the handler returns.
    /// </summary>
    internal bool _Accept;
    /// <summary>
    /// "Do you recognize the server's certificate?"
    /// </summary>
    public bool Accept{ get { return _Accept; } set { _Accept = value; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnSSLStatus event handler.
  /// </summary>
  public class HadoopdfsSSLStatusEventArgs : System.EventArgs {
    internal string _Message;
    /// <summary>
    /// The secure connection status message.
    /// </summary>
    public string Message{ get { return _Message; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnStartTransfer event handler.
  /// </summary>
  public class HadoopdfsStartTransferEventArgs : System.EventArgs {
    internal int _Direction;
    /// <summary>
    /// Indicates the direction of the transfer.
    /// </summary>
    public int Direction{ get { return _Direction; } }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }
  /// <summary>
  /// The argument type that is passed to the Hadoopdfs.OnTransfer event handler.
  /// </summary>
  public class HadoopdfsTransferEventArgs : System.EventArgs {
    internal int _Direction;
    /// <summary>
    /// 0 indicates a download, 1 indicates an upload.
    /// </summary>
    public int Direction{ get { return _Direction; } }
    internal long _BytesTransferred;
    /// <summary>
    /// The number of bytes transferred.
    /// </summary>
    public long BytesTransferred{ get { return _BytesTransferred; } }
    internal int _PercentDone;
    /// <summary>
    /// The percent of the transmission that has been completed.
    /// </summary>
    public int PercentDone{ get { return _PercentDone; } }
    /// <summary>
    /// Writable, but FireTransfer does not read TextB back after the handler returns.
    /// </summary>
    internal byte[] _TextB;
    /// <summary>
    /// The data being transferred.
    /// </summary>
    public byte[] TextB{ get { return _TextB; } set { _TextB = value; } }
    [Obsolete("Please use TextB instead.")]
    public String Text {
      get {
        // Decodes with the Charset captured when the event fired. Text and TextB share one
        // storage, so setting either replaces the other.
        return TextEncoding.BytesToString(this.TextB, this.Charset);
      }
      set {
        this.TextB = TextEncoding.StringToBytes(value, this.Charset);
      }
    }
    /// <summary>
    /// Returns the character set currently being used by the component.
    /// </summary>
    public String Charset;

  }

}

#endregion
