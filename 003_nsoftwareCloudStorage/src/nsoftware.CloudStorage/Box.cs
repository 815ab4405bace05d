using System;
using System.ComponentModel;

namespace nsoftware.CloudStorage {
#if BOX_INLINE_EVENTARGS // repeats of CloudStorage/Box*EventArgs.cs, which are the copies built
  #region Event Handler Delegates
  #region EndTransfer
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxEndTransferEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public int _Direction;
    #endregion
  }

  #endregion

  #region Error
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxErrorEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public int _ErrorCode;
    public string _Description;
    #endregion
  }

  #endregion

  #region FragmentComplete
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxFragmentCompleteEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public int _FragmentNumber;
    public int _FragmentCount;
    public bool _Interrupt;
    #endregion
  }

  #endregion

  #region Header
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxHeaderEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public string _Field;
    public string _Value;
    #endregion
  }

  #endregion

  #region Log
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxLogEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public int _LogLevel;
    public string _Message;
    public string _LogType;
    #endregion
  }

  #endregion

  #region MetadataList
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxMetadataListEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public string _Name;
    public string _Value;
    public int _ValueType;
    public string _ContainerScope;
    public string _ContainerSchema;
    public string _ResourceId;
    #endregion
  }

  #endregion

  #region Progress
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxProgressEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public int _Direction;
    public long _BytesTransferred;
    public long _TotalBytes;
    public int _PercentDone;
    #endregion
  }

  #endregion

  #region ResourceList
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxResourceListEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public string _Id;
    public string _Name;
    public string _Description;
    public int _ResourceType;
    public string _CreatedTime;
    public string _ModifiedTime;
    public long _Size;
    public string _VersionId;
    public string _ETag;
    public string _Hash;
    public bool _Trashed;
    public string _SharedLink;
    #endregion
  }

  #endregion

  #region SSLServerAuthentication
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxSSLServerAuthenticationEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public byte[] _CertEncodedB;
    public string _CertSubject;
    public string _CertIssuer;
    public string _Status;
    public bool _Accept;
    #endregion
  }

  #endregion

  #region SSLStatus
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxSSLStatusEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public string _Message;
    #endregion
  }

  #endregion

  #region StartTransfer
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxStartTransferEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public int _Direction;
    #endregion
  }

  #endregion

  #region Transfer
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class BoxTransferEventArgs : EventArgs {
    #region Properties
    public string Charset;
    #endregion

    #region Accessible Properties
    public int _Direction;
    public long _BytesTransferred;
    public int _PercentDone;
    public byte[] _TextB;
    #endregion
  }

  #endregion

  #endregion
