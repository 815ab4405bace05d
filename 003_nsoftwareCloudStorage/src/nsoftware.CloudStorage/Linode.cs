namespace nsoftware.CloudStorage {
  using System;
  using System.ComponentModel;
  using BlobStorage;
  using nsoftware.@async.CloudStorage;
  
  /// <summary>
	///   The Linode component is used for interacting with Linode cloud storage.
	/// </summary>
	///
  /// <remarks>
  ///   <para>
  ///   <b>Buckets And Objects:</b>
  ///   In Linode cloud storage, <i>buckets</i> and <i>objects</i> are the fundamental entities. Buckets are analogous to file system directories
  ///   and objects are analogous to files. Buckets cannot contain other buckets, and they provide a unique namespace for the objects stored
  ///   within them. A user can create, retrieve, and delete objects within a bucket. The rights to access objects are granted using
  ///   access control lists (ACLs).
  ///   </para>
  /// </remarks>
  [System.ComponentModel.DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(nsoftware.CloudStorage.LinodeExtraValues))]
  public partial class Linode : System.ComponentModel.Component, IStorageComponent, IPartTransferEvents, IBucketListEvents, IBaseTransferEvents, ISslEvents {
    #region Event Declarations

    /// <summary>
    ///   Fires once for each bucket returned when listing buckets.
    /// </summary>
    ///
    /// <remarks>
    ///   The ListBuckets method will retrieve the list of buckets that the authenticated user has created. These buckets will be returned
    ///   via the BucketList event.
    /// </remarks>
    ///
    /// <param name="bucketName">Name of the bucket.</param>
    /// <param name="creationDate">Date the bucket was created.</param>
    /// <param name="ownerId">The owner's unique identifier.</param>
    /// <param name="ownerName">Name of the owner.</param>
  [System.ComponentModel.Description("Fires once for each bucket returned when listing buckets.")]
    public event OnBucketListHandler OnBucketList;
  public delegate void OnBucketListHandler(object sender, LinodeBucketListEventArgs e);

    /// <summary>
    ///   This event fires when a document finishes transferring.
    /// </summary>
    ///
    /// <remarks>
    ///   <para>
    ///   This event fires with the direction of the transfer specified via the 'direction' parameter.
    ///   </para>
    /// </remarks>
    ///
    /// <param name="direction">Shows the direction of the transfer.</param>
  [System.ComponentModel.Description("This event fires when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;
  public delegate void OnEndTransferHandler(object sender, LinodeEndTransferEventArgs e);

    /// <summary>
    ///   Information about errors during data delivery.
    /// </summary>
    ///
    /// <remarks>
    ///   <para>
    ///   The component will signal OnError to show that an exception occurred during data delivery.
    ///   Processing may continue normally after the event fires.  In cases where an error causes the component to fail, the event
    ///   will be fired first informing of the reason for the failure, followed by an exception.
    ///   </para>
    /// </remarks>
    ///
    /// <param name="errorCode">Error code.</param>
    /// <param name="description">Description.</param>
  [System.ComponentModel.Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
  public delegate void OnErrorHandler(object sender, LinodeErrorEventArgs e);

    /// <summary>
    ///   Fires after each part in an automatic multipart upload is complete.
    /// </summary>
    ///
    /// <remarks>
    ///   If a failure or cancel occurs during transfer of a part, then the event will fire for that part.  The interrupt parameter
    ///   can be used to cancel the start of the next part.
    /// </remarks>
    ///
    /// <param name="fragmentNumber">The fragment number.</param>
    /// <param name="fragmentCount">The fragment count.</param>
    /// <param name="interrupt">The interrupt.</param>
  [System.ComponentModel.Description("Fires after each part in an automatic multipart upload is complete.")]
    public event OnFragmentCompleteHandler OnFragmentComplete;
  public delegate void OnFragmentCompleteHandler(object sender, LinodeFragmentCompleteEventArgs e);

    /// <summary>
    ///   This event is fired every time a header line comes in.
    /// </summary>
    ///
    /// <param name="field">The header field.</param>
    /// <param name="value">The header value.</param>
  [System.ComponentModel.Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;
  public delegate void OnHeaderHandler(object sender, LinodeHeaderEventArgs e);

    /// <summary>
    ///   This event fires once for each log message.
    /// </summary>
    ///
    /// <remarks>
    ///   This event shows detailed information regarding data that is being sent and received from the Server. Log messages include
    ///   communications, headers and other low level messages.
    /// </remarks>
    ///
    /// <param name="logLevel">An indication of the importance of the message.</param>
    /// <param name="message">A log message.</param>
    /// <param name="logType">The type of message being logged.</param>
  [System.ComponentModel.Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog;
  public delegate void OnLogHandler(object sender, LinodeLogEventArgs e);

    /// <summary>
    ///   Fires once for each metadata item returned when object information and metadata is retrieved.
    /// </summary>
    ///
    /// <remarks>
    ///   If the user calls the GetObjectInfo method, the metadata items associated with the object
    ///   are returned in the MetadataList event.
    /// </remarks>
    ///
    /// <param name="name">The metadata item's name.</param>
    /// <param name="value">The metadata item's value.</param>
  [System.ComponentModel.Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
    public event OnMetadataListHandler OnMetadataList;
  public delegate void OnMetadataListHandler(object sender, LinodeMetadataListEventArgs e);

    /// <summary>
    ///   Fires once for each object, object version, or multipart upload returned when listing such items.
    /// </summary>
    ///
    /// <remarks>
    ///   When the ListObjects method is called to retrieve a bucket's objects, the objects
    ///   returned are fired in this event.  Information such as the size and owner are available by handling this event.
    ///   The ObjectList event is also fired when the user lists versions of an object, or lists multipart uploads in progress.
    /// </remarks>
    ///
    /// <param name="bucketName">Name of the bucket.</param>
    /// <param name="objectName">The object name.</param>
    /// <param name="lastModified">The last modification time of the object.</param>
    /// <param name="size">Size of the object in bytes.</param>
    /// <param name="ETag">The ETag of the object.</param>
    /// <param name="ownerId">The Id of the owner of the object.</param>
    /// <param name="ownerName">The name of the object's owner.</param>
    /// <param name="uploadId">The id of the multipart upload.</param>
    /// <param name="versionId">The version id of the object.</param>
    /// <param name="latestVersion">Whether the item is the latest version of the object.</param>
    /// <param name="deleted">Whether or not the object is deleted.</param>
  [System.ComponentModel.Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
    public event OnObjectListHandler OnObjectList;
  public delegate void OnObjectListHandler(object sender, LinodeObjectListEventArgs e);

    /// <summary>
    ///   Fires once for every part returned when listing a multipart upload's parts.
    /// </summary>
    ///
    /// <param name="partNumber">The part number.</param>
    /// <param name="objectName">The object name.</param>
    /// <param name="lastModified">The last modification time of the part.</param>
    /// <param name="size">Size of the part in bytes.</param>
    /// <param name="ETag">The ETag of the part.</param>
    /// <param name="ownerId">The Id of the owner of the part.</param>
    /// <param name="ownerName">The name of the part's owner.</param>
  [System.ComponentModel.Description("Fires once for every part returned when listing a multipart upload's parts.")]
    public event OnPartListHandler OnPartList;
  public delegate void OnPartListHandler(object sender, LinodePartListEventArgs e);

    /// <summary>
    ///   Fires once for each common prefix returned when listing objects.
    /// </summary>
    ///
    /// <param name="bucketName">Name of the bucket.</param>
    /// <param name="prefix">The object prefix.</param>
  [System.ComponentModel.Description("Fires once for each common prefix returned when listing objects.")]
    public event OnPrefixListHandler OnPrefixList;
  public delegate void OnPrefixListHandler(object sender, LinodePrefixListEventArgs e);

    /// <summary>
    ///   Fires during an upload or download to indicate transfer progress.
    /// </summary>
    ///
    /// <remarks>
    ///   The Progress event communicates to the user how far into the upload or download process they are as a percentage.
    /// </remarks>
    ///
    /// <param name="direction">Shows the direction of the transfer.</param>
    /// <param name="bytesTransferred">This shows how much data was transferred since the last progress event.</param>
    /// <param name="totalBytes">This shows how much data was transferred since the beginning of the transaction.</param>
    /// <param name="percentDone">Shows how much of the file transfer has completed, presented as a percentage.</param>
  [System.ComponentModel.Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;
  public delegate void OnProgressHandler(object sender, LinodeProgressEventArgs e);

    /// <summary>
    ///   Fired after the server presents its certificate to the client.
    /// </summary>
    ///
    /// <remarks>
    ///   <para>
    ///   This event is fired after the server presents its certificate to the client. The desired action must be indicated in the
    ///   'accept' parameter.
    ///   </para>
    /// </remarks>
    ///
    /// <param name="certEncoded">The text of the certificate encoded in Base64.</param>
    /// <param name="certSubject">The subject of the certificate used for client authentication.</param>
    /// <param name="certIssuer">The issuer of the certificate.</param>
    /// <param name="status">The status of this certificate.</param>
    /// <param name="accept">Whether or not the certificate is to be accepted.</param>
  [System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
  public delegate void OnSSLServerAuthenticationHandler(object sender, LinodeSSLServerAuthenticationEventArgs e);

    /// <summary>
    ///   Shows the progress of the secure connection.
    /// </summary>
    ///
    /// <remarks>
    ///   <para>
    ///   The component fires this event with a human-readable status message every time the connection state changes.
    ///   This event is informational only. The user may choose to display the messages or ignore them.
    ///   </para>
    /// </remarks>
    ///
    /// <param name="message">Additional details.</param>
  [System.ComponentModel.Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;
  public delegate void OnSSLStatusHandler(object sender, LinodeSSLStatusEventArgs e);

    /// <summary>
    ///   This event fires when a document starts transferring (after the headers).
    /// </summary>
    ///
    /// <remarks>
    ///   <para>
    ///   This event fires with the direction of the transfer specified via the 'direction' parameter.
    ///   </para>
    /// </remarks>
    ///
    /// <param name="direction">Shows the direction of the transfer.</param>
  [System.ComponentModel.Description("This event fires when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;
  public delegate void OnStartTransferHandler(object sender, LinodeStartTransferEventArgs e);

    /// <summary>
    ///   This event is fired while a document transfers (delivers document).
    /// </summary>
    ///
    /// <remarks>
    ///   <para>
    ///   As data is transferred by the component this event is fired. The user should use this event to save the data to a buffer, picture box, etc.
    ///   </para>
    /// </remarks>
    ///
    /// <param name="direction">Shows the direction of the transfer.</param>
    /// <param name="bytesTransferred">The total number of bytes that were transferred.</param>
    /// <param name="percentDone">Shows how much of the file transfer has completed.</param>
    /// <param name="text">The text that was transferred.</param>
  [System.ComponentModel.Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;
  public delegate void OnTransferHandler(object sender, LinodeTransferEventArgs e);

    #endregion
    
    #region Public Instance Methods

    private static object httpCtx = null;
	  private static object GetHttpContext() {
      try {
		    return httpCtx ?? GetHttpContextBase();
      } catch {
        return null;
      }
	  }

    private static object GetHttpContextBase() {
      return null;
    }

    #endregion

    #region Private Instance Methods

    private static readonly object licenseManagerLock = new object();

    private void ReportEventError(MailProtocolException ce) {
		  if(OnError != null) {
			  LinodeErrorEventArgs e = new LinodeErrorEventArgs();
			  e._ErrorCode = ce.GetErrorCode();
			  e._Description = ce.GetErrorText();
  			
			  OnError(this, e);
		  }
	  }

    private void RTKCheck() {
      if (!rtk_pass) {
        LicenseKeyHelper.H(80, typeof(Linode), rtk);
        rtk_pass = true;
      }
    }
    #endregion

    #region Constructor

    public Linode() : this((IContainer)null) { }

    public Linode(string rtk) : this((IContainer)null, rtk) { }

    public Linode(IContainer container) : this(container, (string)null) { }

    public Linode(IContainer container, string rtk) {
      rtk_pass = false;
      if (container != null)
        container.Add(this);
      try {
        syncObj = new object();
        obj = new LinodeStorageBase(this, syncObj);
        obj.SetText("CloudStorage");
        ((ProviderBase)obj).SetTag("8669");
        obj.SetAccessKey("");
        obj.SetAccessPolicy(0);
        obj.SetBucket("");
        obj.SetEncryptionAlgorithm(0);
        obj.SetFollowRedirects(0);
        obj.SetLocalFile("");
        obj.SetOverwrite(false);
        obj.SetRegion("us-east-1");
        obj.SetSecretKey("");
        obj.SetSslProvider(0);
        obj.SetTimeout(60);
      } catch (MailProtocolException) { }
      if (rtk != null) {
        this.rtk = rtk;
        RTKCheck();
      } else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
        lock(typeof(LicenseManager)) {
          LicenseContext licenseContextBackup = LicenseManager.CurrentContext;
          try {
            LicenseManager.CurrentContext = new RuntimeLicenseContext();
            LicenseManager.LockContext(licenseManagerLock);
            LicenseManager.Validate(typeof(Linode), this);
          }
          catch(Exception) { }
          finally {
            LicenseManager.UnlockContext(licenseManagerLock);
            LicenseManager.CurrentContext = licenseContextBackup;
          }
        }
      } else {
        licenseObject = LicenseManager.Validate(typeof(Linode), this);
      }
	  }

    #endregion
    
    #region Destructors
    
    private void MyDispose() {
      if (licenseObject != null) {
	      licenseObject.Dispose();
	      licenseObject = null;
      }
      if (obj != null) obj.Dispose();
    }

    protected override void Dispose( bool disposing )  {
      try {
        MyDispose();
      } finally {
        base.Dispose(disposing);
      }
    }

    #endregion
    
    #region Firing Events
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
      if (OnBucketList != null) {
        LinodeBucketListEventArgs e = new LinodeBucketListEventArgs();
        e.Charset = obj.GetCharset();
        e._BucketName = bucketName;
        e._CreationDate = creationDate;
        e._OwnerId = ownerId;
        e._OwnerName = ownerName;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnBucketList, e);
          } else OnBucketList(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        LinodeEndTransferEventArgs e = new LinodeEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnEndTransfer, e);
          } else OnEndTransfer(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        LinodeErrorEventArgs e = new LinodeErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnError, e);
          } else OnError(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (OnFragmentComplete != null) {
        LinodeFragmentCompleteEventArgs e = new LinodeFragmentCompleteEventArgs();
        e.Charset = obj.GetCharset();
        e._FragmentNumber = fragmentNumber;
        e._FragmentCount = fragmentCount;
        e._Interrupt = interrupt[0];
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnFragmentComplete, e);
          } else OnFragmentComplete(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
        interrupt[0] = e._Interrupt;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
        LinodeHeaderEventArgs e = new LinodeHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnHeader, e);
          } else OnHeader(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
        LinodeLogEventArgs e = new LinodeLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnLog, e);
          } else OnLog(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMetadataList(string name, string value) {
      if (OnMetadataList != null) {
        LinodeMetadataListEventArgs e = new LinodeMetadataListEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Value = value;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnMetadataList, e);
          } else OnMetadataList(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
      if (OnObjectList != null) {
        LinodeObjectListEventArgs e = new LinodeObjectListEventArgs();
        e.Charset = obj.GetCharset();
        e._BucketName = bucketName;
        e._ObjectName = objectName;
        e._LastModified = lastModified;
        e._Size = size;
        e._ETag = ETag;
        e._OwnerId = ownerId;
        e._OwnerName = ownerName;
        e._UploadId = uploadId;
        e._VersionId = versionId;
        e._LatestVersion = latestVersion;
        e._Deleted = deleted;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnObjectList, e);
          } else OnObjectList(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
      if (OnPartList != null) {
        LinodePartListEventArgs e = new LinodePartListEventArgs();
        e.Charset = obj.GetCharset();
        e._PartNumber = partNumber;
        e._ObjectName = objectName;
        e._LastModified = lastModified;
        e._Size = size;
        e._ETag = ETag;
        e._OwnerId = ownerId;
        e._OwnerName = ownerName;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnPartList, e);
          } else OnPartList(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePrefixList(string bucketName, string prefix) {
      if (OnPrefixList != null) {
        LinodePrefixListEventArgs e = new LinodePrefixListEventArgs();
        e.Charset = obj.GetCharset();
        e._BucketName = bucketName;
        e._Prefix = prefix;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnPrefixList, e);
          } else OnPrefixList(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (OnProgress != null) {
        LinodeProgressEventArgs e = new LinodeProgressEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnProgress, e);
          } else OnProgress(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
        LinodeSSLServerAuthenticationEventArgs e = new LinodeSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnSSLServerAuthentication, e);
          } else OnSSLServerAuthentication(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
        accept[0] = e._Accept;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
        LinodeSSLStatusEventArgs e = new LinodeSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnSSLStatus, e);
          } else OnSSLStatus(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        LinodeStartTransferEventArgs e = new LinodeStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnStartTransfer, e);
          } else OnStartTransfer(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        LinodeTransferEventArgs e = new LinodeTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          if (invoker!= null && (!Object.ReferenceEquals(invoker, System.Threading.SynchronizationContext.Current))) {
              InvokeEvent(OnTransfer, e);
          } else OnTransfer(this, e);
        } catch (Exception ex) {
          MailProtocolException exc = new MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(exc);
          ((ProviderBase)obj).SetError(exc);
        }
      }
    }

    #endregion
    
    #region Event Support Methods

		private System.Threading.SynchronizationContext invoker;

    [DefaultValue(null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public System.Threading.SynchronizationContext InvokeThrough {
      get {
        return this.invoker;
      }
			set {
        this.invoker = value;
      }
    }


    private void InvokeEvent(Delegate onEventDelegate, Object onEventArgs) {
			lock(syncObj) {
        bool finished = false;
        System.Exception error = null;
        invoker.Post(delegate(object state) {
          try {
            onEventDelegate.DynamicInvoke(
                new object[] {(object)this, onEventArgs }
            );
          } catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
            finished = true;
          }
        }, null);
        while (!finished) {
          PlatformUtil.WaitOnMonitor(syncObj, 10);
        }
        if (error != null) throw error;
      }                     
    }

    #endregion

    #region Properties

    private object syncObj;
    private string rtk;
    private bool rtk_pass;
    private License licenseObject;

    [ParenthesizePropertyName(true)]
    [DefaultValue("Cloud Storage 2022 - www.vendor.example")]
    [Description("Information about the component. Click to visit the product web page.")]
    [Editor("nsoftware.CloudStorage.AboutLinodeTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public string About {
      get {
        return "Cloud Storage 2022 [Build 8669]";
      }
      set { }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Browsable(false)]
    public string RuntimeLicense {
      get {
        if (rtk != null && rtk.Length > 0) return rtk;
        try {
          int code = 0;
          rtk = LicenseKeyHelper.f(80, typeof(Linode), ref code);
        } catch (Exception) { }
        return rtk ?? "";
      }
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        if (value == "-") rtk = null;
      }
    }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
		  set {
        obj.SetSyncRoot(value);
      }
      get {
        return obj.GetSyncRoot();
      }

    }
    [Description("The access key to use for authentication.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(true)]
    public string AccessKey {
      get {
		    try {
          return obj.GetAccessKey();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetAccessKey(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The canned access policy to apply to a bucket or object.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue(LinodeAccessPolicies.ptPrivate)]
    [Browsable(true)]
    public LinodeAccessPolicies AccessPolicy {
      get {
		    try {
          return (LinodeAccessPolicies)obj.GetAccessPolicy();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetAccessPolicy((int)value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("Selects a bucket.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(true)]
    public string Bucket {
      get {
		    try {
          return obj.GetBucket();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetBucket(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [Description("A collection of buckets.")]
    [Browsable(false)]
    public S3BucketList Buckets {
      get {
		    try {
		      return new S3BucketList(obj.GetBuckets(), true);
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("Content disposition to send for an object.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string ContentDisposition {
      get {
		    try {
          return obj.GetContentDisposition();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetContentDisposition(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("Content type to send for an object.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string ContentType {
      get {
		    try {
          return obj.GetContentType();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetContentType(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The encryption algorithm.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue(LinodeEncryptionAlgorithms.eaAES)]
    [Browsable(true)]
    public LinodeEncryptionAlgorithms EncryptionAlgorithm {
      get {
		    try {
          return (LinodeEncryptionAlgorithms)obj.GetEncryptionAlgorithm();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetEncryptionAlgorithm((int)value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The encryption password.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string EncryptionPassword {
      get {
		    try {
          return obj.GetEncryptionPassword();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetEncryptionPassword(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("A set of properties related to firewall access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [Browsable(true)]
    public Firewall Firewall {
      get {
        try {
          FirewallSettings2 v = obj.GetFirewall();
          return v != null ? new Firewall(v) : null;
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
        try {
          obj.SetFirewall((value == null ? null : value.Unwrap()));
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return (this.Firewall == null ? false : true); }

    [Description("Determines what happens when the server issues a redirect.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue(LinodeFollowRedirects.frNever)]
    [Browsable(true)]
    public LinodeFollowRedirects FollowRedirects {
      get {
		    try {
          return (LinodeFollowRedirects)obj.GetFollowRedirects();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetFollowRedirects((int)value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The current status of the component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue(true)]
    [ReadOnly(true)]
    [Browsable(true)]
    public bool Idle {
      get {
		    try {
          return obj.IsIdle();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The location of the local file.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(true)]
    public string LocalFile {
      get {
		    try {
          return obj.GetLocalFile();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetLocalFile(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(true)]
    public string LocalHost {
      get {
		    try {
          return obj.GetLocalHost();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetLocalHost(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [Description("A collection of metadata items.")]
    [Browsable(false)]
    public S3MetadataList Metadata {
      get {
		    try {
		      return new S3MetadataList(obj.GetMetadata(), false);
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The data that was downloaded, or that should be uploaded.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [Browsable(false)]
      public byte[] ObjectDataB {
      get {
		    try {
          return obj.GetObjectData();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetObjectData((value != null) ? (byte[])value.Clone() : null);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The data that was downloaded, or that should be uploaded.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
      public string ObjectData {
      get {
		    try {
          return TextEncoding.T(obj.GetObjectData(), obj.GetCharset());
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetObjectData(TextEncoding.a(value, obj.GetCharset()));
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

	  public void SetObjectData (byte[] value, int offset, int length) {
      try {
        obj.SetObjectData(ByteSlicer.T(value, offset, length));
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

    [Description("The delimiter string to use when listing objects.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string ObjectDelimiter {
      get {
		    try {
          return obj.GetObjectDelimiter();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetObjectDelimiter(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("A marker indicating what page of objects to return next.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string ObjectMarker {
      get {
		    try {
          return obj.GetObjectMarker();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetObjectMarker(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("A prefix used to restrict the results returned when listing objects.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string ObjectPrefix {
      get {
		    try {
          return obj.GetObjectPrefix();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetObjectPrefix(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [Description("A collection of objects.")]
    [Browsable(false)]
    public S3ObjectList Objects {
      get {
		    try {
		      return new S3ObjectList(obj.GetObjects(), true);
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("This property includes other headers as determined by the user (optional).")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string OtherHeaders {
      get {
		    try {
          return obj.GetOtherHeaders();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetOtherHeaders(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("Determines if local files are overwritten.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue(false)]
    [Browsable(true)]
    public bool Overwrite {
      get {
		    try {
          return obj.GetOverwrite();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetOverwrite(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("This property includes a collection of headers returned from the last request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [Browsable(false)]
    public HeaderList ParsedHeaders {
      get {
		    try {
		      return new HeaderList(obj.GetParsedHeaders(), true);
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("A marker indicating what page of parts to return next.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string PartMarker {
      get {
		    try {
          return obj.GetPartMarker();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetPartMarker(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [Description("A collection of multipart upload parts.")]
    [Browsable(false)]
    public S3PartList Parts {
      get {
		    try {
		      return new S3PartList(obj.GetParts(), true);
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("This property includes a set of properties related to proxy access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [Browsable(true)]
    public Proxy Proxy {
      get {
        try {
          ProxySettings v = obj.GetProxy();
          return v != null ? new Proxy(v) : null;
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
        try {
          obj.SetProxySettings((value == null ? null : value.Unwrap()));
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return (this.Proxy == null ? false : true); }

    [Description("Additional query parameters to be included in the request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [Browsable(true)]
    public QueryParamList QueryParams {
      get {
		    try {
		      return new QueryParamList(obj.GetQueryParams(), false);
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The range of bytes to request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string Range {
      get {
		    try {
          return obj.GetRange();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetRange(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The region the component will make requests against.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue("us-east-1")]
    [Browsable(true)]
    public string Region {
      get {
		    try {
          return obj.GetRegion();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetRegion(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The secret key to use for authentication.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(true)]
		public string SecretKey {
      get {
		    try {
          return obj.GetSecretKey();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetSecretKey(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [Browsable(true)]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          CertificateHandle v = obj.GetSslAcceptServerCert();
          return v != null ? new Certificate(v) : null;
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
        try {
          obj.SetSslAcceptServerCert((value == null ? null : value.Unwrap()));
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }

    [Description("The certificate to be used during SSL negotiation.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [Browsable(true)]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLCert {
      get {
        try {
          CertificateHandle v = obj.GetSslCert();
          return v != null ? new Certificate(v) : null;
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
        try {
          ((ISslCertificateSettings)obj).SetSslCert((value == null ? null : value.Unwrap()));
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }

    [Description("This specifies the SSL/TLS implementation to use.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue(LinodeSSLProviders.sslpAutomatic)]
    [Browsable(true)]
    public LinodeSSLProviders SSLProvider {
      get {
		    try {
          return (LinodeSSLProviders)obj.GetSslProvider();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetSslProvider((int)value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The server certificate for the last established connection.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Linode")]
    [ReadOnly(true)]
    [Browsable(true)]
    public Certificate SSLServerCert {
      get {
        try {
          CertificateHandle v = obj.GetSslServerCert();
          return v != null ? new Certificate(v) : null;
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() { return false; }

    [Description("The byte offset from which to resume the upload or download.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue(0L)]
    [Browsable(false)]
    public long StartByte {
      get {
		    try {
          return obj.GetStartByte();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetStartByte(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("A timeout for the component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Linode")]
    [DefaultValue(60)]
    [Browsable(true)]
    public int Timeout {
			get {
				try
				{
					return ((ITimeoutSettings)obj).J();
				}
				catch (MailProtocolException e)
				{
				  throw new CloudStorageLinodeException(e);
				}
			}
			set
			{
				try
				{
					obj.SetTimeout(value);
				}
				catch (MailProtocolException e)
				{
				  throw new CloudStorageLinodeException(e);
				}
			}
    }

    [Description("Determines which style request to use.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue(true)]
    [Browsable(false)]
    public bool UseVirtualHosting {
      get {
		    try {
          return obj.GetUseVirtualHosting();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetUseVirtualHosting(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("The object version to make requests against.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string VersionId {
      get {
		    try {
          return obj.GetVersionId();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetVersionId(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("Controls whether versioning is enabled for the currently selected bucket.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue(false)]
    [Browsable(false)]
    [Obsolete("Please use the CheckVersioningEnabled method or the EnableVersioning method or the DisableVersioning method instead.")]
    public bool VersioningEnabled {
      get {
		    try {
          return obj.GetVersioningEnabled();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetVersioningEnabled(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    [Description("A marker indicating what page of object versions to return next.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Linode")]
    [DefaultValue("")]
    [Browsable(false)]
    public string VersionMarker {
      get {
		    try {
          return obj.GetVersionMarker();
        } catch(MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
      set {
		    try {
          obj.SetVersionMarker(value);
        } catch (MailProtocolException e) {
          throw new CloudStorageLinodeException(e);
        }
      }
    }

    #endregion
    
    #region Methods

		/// <summary>
		///   Aborts the specified multipart upload.
		/// </summary>
		///
    /// <param name="objectName">Name of the object.</param>
    /// <param name="uploadId">The ID of the multipart upload to abort.</param>
    public void AbortMultipartUpload(string objectName, string uploadId) {
      RTKCheck();
		  try {
        obj.AbortMultipartUpload(objectName, uploadId);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Adds a metadata item to the list of metadata to be associated with an object.
		/// </summary>
    /// <param name="name">Name of the metadata item.</param>
    /// <param name="value">Value of the metadata item.</param>
    public void AddMetadata(string name, string value) {
      RTKCheck();
		  try {
        obj.AddMetadata(name, value);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Adds an item to the collection of QueryParams.
		/// </summary>
    /// <param name="name">Name of the query parameter.</param>
    /// <param name="value">Value of the query parameter.</param>
    public void AddQueryParam(string name, string value) {
      RTKCheck();
		  try {
        obj.AddQueryParam(name, value);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Check whether or not a bucket exists.
		/// </summary>
    public bool BucketExists() {
      RTKCheck();
		  try {
        return obj.BucketExists();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Check whether versioning is enabled for the bucket.
		/// </summary>
    public bool CheckVersioningEnabled() {
      RTKCheck();
		  try {
        return obj.CheckVersioningEnabled();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Completes the specified multipart upload.
		/// </summary>
		///
		/// <param name="objectName">Name of the object.</param>
    /// <param name="uploadId">The ID of the multipart upload to complete.</param>
    public void CompleteMultipartUpload(string objectName, string uploadId) {
      RTKCheck();
		  try {
        obj.CompleteMultipartUpload(objectName, uploadId);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		public String Config(String configurationString) {
      if (configurationString == "NodeID") return NodeIdentity.B();
      if (configurationString == "BuildInfo") return "22.0.8669";
      if (configurationString == "MajorVersion") return "22";
      if (configurationString == "LicenseInfo") return LicenseKeyHelper.x(80, typeof(Linode), rtk, "");

      if (configurationString != null && configurationString.TrimStart(new char[0]).StartsWith("UseFIPSCompliantAPI", System.StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
        LicenseKeyHelper.r(rtk);
      }
      RTKCheck();

		  try {
			  return obj.ApplyConfig(configurationString);
		  } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
		  }
    }

		/// <summary>
		///   Copies an object within Linode cloud storage.
		/// </summary>
		///
		/// <param name="srcObjectName">Name of the source object to copy.</param>
		/// <param name="destBucket">Name of the bucket to copy the source object to.</param>
    /// <param name="destObjectName">Name of the destination object to create.</param>
    public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
      RTKCheck();
		  try {
        obj.CopyObject(srcObjectName, destBucket, destObjectName);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Copies part of an object within Linode cloud storage.
		/// </summary>
		///
		/// <param name="srcObjectName">Name of the source object to copy.</param>
		/// <param name="destBucket">Name of the bucket to copy the source object to.</param>
		/// <param name="destObjectName">Name of the destination object of the copy operation.</param>
    /// <param name="destPartNumber">The number of the part to be copied.</param>
    /// <param name="destUploadId">The destination object multipart upload ID.</param>
    public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
      RTKCheck();
		  try {
        obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Creates a bucket.
		/// </summary>
    public void CreateBucket() {
      RTKCheck();
		  try {
        obj.CreateBucket();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Creates an object in Linode cloud storage.
		/// </summary>
    /// <param name="objectName">Name of object to create.</param>
    public void CreateObject(string objectName) {
      RTKCheck();
		  try {
        obj.CreateObject(objectName);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Deletes the currently selected bucket, if permissions allow.
		/// </summary>
    public void DeleteBucket() {
      RTKCheck();
		  try {
        obj.DeleteBucket();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Deletes an object from Linode cloud storage.
		/// </summary>
    /// <param name="objectName">Name of object to delete from the bucket.</param>
    public void DeleteObject(string objectName) {
      RTKCheck();
		  try {
        obj.DeleteObject(objectName);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Disables versioning for the bucket.
		/// </summary>
    public void DisableVersioning() {
      RTKCheck();
		  try {
        obj.DisableVersioning();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

    /// <summary>
    ///   Processes events from the internal message queue.
    /// </summary>
    /// <remarks>
    ///   Processes events from the internal message queue.  This method will allow the component to remain responsive during lengthy
    ///   operations, even on the same thread.
    /// </remarks>
    /// <example>
    ///   Usage:
    ///   <code>
    ///   linode.DoEvents()
    ///   </code>
    /// </example>
    public void DoEvents() {
      RTKCheck();
		  try {
        obj.DoEvents();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Enables versioning for the bucket.
		/// </summary>
    public void EnableVersioning() {
      RTKCheck();
		  try {
        obj.EnableVersioning();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Gets the region of the currently selected bucket.
		/// </summary>
    public string GetBucketLocation() {
      RTKCheck();
		  try {
        return obj.GetBucketLocation();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Gets a link to the specified object using pre-signed query string authentication.
		/// </summary>
		///
		/// <param name="objectName">Name of the object.</param>
		/// <param name="expires">UNIX time representing the expiration of the link.</param>
		public string GetLink(string objectName, int expires) {
      RTKCheck();
		  try {
        return obj.GetLink(objectName, expires);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Downloads an object from Linode cloud storage.
		/// </summary>
		///
    /// <param name="objectName">Name of object to retrieve from the bucket.</param>
    public void GetObject(string objectName) {
      RTKCheck();
		  try {
        obj.GetObject(objectName);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Gets information regarding the specified object without downloading the object data itself.
		/// </summary>
		///
		/// <param name="objectName">Name of object for which information is retrieved.</param>
		public void GetObjectInfo(string objectName) {
      RTKCheck();
		  try {
        obj.GetObjectInfo(objectName);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Interrupt the current method.
		/// </summary>
    public void Interrupt() {
      RTKCheck();
		  try {
        obj.Interrupt();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Lists the buckets belonging to the authenticated user.
		/// </summary>
    public void ListBuckets() {
      RTKCheck();
		  try {
        obj.ListBuckets();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Lists ongoing multipart uploads for a bucket.
		/// </summary>
    public void ListMultipartUploads() {
      RTKCheck();
		  try {
        obj.ListMultipartUploads();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Lists the objects within the currently selected bucket, applying any prefix and delimiter filters.
		/// </summary>
    public void ListObjects() {
      RTKCheck();
		  try {
        obj.ListObjects();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Lists the parts of a partial multipart upload.
		/// </summary>
    /// <param name="objectName">Name of object to list parts for.</param>
    /// <param name="uploadId">The ID of the multipart upload to list parts for.</param>
    public void ListParts(string objectName, string uploadId) {
      RTKCheck();
		  try {
        obj.ListParts(objectName, uploadId);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Lists version information for every version of every object in the bucket.
		/// </summary>
    public void ListVersions() {
      RTKCheck();
		  try {
        obj.ListVersions();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Resets the properties of the component.
		/// </summary>
    public void Reset() {
      RTKCheck();
		  try {
        obj.Reset();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Resets the response headers.
		/// </summary>
    public void ResetHeaders() {
      RTKCheck();
		  try {
        obj.ResetHeaders();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Sends a custom request to Linode cloud storage.
		/// </summary>
    /// <param name="httpMethod">HTTP method to use for the custom request.</param>
    /// <param name="objectName">The object name.</param>
    /// <param name="requestBody">Custom request body.</param>
    public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
      RTKCheck();
		  try {
        obj.SendCustomRequest(httpMethod, objectName, requestBody);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Assign a Stream for downloaded data.
		/// </summary>
    /// <param name="downloadStream">A Stream that must already be allocated.</param>
    public void SetDownloadStream(System.IO.Stream downloadStream) {
      RTKCheck();
		  try {
        obj.SetDownloadStream((IStreamAdapter)downloadStream);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Sets a Stream containing data to upload.
		/// </summary>
    /// <param name="uploadStream">A Stream that must already be allocated.</param>
    public void SetUploadStream(System.IO.Stream uploadStream) {
      RTKCheck();
		  try {
        obj.SetUploadStream((IStreamAdapter)uploadStream);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Starts a multipart upload.
		/// </summary>
		///
    /// <param name="objectName">Name of object to create in bucket.</param>
    public string StartMultipartUpload(string objectName) {
      RTKCheck();
		  try {
        return obj.StartMultipartUpload(objectName);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Updates the access control list for the currently selected bucket.
		/// </summary>
    public void UpdateBucketACL() {
      RTKCheck();
		  try {
        obj.UpdateBucketACL();
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Updates the access control list for the specified object.
		/// </summary>
		///
    /// <param name="objectName">Name of the object.</param>
    public void UpdateObjectACL(string objectName) {
      RTKCheck();
		  try {
        obj.UpdateObjectACL(objectName);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }

		/// <summary>
		///   Uploads a part of a multipart upload.
		/// </summary>
    /// <param name="objectName">Name of object to upload for this part.</param>
    /// <param name="partNumber">The part number.</param>
    /// <param name="uploadId">The ID of the multipart upload.</param>
    public void UploadPart(string objectName, int partNumber, string uploadId) {
      RTKCheck();
		  try {
        obj.UploadPart(objectName, partNumber, uploadId);
      } catch (MailProtocolException e) {
        throw new CloudStorageLinodeException(e);
      }
    }
    #endregion
  }

}
