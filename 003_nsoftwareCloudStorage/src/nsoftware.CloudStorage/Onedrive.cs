/*
 * Exposes a OneDriveClient as a System.ComponentModel.Component, so it can sit on a designer
 * surface, be set up through properties and be driven through methods that each forward to one
 * client call. The constructor builds the client with this component and a shared lock object and
 * gives it its starting settings. It then validates a license, either from a supplied runtime key
 * or through LicenseManager. The operation methods run RTKCheck first, then forward to the client,
 * rewrapping any MailProtocolException as CloudStorageOnedriveException; most properties do the
 * same rewrapping without RTKCheck. The Fire methods build event args, run the subscribed handlers
 * directly or marshalled through InvokeThrough, and turn handler exceptions into errors stored on
 * the client. Dispose releases the license and the client before the base component's own cleanup.
 */
namespace nsoftware.CloudStorage {
using System;
using System.ComponentModel;
using BlobStorage;

  /// <summary>
  /// DefaultEvent makes OnTransfer the event a designer wires up first, and LicenseProvider names
  /// the provider class that LicenseManager.Validate consults for this type.
  /// </summary>
  [DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(nsoftware.CloudStorage.OnedriveExtraValues))]
  public class Onedrive : System.ComponentModel.Component, IDriveListEventsV2, IBaseTransferEvents, ISslEvents {
    /// <summary>
    /// Created once in the constructor with this component and syncObj. Nearly every property and
    /// method forwards to it, and the Fire methods read its charset and record handler errors on
    /// it.
    /// </summary>
    OneDriveClient obj;
    /// <summary>
    /// Lock object handed to the client at construction and entered by InvokeEvent while it waits
    /// for a marshalled handler to finish.
    /// </summary>
    object syncObj;

    /// <summary>
    /// One delegate type per event, each taking the sender and the matching Onedrive event-args
    /// class; the Fire methods below build those args and invoke these delegates.
    /// </summary>
    public delegate void OnDriveListHandler(object sender, OnedriveDriveListEventArgs e);
    public delegate void OnEndTransferHandler(object sender, OnedriveEndTransferEventArgs e);
    public delegate void OnErrorHandler(object sender, OnedriveErrorEventArgs e);
    public delegate void OnFragmentCompleteHandler(object sender, OnedriveFragmentCompleteEventArgs e);
    public delegate void OnHeaderHandler(object sender, OnedriveHeaderEventArgs e);
    public delegate void OnLogHandler(object sender, OnedriveLogEventArgs e);
    public delegate void OnProgressHandler(object sender, OnedriveProgressEventArgs e);
    public delegate void OnResourceListHandler(object sender, OnedriveResourceListEventArgs e);
    public delegate void OnSSLServerAuthenticationHandler(object sender, OnedriveSSLServerAuthenticationEventArgs e);
    public delegate void OnSSLStatusHandler(object sender, OnedriveSSLStatusEventArgs e);
    public delegate void OnStartTransferHandler(object sender, OnedriveStartTransferEventArgs e);
    public delegate void OnTransferHandler(object sender, OnedriveTransferEventArgs e);

    /// <summary>
    /// Returns httpCtx when it is set, otherwise the result of GetHttpContextBase. Any exception on
    /// the way yields null, which the constructor reads as having no HTTP context.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return httpCtx != null ? httpCtx : Onedrive.GetHttpContextBase();
      } catch (Exception ex) {
        return null;
      }
    }

    private static object GetHttpContextBase() {

      return null;
    }

    /// <summary>
    /// The convenience constructors all chain to the container-and-key constructor. Passing null
    /// for rtk selects LicenseManager validation instead of the runtime-key check.
    /// </summary>
    public Onedrive() : this(null, null) { }
    public Onedrive(string rtk) : this(null, rtk) { }
    public Onedrive(System.ComponentModel.IContainer container) : this(container, (string)null) { }
    /// <summary>
    /// Becomes true only after LicenseKeyHelper.H returns normally inside RTKCheck, so each
    /// instance repeats that call until one succeeds and then skips it.
    /// </summary>
    bool rtk_pass = false;
    public Onedrive(System.ComponentModel.IContainer container, string rtk) : base() {
      // Adding the component to the container ties its lifetime to that container, which disposes
      // it together with its other components.
      if (container != null)
        container.Add(this);

      // The client is created and given its starting values before any licensing. A
      // MailProtocolException during this setup is swallowed, which leaves whatever settings were
      // applied up to that point.
      try {
        syncObj = new object();
        obj = new OneDriveClient(this, syncObj);
        obj.SetText("CloudStorage");
        obj.SetTag("8669");
        obj.SetAuthorization("");
        obj.SetEncryptionAlgorithm(0);
        obj.SetLocalFile("");
        obj.SetOverwrite(false);
        obj.SetSSLProvider(0);
        // A timeout of 60 here matches the DefaultValue(60) on Timeout, just as the empty strings
        // and false above match the defaults declared on Authorization, LocalFile and Overwrite.
        // The designer compares against these declared defaults when deciding what to write.
        obj.SetTimeout(60);
      }
      catch (MailProtocolException) {}
      // With an explicit key, the key is stored and checked at once, so the LicenseKeyHelper.H
      // call in RTKCheck happens during construction instead of at the first operation. Once it
      // succeeds, later RTKCheck calls skip it.
      if (rtk != null) {
        this.rtk = rtk;
        RTKCheck();
      }
      else if (Onedrive.GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        // Locking on the LicenseManager type keeps two instances from swapping CurrentContext at
        // the same time. LockContext with licenseManagerLock blocks other changes to
        // CurrentContext until UnlockContext is called with the same object.
        lock(typeof(System.ComponentModel.LicenseManager)) {
          System.ComponentModel.LicenseContext licenseContext = System.ComponentModel.LicenseManager.CurrentContext;
          try {
            System.ComponentModel.LicenseManager.CurrentContext = new RuntimeLicenseContext();
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            // Any exception from Validate in this branch is caught and dropped, and the returned
            // License is not kept in lob, so Dispose has nothing to release for this path.
            System.ComponentModel.LicenseManager.Validate(typeof(Onedrive), this);
          }
          catch (Exception ex) {}
          finally {
            // Unlocking has to come before restoring, because setting CurrentContext while the
            // context is locked throws InvalidOperationException. The caller's context is then put
            // back even if validation threw.
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = licenseContext;
          }
        }
      }
      else {
        // On this path Validate uses the type's LicenseProvider attribute and throws
        // LicenseException when no license is granted, so construction fails. The License it
        // returns is kept in lob for Dispose.
        lob = System.ComponentModel.LicenseManager.Validate(typeof(Onedrive), this);
      }
      
      
    }

    /// <summary>
    /// Fixed product text. The empty setter lets the property be assigned, for example by designer
    /// code, without changing anything.
    /// </summary>
    [Editor("nsoftware.CloudStorage.AboutOnedriveTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [DefaultValue("Cloud Storage 2022 - www.nsoftware.com")]
    [Description("Information about the component. Click to visit the product web page.")]
    [ParenthesizePropertyName(true)]
    public string About {
      get {
        return "Cloud Storage 2022 [Build 8669]";
      }
      set { }
    }

    /// <summary>
    /// Runtime key, filled by the constructor, by the RuntimeLicense setter or lazily by the
    /// RuntimeLicense getter. It is passed to RTKCheck, to the LicenseInfo query in Config and to
    /// the UseFIPSCompliantAPI handling.
    /// </summary>
    string rtk;

    [Category("OneDrive")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public string RuntimeLicense {
      // A non-empty cached key is returned at once. Otherwise the getter asks LicenseKeyHelper.f
      // for one, ignores any exception from it and caches whatever came back. An empty result is
      // therefore tried again on the next read, and a null one reads as an empty string.
      get {
        if (rtk != null && rtk.Length > 0)
          return rtk;
        try {
          int c = 0;
          rtk = LicenseKeyHelper.f(58, typeof(Onedrive), ref c);
        }
        catch (Exception e) {
        }
        return rtk != null ? rtk : "";
      }
      // Null and empty values leave the current key alone, and any other value is stored. For
      // example, setting 'abc' and then '' keeps 'abc'. The value '-' is first stored and then
      // cleared to null, so the next getter read derives a key again.
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        if (value == "-")
          rtk = null;
      }
    }

    /// <summary>
    /// Guard run at the top of the operation methods and of Config for non-built-in names; it
    /// passes the current rtk, which may be null. It sits outside each caller's try block, so an
    /// exception from LicenseKeyHelper.H reaches the caller unwrapped and leaves rtk_pass false.
    /// </summary>
    void RTKCheck() {
      if (!rtk_pass) {
        LicenseKeyHelper.H(58, typeof(nsoftware.CloudStorage.Onedrive), rtk);
        rtk_pass = true;
      }
    }

    #region IDisposable Members

    /// <summary>
    /// License from the plain LicenseManager.Validate path. It stays null when the component was
    /// built with a runtime key or through the HTTP-context branch.
    /// </summary>
    System.ComponentModel.License lob = null;

    /// <summary>
    /// Releases the license first and clears lob, so a repeated Dispose does not release it twice,
    /// then disposes the client.
    /// </summary>
    void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null)
        obj.Dispose();
      }

    /// <summary>
    /// base.Dispose runs in finally, so the Component's own cleanup, such as leaving its container
    /// and raising Disposed, happens even if releasing the license or the client throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }
    #endregion


    #region Events

    /// <summary>
    /// Backing field for OnDriveList. The explicit add and remove accessors combine delegates into
    /// and out of it, and FireDriveList reads it; every other event below follows the same shape.
    /// </summary>
    private OnDriveListHandler pOnDriveList;

    [Description("Fires once for each drive returned when listing drives.")]
    public event OnDriveListHandler OnDriveList {
      add { pOnDriveList = (OnDriveListHandler)System.Delegate.Combine(pOnDriveList, value); }
      remove { pOnDriveList = (OnDriveListHandler)System.Delegate.Remove(pOnDriveList, value); }
    }

    /// <summary>
    /// Public but hidden from IntelliSense. It does nothing when no handler is subscribed;
    /// otherwise it copies the client's current charset and the drive fields into fresh args and
    /// runs the handlers.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDriveList(string id, string name, string description, int driveType, string ownerId, string ownerName) {
  if (pOnDriveList != null) {
    OnedriveDriveListEventArgs e = new OnedriveDriveListEventArgs();
      e.Charset = obj.GetCharset();
      e._Id = id;
      e._Name = name;
      e._Description = description;
      e._DriveType = driveType;
      e._OwnerId = ownerId;
      e._OwnerName = ownerName;
    #pragma warning disable 162
    try {
      // Handlers are marshalled through InvokeEvent only when InvokeThrough is set and the current
      // thread is not already under that context. On the context itself they run directly, because
      // posting and then waiting there would wait for a callback that cannot start until the wait
      // ends.
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnDriveList, e);
        } else {
          pOnDriveList(this, e);
      }
    } catch (Exception ex) {
        // A handler exception never reaches the client as thrown. It becomes a
        // MailProtocolException with code -1 and the handler's message, is passed to OnError
        // subscribers through ReportEventError, and is then recorded on the client with SetError.
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the DriveList event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnEndTransferHandler pOnEndTransfer;

    [Description("This event fires when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer {
      add { pOnEndTransfer = (OnEndTransferHandler)System.Delegate.Combine(pOnEndTransfer, value); }
      remove { pOnEndTransfer = (OnEndTransferHandler)System.Delegate.Remove(pOnEndTransfer, value); }
    }

    /// <summary>
    /// Carries only the direction value for the finished transfer. Handler failures are reported
    /// through OnError and recorded on the client exactly as in FireDriveList.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
  if (pOnEndTransfer != null) {
    OnedriveEndTransferEventArgs e = new OnedriveEndTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnEndTransfer, e);
        } else {
          pOnEndTransfer(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnErrorHandler pOnError;

    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError {
      add { pOnError = (OnErrorHandler)System.Delegate.Combine(pOnError, value); }
      remove { pOnError = (OnErrorHandler)System.Delegate.Remove(pOnError, value); }
    }

    /// <summary>
    /// A failing Error handler is not sent through ReportEventError, unlike in the other Fire
    /// methods, because that would call the same OnError handlers again. It is only recorded on the
    /// client.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
  if (pOnError != null) {
    OnedriveErrorEventArgs e = new OnedriveErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnError, e);
        } else {
          pOnError(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnFragmentCompleteHandler pOnFragmentComplete;

    [Description("Fires after each fragment of a resumable upload is completed.")]
    public event OnFragmentCompleteHandler OnFragmentComplete {
      add { pOnFragmentComplete = (OnFragmentCompleteHandler)System.Delegate.Combine(pOnFragmentComplete, value); }
      remove { pOnFragmentComplete = (OnFragmentCompleteHandler)System.Delegate.Remove(pOnFragmentComplete, value); }
    }

    /// <summary>
    /// interrupt is a one-element in-out flag: its first element seeds e._Interrupt, and whatever
    /// the handlers leave there is written back for the client. An empty array throws
    /// IndexOutOfRangeException before any handler runs, and with no subscribers the array is not
    /// touched.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
  if (pOnFragmentComplete != null) {
    OnedriveFragmentCompleteEventArgs e = new OnedriveFragmentCompleteEventArgs();
      e.Charset = obj.GetCharset();
      e._FragmentNumber = fragmentNumber;
      e._FragmentCount = fragmentCount;
      e._Interrupt = interrupt[0];
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnFragmentComplete, e);
        } else {
          pOnFragmentComplete(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  // The copy-back is inside the subscriber check and after the catch, so it runs whether or not a
  // handler threw. For example, if one handler sets Interrupt to true and a later handler throws,
  // the array still ends up true.
  interrupt[0] = e._Interrupt; }
}




    private OnHeaderHandler pOnHeader;

    [Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader {
      add { pOnHeader = (OnHeaderHandler)System.Delegate.Combine(pOnHeader, value); }
      remove { pOnHeader = (OnHeaderHandler)System.Delegate.Remove(pOnHeader, value); }
    }

    /// <summary>
    /// Raised once per header line with its field name and value. Handler errors follow the same
    /// OnError and SetError route as the other Fire methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
  if (pOnHeader != null) {
    OnedriveHeaderEventArgs e = new OnedriveHeaderEventArgs();
      e.Charset = obj.GetCharset();
      e._Field = field;
      e._Value = value;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnHeader, e);
        } else {
          pOnHeader(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnLogHandler pOnLog;

    [Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog {
      add { pOnLog = (OnLogHandler)System.Delegate.Combine(pOnLog, value); }
      remove { pOnLog = (OnLogHandler)System.Delegate.Remove(pOnLog, value); }
    }

    /// <summary>
    /// Passes the log level, message and log type as received. Exceptions from a Log handler are
    /// reported through OnError and recorded on the client.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
  if (pOnLog != null) {
    OnedriveLogEventArgs e = new OnedriveLogEventArgs();
      e.Charset = obj.GetCharset();
      e._LogLevel = logLevel;
      e._Message = message;
      e._LogType = logType;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnLog, e);
        } else {
          pOnLog(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnProgressHandler pOnProgress;

    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress {
      add { pOnProgress = (OnProgressHandler)System.Delegate.Combine(pOnProgress, value); }
      remove { pOnProgress = (OnProgressHandler)System.Delegate.Remove(pOnProgress, value); }
    }

    /// <summary>
    /// The byte counts are long, so totals above int.MaxValue (2,147,483,647) are passed without
    /// overflow, while percentDone stays an int.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
  if (pOnProgress != null) {
    OnedriveProgressEventArgs e = new OnedriveProgressEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._TotalBytes = totalBytes;
      e._PercentDone = percentDone;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnProgress, e);
        } else {
          pOnProgress(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnResourceListHandler pOnResourceList;

    [Description("Fires once for each resource returned when listing resources or changes.")]
    public event OnResourceListHandler OnResourceList {
      add { pOnResourceList = (OnResourceListHandler)System.Delegate.Combine(pOnResourceList, value); }
      remove { pOnResourceList = (OnResourceListHandler)System.Delegate.Remove(pOnResourceList, value); }
    }

    /// <summary>
    /// Copies ten values per resource into the args. The times are passed on as the strings the
    /// caller supplied, with no parsing here, and the deleted flag comes from the same call.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResourceList(string id, string name, string path, string description, int resourceType, string createdTime, string modifiedTime, long size, string ETag, bool deleted) {
  if (pOnResourceList != null) {
    OnedriveResourceListEventArgs e = new OnedriveResourceListEventArgs();
      e.Charset = obj.GetCharset();
      e._Id = id;
      e._Name = name;
      e._Path = path;
      e._Description = description;
      e._ResourceType = resourceType;
      e._CreatedTime = createdTime;
      e._ModifiedTime = modifiedTime;
      e._Size = size;
      e._ETag = ETag;
      e._Deleted = deleted;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnResourceList, e);
        } else {
          pOnResourceList(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnSSLServerAuthenticationHandler pOnSSLServerAuthentication;

    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
      add { pOnSSLServerAuthentication = (OnSSLServerAuthenticationHandler)System.Delegate.Combine(pOnSSLServerAuthentication, value); }
      remove { pOnSSLServerAuthentication = (OnSSLServerAuthenticationHandler)System.Delegate.Remove(pOnSSLServerAuthentication, value); }
    }

    /// <summary>
    /// Same in-out pattern as FireFragmentComplete. accept[0] seeds e._Accept, and the handlers'
    /// final choice is written back at the end so the caller can act on it. The encoded certificate
    /// bytes are handed to the args as the same array reference.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
  if (pOnSSLServerAuthentication != null) {
    OnedriveSSLServerAuthenticationEventArgs e = new OnedriveSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnSSLServerAuthentication, e);
        } else {
          pOnSSLServerAuthentication(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  // Runs inside the subscriber check after the catch, so with no handlers accept[0] keeps whatever
  // value the caller put in.
  accept[0] = e._Accept; }
}




    private OnSSLStatusHandler pOnSSLStatus;

    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus {
      add { pOnSSLStatus = (OnSSLStatusHandler)System.Delegate.Combine(pOnSSLStatus, value); }
      remove { pOnSSLStatus = (OnSSLStatusHandler)System.Delegate.Remove(pOnSSLStatus, value); }
    }

    /// <summary>
    /// Passes one status message per call. A handler failure is reported through OnError and
    /// recorded on the client like the other events.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
  if (pOnSSLStatus != null) {
    OnedriveSSLStatusEventArgs e = new OnedriveSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnSSLStatus, e);
        } else {
          pOnSSLStatus(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnStartTransferHandler pOnStartTransfer;

    [Description("This event fires when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer {
      add { pOnStartTransfer = (OnStartTransferHandler)System.Delegate.Combine(pOnStartTransfer, value); }
      remove { pOnStartTransfer = (OnStartTransferHandler)System.Delegate.Remove(pOnStartTransfer, value); }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
  if (pOnStartTransfer != null) {
    OnedriveStartTransferEventArgs e = new OnedriveStartTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnStartTransfer, e);
        } else {
          pOnStartTransfer(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}




    private OnTransferHandler pOnTransfer;

    [Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer {
      add { pOnTransfer = (OnTransferHandler)System.Delegate.Combine(pOnTransfer, value); }
      remove { pOnTransfer = (OnTransferHandler)System.Delegate.Remove(pOnTransfer, value); }
    }

    /// <summary>
    /// The text array is stored on the args as _TextB alongside the direction, byte count and
    /// percentage of the current transfer step.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
  if (pOnTransfer != null) {
    OnedriveTransferEventArgs e = new OnedriveTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      e._TextB = text;
    #pragma warning disable 162
    try {
      if (invoker != null && invoker != System.Threading.SynchronizationContext.Current) {
        InvokeEvent(pOnTransfer, e);
        } else {
          pOnTransfer(this, e);
      }
    } catch (Exception ex) {
        MailProtocolException handlerError = new MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(handlerError);
        obj.SetError(handlerError);
    }
    #pragma warning restore 162
  }
}

    /// <summary>
    /// Builds Error args from the wrapped exception's code and text and calls the OnError handlers
    /// directly on the current thread, not through InvokeEvent, and without setting the args'
    /// Charset. It runs before SetError in each Fire method's catch block.
    /// </summary>
    void ReportEventError(MailProtocolException ce) {
      if (pOnError != null)  {
        OnedriveErrorEventArgs e = new OnedriveErrorEventArgs();
        e._ErrorCode = ce.GetErrorCode();
        e._Description = ce.GetErrorText();
        pOnError(this, e);
      }
    }



    /// <summary>
    /// Null means handlers run on whichever thread raises the event; a context set here routes them
    /// through InvokeEvent unless that context is already current.
    /// </summary>
    System.Threading.SynchronizationContext invoker = null;
    [Browsable(true), DefaultValue((string)null)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public System.Threading.SynchronizationContext InvokeThrough {
      get { return invoker; }
      set {              
        invoker = value;              
      }
    }

    /// <summary>
    /// Posts the handler call to the InvokeThrough context and blocks the raising thread until it
    /// completes. Entering syncObj serialises marshalled events from the same component.
    /// </summary>
    private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
      lock (syncObj) {
        bool finished = false;
        System.Exception error = null;
        // finished and error are captured by the lambda and set on the context's thread.
        // DynamicInvoke wraps a handler's exception in TargetInvocationException, so the inner
        // exception is kept when there is one.
        invoker.Post((a) => {
        try {
          onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
        }
        catch (System.Exception ex) { error = ex.InnerException ?? ex; }
        finally {
          finished = true; 
        }}, null);
        // The flag is re-checked in a loop, with PlatformUtil.WaitOnMonitor called on syncObj with
        // 10 between checks, so the wait ends only once the posted call's finally block has run.
        while (!finished)
          PlatformUtil.WaitOnMonitor(syncObj, 10);
        // A handler exception is rethrown on the raising thread, where the calling Fire method's
        // catch turns it into a MailProtocolException.
        if (error != null) throw error;
      }
    }

    #endregion

    /// <summary>
    /// Reads and writes the client's own sync root; the syncObj field is not touched here.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      get {
        return obj.GetSyncRoot();
      }
      set {
              obj.SetSyncRoot(value);
      }
    }

  #region Properties

  /// <summary>
  /// Pattern for the wrapped properties below: the client holds the value, and a
  /// MailProtocolException from either accessor is rethrown as CloudStorageOnedriveException
  /// carrying it. This one starts as an empty string from the constructor.
  /// </summary>
  [Category("OneDrive")]
  [Description("OAuth 2.0 Authorization Token.")]
  [DefaultValue("")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  public String Authorization {
    get {
      try {
        return obj.GetAuthorization();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetAuthorization(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Hidden from the property grid and never written by the designer, so paging markers like this
  /// one are set only from code.
  /// </summary>
  [Category("OneDrive")]
  [Description("A marker indicating what page of changes to return next.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String ChangeMarker {
    get {
      try {
        return obj.PageToken();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetAuthorizationValue(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// ReadOnly(true) affects only the property grid. Having no setter is what makes this read-only
  /// in code.
  /// </summary>
  [Category("OneDrive")]
  [Description("The Id of a newly-copied resource.")]
  [DefaultValue("")]
    [ReadOnly(true)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String CopiedResourceId {
    get {
      try {
        return obj.ResourceId();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Returned as a string exactly as the client gives it, so callers that need a number must parse
  /// it themselves.
  /// </summary>
  [Category("OneDrive")]
  [Description("Progress percentage of a copy operation.")]
  [DefaultValue("")]
    [ReadOnly(true)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String CopyPercentDone {
    get {
      try {
        return obj.PercentComplete();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("Status of a copy operation.")]
  [DefaultValue("")]
    [ReadOnly(true)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String CopyStatus {
    get {
      try {
        return obj.CopyStatus();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("Selects a drive.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String Drive {
    get {
      try {
        return obj.ClientId();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetDriveId(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("A marker indicating what page of drives to return next.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String DriveMarker {
    get {
      try {
        return obj.GetChildren();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.PathExists(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Each read builds a new OneDriveDriveList over obj.Drives(); the list object is not cached on
  /// this component.
  /// </summary>
  [Category("OneDrive")]
  [Description("A collection of drives.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public OneDriveDriveList Drives {
    get {
      try {
        return new OneDriveDriveList(obj.Drives(), true);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Stored in the client as an int and cast both ways, so the enum's numeric values must line up
  /// with the client's numbering. The constructor's SetEncryptionAlgorithm(0) supplies the starting
  /// value.
  /// </summary>
  [Category("OneDrive")]
  [Description("The encryption algorithm.")]
  [DefaultValue(OnedriveEncryptionAlgorithms.eaAES)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  public OnedriveEncryptionAlgorithms EncryptionAlgorithm {
    get {
      try {
        return (OnedriveEncryptionAlgorithms)obj.GetEncryptionAlgorithm();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetEncryptionAlgorithm((int)value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Hidden serialization keeps the password out of designer-generated code.
  /// </summary>
  [Category("OneDrive")]
  [Description("The encryption password.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String EncryptionPassword {
    get {
      try {
        return obj.GetEncryptionPassword();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetEncryptionPassword(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Each read wraps the client's FirewallSettings2 in a new Firewall object, or returns null when
  /// the client has none. The setter passes the unwrapped settings, or null, to the client. Content
  /// serialization makes the designer write the wrapper's own properties.
  /// </summary>
  [Category("OneDrive")]
  [Description("A set of properties related to firewall access.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Firewall Firewall {
    get {
      try {
        FirewallSettings2 firewall = obj.GetFirewall();
    return firewall != null ? new Firewall(firewall) : null;
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetFirewall(value != null ? value.Unwrap() : null);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }
  /// <summary>
  /// Designer hook: Firewall is written only when the client currently returns settings for it.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeFirewall() {
    return this.Firewall != null;
  }

  /// <summary>
  /// Read-only status taken from the client on every read. DefaultValue(true) marks the idle state
  /// as the grid's default.
  /// </summary>
  [Category("OneDrive")]
  [Description("The current status of the component.")]
  [DefaultValue(true)]
    [Browsable(true)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public bool Idle {
    get {
      try {
        return obj.IsIdle();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("The location of the local file.")]
  [DefaultValue("")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  public String LocalFile {
    get {
      try {
        return obj.GetLocalFileSource();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetLocalFile(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
  [DefaultValue("")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String LocalHost {
    get {
      try {
        return obj.GetLocalHost();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetLocalHost(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("A marker indicating what page of changes to return in the future.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String NextChangeMarker {
    get {
      try {
        return obj.DeltaLink();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.Head(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Rebuilt from the client's ClientConfig on every read, or null when there is none.
  /// ShouldSerializeOAuth returns false, so the designer never writes it.
  /// </summary>
  [Category("OneDrive")]
  [Description("This property holds the OAuth Settings.")]
    [ReadOnly(true)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public OAuthSettings OAuth {
    get {
      try {
        ClientConfig oauthsettings = obj.GetAuthState();
    return oauthsettings != null ? new OAuthSettings(oauthsettings) : null;
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeOAuth() {
    return false;
  }

  [Category("OneDrive")]
  [Description("This property includes other headers as determined by the user (optional).")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String OtherHeaders {
    get {
      try {
        return obj.GetOtherHeaders();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetOtherHeaders(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Starts false from the constructor, matching DefaultValue(false).
  /// </summary>
  [Category("OneDrive")]
  [Description("Whether to overwrite the local or remote file.")]
  [DefaultValue(false)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  public bool Overwrite {
    get {
      try {
        return obj.GetOverwrite();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetOverwrite(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Rebuilt from the client's response headers on each read, so it reflects the most recent
  /// request at the time it is read.
  /// </summary>
  [Category("OneDrive")]
  [Description("This property includes a collection of headers returned from the last request.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public HeaderList ParsedHeaders {
    get {
      try {
        return new HeaderList(obj.GetResponseHeaders(), true);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Same wrap, unwrap and null handling as Firewall, with ShouldSerializeProxy deciding whether
  /// the designer writes it.
  /// </summary>
  [Category("OneDrive")]
  [Description("This property includes a set of properties related to proxy access.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Proxy Proxy {
    get {
      try {
        ProxySettings proxy = obj.GetProxy();
    return proxy != null ? new Proxy(proxy) : null;
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetProxySettings(value != null ? value.Unwrap() : null);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeProxy() {
    return this.Proxy != null;
  }

  /// <summary>
  /// Read-only property over a client list. Content serialization makes the designer write the
  /// list's entries instead of assigning a new list.
  /// </summary>
  [Category("OneDrive")]
  [Description("Additional query parameters to be included in the request.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public QueryParamList QueryParams {
    get {
      try {
        return new QueryParamList(obj.CustomHeaders(), false);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("The range of bytes to request.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String Range {
    get {
      try {
        return obj.GetRange3();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.Post(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("Selects a remote resource by Id.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String RemoteId {
    get {
      try {
        return obj.RemoteId();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetRemoteId(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("Selects a remote resource by path.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String RemotePath {
    get {
      try {
        return obj.RemotePath();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.Put(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// The setter stores a clone of the caller's array, so later changes to that array do not alter
  /// the stored data; null passes through as null. ResourceData and SetResourceData read and write
  /// the same client bytes.
  /// </summary>
  [Category("OneDrive")]
  [Description("The data that was downloaded, or that should be uploaded.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public byte[] ResourceDataB {
    get {
      try {
        return obj.GetUploadBytes();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetUploadBytes(value != null ? (byte[])value.Clone() : null);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Works on the same client bytes as ResourceDataB, passing the client's current charset to
  /// TextEncoding on both the read and the write path.
  /// </summary>
  [Category("OneDrive")]
  [Description("The data that was downloaded, or that should be uploaded.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String ResourceData {
    get {
      try {
        return TextEncoding.T(obj.GetUploadBytes(), obj.GetCharset());
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetUploadBytes(TextEncoding.a(value, obj.GetCharset()));
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /**
  * Sets the value of the ResourceData property from a slice of a byte array.
  */
  public void SetResourceData(byte[] value, int offset, int length) {
    // Fills the same storage as ResourceDataB from the result of ByteSlicer over value, offset and
    // length. Unlike the operation methods, it does not run RTKCheck.
    try {
      obj.SetUploadBytes(ByteSlicer.T(value, offset, length));
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  /// <summary>
  /// Like the other marker properties, it is hidden and never serialized, and reads and writes go
  /// straight to the client.
  /// </summary>
  [Category("OneDrive")]
  [Description("A marker indicating what page of resources to return next.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String ResourceMarker {
    get {
      try {
        return obj.ChildrenUrl();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetChildrenUrl(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// A new OneDriveResourceList over obj.Resources() is built on each read, with Content
  /// serialization like QueryParams.
  /// </summary>
  [Category("OneDrive")]
  [Description("A collection of resources.")]
  [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public OneDriveResourceList Resources {
    get {
      try {
        return new OneDriveResourceList(obj.Resources(), false);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("The resumable upload URL.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String ResumeURL {
    get {
      try {
        return obj.ResumeUrl();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetResumeUrl(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("A marker indicating what page of search results to return next.")]
  [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public String SearchMarker {
    get {
      try {
        return obj.SearchUrl();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetSearchUrl(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Each read wraps the client's CertificateHandle in a new Certificate, or returns null. The
  /// setter passes the unwrapped handle, or null, and ShouldSerializeSSLAcceptServerCert writes it
  /// only when one is set.
  /// </summary>
  [Category("OneDrive")]
  [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
  public Certificate SSLAcceptServerCert {
    get {
      try {
        CertificateHandle sslacceptservercert = obj.GetSslAcceptServerCert();
    return sslacceptservercert != null ? new Certificate(sslacceptservercert) : null;
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLAcceptServerCert() {
    return SSLAcceptServerCert != null;
  }

  /// <summary>
  /// The getter calls GetSslCert on the client directly, while the setter goes through the
  /// ISslCertificateSettings interface. Both wrap and unwrap a CertificateHandle the same way as
  /// SSLAcceptServerCert.
  /// </summary>
  [Category("OneDrive")]
  [Description("The certificate to be used during SSL negotiation.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
  public Certificate SSLCert {
    get {
      try {
        CertificateHandle sslcert = obj.GetSslCert();
    return sslcert != null ? new Certificate(sslcert) : null;
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        ((ISslCertificateSettings)obj).SetSslCert(value != null ? value.Unwrap() : null);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLCert() {
    return SSLCert != null;
  }

  /// <summary>
  /// Cast to and from int like EncryptionAlgorithm. The constructor's SetSSLProvider(0) gives the
  /// starting value.
  /// </summary>
  [Category("OneDrive")]
  [Description("This specifies the SSL/TLS implementation to use.")]
  [DefaultValue(OnedriveSSLProviders.sslpAutomatic)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  public OnedriveSSLProviders SSLProvider {
    get {
      try {
        return (OnedriveSSLProviders)obj.GetSslProvider();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetSSLProvider((int)value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// Describes the last connection, not configuration, so it is read-only and
  /// ShouldSerializeSSLServerCert always returns false.
  /// </summary>
  [Category("OneDrive")]
  [Description("The server certificate for the last established connection.")]
    [Browsable(true)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
  public Certificate SSLServerCert {
    get {
      try {
        CertificateHandle sslservercert = obj.GetSslServerCert();
    return sslservercert != null ? new Certificate(sslservercert) : null;
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }
  [EditorBrowsable(EditorBrowsableState.Never)]
  private bool ShouldSerializeSSLServerCert() {
    return false;
  }

  /// <summary>
  /// A long, so offsets beyond int.MaxValue can be expressed; the default is 0.
  /// </summary>
  [Category("OneDrive")]
  [Description("The byte offset from which to start the upload or download.")]
  [DefaultValue(0L)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public long StartByte {
    get {
      try {
        return obj.GetStartByte();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetStartByte(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  /// <summary>
  /// The getter reads through the client's ITimeoutSettings interface and the setter calls
  /// SetTimeout. Because the constructor sets 60, matching DefaultValue(60), the designer leaves an
  /// unchanged timeout out of generated code.
  /// </summary>
  [Category("OneDrive")]
  [Description("A timeout for the component.")]
  [DefaultValue(60)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
  public int Timeout {
    get {
      try {
        return ((ITimeoutSettings)obj).J();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetTimeout(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }

  [Category("OneDrive")]
  [Description("Whether to use resumable uploads.")]
  [DefaultValue(false)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public bool UseResumableUpload {
    get {
      try {
        return obj.GetDeferRequest();
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
    set {
      try {
        obj.SetDeferRequest(value);
      }
      catch(MailProtocolException ex) {
        throw new CloudStorageOnedriveException(ex);
      }
    }
  }
  #endregion

  #region Methods
  
  /**
  * Aborts the current resumable upload.
  */
  public void AbortUpload() {
    // Shape shared by every operation method: RTKCheck runs before the try, so a licensing
    // exception reaches the caller as thrown, while client failures are rewrapped as
    // CloudStorageOnedriveException.
    RTKCheck();
    try {
      obj.ResumeUpload();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Add an additional name/value query parameter into the request.
  */
  public void AddQueryParam(string name, string value) {
    RTKCheck();
    try {
      obj.AddCustomHeader(name, value);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Performs authorization.
  */
  public void Authorize() {
    RTKCheck();
    try {
      obj.RefreshAccessToken();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Calculate OAuth2 Authorization.
  */
  public void CalcAuthorization() {
    RTKCheck();
    try {
      obj.RefreshAccessToken();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Get the value of the specified configuration setting.
  */
  public string Config(string configurationString) {
    // NodeID, BuildInfo, MajorVersion and LicenseInfo are answered here, before RTKCheck and
    // without asking the client, so they still return when the license check would throw. These
    // comparisons are exact and case-sensitive.
    if (configurationString == string.Intern("NodeID"))
      return NodeIdentity.B();
    else if (configurationString == string.Intern("BuildInfo"))
      return "22.0.8669";
    else if (configurationString == string.Intern("MajorVersion"))
      return "22";
    else if (configurationString == string.Intern("LicenseInfo"))
            return LicenseKeyHelper.x(58, typeof(Onedrive), rtk, "");

    // A UseFIPSCompliantAPI assignment is matched ignoring case and leading spaces and needs an
    // '=' after the first character. For example, ' usefipscompliantapi=true' calls
    // LicenseKeyHelper.r with rtk, while a bare 'UseFIPSCompliantAPI' does not. The string is
    // still passed to the client below either way.
    if (configurationString != null && configurationString.TrimStart().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
      LicenseKeyHelper.r(rtk);
    }
    
    // Every other string, including null, goes through RTKCheck and then to the client, whose
    // return value is handed back unchanged.
    RTKCheck();
    try {
      return obj.ApplyConfig(configurationString);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Copies an existing resource.
  */
  public void CopyResource(string parentId, string newName) {
    RTKCheck();
    try {
      obj.SetCookie(parentId, newName);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Creates a folder.
  */
  public string CreateFolder(string folderName) {
    RTKCheck();
    try {
      // Returns the client's string result as is; client failures are rewrapped like in the other
      // operation methods.
      return obj.CreateFolder(folderName);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Generates a sharing link to the selected resource.
  */
  public string CreateLink(bool readOnly) {
    RTKCheck();
    try {
      // The readOnly flag is passed straight to the client, and the string it returns is handed
      // back to the caller.
      return obj.CreateSharingLink(readOnly);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Deletes the currently selected resource.
  */
  public void DeleteResource() {
    RTKCheck();
    try {
      obj.DeleteItem();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Downloads the currently selected resource.
  */
  public void DownloadFile() {
    RTKCheck();
    try {
      obj.Download();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Initializes the ChangeMarker property.
  */
  public void GetCurrentChangeMarker() {
    RTKCheck();
    try {
      obj.ResetDeltaToken();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Gets additional information about a drive.
  */
  public void GetDriveInfo() {
    RTKCheck();
    try {
      obj.GetDrive();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Gets additional information about a resource.
  */
  public void GetResourceInfo() {
    RTKCheck();
    try {
      obj.ListItems();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Interrupts the current action.
  */
  public void Interrupt() {
    // Runs RTKCheck like every other operation, so it can throw the same licensing exception
    // before the client is asked to cancel.
    RTKCheck();
    try {
      obj.Cancel();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Lists resources that have changed since the last marker.
  */
  public void ListChanges() {
    RTKCheck();
    try {
      obj.ReadDelta();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Lists all drives in a drive collection.
  */
  public void ListDrives() {
    RTKCheck();
    try {
      obj.ListDrives();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Lists all resources in a directory.
  */
  public void ListResources() {
    RTKCheck();
    try {
      obj.ListChildren();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Moves an existing resource.
  */
  public void MoveResource(string parentId) {
    RTKCheck();
    try {
      obj.MoveItem(parentId);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Resumes polling for the status of the copy operation.
  */
  public void PollCopyStatus() {
    RTKCheck();
    try {
      obj.CheckCopyStatus();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Resumes polling for the status of the upload operation.
  */
  public void PollUploadStatus() {
    RTKCheck();
    try {
      obj.ContinueUpload();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * This method resets the internal state of the control.
  */
  public void Reset() {
    RTKCheck();
    try {
      obj.Reset();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Searches for resources.
  */
  public void Search(string query) {
    RTKCheck();
    try {
      obj.Search(query);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Sends a custom HTTP request.
  */
  public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
    RTKCheck();
    try {
      // All three arguments go to the client unchanged; this component adds no checks on the HTTP
      // method, path or body.
      obj.SendRequest(httpMethod, requestPath, requestBody);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  /**
  * Sets a stream to which downloaded data is written.
  */
  public void SetDownloadStream(System.IO.Stream downloadStream) {
    RTKCheck();
    try {
      // The Stream is cast to IStreamAdapter, so a stream that does not implement that interface
      // throws InvalidCastException. That exception is not a MailProtocolException and escapes
      // unwrapped; null passes through as null.
      obj.SetDownloadStream((IStreamAdapter)(downloadStream));
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  /**
  * Sets a stream from which upload data is read.
  */
  public void SetUploadStream(System.IO.Stream uploadStream) {
    RTKCheck();
    try {
      // The same cast rule as SetDownloadStream applies to the upload stream.
      obj.SetUploadStream2((IStreamAdapter)(uploadStream));
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Updates an existing resource.
  */
  public void UpdateResource() {
    RTKCheck();
    try {
      obj.UpdateItem();
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }

  
  /**
  * Uploads a file.
  */
  public string UploadFile(string fileName) {
    RTKCheck();
    try {
      // Returns the client's string result for the named file unchanged.
      return obj.UploadFile(fileName);
    }
    catch(MailProtocolException ex) {
      throw new CloudStorageOnedriveException(ex);
    }
  }
  #endregion
    
  /// <summary>
  /// Static token shared by all instances for LicenseManager.LockContext and UnlockContext in the
  /// constructor. Unlocking must use this same object.
  /// </summary>
  private static readonly object licenseManagerLock = new Object();
  /// <summary>
  /// Static value that GetHttpContext returns when it is not null; while it is null, GetHttpContext
  /// falls back to GetHttpContextBase.
  /// </summary>
  private static object httpCtx = null;
  }
}