#endif

  [DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(BoxExtraValues))]
  public class Box : System.ComponentModel.Component, BlobStorage.IMetadataListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
    public Box() : this((IContainer) null, (string) null) {}
    public Box(string rtk) : this((IContainer) null, rtk) {}
    public Box(IContainer container) : this(container, (string) null) {}
    bool rtk_pass = false;
    public Box(IContainer container, string rtk) {
      if (container != null)
        container.Add(this);
      try {
        syncObj = new object();
        obj = new BlobStorage.BoxApiClient2(this, syncObj);
        obj.SetText("CloudStorage");
        obj.SetTag("8669");
        obj.SetAuthorization("");
        obj.SetEncryptionAlgorithm(0);
        obj.SetLocalFile("");
        obj.SetOverwrite(false);
        obj.SetSslProvider(0);
        obj.SetTimeout(60);
      } catch (BlobStorage.MailProtocolException) {
      }
      if (rtk != null) {
        this.rtk = rtk;
        RTKCheck();
      } else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        lock(typeof(System.ComponentModel.LicenseManager)) {
          System.ComponentModel.LicenseContext oldLicenseContext = System.ComponentModel.LicenseManager.CurrentContext;
          try {
            System.ComponentModel.LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.Validate(typeof(Box), (object) this);
          } catch (Exception) {
          } finally {
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = oldLicenseContext;
          }
        }
      } else
        lob = System.ComponentModel.LicenseManager.Validate(typeof(Box), (object) this);
    }

    [DefaultValue("Cloud Storage 2022 - www.vendor.example")]
    [ParenthesizePropertyName(true)]
    [Editor("nsoftware.CloudStorage.AboutBoxTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Description("Information about the component. Click to visit the product web page.")]
    public string About {
      get { return "Cloud Storage 2022 [Build 8669]"; }
      set {}
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    [DefaultValue("")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Category("Box")]
    public string RuntimeLicense {
      get { if (rtk != null && rtk.Length > 0) return rtk; try { int ctl_info = 0; rtk = BlobStorage.LicenseKeyHelper.GetRuntimeKey(26, typeof(Box), ref ctl_info); } catch (Exception) { } return rtk ?? "";}
      set { if (value != null && value.Length > 0) { rtk = value; } if (value == "-") rtk = null; }
    }

    private void RTKCheck() {
      if (!rtk_pass) {
        BlobStorage.LicenseKeyHelper.CheckRuntimeKey(26, typeof(Box), rtk);
        rtk_pass = true;
      }
    }

    private static readonly object licenseManagerLock = new object();
    private static object httpCtx = null;
    private static object GetHttpContext() {
      try {
        return httpCtx ?? GetHttpContextBase();
      } catch {
        return null;
      }
    }
    private static object GetHttpContextBase() { return null; }

    private void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null)
        obj.Dispose();
    }

    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }

    BlobStorage.BoxApiClient2 obj;
    object syncObj;
    string rtk;

    /**
     * The License for this instance of the control.
     */
    private System.ComponentModel.License lob;
    #region Events

    #region EndTransfer
    public delegate void OnEndTransferHandler(object sender, BoxEndTransferEventArgs e);
    
    [Description("This event fires when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer
    {
      add { endTransferHandler = (OnEndTransferHandler) Delegate.Combine(endTransferHandler, value); }
      remove { endTransferHandler = (OnEndTransferHandler) Delegate.Remove(endTransferHandler, value); }
    }
    OnEndTransferHandler endTransferHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (endTransferHandler != null) {
        BoxEndTransferEventArgs e = new BoxEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(endTransferHandler, e);
          }
          else
          endTransferHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region Error

    public delegate void OnErrorHandler(object sender, BoxErrorEventArgs e);
    
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError
    {
      add { errorHandler = (OnErrorHandler) Delegate.Combine(errorHandler, value); }
      remove { errorHandler = (OnErrorHandler) Delegate.Remove(errorHandler, value); }
    }
    OnErrorHandler errorHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (errorHandler != null) {
        BoxErrorEventArgs e = new BoxErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(errorHandler, e);
          }
          else
          errorHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region FragmentComplete
    public delegate void OnFragmentCompleteHandler(object sender, BoxFragmentCompleteEventArgs e);
    
    [Description("Fires after each fragment of a resumable upload is completed.")]
    public event OnFragmentCompleteHandler OnFragmentComplete
    {
      add { fragmentCompleteHandler = (OnFragmentCompleteHandler) Delegate.Combine(fragmentCompleteHandler, value); }
      remove { fragmentCompleteHandler = (OnFragmentCompleteHandler) Delegate.Remove(fragmentCompleteHandler, value); }
    }
    OnFragmentCompleteHandler fragmentCompleteHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (fragmentCompleteHandler != null) {
        BoxFragmentCompleteEventArgs e = new BoxFragmentCompleteEventArgs();
        e.Charset = obj.GetCharset();
        e._FragmentNumber = fragmentNumber;
        e._FragmentCount = fragmentCount;
        e._Interrupt = interrupt[0];
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(fragmentCompleteHandler, e);
          }
          else
          fragmentCompleteHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
        interrupt[0] = e._Interrupt;
      }
    }

    #endregion

    #region Header
    public delegate void OnHeaderHandler(object sender, BoxHeaderEventArgs e);
    
    [Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader
    {
      add { headerHandler = (OnHeaderHandler) Delegate.Combine(headerHandler, value); }
      remove { headerHandler = (OnHeaderHandler) Delegate.Remove(headerHandler, value); }
    }
    OnHeaderHandler headerHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (headerHandler != null) {
        BoxHeaderEventArgs e = new BoxHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(headerHandler, e);
          }
          else
          headerHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region Log
    public delegate void OnLogHandler(object sender, BoxLogEventArgs e);
    
    [Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog
    {
      add { logHandler = (OnLogHandler) Delegate.Combine(logHandler, value); }
      remove { logHandler = (OnLogHandler) Delegate.Remove(logHandler, value); }
    }
    OnLogHandler logHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (logHandler != null) {
        BoxLogEventArgs e = new BoxLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(logHandler, e);
          }
          else
          logHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region MetadataList
    public delegate void OnMetadataListHandler(object sender, BoxMetadataListEventArgs e);
    
    [Description("Fires once for each metadata item when listing a resource metadata.")]
    public event OnMetadataListHandler OnMetadataList
    {
      add { metadataListHandler = (OnMetadataListHandler) Delegate.Combine(metadataListHandler, value); }
      remove { metadataListHandler = (OnMetadataListHandler) Delegate.Remove(metadataListHandler, value); }
    }
    OnMetadataListHandler metadataListHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMetadataList(string name, string value, int valueType, string containerScope, string containerSchema, string resourceId) {
      if (metadataListHandler != null) {
        BoxMetadataListEventArgs e = new BoxMetadataListEventArgs();
        e.Charset = obj.GetCharset();
        e._Name = name;
        e._Value = value;
        e._ValueType = valueType;
        e._ContainerScope = containerScope;
        e._ContainerSchema = containerSchema;
        e._ResourceId = resourceId;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(metadataListHandler, e);
          }
          else
          metadataListHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region Progress
    public delegate void OnProgressHandler(object sender, BoxProgressEventArgs e);
    
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress
    {
      add { progressHandler = (OnProgressHandler) Delegate.Combine(progressHandler, value); }
      remove { progressHandler = (OnProgressHandler) Delegate.Remove(progressHandler, value); }
    }
    OnProgressHandler progressHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (progressHandler != null) {
        BoxProgressEventArgs e = new BoxProgressEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(progressHandler, e);
          }
          else
          progressHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region ResourceList
    public delegate void OnResourceListHandler(object sender, BoxResourceListEventArgs e);
    
    [Description("Fires once for each resource returned when listing resources or versions.")]
    public event OnResourceListHandler OnResourceList
    {
      add { resourceListHandler = (OnResourceListHandler) Delegate.Combine(resourceListHandler, value); }
      remove { resourceListHandler = (OnResourceListHandler) Delegate.Remove(resourceListHandler, value); }
    }
    OnResourceListHandler resourceListHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResourceList(string id, string name, string description, int resourceType, string createdTime, string modifiedTime, long size, string versionId, string ETag, string hash, bool trashed, string sharedLink) {
      if (resourceListHandler != null) {
        BoxResourceListEventArgs e = new BoxResourceListEventArgs();
        e.Charset = obj.GetCharset();
        e._Id = id;
        e._Name = name;
        e._Description = description;
        e._ResourceType = resourceType;
        e._CreatedTime = createdTime;
        e._ModifiedTime = modifiedTime;
        e._Size = size;
        e._VersionId = versionId;
        e._ETag = ETag;
        e._Hash = hash;
        e._Trashed = trashed;
        e._SharedLink = sharedLink;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(resourceListHandler, e);
          }
          else
          resourceListHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region SSLServerAuthentication
    public delegate void OnSSLServerAuthenticationHandler(object sender, BoxSSLServerAuthenticationEventArgs e);
    
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication
    {
      add { sslServerAuthenticationHandler = (OnSSLServerAuthenticationHandler) Delegate.Combine(sslServerAuthenticationHandler, value); }
      remove { sslServerAuthenticationHandler = (OnSSLServerAuthenticationHandler) Delegate.Remove(sslServerAuthenticationHandler, value); }
    }
    OnSSLServerAuthenticationHandler sslServerAuthenticationHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (sslServerAuthenticationHandler != null) {
        BoxSSLServerAuthenticationEventArgs e = new BoxSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(sslServerAuthenticationHandler, e);
          }
          else
          sslServerAuthenticationHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
        accept[0] = e._Accept;
      }
    }

    #endregion

    #region SSLStatus
    public delegate void OnSSLStatusHandler(object sender, BoxSSLStatusEventArgs e);
    
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus
    {
      add { sslStatusHandler = (OnSSLStatusHandler) Delegate.Combine(sslStatusHandler, value); }
      remove { sslStatusHandler = (OnSSLStatusHandler) Delegate.Remove(sslStatusHandler, value); }
    }
    OnSSLStatusHandler sslStatusHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (sslStatusHandler != null) {
        BoxSSLStatusEventArgs e = new BoxSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(sslStatusHandler, e);
          }
          else
          sslStatusHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region StartTransfer
    public delegate void OnStartTransferHandler(object sender, BoxStartTransferEventArgs e);
    
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer
    {
      add { startTransferHandler = (OnStartTransferHandler) Delegate.Combine(startTransferHandler, value); }
      remove { startTransferHandler = (OnStartTransferHandler) Delegate.Remove(startTransferHandler, value); }
    }
    OnStartTransferHandler startTransferHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (startTransferHandler != null) {
        BoxStartTransferEventArgs e = new BoxStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(startTransferHandler, e);
          }
          else
          startTransferHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    #region Transfer
    public delegate void OnTransferHandler(object sender, BoxTransferEventArgs e);
    
    [Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer
    {
      add { transferHandler = (OnTransferHandler) Delegate.Combine(transferHandler, value); }
      remove { transferHandler = (OnTransferHandler) Delegate.Remove(transferHandler, value); }
    }
    OnTransferHandler transferHandler;
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (transferHandler != null) {
        BoxTransferEventArgs e = new BoxTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
            InvokeEvent(transferHandler, e);
          }
          else
          transferHandler(this, e);
        }
        catch (Exception ex) {
          BlobStorage.MailProtocolException tqyex = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(tqyex);
          ((BlobStorage.ProviderBase)obj).SetError(tqyex);
        }
      }
    }

    #endregion

    private void ReportEventError(BlobStorage.MailProtocolException ce) {
      if (errorHandler != null) {
        BoxErrorEventArgs e = new BoxErrorEventArgs();
        e._ErrorCode = ce.GetErrorCode();
        e._Description = ce.GetErrorText();
        errorHandler(this, e);
      }
    }

    [DefaultValue(null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public System.Threading.SynchronizationContext InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }
    System.Threading.SynchronizationContext invoker;

    /// <summary>
    /// Use this method to invoke an event delegate. This will run using syncronization under the delegate is assigned to a control.
    /// </summary>
    /// <param name="onEventDelegate">Delegate to invoke.</param>
    /// <param name="onEventArgs">Custom data to pass to the target delegate.</param>
    private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
      lock (syncObj) {
        bool finished = false;
        System.Exception error = null;
        invoker.Post((obj) => {
          try {
            onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
          } catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
            finished = true;
          }
        }, null);
        while (!finished) {
          BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
        }
        if (error != null) throw error;
      }
    }
    #endregion
    #region Properties
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Object SyncRoot {
      get {
        return obj.GetSyncRoot();
      }
      set {
        obj.SetSyncRoot(value);
      }
    }
    #region Account Property (BoxAccount)
    [Browsable(false)]
    [Category("Box")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Details about the current user's account and space usage.")]
    public BoxAccount Account {
      get {
        try {
          BlobStorage.RequestState retVal = obj.RemoveExpiredCookies();
          return retVal != null ? new BoxAccount(retVal) : null;
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #pragma warning disable 0108
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeAccount() {
      return false;
    }
    #pragma warning restore 0108
    #endregion

    #region Authorization Property (string)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [DefaultValue("")]
    [Description("OAuth 2.0 Authorization Token.")]
    public string Authorization {
      get {
        try {
          return obj.GetAuthorization();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetAuthorization(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region DownloadType Property (int)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [DefaultValue(BoxDownloadTypes.bdtFileContent)]
    [Description("The download type to use for file resources.")]
    public BoxDownloadTypes DownloadType {
      get {
        try {
          return (BoxDownloadTypes) obj.GetDownloadType();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetDownloadType((int)value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region EncryptionAlgorithm Property (BoxEncryptionAlgorithms)
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Box")]
    [Browsable(true)]
    [Description("The encryption algorithm.")]
    [DefaultValue(BoxEncryptionAlgorithms.eaAES)]
    public BoxEncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          return (BoxEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetEncryptionAlgorithm((int)value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region EncryptionPassword Property (string)
    [Browsable(false)]
    [Category("Box")]
    [DefaultValue("")]
    [Description("The encryption password.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string EncryptionPassword {
      get {
        try {
          return obj.GetEncryptionPassword();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetEncryptionPassword(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region Firewall Property (Firewall)
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Category("Box")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      get {
        try {
          BlobStorage.FirewallSettings2 retVal = obj.GetFirewall();
          return retVal != null ? new Firewall(retVal) : null;
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetFirewall((value != null) ? ((BlobStorage.FirewallSettings2) value.Unwrap()) : null);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #pragma warning disable 0108
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return Firewall != null;
    }
    #pragma warning restore 0108
    #endregion

    #region Idle Property (bool)
    [Category("Box")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [DefaultValue(true)]
    [Description("The current status of the component.")]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region LocalFile Property (string)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [DefaultValue("")]
    [Description("The location of the local file.")]
    public string LocalFile {
      get {
        try {
          return obj.GetLocalFileSource();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetLocalFile(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region LocalHost Property (string)
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    [Category("Box")]
    [DefaultValue("")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region Metadata Property (BoxMetadataList)
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Box")]
    [Browsable(false)]
    [Description("A collection of resources.")]
    public BoxMetadataList Metadata {
      get {
        try {
          return new BoxMetadataList(obj.GetText(),false);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region OAuth Property (OAuthSettings)
    [Category("Box")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("This property holds the OAuth Settings.")]
    public OAuthSettings OAuth {
      get {
        try {
          BlobStorage.ClientConfig retVal = obj.ReadLong();
          return retVal != null ? new OAuthSettings(retVal) : null;
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #pragma warning disable 0108
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeOAuth() {
      return false;
    }
    #pragma warning restore 0108
    #endregion

    #region OtherHeaders Property (string)
    [Category("Box")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("This property includes other headers as determined by the user (optional).")]
    public string OtherHeaders {
      get {
        try {
          return obj.GetOtherHeaders();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetOtherHeaders(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region Overwrite Property (bool)
    [Category("Box")]
    [DefaultValue(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [Description("Determines if local files are overwritten.")]
    public bool Overwrite {
      get {
        try {
          return obj.GetOverwrite();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetOverwrite(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region ParsedHeaders Property (HeaderList)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    [Description("This property includes a collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders {
      get {
        try {
          return new HeaderList(obj.GetResponseHeaders(),true);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region Proxy Property (Proxy)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Description("This property includes a set of properties related to proxy access.")]
    public Proxy Proxy {
      get {
        try {
          BlobStorage.ProxySettings retVal = obj.GetProxy();
          return retVal != null ? new Proxy(retVal) : null;
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetProxySettings((value != null) ? ((BlobStorage.ProxySettings) value.Unwrap()) : null);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #pragma warning disable 0108
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return Proxy != null;
    }
    #pragma warning restore 0108
    #endregion

    #region QueryParams Property (QueryParamList)
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Box")]
    [Browsable(true)]
    [Description("Additional query parameters to be included in the request.")]
    public QueryParamList QueryParams {
      get {
        try {
          return new QueryParamList(obj.GetQueryParams(),false);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region ResourceDataB Property (byte[])
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public byte[] ResourceDataB {
      get {
        try {
          return obj.GetContentBuffer();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetContentBuffer((value != null) ? (byte[]) value.Clone() : null);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }

    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [DefaultValue("")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public string ResourceData {
      get {
        try {
          return BlobStorage.TextEncoding.GetString(obj.GetContentBuffer(),obj.GetCharset());
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetContentBuffer(BlobStorage.TextEncoding.GetBytes((value != null) ? (String) value : null, obj.GetCharset()));
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }

    public void SetResourceData(byte[] value, int offset, int length) {
      try {
        obj.SetContentBuffer(BlobStorage.ByteSlicer.Slice(value,offset,length));
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    #endregion

    #region ResourceMarker Property (string)
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Category("Box")]
    [DefaultValue("")]
    [Description("A marker indicating what page of resources to return next.")]
    public string ResourceMarker {
      get {
        try {
          return obj.GetListMarker();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetListMarker(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region Resources Property (BoxResourceList)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    [Description("A collection of resources.")]
    public BoxResourceList Resources {
      get {
        try {
          return new BoxResourceList(obj.GetResources(),false);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region ResumeURL Property (string)
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Category("Box")]
    [DefaultValue("")]
    [Description("The resumable upload URL.")]
    public string ResumeURL {
      get {
        try {
          return obj.GetResumeUrl();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetResumeUrl(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region SearchMarker Property (string)
    [Category("Box")]
    [Browsable(false)]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("A marker indicating what page of search results to return next.")]
    public string SearchMarker {
      get {
        try {
          return obj.GetSearchMarker();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.Head(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region SSLAcceptServerCert Property (Certificate)
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    public Certificate SSLAcceptServerCert {
      get {
        try {
          BlobStorage.CertificateHandle retVal = obj.GetSslAcceptServerCert();
          return retVal != null ? new Certificate(retVal) : null;
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetSslAcceptServerCert((value != null) ? ((BlobStorage.CertificateHandle) value.Unwrap()) : null);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #pragma warning disable 0108
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return (SSLAcceptServerCert != null);
    }
    #pragma warning restore 0108
    #endregion

    #region SSLCert Property (Certificate)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Description("The certificate to be used during SSL negotiation.")]
    public Certificate SSLCert {
      get {
        try {
          BlobStorage.CertificateHandle retVal = obj.GetSslCert();
          return retVal != null ? new Certificate(retVal) : null;
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          ((BlobStorage.ISslCertificateSettings)obj).SetSslCert((value != null) ? ((BlobStorage.CertificateHandle) value.Unwrap()) : null);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #pragma warning disable 0108
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return SSLCert != null;
    }
    #pragma warning restore 0108
    #endregion

    #region SSLProvider Property (BoxSSLProviders)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [Description("This specifies the SSL/TLS implementation to use.")]
    [DefaultValue(BoxSSLProviders.sslpAutomatic)]
    public BoxSSLProviders SSLProvider {
      get {
        try {
          return (BoxSSLProviders) obj.GetSslProvider();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetSslProvider((int)value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region SSLServerCert Property (Certificate)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [ReadOnly(true)]
    [Browsable(true)]
    [Description("The server certificate for the last established connection.")]
    public Certificate SSLServerCert {
      get {
        try {
          BlobStorage.CertificateHandle retVal = obj.GetSslServerCert();
          return retVal != null ? new Certificate(retVal) : null;
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #pragma warning disable 0108
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      return false;
    }
    #pragma warning restore 0108
    #endregion

    #region StartByte Property (long)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [DefaultValue(0L)]
    [Description("The byte offset from which to start the upload or download.")]
    public long StartByte {
      get {
        try {
          return obj.GetStartByte();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetStartByte(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region Timeout Property (int)
    [Browsable(true)]
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(60)]
    [Description("A timeout for the component.")]
    public int Timeout {
      get {
        try {
          return ((BlobStorage.ITimeoutSettings) obj).GetTimeout();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region UseResumableUpload Property (bool)
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [DefaultValue(false)]
    [Description("Whether to use resumable uploads.")]
    public bool UseResumableUpload {
      get {
        try {
          return obj.GetDeferRequest();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.SetDeferRequest(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion

    #region VersionMarker Property (string)
    [DefaultValue("")]
    [Category("Box")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("A marker indicating what page of file versions to return next.")]
    public string VersionMarker {
      get {
        try {
          return obj.GetFileVersionsMarker();
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
      set {
        try {
          obj.Put(value);
        }
        catch(BlobStorage.MailProtocolException e) {
          throw new CloudStorageBoxException(e);
        }
      }
    }
    #endregion
    #endregion

    #region Methods
    public void AbortUpload() {
      RTKCheck();
      try {
        obj.ResumeUpload();
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void AddQueryParam(string name, string value) {
      RTKCheck();
      try {
        obj.AddQueryParam(name,value);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void Authorize() {
      RTKCheck();
      try {
        obj.RefreshAccessToken();
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void CalcAuthorization() {
      RTKCheck();
      try {
        obj.RefreshAccessToken();
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public string Config(string configurationString) {
      if (configurationString == "NodeID") return BlobStorage.NodeIdentity.GetNodeId(); else if (configurationString == "BuildInfo") return "22.0.8669"; else if (configurationString == "MajorVersion") return "22"; else if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.GetLicenseInfo(26, typeof(Box), rtk, "");
      if (configurationString != null && configurationString.TrimStart().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
        BlobStorage.LicenseKeyHelper.CheckFipsKey(rtk);
      }
      RTKCheck();
      try {
        return obj.ApplyConfig(configurationString);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public string CopyResource(string resourceId, string parentId, string newName) {
      RTKCheck();
      try {
        return obj.CopyItem(resourceId,parentId,newName);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public string CreateFolder(string folderName, string parentId) {
      RTKCheck();
      try {
        return obj.CreateFolder(folderName,parentId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public string CreateLink(string resourceId) {
      RTKCheck();
      try {
        return obj.CreateSharedLink(resourceId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void CreateMetadata(string resourceId, string scope, string schema) {
      RTKCheck();
      try {
        obj.CreateMetadata(resourceId,scope,schema);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public string CreatePreviewLink(string fileId) {
      RTKCheck();
      try {
        return obj.CreateEmbedLink(fileId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void DeleteMetadata(string resourceId, string scope, string schema) {
      RTKCheck();
      try {
        obj.DeleteMetadata(resourceId,scope,schema);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void DeleteResource(string resourceId) {
      RTKCheck();
      try {
        obj.DeleteResource(resourceId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void DownloadFile(string fileId) {
      RTKCheck();
      try {
        obj.DownloadFile(fileId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void GetAccountInfo() {
      RTKCheck();
      try {
        obj.IsTrueLiteral();
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void GetResourceInfo(string resourceId) {
      RTKCheck();
      try {
        obj.LoadResource(resourceId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void Interrupt() {
      RTKCheck();
      try {
        obj.Cancel();
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void ListMetadata(string resourceId, string scope, string schema) {
      RTKCheck();
      try {
        obj.GetMetadata(resourceId,scope,schema);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void ListResources(string folderId) {
      RTKCheck();
      try {
        obj.ListFolderItems(folderId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void ListVersions(string fileId) {
      RTKCheck();
      try {
        obj.ListFileVersions(fileId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void LockFile(string fileId, string expiration, bool allowDownloading) {
      RTKCheck();
      try {
        obj.LockFile(fileId,expiration,allowDownloading);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void MoveResource(string resourceId, string parentId, string newName) {
      RTKCheck();
      try {
        obj.MoveResource(resourceId,parentId,newName);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void PollUploadStatus() {
      RTKCheck();
      try {
        obj.RefreshUploadSession();
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void PromoteVersion(string fileId, string versionId) {
      RTKCheck();
      try {
        obj.PromoteFileVersion(fileId,versionId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void Reset() {
      RTKCheck();
      try {
        obj.Reset();
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void RestoreResource(string resourceId, string parentId, string newName) {
      RTKCheck();
      try {
        obj.MoveItem(resourceId,parentId,newName);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void RevokeLink(string resourceId) {
      RTKCheck();
      try {
        obj.RemoveSharedLink(resourceId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void Search(string query) {
      RTKCheck();
      try {
        obj.SearchItems(query);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
      RTKCheck();
      try {
        obj.SendCustomRequest(httpMethod,requestPath,requestBody);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void SetDownloadStream(System.IO.Stream downloadStream) {
      RTKCheck();
      try {
        obj.SetDownloadStream((BlobStorage.IStreamAdapter) downloadStream);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void SetUploadStream(System.IO.Stream uploadStream) {
      RTKCheck();
      try {
        obj.SetUploadStream2((BlobStorage.IStreamAdapter) uploadStream);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void UnlockFile(string fileId) {
      RTKCheck();
      try {
        obj.UnlockFile(fileId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void UpdateMetadata(string resourceId, string scope, string schema) {
      RTKCheck();
      try {
        obj.UpdateMetadata(resourceId,scope,schema);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public void UpdateResource(string resourceId) {
      RTKCheck();
      try {
        obj.UpdateItem(resourceId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    public string UploadFile(string fileName, string parentId) {
      RTKCheck();
      try {
        return obj.UploadFile(fileName,parentId);
      }
      catch(BlobStorage.MailProtocolException e) {
        throw new CloudStorageBoxException(e);
      }
    }
    #endregion
  }

}
