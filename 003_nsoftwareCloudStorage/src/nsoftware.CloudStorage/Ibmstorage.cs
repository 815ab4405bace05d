using System;
using System.ComponentModel;
using System.Threading;
using System.ComponentModel.Design;

using BlobStorage;

namespace nsoftware.CloudStorage {
  /// <summary>
  /// The Ibmstorage component is used to access object storage clouds.
  /// </summary>
  /// <remarks>
  /// The IBMStorage component provides access to region storage servers, which employ object-storage technology. Data is stored in objects that are presented to the component through container resources called buckets.
  /// <para></para>
  /// The IBMStorage component implements the AWS-compatible API, and thus can connect to any service that implements that API.
  /// <para></para>
  /// <b>Authenticating to a Service</b>
  /// <para></para>
  /// As a client of a service, the IBMStorage component is authenticated by means of an Access Key and Secret Key. Users only need to set the values of Access Key and Secret Key.
  /// <para></para>
  /// <b>Using the IBMStorage Component</b>
  /// <para></para>
  /// The service provides storage organized in "Buckets". Buckets contain Objects. An Object corresponds to a file as stored within a bucket. Object names need only be unique within their bucket.
  /// <para></para>
  /// When uploading an object, an upload request may also specify: a content type; a set of metadata to apply to the object; an access policy.
  /// <para></para>
  /// Updating the access policy of a bucket does not change the access policy of the objects that it contains.
  /// <para></para>
  /// Uploading objects with the same name as an existing object will overwrite the existing object.
  /// <para></para>
  /// Data may also be transferred in streaming mode by providing a stream for the upload or download, so that the object need not be held entirely in memory.
  /// <para></para>
  /// <b>Encryption</b>
  /// <para></para>
  /// Clients may optionally choose to encrypt the object data before it is uploaded. The object is decrypted when it is downloaded. Use the Encryption properties to configure how the object is handled in these cases.
  /// </remarks>
  [DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(IbmstorageExtraValues))]
  public partial class Ibmstorage : System.ComponentModel.Component,  IIbmstorageEvents, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents {
    private object syncObj;
    static readonly object licenseManagerLock = new object();

    private string rtk;
    private bool rtk_pass = false;
    private License lob;
    private SynchronizationContext invoker;
    
    static object httpCtx = null;
    static object GetHttpContext() {
      try {
      return httpCtx ?? GetHttpContextBase();
      } catch {
        return null;
      }
    }
    static object GetHttpContextBase() {
      return null;
    }

    #region Constructors
    
    public Ibmstorage() : this(null, null) { }
    public Ibmstorage(string rtk) : this(null, rtk) { }
    public Ibmstorage(IContainer container) : this(container, null) { }
    public Ibmstorage(IContainer container, string rtk) {
      rtk_pass = false;
      if (container != null) container.Add(this);
      try{
        this.syncObj = new object();
        this.obj = new IbmStorageBase(this, syncObj);
        this.obj.SetText("CloudStorage");
        this.obj.SetTag("8669");
        this.obj.SetAccessKey("");
        this.obj.SetAccessPolicy(0);
        this.obj.SetBucket("");
        this.obj.SetEncryptionAlgorithm(0);
        this.obj.SetFollowRedirects(0);
        this.obj.SetLocalFile("");
        this.obj.SetOverwrite(false);
        this.obj.SetRegion("us");
        this.obj.SetSecretKey("");
        this.obj.SetSslProvider(0);
        this.obj.SetTimeout(60);

      }catch(MailProtocolException){}
      
      if (rtk != null) {this.rtk = rtk; RTKCheck();}
      else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
        lock (typeof(LicenseManager)) {
          LicenseContext currentContext = LicenseManager.CurrentContext;
          try {
            LicenseManager.CurrentContext = new RuntimeLicenseContext();
            LicenseManager.LockContext(licenseManagerLock);
            LicenseManager.Validate(typeof(Ibmstorage), this);
          }
          catch (Exception) {}
          finally {
            LicenseManager.UnlockContext(licenseManagerLock);
            LicenseManager.CurrentContext = currentContext;
          }
        }
      }
      else {
        lob = LicenseManager.Validate(typeof(Ibmstorage), this);
      }
    }
    
    #endregion

    #region Public Properties
    
    /// <summary>
    /// Information about the component. Click to visit the product web page.
    /// </summary>
    [Editor("nsoftware.CloudStorage.AboutIbmstorageTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), Description("Information about the component. Click to visit the product web page."), ParenthesizePropertyName(true), DefaultValue("Cloud Storage 2022 - www.nsoftware.com")]
    public string About {
      get { return "Cloud Storage 2022 [Build 8669]"; }
      set { }
    }
    
    /// <summary>
    /// Runtime license key (derived automatically from the development license).
    /// </summary>
    [Category("IBMStorage"), Browsable(false), Description("Runtime license key (derived automatically from the development license)."), DefaultValue(""), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense {
      get { 
        if (rtk != null && rtk.Length > 0) return rtk; 
        else {
          try {
            int status = 0;
            rtk = LicenseKeyHelper.f(79, typeof(Ibmstorage), ref status);
          } catch (Exception) {}
          return rtk ?? "";
        }
      } 
      set {
        if (value != null && value.Length > 0) {
          this.rtk = value;
        }

        if(value == "-") this.rtk = null;
      }
    }

    
    /// <summary>
    /// If set to a valid Control, all event calls are synchronized through it.
    /// </summary>
    [Browsable(true)]
    [DefaultValue(null)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public SynchronizationContext InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }

    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      get { return this.obj.GetSyncRoot();   }
      set { this.obj.SetSyncRoot(value); }
    }
    
    #endregion
    
    private void RTKCheck() {
      if (!rtk_pass) {
        LicenseKeyHelper.H(79, typeof(Ibmstorage), rtk);
        rtk_pass = true;
      }
    }

    
    private void MyDispose() {
      if (lob != null) {lob.Dispose(); lob = null;}
      if (this.obj != null) obj.Dispose(); 
    }

    protected override void Dispose(bool disposing) {
      try { MyDispose(); } finally { base.Dispose(disposing); }
    }

    #region Events
    
    
    /// <summary>
    /// Fires once for each bucket returned when listing buckets.
    /// </summary>
    [Description("Fires once for each bucket returned when listing buckets.")]
    public event OnBucketListHandler OnBucketList;
    public delegate void OnBucketListHandler(object sender, IbmstorageBucketListEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
      if (OnBucketList != null) {
        IbmstorageBucketListEventArgs bucketListEventArgs = new IbmstorageBucketListEventArgs();
        bucketListEventArgs.Charset = obj.GetCharset();
        bucketListEventArgs._BucketName = bucketName;
        bucketListEventArgs._CreationDate = creationDate;
        bucketListEventArgs._OwnerId = ownerId;
        bucketListEventArgs._OwnerName = ownerName;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnBucketList, bucketListEventArgs);
          }
          else this.OnBucketList(this, bucketListEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// This event fires when a document finishes transferring.
    /// </summary>
    /// <remarks>
    /// The EndTransfer event is fired when the component has finished transferring a document.
    /// <para></para>
    /// The Direction parameter indicates whether a document was being uploaded (0) or downloaded (1).
    /// </remarks>
    [Description("This event fires when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
    public delegate void OnEndTransferHandler(object sender, IbmstorageEndTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        IbmstorageEndTransferEventArgs endTransferEventArgs = new IbmstorageEndTransferEventArgs();
        endTransferEventArgs.Charset = obj.GetCharset();
        endTransferEventArgs._Direction = direction;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnEndTransfer, endTransferEventArgs);
          }
          else this.OnEndTransfer(this, endTransferEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// Information about errors during data delivery.
    /// </summary>
    /// <remarks>
    /// The Error event is fired in case of exceptional conditions during process (e.g. an invalid certificate that is rejected by the user in the ServerAuthentication event). 
    /// <para></para>
    /// ErrorCode and Description contain the code and the textual description of the error, respectively.
    /// <para></para>
    /// In the case of a new (i.e. not in response to an event) error, an exception is thrown.
    /// </remarks>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, IbmstorageErrorEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        IbmstorageErrorEventArgs errorEventArgs = new IbmstorageErrorEventArgs();
        errorEventArgs.Charset = obj.GetCharset();
        errorEventArgs._ErrorCode = errorCode;
        errorEventArgs._Description = description;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnError, errorEventArgs);
          }
          else this.OnError(this, errorEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          this.obj.SetError(ee);

        }
      }
    }

    /// <summary>
    /// Fires after each part in an automatic multipart upload is complete.
    /// </summary>
    [Description("Fires after each part in an automatic multipart upload is complete.")]
    public event OnFragmentCompleteHandler OnFragmentComplete;
    public delegate void OnFragmentCompleteHandler(object sender, IbmstorageFragmentCompleteEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (OnFragmentComplete != null) {
        IbmstorageFragmentCompleteEventArgs fragmentCompleteEventArgs = new IbmstorageFragmentCompleteEventArgs();
        fragmentCompleteEventArgs.Charset = obj.GetCharset();
        fragmentCompleteEventArgs._FragmentNumber = fragmentNumber;
        fragmentCompleteEventArgs._FragmentCount = fragmentCount;
        fragmentCompleteEventArgs._Interrupt = interrupt[0];
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnFragmentComplete, fragmentCompleteEventArgs);
          }
          else this.OnFragmentComplete(this, fragmentCompleteEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
        interrupt[0] = fragmentCompleteEventArgs._Interrupt;
      }
    }

    /// <summary>
    /// This event is fired every time a header line comes in.
    /// </summary>
    /// <remarks>
    /// This event is fired every time a header line comes in. Field contains the name of the Header, while Value contains the value.
    /// </remarks>
    [Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
    public delegate void OnHeaderHandler(object sender, IbmstorageHeaderEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        IbmstorageHeaderEventArgs headerEventArgs = new IbmstorageHeaderEventArgs();
        headerEventArgs.Charset = obj.GetCharset();
        headerEventArgs._Field = field;
        headerEventArgs._Value = value;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnHeader, headerEventArgs);
          }
          else this.OnHeader(this, headerEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// This event fires once for each log message.
    /// </summary>
    /// <remarks>
    /// This event fires once for each log message. The level of log detail is controlled by the <b>LogLevel</b> configuration setting.
    /// <para></para>
    /// The <b>logLevel</b> indicates the level of importance of the log message, with 1 being the least verbose to 3 being the most verbose.
    /// <para></para>
    /// The <b>message</b> parameter contains the content of the log message.
    /// <para></para>
    /// The <b>logType</b> parameter indicates the type of information being logged (for example "Socket" or "SSL").
    /// </remarks>
    [Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog;
    public delegate void OnLogHandler(object sender, IbmstorageLogEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        IbmstorageLogEventArgs logEventArgs = new IbmstorageLogEventArgs();
        logEventArgs.Charset = obj.GetCharset();
        logEventArgs._LogLevel = logLevel;
        logEventArgs._Message = message;
        logEventArgs._LogType = logType;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnLog, logEventArgs);
          }
          else this.OnLog(this, logEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// Fires once for each metadata item returned when object information and metadata is retrieved.
    /// </summary>
    [Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
    public event OnMetadataListHandler OnMetadataList;
    public delegate void OnMetadataListHandler(object sender, IbmstorageMetadataListEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMetadataList(string name, string value) {
      if (OnMetadataList != null) {
        IbmstorageMetadataListEventArgs metadataListEventArgs = new IbmstorageMetadataListEventArgs();
        metadataListEventArgs.Charset = obj.GetCharset();
        metadataListEventArgs._Name = name;
        metadataListEventArgs._Value = value;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnMetadataList, metadataListEventArgs);
          }
          else this.OnMetadataList(this, metadataListEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// Fires once for each object, object version, or multipart upload returned when listing such items.
    /// </summary>
    [Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
    public event OnObjectListHandler OnObjectList;
    public delegate void OnObjectListHandler(object sender, IbmstorageObjectListEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
      if (OnObjectList != null) {
        IbmstorageObjectListEventArgs objectListEventArgs = new IbmstorageObjectListEventArgs();
        objectListEventArgs.Charset = obj.GetCharset();
        objectListEventArgs._BucketName = bucketName;
        objectListEventArgs._ObjectName = objectName;
        objectListEventArgs._LastModified = lastModified;
        objectListEventArgs._Size = size;
        objectListEventArgs._ETag = ETag;
        objectListEventArgs._OwnerId = ownerId;
        objectListEventArgs._OwnerName = ownerName;
        objectListEventArgs._UploadId = uploadId;
        objectListEventArgs._VersionId = versionId;
        objectListEventArgs._LatestVersion = latestVersion;
        objectListEventArgs._Deleted = deleted;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnObjectList, objectListEventArgs);
          }
          else this.OnObjectList(this, objectListEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// Fires once for every part returned when listing a multipart upload's parts.
    /// </summary>
    [Description("Fires once for every part returned when listing a multipart upload's parts.")]
    public event OnPartListHandler OnPartList;
    public delegate void OnPartListHandler(object sender, IbmstoragePartListEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
      if (OnPartList != null) {
        IbmstoragePartListEventArgs partListEventArgs = new IbmstoragePartListEventArgs();
        partListEventArgs.Charset = obj.GetCharset();
        partListEventArgs._PartNumber = partNumber;
        partListEventArgs._ObjectName = objectName;
        partListEventArgs._LastModified = lastModified;
        partListEventArgs._Size = size;
        partListEventArgs._ETag = ETag;
        partListEventArgs._OwnerId = ownerId;
        partListEventArgs._OwnerName = ownerName;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnPartList, partListEventArgs);
          }
          else this.OnPartList(this, partListEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// Fires once for each common prefix returned when listing objects.
    /// </summary>
    [Description("Fires once for each common prefix returned when listing objects.")]
    public event OnPrefixListHandler OnPrefixList;
    public delegate void OnPrefixListHandler(object sender, IbmstoragePrefixListEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePrefixList(string bucketName, string prefix) {
      if (OnPrefixList != null) {
        IbmstoragePrefixListEventArgs prefixListEventArgs = new IbmstoragePrefixListEventArgs();
        prefixListEventArgs.Charset = obj.GetCharset();
        prefixListEventArgs._BucketName = bucketName;
        prefixListEventArgs._Prefix = prefix;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnPrefixList, prefixListEventArgs);
          }
          else this.OnPrefixList(this, prefixListEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// Fires during an upload or download to indicate transfer progress.
    /// </summary>
    /// <remarks>
    /// The Progress event is fired repeatedly once uploading/downloading begins. It indicates the current <b>bytesTransferred</b>, the <b>totalBytes</b> (if it is known) and the <b>percentDone</b>.
    /// </remarks>
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;
    public delegate void OnProgressHandler(object sender, IbmstorageProgressEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (OnProgress != null) {
        IbmstorageProgressEventArgs progressEventArgs = new IbmstorageProgressEventArgs();
        progressEventArgs.Charset = obj.GetCharset();
        progressEventArgs._Direction = direction;
        progressEventArgs._BytesTransferred = bytesTransferred;
        progressEventArgs._TotalBytes = totalBytes;
        progressEventArgs._PercentDone = percentDone;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnProgress, progressEventArgs);
          }
          else this.OnProgress(this, progressEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// Fired after the server presents its certificate to the client.
    /// </summary>
    /// <remarks>
    /// This event is fired to allow the client to validate the server's certificate. Typical validation steps include checking that the signature is trusted, that the certificate hasn't expired, and that the domain name on the certificate is that of the intended site.
    /// </remarks>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
    public delegate void OnSSLServerAuthenticationHandler(object sender, IbmstorageSSLServerAuthenticationEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        IbmstorageSSLServerAuthenticationEventArgs sslServerAuthenticationEventArgs = new IbmstorageSSLServerAuthenticationEventArgs();
        sslServerAuthenticationEventArgs.Charset = obj.GetCharset();
        sslServerAuthenticationEventArgs._CertEncodedB = certEncoded;
        sslServerAuthenticationEventArgs._CertSubject = certSubject;
        sslServerAuthenticationEventArgs._CertIssuer = certIssuer;
        sslServerAuthenticationEventArgs._Status = status;
        sslServerAuthenticationEventArgs._Accept = accept[0];
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnSSLServerAuthentication, sslServerAuthenticationEventArgs);
          }
          else this.OnSSLServerAuthentication(this, sslServerAuthenticationEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
        accept[0] = sslServerAuthenticationEventArgs._Accept;
      }
    }

    /// <summary>
    /// Shows the progress of the secure connection.
    /// </summary>
    /// <remarks>
    /// The event is fired for informational or logging purposes. It traces the process of the secure connection handshake.
    /// </remarks>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
    public delegate void OnSSLStatusHandler(object sender, IbmstorageSSLStatusEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        IbmstorageSSLStatusEventArgs sslStatusEventArgs = new IbmstorageSSLStatusEventArgs();
        sslStatusEventArgs.Charset = obj.GetCharset();
        sslStatusEventArgs._Message = message;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnSSLStatus, sslStatusEventArgs);
          }
          else this.OnSSLStatus(this, sslStatusEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// This event fires when a document starts transferring (after the headers).
    /// </summary>
    /// <remarks>
    /// The StartTransfer event is fired when the component begins transferring a document (after having sent or received all headers).
    /// <para></para>
    /// The Direction parameter indicates whether a document is being uploaded (0) or downloaded (1).
    /// </remarks>
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
    public delegate void OnStartTransferHandler(object sender, IbmstorageStartTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        IbmstorageStartTransferEventArgs startTransferEventArgs = new IbmstorageStartTransferEventArgs();
        startTransferEventArgs.Charset = obj.GetCharset();
        startTransferEventArgs._Direction = direction;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnStartTransfer, startTransferEventArgs);
          }
          else this.OnStartTransfer(this, startTransferEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }

    /// <summary>
    /// This event is fired while a document transfers (delivers document).
    /// </summary>
    /// <remarks>
    /// The Transfer event is fired repeatedly while the component is transferring a document. The Direction parameter indicates whether a document is being uploaded (0) or downloaded (1). The Text parameter contains the portion of the data transferred.
    /// 
    /// The PercentDone parameter indicates the percentage of the entire response/request that has been completed, when it is available.
    /// 
    /// Note: The EndTransfer event indicates the end of the transfer.
    /// </remarks>
    [Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
    public delegate void OnTransferHandler(object sender, IbmstorageTransferEventArgs e);

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        IbmstorageTransferEventArgs transferEventArgs = new IbmstorageTransferEventArgs();
        transferEventArgs.Charset = obj.GetCharset();
        transferEventArgs._Direction = direction;
        transferEventArgs._BytesTransferred = bytesTransferred;
        transferEventArgs._PercentDone = percentDone;
        transferEventArgs._TextB = text;
        try {
          if (invoker != null && invoker != SynchronizationContext.Current) {
            this.InvokeEvent(OnTransfer, transferEventArgs);
          }
          else this.OnTransfer(this, transferEventArgs);
        }
        catch (Exception ex) {
          MailProtocolException ee = new MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(ee);
          this.obj.SetError(ee);
        }
      }
    }
    #endregion
    private void ReportEventError(MailProtocolException ce) {
      if (this.OnError != null) {
        IbmstorageErrorEventArgs errorEventArgs = new IbmstorageErrorEventArgs();
        errorEventArgs._ErrorCode = ce.GetErrorCode();
        errorEventArgs._Description = ce.GetErrorText();
        this.OnError(this, errorEventArgs);
      }
    }

    void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
      lock (syncObj) {
        bool finished = false;
        System.Exception error = null;
        this.invoker.Post(delegate(object state) {
            try { onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs }); }
            catch (System.Exception ex) { error = ex.InnerException ?? ex; }
            finally { finished = true; }
        }, null);
        while (!finished) PlatformUtil.WaitOnMonitor(syncObj, 10);
        if (error != null) throw error;
      }
    }

    #region Public properties
    /// <summary>
    /// The access key to use for authentication.
    /// </summary>
    /// <remarks>
    ///  Use this property to specify the access key required for the service.
    /// <para></para>
    ///  Use <see cref="Ibmstorage.SecretKey"/> property to specify the secret key component.
    /// 
    /// </remarks>
    [Category("IBMStorage"), Description("The access key to use for authentication."), DefaultValue(""), Browsable(true),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string AccessKey {
      get {
        try {
          return obj.GetAccessKey();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetAccessKey(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The canned access policy to apply to a bucket or object.
    /// </summary>
    /// <remarks>
    /// This property indicates the policy to apply to the currently selected bucket or object.
    /// </remarks>
    [Description("The canned access policy to apply to a bucket or object."), DefaultValue(IbmstorageAccessPolicies.ptPrivate), Category("IBMStorage"),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
    public IbmstorageAccessPolicies AccessPolicy {
      get {
        try {
          return (IbmstorageAccessPolicies)obj.GetAccessPolicy();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetAccessPolicy((int)value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// Selects a bucket.
    /// </summary>
    /// <remarks>
    ///  Use this property to select a specific bucket.
    /// </remarks>
    [Description("Selects a bucket."), Category("IBMStorage"), DefaultValue(""),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
    public string Bucket {
      get {
        try {
          return obj.GetBucket();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetBucket(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }


    /// <summary>
    /// A collection of buckets.
    /// </summary>
    /// <remarks>
    /// A collection of available buckets. This property is updated by listing buckets.
    /// <para></para>
    /// Method <see cref="Ibmstorage.ListBuckets">ListBuckets</see> is used to retrieve a listing of the available buckets.
    /// </remarks>
    [Browsable(false), Category("IBMStorage"), Description("A collection of buckets."), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public S3BucketList Buckets {
      get {
        try {
          return new S3BucketList(obj.GetBuckets(), true);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// Deprecated. Use UserMetadata.
    /// </summary>
    /// <remarks>
    /// Deprecated. Use UserMetadata with a name of "Content-Disposition" instead.
    /// </remarks>
    [Category("IBMStorage"), Description("Content disposition to send for an object."), DefaultValue(""), Browsable(false), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ContentDisposition {
      get {
        try {
          return obj.GetContentDisposition();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetContentDisposition(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// Deprecated. Use UserMetadata.
    /// </summary>
    /// <remarks>
    /// Content type to send for an object. 
    /// This property is deprecated. Instead, use the UserMetadata property with a name of "Content-Type".
    /// </remarks>
    [Description("Content type to send for an object."), Category("IBMStorage"), DefaultValue(""), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
    public string ContentType {
      get {
        try {
          return obj.GetContentType();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetContentType(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The encryption algorithm.
    /// </summary>
    /// <remarks>
    /// The encryption algorithm to use. 
    /// The password for encryption is set by EncryptionPassword. 
    /// For downloading, the algorithm used must match the encryption algorithm used when uploading the object. 
    /// <para></para>
    /// See <see cref="Ibmstorage.EncryptionPassword">EncryptionPassword</see> for more information.
    /// </remarks>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(IbmstorageEncryptionAlgorithms.eaAES), Browsable(true), Category("IBMStorage"), 
    Description("The encryption algorithm.")]
    public IbmstorageEncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          return (IbmstorageEncryptionAlgorithms)obj.GetEncryptionAlgorithm();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetEncryptionAlgorithm((int)value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The encryption password.
    /// </summary>
    /// <remarks>
    /// The password used for encryption.
    /// <para></para>
    /// The password can be set as either plain text or a hex value. Passwords which contain any character that is not a hex numeral (0-9 or A-F) will be interpreted as plain text. 
    /// In order to encrypt with a nonplain-text password which fits the aforementioned hex requirement, prepend the password with 0x to force the component to read it as a hex string.
    /// </remarks>
    [Category("IBMStorage"), Description("The encryption password."), DefaultValue(""), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
    public string EncryptionPassword {
      get {
        try {
          return obj.GetEncryptionPassword();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetEncryptionPassword(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A set of properties related to firewall access.
    /// </summary>
    /// <remarks>
    /// The Firewall type properties (i.e. FirewallType, FirewallHost, FirewallPassword, FirewallPort, and FirewallUser) can be used to configure this property. 
    /// </remarks>
    [Category("IBMStorage"), Browsable(true), Description("A set of properties related to firewall access."), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings2 te = obj.GetFirewall();
          return te != null ? new Firewall(te) : null;
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetFirewall(value != null ? value.Unwrap() : null);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return this.Firewall != null;
    }


    /// <summary>
    /// Determines what happens when the server issues a redirect.
    /// </summary>
    /// <remarks>
    /// This property controls behavior when the server indicates that access to the requested resource is redirected to another location. 
    /// The default value for this property is frNever (0), meaning no redirects will be automatically followed. Valid redirect options are:
    /// <para></para>
    /// 
    /// <table>
    /// <tr><th>frNever (0)</th><td>All redirect responses are returned to the caller along with the response body.</td></tr>
    /// <tr><th>frSameProtocol (1)</th><td>Redirects to a resource using the same protocol will be automatically followed, but cross-protocol redirects will not.</td></tr>
    /// <tr><th>frAlways (2)</th><td>All redirects will always be automatically followed.</td></tr>
    /// </table>
    /// </remarks>
    [Category("IBMStorage"), DefaultValue(IbmstorageFollowRedirects.frNever), Description("Determines what happens when the server issues a redirect."), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
    public IbmstorageFollowRedirects FollowRedirects {
      get {
        try {
          return (IbmstorageFollowRedirects)obj.GetFollowRedirects();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetFollowRedirects((int)value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The current status of the component.
    /// </summary>
    [Browsable(true), DefaultValue(true), Category("IBMStorage"), Description("The current status of the component."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true)]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The location of the local file.
    /// </summary>
    /// <remarks>
    /// Specifies the file for upload and download.
    /// <para></para>
    /// To upload a file, set this property to be the location of the file on disk (e.g. "c:\\myFile.txt").
    /// When calling <b>UploadPart</b> to upload a multipart upload part, set this property to the location of the file containing the data for the part.
    /// <para></para>
    /// To download a file, set this property to the location where the file should be saved on disk after a download (e.g. "c:\\download.txt"). 
    /// <para></para>
    /// If data is not to be taken from or saved to a file on disk, this property should be set to an empty string.
    /// <para></para>
    /// For uploads, <see cref="ObjectData"/> and <see cref="SetObjectData"/> may be used to set the data to upload.
    /// After downloading, the data will be available through <see cref="ObjectData"/> .
    /// If an UploadStream is set, LocalFile is ignored and the data is streamed from that stream instead. 
    /// Similarly if a DownloadStream is set, the downloaded data is streamed to the specified stream, LocalFile is ignored entirely and the ObjectData is not populated.
    /// </remarks>
    [Category("IBMStorage"), Description("The location of the local file."), DefaultValue(""), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
    public string LocalFile {
      get {
        try {
          return obj.GetLocalFile();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetLocalFile(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </summary>
    /// <remarks>
    /// Specifies the name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// <para></para>
    /// You can set it explicitly to a host name or to the textual representation of an IP address.
    /// If an empty string is used (the default), the system will select an appropriate interface.
    /// </remarks>
    [Category("IBMStorage"), Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted."), DefaultValue(""), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(true)]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A collection of metadata items.
    /// </summary>
    /// <remarks>
    /// Contains a collection of metadata headers to send with an upload or update of an object, bucket or bucket ACL.
    /// <para></para>
    /// <see cref="Ibmstorage.ResetHeaders"></see> can be used to reset the headers.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), Description("A collection of metadata items."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public S3MetadataList Metadata {
      get {
        try {
          return new S3MetadataList(obj.GetMetadata(), false);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The data that was downloaded, or that should be uploaded.
    /// </summary>
    /// <remarks>
    /// This property contains the object data to upload or the object data that is downloaded.
    /// <para></para>
    /// For downloads, this property will be populated after a successful download, unless
    /// a filename is set for LocalFile or an output stream is set for DownloadStream. 
    /// <para></para>
    /// For uploads, this property should be set to the data that should be uploaded.
    /// <para></para>
    /// Alternatively, the LocalFile or UploadStream properties can be used to indicate data to be loaded from a file or a stream.
    /// <para></para>
    /// This property is not available at design time.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), Description("The data that was downloaded, or that should be uploaded."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte[] ObjectDataB {
      get {
        try {
          return obj.GetObjectData();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetObjectData(value != null ? (byte[])value.Clone() : null);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }
    /// <summary>
    /// The data that was downloaded, or that should be uploaded.
    /// </summary>
    /// <remarks>
    /// This property contains the object data to upload or the object data that is downloaded.
    /// <para></para>
    /// For downloads, this property will be populated after a successful download, unless
    /// a filename is set for LocalFile or an output stream is set for DownloadStream. 
    /// <para></para>
    /// For uploads, this property should be set to the data that should be uploaded.
    /// <para></para>
    /// Alternatively, the LocalFile or UploadStream properties can be used to indicate data to be loaded from a file or a stream.
    /// <para></para>
    /// This property is not available at design time.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(""), Description("The data that was downloaded, or that should be uploaded."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectData {
      get {
        try {
          return TextEncoding.T(obj.GetObjectData(), obj.GetCharset());
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetObjectData(TextEncoding.a(value, obj.GetCharset()));
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    public void SetObjectData(byte[] value, int offset, int length) {
      try {
        obj.SetObjectData(ByteSlicer.T(value, offset, length));
      } catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// The delimiter string to use when listing objects.
    /// </summary>
    /// <remarks>
    /// When listing objects, this value may be used as a delimiter to organize groupings of objects.
    /// <para></para>
    /// Instead of returning a list of all the keys in the bucket, the component will group matching keys by common prefixes and return a number of common prefixes along with any objects not matching any of the common prefixes.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(""), Description("The delimiter string to use when listing objects."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectDelimiter {
      get {
        try {
          return obj.GetObjectDelimiter();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetObjectDelimiter(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A marker indicating what page of objects to return next.
    /// </summary>
    /// <remarks>
    /// This property contains the object key immediately before the next page of objects to request when the result set is truncated.
    /// <para></para>
    /// This property is read-write and can be set to a different value to make another request beginning at the marker.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(""), Description("A marker indicating what page of objects to return next."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectMarker {
      get {
        try {
          return obj.GetObjectMarker();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetObjectMarker(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A prefix used to restrict the results returned when listing objects.
    /// </summary>
    /// <remarks>
    /// When listing objects, this value is used to restrict the resulting list of keys to only those objects whose names begin with the specified prefix.
    /// <para></para>
    /// For example, if ObjectDelimiter is set to  an empty string and ObjectPrefix is set to "test-", the result will include the objects test-aaa, test-bbb, and test-ccc, but not object.jpg.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(""), Description("A prefix used to restrict the results returned when listing objects."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectPrefix {
      get {
        try {
          return obj.GetObjectPrefix();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetObjectPrefix(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A collection of objects.
    /// </summary>
    /// <remarks>
    /// A collection of objects. This property is updated by listing objects.
    /// <para></para>
    /// <see cref="Ibmstorage.ListObjects">ListObjects</see> method is used to retrieve a listing of the container bucket's objects.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), Description("A collection of objects."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public S3ObjectList Objects {
      get {
        try {
          return new S3ObjectList(obj.GetObjects(), true);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// This property includes other headers as determined by the user (optional).
    /// </summary>
    /// <remarks>
    ///  Use this property to specify any extra headers that may need to be sent to the server. 
    /// Simply set this property to a valid HTTP header block (including a trailing CrLf pair).
    /// <para></para>
    /// For per-object headers, the Metadata collection can be used instead.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(""), Description("This property includes other headers as determined by the user (optional)."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string OtherHeaders {
      get {
        try {
          return obj.GetOtherHeaders();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetOtherHeaders(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// Determines if local files are overwritten.
    /// </summary>
    /// <remarks>
    /// When this property is true, downloaded files will be overwritten if they already exist.
    /// <para></para>
    /// It defaults to false.
    /// </remarks>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true), DefaultValue(false), Category("IBMStorage"), Description("Determines if local files are overwritten.")]
    public bool Overwrite {
      get {
        try {
          return obj.GetOverwrite();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetOverwrite(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// This property includes a collection of headers returned from the last request.
    /// </summary>
    /// <remarks>
    ///  Use this property to get a HeaderList object containing a collection of HTTP headers sent by the server in response to the last request sent.
    /// </remarks>
    [Browsable(false), Description("This property includes a collection of headers returned from the last request."), Category("IBMStorage"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public HeaderList ParsedHeaders {
      get {
        try {
          return new HeaderList(obj.GetParsedHeaders(), true);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A marker indicating what page of parts to return next.
    /// </summary>
    /// <remarks>
    /// This property contains the part number immediately before the next page of parts to request when the result set is truncated. 
    /// <para></para>
    /// This property is read-write and can be set to a different value to make another request beginning at the marker.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(""), Description("A marker indicating what page of parts to return next."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string PartMarker {
      get {
        try {
          return obj.GetPartMarker();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetPartMarker(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A collection of multipart upload parts.
    /// </summary>
    /// <remarks>
    /// A collection of information about multipart upload parts. This property is updated by listing parts.
    /// <para></para>
    /// Method <see cref="Ibmstorage.ListParts">ListParts</see> is used to retrieve a listing of a multipart upload's uploaded parts.
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), Description("A collection of multipart upload parts."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public S3PartList Parts {
      get {
        try {
          return new S3PartList(obj.GetParts(), true);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }
    /// <summary>
    /// This property includes a set of properties related to proxy access.
    /// </summary>
    /// <remarks>
    ///  This property includes properties to indicate the proxy server, port, user, password and type of proxy being used.
    /// </remarks>
    [Category("IBMStorage"), Browsable(true), Description("This property includes a set of properties related to proxy access."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Proxy Proxy {
      get {
        try {
          ProxySettings te = obj.GetProxy();
          return te != null ? new Proxy(te) : null;
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetProxySettings(value != null ? value.Unwrap() : null);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return this.Proxy != null;
    }


    /// <summary>
    /// Additional query parameters to be included in the request.
    /// </summary>
    /// <remarks>
    ///  Use this property to add arbitrary query parameters to any outgoing HTTP request.
    /// </remarks>
    [Category("IBMStorage"), Browsable(true), Description("Additional query parameters to be included in the request."), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public QueryParamList QueryParams {
      get {
        try {
          return new QueryParamList(obj.GetQueryParams(), false);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The range of bytes to request.
    /// </summary>
    /// <remarks>
    /// This property may be set to a range of bytes, and only that range of the object will be downloaded by calling <see cref="Ibmstorage.GetObject">GetObject</see>.
    /// </remarks>
    [Category("IBMStorage"), Description("The range of bytes to request."), DefaultValue(""), Browsable(false),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Range {
      get {
        try {
          return obj.GetRange();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetRange(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The region the component will make requests against.
    /// </summary>
    /// <remarks>
    ///  Use this property to specify the region that requests are sent to.
    /// </remarks>
    [Description("The region the component will make requests against."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue("us"), 
    Category("IBMStorage"), Browsable(true)]
    public string Region {
      get {
        try {
          return obj.GetRegion();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetRegion(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The secret key to use for authentication.
    /// </summary>
    /// <remarks>
    /// Use this property to specify the secret key required for the service.
    /// <para></para>
    /// Use <see cref="Ibmstorage.AccessKey"/> property to specify the access key component.
    /// </remarks>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true), DefaultValue(""), Category("IBMStorage"), 
    Description("The secret key to use for authentication.")]
    public string SecretKey {
      get {
        try {
          return obj.GetSecretKey();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetSecretKey(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
    /// </summary>
    /// <remarks>
    /// This property is available for cases where you already know details of the server certificate in advance. 
    /// Generally, you use this when it is necessary to avoid a real-time certificate verification by the OnSSLServerAuthentication event.
    /// </remarks>
    [Category("IBMStorage"), Browsable(true), 
    Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate."), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Content), 
    Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          CertificateHandle te = obj.GetSslAcceptServerCert();
          return te != null ? new Certificate(te) : null;
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return this.SSLAcceptServerCert != null;
    }

    /// <summary>
    /// The certificate to be used during SSL negotiation.
    /// </summary>
    /// <remarks>
    /// This property contains value of certificate to be used for client authentication.
    /// </remarks>
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), Category("IBMStorage"), Description("The certificate to be used during SSL negotiation."), 
    DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Browsable(true)]
    public Certificate SSLCert {
      get {
        try {
          CertificateHandle te = obj.GetSslCert();
          return te != null ? new Certificate(te) : null;
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          ((ISslCertificateSettings) obj).SetSslCert(value != null ? value.Unwrap() : null);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return this.SSLCert != null;
    }

    /// <summary>
    /// This specifies the SSL/TLS implementation to use.
    /// </summary>
    /// <remarks>
    /// This property specifies the SSL/TLS implementation to use.
    /// <para></para>
    /// The default value is 0 (sslpAutomatic).
    /// </remarks>
    [Browsable(true), Category("IBMStorage"), DefaultValue(IbmstorageSSLProviders.sslpAutomatic), 
    Description("This specifies the SSL/TLS implementation to use."), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public IbmstorageSSLProviders SSLProvider {
      get {
        try {
          return (IbmstorageSSLProviders)obj.GetSslProvider();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetSslProvider((int)value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The server certificate for the last established connection.
    /// </summary>
    /// <remarks>
    /// This property contains the server certificate (if any) that was obtained during the handshake during the establishment of a SSL session. 
    /// </remarks>
    [Browsable(true), Category("IBMStorage"), Description("The server certificate for the last established connection."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), ReadOnly(true)]
    public Certificate SSLServerCert {
      get {
        try {
          CertificateHandle te = obj.GetSslServerCert();
          return te != null ? new Certificate(te) : null;
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      return false;
    }

    /// <summary>
    /// The byte offset from which to resume the upload or download.
    /// </summary>
    /// <remarks>
    /// This property may be set to determine the offset at which the component should resume transferring the file. 
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(0L), Description("The byte offset from which to resume the upload or download."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public long StartByte {
      get {
        try {
          return obj.GetStartByte();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetStartByte(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A timeout for the component.
    /// </summary>
    /// <remarks>
    /// This property controls the timeout of the component. 
    /// If the Timeout property is set to 0, no timeout will apply.
    /// </remarks>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true), Description("A timeout for the component."), DefaultValue(60), 
    Category("IBMStorage")]
    public int Timeout {
      get {
        try {
        return ((ITimeoutSettings)obj).J();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// Determines which style request to use.
    /// </summary>
    /// <remarks>
    /// This property determines which style of requests the component will issue. The available styles are:
    /// <para></para>
    /// 
    /// <table>
    /// <tr><th>False</th><td>a path-style request is issued.</td></tr>
    /// <tr><th>True</th><td>a virtual-hosted-style (default) request is issued.</td></tr>
    /// </table>
    /// </remarks>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Determines which style request to use."), Category("IBMStorage"), DefaultValue(true)]
    public bool UseVirtualHosting {
      get {
        try {
          return obj.GetUseVirtualHosting();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetUseVirtualHosting(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// The object version to make requests against.
    /// </summary>
    /// <remarks>
    /// The VersionId property is used when you want to download a specific version of an object using <see cref="Ibmstorage.GetObject">GetObject</see>, or retrieve information about a specific version of an object using <see cref="Ibmstorage.GetObjectInfo">GetObjectInfo</see>.
    /// This could also be set to an empty string to perform operations on an object's non-versioned resource.
    /// </remarks>
    [DefaultValue(""), Category("IBMStorage"), Description("The object version to make requests against."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), 
    Browsable(false)]
    public string VersionId {
      get {
        try {
          return obj.GetVersionId();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetVersionId(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// Controls whether versioning is enabled for the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This property is obsolete; use <see cref="Ibmstorage.CheckVersioningEnabled"/>, <see cref="Ibmstorage.EnableVersioning"/> or <see cref="Ibmstorage.DisableVersioning"/> instead.
    /// </remarks>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Category("IBMStorage"), Description("Controls whether versioning is enabled for the currently selected bucket."), ObsoleteAttribute("Please use the CheckVersioningEnabled method or the EnableVersioning method or the DisableVersioning method instead."), DefaultValue(false)]
    public bool VersioningEnabled {
      get {
        try {
          return obj.GetVersioningEnabled();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetVersioningEnabled(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    /// <summary>
    /// A marker indicating what page of object versions to return next.
    /// </summary>
    /// <remarks>
    /// This property contains the object key immediately before the next page of object versions to request when the result set is truncated. 
    /// This property is read-write and can be set to a different value to make another request beginning at the marker. 
    /// </remarks>
    [Category("IBMStorage"), Browsable(false), DefaultValue(""), Description("A marker indicating what page of object versions to return next."), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string VersionMarker {
      get {
        try {
          return obj.GetVersionMarker();
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
      set {
        try {
          obj.SetVersionMarker(value);
        }
        catch (MailProtocolException e) {
          throw new CloudStorageIbmstorageException(e);
        }
      }
    }

    #endregion

    #region Public methods
    /// <summary>
    /// Aborts an existing multipart upload request.
    /// </summary>
    /// <remarks>
    /// This method aborts an existing multipart upload. It takes the target object and the upload ID.
    /// </remarks>
    public void AbortMultipartUpload(string objectName, string uploadId) {
      RTKCheck();
      try {
        obj.AbortMultipartUpload(objectName, uploadId);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Adds an object metadata item to the metadata collection to be uploaded with any object(s)/bucket(s).
    /// </summary>
    /// <remarks>
    /// This method adds an item to be included in the object metadata the next time an object is uploaded.
    /// 
    /// Note: Headers can also be added through the <see cref="Ibmstorage.Metadata">Metadata</see> collection property.
    /// </remarks>
    public void AddMetadata(string name, string value) {
      RTKCheck();
      try {
        obj.AddMetadata(name, value);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Adds a query parameter and value pair to the <b>QueryParam</b> object collection.
    /// </summary>
    /// <remarks>
    /// This method adds a certain query parameter and its associated value item to an outgoing URI.
    /// 
    /// Note: Query parameters can also be added through the <see cref="Ibmstorage.QueryParams">QueryParams</see> collection property.
    /// </remarks>
    public void AddQueryParam(string name, string value) {
      RTKCheck();
      try {
        obj.AddQueryParam(name, value);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Checks whether the currently selected bucket exists.
    /// </summary>
    /// <remarks>
    /// This method checks whether the current bucket exists.
    /// </remarks>
    public bool BucketExists() {
      RTKCheck();
      try {
        return obj.BucketExists();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Checks whether object versioning is enabled for the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method checks whether object versioning is enabled for the currently selected bucket. The return value is true if versioning is enabled.
    /// </remarks>
    public bool CheckVersioningEnabled() {
      RTKCheck();
      try {
        return obj.CheckVersioningEnabled();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Ends a multipart upload.
    /// </summary>
    /// <remarks>
    /// This method completes a multipart upload. To complete a multipart upload, the parts must be uploaded beforehand using <see cref="Ibmstorage.UploadPart">UploadPart</see>.
    /// </remarks>
    public void CompleteMultipartUpload(string objectName, string uploadId) {
      RTKCheck();
      try {
        obj.CompleteMultipartUpload(objectName, uploadId);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Get or set one or more Ibmstorage configuration settings.
    /// </summary>
    /// <remarks>
    /// The <b>Config</b> method is generally only needed for certain protocol-specific configuration settings that are exposed for debugging and troubleshooting purposes. The <b>Config</b> method can be called at any time and in any state.
    /// <para></para>
    /// To set a configuration setting, specify <i>configurationString</i> as
    /// <para></para>
    /// <code format="[setting]=[value]">
    /// Config(&quot;LogLevel=3&quot;)
    /// </code>
    /// <para></para>
    /// <para></para>
    /// Configuration settings may also be queried at run time by passing the desired setting to <b>Config</b>. The value of the setting will be returned.
    /// <para></para>
    /// <code format="[setting]">
    /// Dim rtVal as String = Config(&quot;BuildInfo&quot;)
    /// </code>
    /// </remarks>
    public string Config(string configurationString) {
      if (configurationString == "NodeID") return NodeIdentity.B();
      else if (configurationString == "BuildInfo") return "22.0.8669";
      else if (configurationString == "MajorVersion") return "22";
      else if (configurationString == "LicenseInfo") return LicenseKeyHelper.x(79, typeof(Ibmstorage), rtk, "");
      
      else if (configurationString != null && configurationString.TrimStart().StartsWith("UseFIPSCompliantAPI",StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
        LicenseKeyHelper.r(rtk);
      }
      RTKCheck();
      try {
        return obj.ApplyConfig(configurationString);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Copies an existing object into the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method copies an existing object to the destination bucket and object name.
    /// </remarks>
    public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
      RTKCheck();
      try {
        obj.CopyObject(srcObjectName, destBucket, destObjectName);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Copies an existing source object into a destination object as the specified multipart upload part number.
    /// </summary>
    /// <remarks>
    /// This method copies a source object as a multipart upload part. It requires the source object name, as well as the destination information: bucket, object name, part number, and upload ID.
    /// </remarks>
    public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
      RTKCheck();
      try {
        obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Creates a bucket using the current property values.
    /// </summary>
    /// <remarks>
    /// This method creates the selected bucket using the current property values.
    /// </remarks>
    public void CreateBucket() {
      RTKCheck();
      try {
        obj.CreateBucket();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Pushes the currently selected LocalFile or ObjectData to the cloud.
    /// </summary>
    /// <remarks>
    /// This method uploads the data currently selected for upload (LocalFile or ObjectData) into the currently selected bucket, creating an object of the specified name.
    /// <para></para>
    /// To upload a file, set LocalFile or ObjectData to be the data that needs to be uploaded. Call CreateObject with objectName set to the name that should be given to the object.
    /// </remarks>
    public void CreateObject(string objectName) {
      RTKCheck();
      try {
        obj.CreateObject(objectName);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Removes a bucket from the server.
    /// </summary>
    /// <remarks>
    /// This method deletes the currently selected bucket.
    /// </remarks>
    public void DeleteBucket() {
      RTKCheck();
      try {
        obj.DeleteBucket();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Deletes an object from the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method deletes the object with the given <i>objectName</i> from the currently selected bucket.
    /// </remarks>
    public void DeleteObject(string objectName) {
      RTKCheck();
      try {
        obj.DeleteObject(objectName);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Suspends object versioning for the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method suspends versioning for the currently selected bucket.
    /// </remarks>
    public void DisableVersioning() {
      RTKCheck();
      try {
        obj.DisableVersioning();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Processes events from the internal message queue.
    /// </summary>
    /// <remarks>
    /// The DoEvents method checks the internal message queue for any available messages and fires the corresponding events.
    /// </remarks>
    public void DoEvents() {
      RTKCheck();
      try {
        obj.DoEvents();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Enable object versioning for the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method enables versioning for the currently selected bucket.
    /// </remarks>
    public void EnableVersioning() {
      RTKCheck();
      try {
        obj.EnableVersioning();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Gets the geographical location of where the currently selected bucket resides.
    /// </summary>
    /// <remarks>
    /// This method retrieves the location of the currently selected bucket.
    /// </remarks>
    public string GetBucketLocation() {
      RTKCheck();
      try {
        return obj.GetBucketLocation();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Gets a link to an object that can be given to a non-authenticated browser user.
    /// </summary>
    /// <remarks>
    /// Call this method to retrieve a link to an object which can then be shared with third parties without AccessKey and SecretKey; the receiver of this link can download or view the object in a browser until the link expires.
    /// </remarks>
    public string GetLink(string objectName, int expires) {
      RTKCheck();
      try {
        return obj.GetLink(objectName, expires);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Retrieves an existing object from the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method retrieves an object from the currently selected bucket. The retrieved object is saved either in <see cref="Ibmstorage.LocalFile">LocalFile</see> or in <see cref="Ibmstorage.ObjectData">ObjectData</see>, depending on the setting of <b>LocalFile</b>.
    /// <para></para>
    /// Note: If <see cref="Ibmstorage.Range">Range</see> is set to a non-empty value, only that section of the object will be retrieved and saved.
    /// </remarks>
    public void GetObject(string objectName) {
      RTKCheck();
      try {
        obj.GetObject(objectName);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Retrieves object information and metadata.
    /// </summary>
    /// <remarks>
    /// This method retrieves object information and metadata and saves it in the <see cref="Ibmstorage.Metadata">Metadata</see> collection.
    /// </remarks>
    public void GetObjectInfo(string objectName) {
      RTKCheck();
      try {
        obj.GetObjectInfo(objectName);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Interrupt the current method.
    /// </summary>
    /// <remarks>
    /// The Interrupt method will interrupt the current action, whether it is listing, uploading, or downloading.
    /// </remarks>
    public void Interrupt() {
      RTKCheck();
      try {
        obj.Interrupt();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Retrieves a list of available buckets.
    /// </summary>
    /// <remarks>
    /// This method lists all available buckets.
    /// <para></para>
    /// When method <b>ListBuckets</b> completes successfully the <see cref="Buckets"/> collection will be filled, and the <see cref="OnBucketList"/> event will fire once for every bucket retrieved.
    /// </remarks>
    public void ListBuckets() {
      RTKCheck();
      try {
        obj.ListBuckets();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Lists multipart uploads in progress for the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method lists multipart uploads in progress for the currently selected bucket.
    /// </remarks>
    public void ListMultipartUploads() {
      RTKCheck();
      try {
        obj.ListMultipartUploads();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Retrieves a list of objects from the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method lists all objects in the currently selected bucket.
    /// <para></para>
    /// When method <b>ListObjects</b> completes successfully the <see cref="Objects"/> collection will be filled, and the <see cref="OnObjectList"/> event will fire once for every object retrieved. Additionally, the <b>OnPrefixList</b> event will fire once for every prefix.
    /// </remarks>
    public void ListObjects() {
      RTKCheck();
      try {
        obj.ListObjects();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Lists the parts uploaded for a given multipart upload.
    /// </summary>
    /// <remarks>
    /// This method lists the parts that have been uploaded for a specific multipart upload. It takes the target object and the upload ID.
    /// </remarks>
    public void ListParts(string objectName, string uploadId) {
      RTKCheck();
      try {
        obj.ListParts(objectName, uploadId);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Retrieves a list of object versions from the currently selected bucket.
    /// </summary>
    /// <remarks>
    /// This method lists all object versions in the currently selected bucket.
    /// <para></para>
    /// When method <b>ListVersions</b> completes successfully the <see cref="Objects"/> collection will be filled, and the <see cref="OnObjectList"/> event will fire once for every object version retrieved. In addition, the <b>OnPrefixList</b> event will fire once for every prefix.
    /// </remarks>
    public void ListVersions() {
      RTKCheck();
      try {
        obj.ListVersions();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Reset all client state.
    /// </summary>
    /// <remarks>
    /// The Reset method resets all client state. Most properties are reset to their initial default values.
    /// </remarks>
    public void Reset() {
      RTKCheck();
      try {
        obj.Reset();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Resets all metadata items and query parameters.
    /// </summary>
    /// <remarks>
    /// This method resets the <see cref="Ibmstorage.Metadata">Metadata</see> collection.
    /// </remarks>
    public void ResetHeaders() {
      RTKCheck();
      try {
        obj.ResetHeaders();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Perform a custom request or bucket operation against the cloud.
    /// </summary>
    /// <remarks>
    /// Call this method to send a custom request to the server, with the HTTP method to use, the object to which the request should be sent, and a string containing the body of the request.
    /// <para></para>
    /// The ObjectData property can be set before calling SendCustomRequest to include additional binary data in the request.
    /// </remarks>
    public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
      RTKCheck();
      try {
        obj.SendCustomRequest(httpMethod, objectName, requestBody);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Downloaded data will be sent to the given Stream.
    /// </summary>
    /// <remarks>
    /// This method provides the component with an output stream to which the downloaded data should be written.
    /// <para></para>
    /// If provided, <see cref="Ibmstorage.LocalFile"/> and <see cref="Ibmstorage.ObjectData"/> are not populated after the downloading operation.
    /// This method needs to be called before <see cref="Ibmstorage.GetObject">GetObject</see>.
    /// </remarks>
    public void SetDownloadStream(System.IO.Stream downloadStream) {
      RTKCheck();
      try {
        obj.SetDownloadStream((IStreamAdapter)downloadStream);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }
    /// <summary>
    /// This is a Stream that will provide the source data for the next upload. 
    /// </summary>
    /// <remarks>
    /// This method provides the component with an input stream from which data should be taken for the upload.
    /// <para></para>
    /// If provided, <see cref="Ibmstorage.LocalFile"/> and <see cref="Ibmstorage.ObjectData"/> are ignored. 
    /// <para></para>
    /// This method needs to be called before <see cref="Ibmstorage.CreateObject">CreateObject</see>.
    /// </remarks>
    public void SetUploadStream(System.IO.Stream uploadStream) {
      RTKCheck();
      try {
        obj.SetUploadStream((IStreamAdapter)uploadStream);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Begins a multipart upload.
    /// </summary>
    /// <remarks>
    /// This method begins the process of a multipart upload to the currently selected bucket. It takes the target object as its only input. This method returns the upload ID.
    /// </remarks>
    public string StartMultipartUpload(string objectName) {
      RTKCheck();
      try {
        return obj.StartMultipartUpload(objectName);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Updates the Access Control List (ACL) of the currently selected bucket.
    /// </summary>
    public void UpdateBucketACL() {
      RTKCheck();
      try {
        obj.UpdateBucketACL();
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Updates the Access Control List (ACL) of the currently selected object.
    /// </summary>
    /// <remarks>
    /// The call to <see cref="Ibmstorage.UpdateObjectACL">UpdateObjectACL</see> will replace the entire existing ACL for the object.
    /// </remarks>
    public void UpdateObjectACL(string objectName) {
      RTKCheck();
      try {
        obj.UpdateObjectACL(objectName);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    /// <summary>
    /// Uploads a multipart upload part.
    /// </summary>
    /// <remarks>
    /// This method uploads a part to a multipart upload. It takes the target object, the part number and the upload ID. The content of the part will be taken from the <b>LocalFile</b> or <b>ObjectData</b> properties.
    /// </remarks>
    public void UploadPart(string objectName, int partNumber, string uploadId) {
      RTKCheck();
      try {
        obj.UploadPart(objectName, partNumber, uploadId);
      }
      catch (MailProtocolException e) {
        throw new CloudStorageIbmstorageException(e);
      }
    }

    #endregion
  }
  
#region OnBucketList event
  public class IbmstorageBucketListEventArgs : EventArgs {
    internal string _BucketName;
    /// <summary>
    /// The bucket's name.
    /// </summary>
    public string  BucketName {
      get { return _BucketName; }
    }
    internal string _CreationDate;
    /// <summary>
    /// The bucket's creation date.
    /// </summary>
    public string  CreationDate {
      get { return _CreationDate; }
    }
    internal string _OwnerId;
    /// <summary>
    /// The canonical user ID that associated with this bucket.
    /// </summary>
    public string  OwnerId {
      get { return _OwnerId; }
    }
    internal string _OwnerName;
    /// <summary>
    /// The canonical user name that associated with this bucket.
    /// </summary>
    public string  OwnerName {
      get { return _OwnerName; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnEndTransfer event
  public class IbmstorageEndTransferEventArgs : EventArgs {
    internal int _Direction;
    /// <summary>
    /// Indicates the direction of the file transfer (0 = upload; 1 = download).
    /// </summary>
    public int  Direction {
      get { return _Direction; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnError event
  public class IbmstorageErrorEventArgs : EventArgs {
    internal int _ErrorCode;
    /// <summary>
    /// A numeric code indicating the exceptional condition.
    /// </summary>
    public int  ErrorCode {
      get { return _ErrorCode; }
    }
    internal string _Description;
    /// <summary>
    /// An explanation of the exceptional condition.
    /// </summary>
    public string  Description {
      get { return _Description; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnFragmentComplete event
  public class IbmstorageFragmentCompleteEventArgs : EventArgs {
    internal int _FragmentNumber;
    /// <summary>
    /// The part number of the part that was uploaded.
    /// </summary>
    public int  FragmentNumber {
      get { return _FragmentNumber; }
    }
    internal int _FragmentCount;
    /// <summary>
    /// The total count of parts in the multipart upload.
    /// </summary>
    public int  FragmentCount {
      get { return _FragmentCount; }
    }
    internal bool _Interrupt;
    /// <summary>
    /// Return true to stop future fragments from uploading.
    /// </summary>
    /// <remarks>
    /// In the FragmentComplete event, Interrupt specifies whether or not the multipart upload should continue or be interrupted after the current part has been uploaded (default:false).
    /// </remarks>
    public bool  Interrupt {
      get { return _Interrupt; }
      set { _Interrupt = value; }
   }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnHeader event
  public class IbmstorageHeaderEventArgs : EventArgs {
    internal string _Field;
    /// <summary>
    /// The name of the header line.
    /// </summary>
    public string  Field {
      get { return _Field; }
    }
    internal string _Value;
    /// <summary>
    /// The header line corresponding to the Field.
    /// </summary>
    public string  Value {
      get { return _Value; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnLog event
  public class IbmstorageLogEventArgs : EventArgs {
    internal int _LogLevel;
    /// <summary>
    /// An indication of the importance of the message (1-3).
    /// </summary>
    public int  LogLevel {
      get { return _LogLevel; }
    }
    internal string _Message;
    /// <summary>
    /// The log message.
    /// </summary>
    public string  Message {
      get { return _Message; }
    }
    internal string _LogType;
    /// <summary>
    /// The type of the log entry (e.g. "Socket").
    /// </summary>
    public string  LogType {
      get { return _LogType; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnMetadataList event
  public class IbmstorageMetadataListEventArgs : EventArgs {
    internal string _Name;
    /// <summary>
    /// The name of the metadata item.
    /// </summary>
    public string  Name {
      get { return _Name; }
    }
    internal string _Value;
    /// <summary>
    /// The value of the metadata item.
    /// </summary>
    public string  Value {
      get { return _Value; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnObjectList event
  public class IbmstorageObjectListEventArgs : EventArgs {
    internal string _BucketName;
    /// <summary>
    /// The name of the bucket containing the object.
    /// </summary>
    public string  BucketName {
      get { return _BucketName; }
    }
    internal string _ObjectName;
    /// <summary>
    /// The name of the object.
    /// </summary>
    public string  ObjectName {
      get { return _ObjectName; }
    }
    internal string _LastModified;
    /// <summary>
    /// The last modification time of the object.
    /// </summary>
    public string  LastModified {
      get { return _LastModified; }
    }
    internal long _Size;
    /// <summary>
    /// The size of the object in bytes.
    /// </summary>
    public long  Size {
      get { return _Size; }
    }
    internal string _ETag;
    /// <summary>
    /// The ETag of the object.
    /// </summary>
    public string  ETag {
      get { return _ETag; }
    }
    internal string _OwnerId;
    /// <summary>
    /// The ID of the object owner.
    /// </summary>
    public string  OwnerId {
      get { return _OwnerId; }
    }
    internal string _OwnerName;
    /// <summary>
    /// The name of the object owner.
    /// </summary>
    public string  OwnerName {
      get { return _OwnerName; }
    }
    internal string _UploadId;
    /// <summary>
    /// The ID of the multipart upload of this object.
    /// </summary>
    public string  UploadId {
      get { return _UploadId; }
    }
    internal string _VersionId;
    /// <summary>
    /// The version ID of the object.
    /// </summary>
    public string  VersionId {
      get { return _VersionId; }
    }
    internal bool _LatestVersion;
    /// <summary>
    /// Indicates if this is the latest version of the object.
    /// </summary>
    public bool  LatestVersion {
      get { return _LatestVersion; }
    }
    internal bool _Deleted;
    /// <summary>
    /// Indicates if this is a deleted object.
    /// </summary>
    public bool  Deleted {
      get { return _Deleted; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnPartList event
  public class IbmstoragePartListEventArgs : EventArgs {
    internal int _PartNumber;
    /// <summary>
    /// The part number of the upload part.
    /// </summary>
    public int  PartNumber {
      get { return _PartNumber; }
    }
    internal string _ObjectName;
    /// <summary>
    /// The name of the object being uploaded.
    /// </summary>
    public string  ObjectName {
      get { return _ObjectName; }
    }
    internal string _LastModified;
    /// <summary>
    /// The last modification time of the upload part.
    /// </summary>
    public string  LastModified {
      get { return _LastModified; }
    }
    internal long _Size;
    /// <summary>
    /// The size of the upload part in bytes.
    /// </summary>
    public long  Size {
      get { return _Size; }
    }
    internal string _ETag;
    /// <summary>
    /// The ETag value of the upload part.
    /// </summary>
    public string  ETag {
      get { return _ETag; }
    }
    internal string _OwnerId;
    /// <summary>
    /// The ID of the upload part owner.
    /// </summary>
    public string  OwnerId {
      get { return _OwnerId; }
    }
    internal string _OwnerName;
    /// <summary>
    /// The name of the upload part owner.
    /// </summary>
    public string  OwnerName {
      get { return _OwnerName; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnPrefixList event
  public class IbmstoragePrefixListEventArgs : EventArgs {
    internal string _BucketName;
    /// <summary>
    /// The name of the bucket containing the object.
    /// </summary>
    public string  BucketName {
      get { return _BucketName; }
    }
    internal string _Prefix;
    /// <summary>
    /// The prefix.
    /// </summary>
    public string  Prefix {
      get { return _Prefix; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnProgress event
  public class IbmstorageProgressEventArgs : EventArgs {
    internal int _Direction;
    /// <summary>
    /// Indicates the direction of the file transfer (0 = upload; 1 = download).
    /// </summary>
    public int  Direction {
      get { return _Direction; }
    }
    internal long _BytesTransferred;
    /// <summary>
    /// The number of bytes that have been read/written.
    /// </summary>
    public long  BytesTransferred {
      get { return _BytesTransferred; }
    }
    internal long _TotalBytes;
    /// <summary>
    /// The total number of bytes to be read/written.
    /// </summary>
    public long  TotalBytes {
      get { return _TotalBytes; }
    }
    internal int _PercentDone;
    /// <summary>
    /// The percentage of the total bytes to be transferred.
    /// </summary>
    public int  PercentDone {
      get { return _PercentDone; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnSSLServerAuthentication event
  public class IbmstorageSSLServerAuthenticationEventArgs : EventArgs {
    internal string _CertEncoded {
      get { return _CertEncodedB == null ? null : System.Text.Encoding.ASCII.GetString(_CertEncodedB); }
    }
    internal byte[] _CertEncodedB;
    /// <summary>
    /// The Base64 encoded certificate (PEM/base64 format).
    /// </summary>
    public string  CertEncoded {
      get { return _CertEncoded; }
    }
    internal string _CertSubject;
    /// <summary>
    /// The subject of the certificate.
    /// </summary>
    public string  CertSubject {
      get { return _CertSubject; }
    }
    internal string _CertIssuer;
    /// <summary>
    /// The issuer of the certificate.
    /// </summary>
    public string  CertIssuer {
      get { return _CertIssuer; }
    }
    internal string _Status;
    /// <summary>
    /// The status of the certificate.
    /// </summary>
    public string  Status {
      get { return _Status; }
    }
    internal bool _Accept;
    /// <summary>
    /// Set this parameter to false to cancel the connection if the certificate is invalid.
    /// </summary>
    /// <remarks>
    /// The component will set Accept to be <b>true</b> if the certificate was accepted by the component, otherwise it will be <b>false</b>.
    /// <para></para>
    /// The user can either accept or not accept the certificate.
    /// </remarks>
    public bool  Accept {
      get { return _Accept; }
      set { _Accept = value; }
   }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnSSLStatus event
  public class IbmstorageSSLStatusEventArgs : EventArgs {
    internal string _Message;
    /// <summary>
    /// Information about the secure connection.
    /// </summary>
    public string  Message {
      get { return _Message; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnStartTransfer event
  public class IbmstorageStartTransferEventArgs : EventArgs {
    internal int _Direction;
    /// <summary>
    /// Indicates the direction of the file transfer (0 = upload; 1 = download).
    /// </summary>
    public int  Direction {
      get { return _Direction; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion
#region OnTransfer event
  public class IbmstorageTransferEventArgs : EventArgs {
    internal int _Direction;
    /// <summary>
    /// Indicates the direction of the file transfer (0 = upload; 1 = download).
    /// </summary>
    public int  Direction {
      get { return _Direction; }
    }
    internal long _BytesTransferred;
    /// <summary>
    /// The number of bytes that have been read/written.
    /// </summary>
    public long  BytesTransferred {
      get { return _BytesTransferred; }
    }
    internal int _PercentDone;
    /// <summary>
    /// The percentage of the total bytes to be transferred. If there is no content, this will be -1.
    /// </summary>
    public int  PercentDone {
      get { return _PercentDone; }
    }
    internal string _Text {
      get { return _TextB == null ? null : System.Text.Encoding.ASCII.GetString(_TextB); }
    }
    internal byte[] _TextB;
    /// <summary>
    /// A portion of the document as it transfers.
    /// </summary>
    public string  Text {
      get { return _Text; }
    }
    #region Public properties
    ///<summary>The Character Set of the strings passed to the event.</summary>
    public string Charset;
    #endregion
  }
#endregion

}
