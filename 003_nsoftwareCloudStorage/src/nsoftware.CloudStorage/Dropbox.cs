/*
 * Presents a cloud file-storage client as a .NET Component that hands nearly all work to one
 * BlobStorage.FileSystemCore held in obj. Most properties and methods pass straight through to
 * obj, most methods run RTKCheck first, and a MailProtocolException from obj in those accessors
 * and methods is rethrown as CloudStorageDropboxException. obj receives this instance when it is
 * built, and the public Fire* methods are where events are raised. Each Fire* method builds an
 * event-args object and runs the subscribed handlers either directly or through the InvokeThrough
 * SynchronizationContext. It turns a handler exception into an Error event plus obj.SetError. The
 * syncObj lock is shared between obj and InvokeEvent, and license state lives in rtk, rtk_pass and
 * lob.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using nsoftware.CloudStorage;
using BlobStorage;
using nsoftware.@async.CloudStorage;
namespace nsoftware.CloudStorage {
  /// <summary>
  /// LicenseManager.Validate consults the LicenseProvider attribute for typeof(Dropbox) in the
  /// constructor. DefaultEvent makes OnTransfer the event a designer opens by default. The class
  /// implements three BlobStorage event interfaces, and its public Fire* methods, hidden from
  /// IntelliSense, are the entry points for raising events on subscribers.
  /// </summary>
  [System.ComponentModel.LicenseProviderAttribute(typeof(DropboxExtraValues))]
  [DefaultEvent("OnTransfer")]
  public class Dropbox : System.ComponentModel.Component, BlobStorage.ISharedLinkListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
    /// <summary>
    /// Core engine that does the actual work. It is created once in the constructor with this
    /// instance and syncObj, and MyDispose disposes it but does not clear the reference. If its
    /// construction throws MailProtocolException, the field stays null.
    /// </summary>
    private BlobStorage.FileSystemCore obj;
    /// <summary>
    /// Lock object, created before obj so the same instance can be handed to it. InvokeEvent locks
    /// and waits on it while a marshalled handler runs.
    /// </summary>
    private object syncObj;

    /// <summary>
    /// Runtime license key. It is set by the rtk constructor or the RuntimeLicense setter, filled
    /// lazily by the RuntimeLicense getter, and passed to LicenseKeyHelper from RTKCheck and
    /// Config. Null means no key has been supplied or fetched yet.
    /// </summary>
    private string rtk;

    /// <summary>
    /// Backing delegates for the public events. Each is null while nothing is subscribed, which
    /// lets each Fire* method skip building event args entirely. They are changed only by the
    /// compare-exchange loops in the event accessors.
    /// </summary>
    private OnEndTransferHandler onEndTransfer;
    private OnErrorHandler onError;
    private OnFragmentCompleteHandler onFragmentComplete;
    private OnHeaderHandler onHeader;
    private OnLogHandler onLog;
    private OnProgressHandler onProgress;
    private OnResourceListHandler onResourceList;
    private OnSharedLinkListHandler onSharedLinkList;
    private OnSSLServerAuthenticationHandler onSSLServerAuthentication;
    private OnSSLStatusHandler onSSLStatus;
    private OnStartTransferHandler onStartTransfer;
    private OnTransferHandler onTransfer;

    private static object httpCtx = null;

    /// <summary>
    /// Returns httpCtx when it has been set and otherwise falls back to GetHttpContextBase. Any
    /// exception during the lookup is swallowed and reported as null, which sends the constructor
    /// to its last license branch.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return (httpCtx != null)? httpCtx : GetHttpContextBase();
      }
      catch {
        return null;
      }
    }

    private static object GetHttpContextBase() {
      return null;
    }

    /// <summary>
    /// The three shorter constructors all chain to the (container, rtk) constructor, passing null
    /// for whichever argument they omit.
    /// </summary>
    public Dropbox() : this(null, null) {
    }
    public Dropbox(string rtk) : this(null, rtk) {
    }
    public Dropbox(System.ComponentModel.IContainer container) : this(container, null) {
    }

    /// <summary>
    /// Set only after LicenseKeyHelper.H returns without throwing, so RTKCheck does its work at
    /// most once per instance. A failed check leaves this false and the next call tries again.
    /// </summary>
    private bool rtk_pass = false;

    /// <summary>
    /// Registers with the container, builds the core, applies defaults, then takes one of three
    /// license paths. An explicit rtk is checked at once through RTKCheck. With an HTTP context at
    /// runtime, validation runs under a temporarily swapped license context and any failure is
    /// ignored. Otherwise LicenseManager.Validate runs normally and its License is kept in lob. A
    /// MailProtocolException while setting defaults is swallowed, leaving the remaining defaults
    /// unapplied while construction continues to the license step.
    /// </summary>
    public Dropbox(System.ComponentModel.IContainer container, string rtk)
    {
      // Added to the container before anything else, so the container holds this component even if
      // the license check below throws.
      if (container != null) container.Add(this);
      try {
        this.syncObj = new object();
        this.obj = new BlobStorage.FileSystemCore(this, syncObj);
        obj.SetText("CloudStorage");
        obj.SetTag("8669");

        // These initial values must agree with the DefaultValue attributes on the matching
        // properties, for example Timeout 60 and Overwrite false. Designer serialization and the
        // property grid's reset compare against those attributes, so a new instance then reads as
        // unchanged.
        obj.SetAuthorization("");
        obj.SetEncryptionAlgorithm(0);
        obj.SetLocalFile("");
        obj.SetOverwrite(false);
        obj.SetSslProvider(0);
        obj.SetTimeout(60);
      } catch(BlobStorage.MailProtocolException) {}
      // An empty string still counts as a supplied key here, since only null falls through to the
      // LicenseManager branches.
      if (rtk != null) {
        this.rtk = rtk;
        RTKCheck();
      }
      else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        // Locking the LicenseManager type serializes this swap with any other code in the process
        // that locks the same type. LockContext with the static licenseManagerLock stops
        // CurrentContext from being replaced while Validate runs. The finally block unlocks with
        // the same object and restores the previous context even when Validate throws. Because the
        // catch is empty, a failed validation here neither throws nor sets lob.
        lock (typeof(System.ComponentModel.LicenseManager)) {
          System.ComponentModel.LicenseContext prevCtx = System.ComponentModel.LicenseManager.CurrentContext;
          try {
            // The RuntimeLicenseContext is installed only for the length of this one Validate
            // call.
            System.ComponentModel.LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext(); 
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.Validate(typeof(Dropbox), this);
          } catch(System.Exception) {
          } finally {
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = prevCtx;
          }
        }
      }
      else {
        // LicenseManager.Validate throws LicenseException when no valid license is granted, so
        // construction fails on this path. The License it returns is held in lob until MyDispose
        // releases it.
        lob = System.ComponentModel.LicenseManager.Validate(typeof(Dropbox), this);
      }
    }

    /// <summary>
    /// The getter ignores any stored value and always returns the same build string, and the setter
    /// discards its argument. The property therefore behaves as read-only while still offering the
    /// designer's custom editor.
    /// </summary>
    [DefaultValue("Cloud Storage 2022 - www.componentvendor.example")]
    [Editor("nsoftware.CloudStorage.AboutDropboxTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [ParenthesizePropertyName(true)]
    [Description("Information about the component. Click to visit the product web page.")]
    public string About {
      get { return "Cloud Storage 2022 [Build 8669]"; }
      set {  }
    }
 
    /// <summary>
    /// Passes the rtk field to LicenseKeyHelper.H only while rtk_pass is false. Exceptions from H
    /// are not caught here and reach the caller of whichever public method invoked RTKCheck, before
    /// that method touches obj.
    /// </summary>
    private void RTKCheck() {
      if (!rtk_pass) {
        LicenseKeyHelper.H(22, typeof(Dropbox), rtk);
        rtk_pass = true;
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DefaultValue("")]
    [Category("Dropbox")]
    public string RuntimeLicense {
      // Returns a non-empty rtk as is. Otherwise it asks LicenseKeyHelper.f for a key, stores the
      // answer in rtk and ignores any exception. A null result becomes an empty string, so callers
      // never see null.
      get {
        if (rtk != null && rtk.Length > 0) return rtk;
        try {
          // ctr starts at 0 and is passed by reference; its value after the call is not read.
          int ctr = 0;
          rtk =BlobStorage.LicenseKeyHelper.f(22, typeof(Dropbox),ref ctr);
        }
        catch (System.Exception) { }
        return (rtk != null) ? rtk : "";
      }
      // Null or empty values are ignored and keep the current key. "-" first passes the non-empty
      // test and is stored, then the next line resets rtk to null, so a later get fetches a key
      // afresh. Example: setting "ABC" stores "ABC", setting "" leaves "ABC", and setting "-"
      // clears it.
      set {
        if (value != null && value.Length > 0) {
          rtk = value;
        }
        if (value == "-") rtk = null;
      }
    }

    /// <summary>
    /// Disposes the License and clears lob so a repeated Dispose does not dispose it twice. obj is
    /// disposed on every call while its reference is kept.
    /// </summary>
    private void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null) obj.Dispose();
    }

    /// <summary>
    /// The finally makes base.Dispose run even if releasing the license or the core throws. That
    /// call removes the component from its container and raises Disposed.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      } finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Every event here uses the (sender, args) shape, and each raising path in this class passes
    /// this component as sender.
    /// </summary>
    public delegate void OnEndTransferHandler(object sender, DropboxEndTransferEventArgs e);
    [Description("This event fires when a document finishes transferring.")]

    public event OnEndTransferHandler OnEndTransfer {
      // Lock-free subscribe: read the field, build the combined delegate, and install it only if
      // the field still holds the delegate that was read. If another thread changed the field in
      // between, CompareExchange returns the newer delegate and the loop retries with it, so no
      // concurrent subscription is lost. Every event accessor below follows this pattern.
      add { 
        OnEndTransferHandler prev;
        OnEndTransferHandler curr = onEndTransfer;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onEndTransfer, (OnEndTransferHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      // Removal uses the same retry loop. Removing a handler that is not subscribed leaves the
      // delegate unchanged and ends after one pass. Removing the last handler puts null back in
      // the field.
      remove { 
        OnEndTransferHandler prev;
        OnEndTransferHandler curr = onEndTransfer;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onEndTransfer, (OnEndTransferHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// Builds args only when a handler is subscribed and stamps them with obj's charset at fire
    /// time. Handlers go through InvokeEvent when InvokeThrough is set and differs from the calling
    /// thread's SynchronizationContext; otherwise they run synchronously on the calling thread. A
    /// handler exception is wrapped with error code -1 and the event name in its text, raised as an
    /// Error event, and stored on obj through SetError rather than thrown back. The other Fire*
    /// methods, except FireError, use the same sequence.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (onEndTransfer != null) {
        DropboxEndTransferEventArgs e = new DropboxEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onEndTransfer, e);
          }
          else onEndTransfer(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnErrorHandler(object sender, DropboxErrorEventArgs e);
    [Description("Information about errors during data delivery.")]

    public event OnErrorHandler OnError {
      add { 
        OnErrorHandler prev;
        OnErrorHandler curr = onError;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onError, (OnErrorHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnErrorHandler prev;
        OnErrorHandler curr = onError;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onError, (OnErrorHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// Unlike the other Fire* methods, an exception from an Error handler is not passed to
    /// ReportEventError, which would call the same Error handlers again. It is only stored on obj
    /// through SetError.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (onError != null) {
        DropboxErrorEventArgs e = new DropboxErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onError, e);
          }
          else onError(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnFragmentCompleteHandler(object sender, DropboxFragmentCompleteEventArgs e);
    [Description("Fires after each fragment of a resumable upload is completed.")]

    public event OnFragmentCompleteHandler OnFragmentComplete {
      add { 
        OnFragmentCompleteHandler prev;
        OnFragmentCompleteHandler curr = onFragmentComplete;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onFragmentComplete, (OnFragmentCompleteHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnFragmentCompleteHandler prev;
        OnFragmentCompleteHandler curr = onFragmentComplete;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onFragmentComplete, (OnFragmentCompleteHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// interrupt is a one-element in/out array: its first element seeds e.Interrupt and afterwards
    /// receives the handler's answer. Example: obj passes {false} and a handler sets Interrupt to
    /// true, so interrupt[0] is true on return. With no subscribers the array is never read or
    /// written. With subscribers, a null or empty array throws before any handler runs.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (onFragmentComplete != null) {
        DropboxFragmentCompleteEventArgs e = new DropboxFragmentCompleteEventArgs();
        e.Charset = obj.GetCharset();
        e._FragmentNumber = fragmentNumber;
        e._FragmentCount = fragmentCount;
        e._Interrupt = interrupt[0];
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onFragmentComplete, e);
          }
          else onFragmentComplete(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }
        // This copy sits after the catch, so a value the handler set before failing still reaches
        // the caller.
        interrupt[0] = e._Interrupt;

      }
    }
    public delegate void OnHeaderHandler(object sender, DropboxHeaderEventArgs e);
    [Description("This event is fired every time a header line comes in.")]

    public event OnHeaderHandler OnHeader {
      add { 
        OnHeaderHandler prev;
        OnHeaderHandler curr = onHeader;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onHeader, (OnHeaderHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnHeaderHandler prev;
        OnHeaderHandler curr = onHeader;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onHeader, (OnHeaderHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// Receives one header field and its value per call and places both strings into the args
    /// unchanged.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (onHeader != null) {
        DropboxHeaderEventArgs e = new DropboxHeaderEventArgs();
        e.Charset = obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onHeader, e);
          }
          else onHeader(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnLogHandler(object sender, DropboxLogEventArgs e);
    [Description("This event fires once for each log message.")]

    public event OnLogHandler OnLog {
      add { 
        OnLogHandler prev;
        OnLogHandler curr = onLog;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onLog, (OnLogHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnLogHandler prev;
        OnLogHandler curr = onLog;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onLog, (OnLogHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// No filtering by logLevel or logType happens here, so handlers see every message this method
    /// is called with.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (onLog != null) {
        DropboxLogEventArgs e = new DropboxLogEventArgs();
        e.Charset = obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onLog, e);
          }
          else onLog(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnProgressHandler(object sender, DropboxProgressEventArgs e);
    [Description("Fires during an upload or download to indicate transfer progress.")]

    public event OnProgressHandler OnProgress {
      add { 
        OnProgressHandler prev;
        OnProgressHandler curr = onProgress;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onProgress, (OnProgressHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnProgressHandler prev;
        OnProgressHandler curr = onProgress;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onProgress, (OnProgressHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// bytesTransferred, totalBytes and percentDone are passed through as given; this method does
    /// not derive the percentage from the byte counts.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (onProgress != null) {
        DropboxProgressEventArgs e = new DropboxProgressEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onProgress, e);
          }
          else onProgress(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnResourceListHandler(object sender, DropboxResourceListEventArgs e);
    [Description("Fires once for each resource returned when listing resources, changes, or revisions.")]

    public event OnResourceListHandler OnResourceList {
      add { 
        OnResourceListHandler prev;
        OnResourceListHandler curr = onResourceList;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onResourceList, (OnResourceListHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnResourceListHandler prev;
        OnResourceListHandler curr = onResourceList;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onResourceList, (OnResourceListHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// Each call carries one resource. All ten values, including the integer resourceType and
    /// accessType, are copied into the args without checks.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResourceList(string id, string name, string path, int resourceType, string modifiedTime, long size, int accessType, string revision, string hash, bool deleted) {
      if (onResourceList != null) {
        DropboxResourceListEventArgs e = new DropboxResourceListEventArgs();
        e.Charset = obj.GetCharset();
        e._Id = id;
        e._Name = name;
        e._Path = path;
        e._ResourceType = resourceType;
        e._ModifiedTime = modifiedTime;
        e._Size = size;
        e._AccessType = accessType;
        e._Revision = revision;
        e._Hash = hash;
        e._Deleted = deleted;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onResourceList, e);
          }
          else onResourceList(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnSharedLinkListHandler(object sender, DropboxSharedLinkListEventArgs e);
    [Description("Fires once for each shared link returned when listing shared links.")]

    public event OnSharedLinkListHandler OnSharedLinkList {
      add { 
        OnSharedLinkListHandler prev;
        OnSharedLinkListHandler curr = onSharedLinkList;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onSharedLinkList, (OnSharedLinkListHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnSharedLinkListHandler prev;
        OnSharedLinkListHandler curr = onSharedLinkList;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onSharedLinkList, (OnSharedLinkListHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// Copies the seven link values into the args as given, with the integer resourceType and
    /// visibility left unchecked.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSharedLinkList(string id, string URL, string name, string path, int resourceType, int visibility, string expires) {
      if (onSharedLinkList != null) {
        DropboxSharedLinkListEventArgs e = new DropboxSharedLinkListEventArgs();
        e.Charset = obj.GetCharset();
        e._URL = URL;
        e._Name = name;
        e._Id = id;
        e._Path = path;
        e._ResourceType = resourceType;
        e._Visibility = visibility;
        e._Expires = expires;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onSharedLinkList, e);
          }
          else onSharedLinkList(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SharedLinkList event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnSSLServerAuthenticationHandler(object sender, DropboxSSLServerAuthenticationEventArgs e);
    [Description("Fired after the server presents its certificate to the client.")]

    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
      add { 
        OnSSLServerAuthenticationHandler prev;
        OnSSLServerAuthenticationHandler curr = onSSLServerAuthentication;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onSSLServerAuthentication, (OnSSLServerAuthenticationHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnSSLServerAuthenticationHandler prev;
        OnSSLServerAuthenticationHandler curr = onSSLServerAuthentication;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onSSLServerAuthentication, (OnSSLServerAuthenticationHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// accept works like interrupt in FireFragmentComplete. accept[0] seeds e.Accept and receives
    /// the handler's decision afterwards, so the decision reaches the caller. With no subscribers,
    /// accept[0] keeps the value it came in with.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (onSSLServerAuthentication != null) {
        DropboxSSLServerAuthenticationEventArgs e = new DropboxSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onSSLServerAuthentication, e);
          }
          else onSSLServerAuthentication(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }
        // Written back after the catch, so a handler that fails after changing Accept still has
        // its choice returned.
        accept[0] = e._Accept;

      }
    }
    public delegate void OnSSLStatusHandler(object sender, DropboxSSLStatusEventArgs e);
    [Description("Shows the progress of the secure connection.")]

    public event OnSSLStatusHandler OnSSLStatus {
      add { 
        OnSSLStatusHandler prev;
        OnSSLStatusHandler curr = onSSLStatus;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onSSLStatus, (OnSSLStatusHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnSSLStatusHandler prev;
        OnSSLStatusHandler curr = onSSLStatus;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onSSLStatus, (OnSSLStatusHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// Carries one status message per call into the args, with the same marshalling and error
    /// handling as the other Fire* methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (onSSLStatus != null) {
        DropboxSSLStatusEventArgs e = new DropboxSSLStatusEventArgs();
        e.Charset = obj.GetCharset();
        e._Message = message;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onSSLStatus, e);
          }
          else onSSLStatus(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnStartTransferHandler(object sender, DropboxStartTransferEventArgs e);
    [Description("This event fires when a document starts transferring (after the headers).")]

    public event OnStartTransferHandler OnStartTransfer {
      add { 
        OnStartTransferHandler prev;
        OnStartTransferHandler curr = onStartTransfer;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onStartTransfer, (OnStartTransferHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnStartTransferHandler prev;
        OnStartTransferHandler curr = onStartTransfer;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onStartTransfer, (OnStartTransferHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// Only the direction value is passed, unchecked, into the args.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (onStartTransfer != null) {
        DropboxStartTransferEventArgs e = new DropboxStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onStartTransfer, e);
          }
          else onStartTransfer(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    public delegate void OnTransferHandler(object sender, DropboxTransferEventArgs e);
    [Description("This event is fired while a document transfers (delivers document).")]

    public event OnTransferHandler OnTransfer {
      add { 
        OnTransferHandler prev;
        OnTransferHandler curr = onTransfer;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onTransfer, (OnTransferHandler)Delegate.Combine(prev, value), prev);
        } while (curr != prev);
      }
      remove { 
        OnTransferHandler prev;
        OnTransferHandler curr = onTransfer;
        do {
          prev = curr;
          curr = System.Threading.Interlocked.CompareExchange(ref onTransfer, (OnTransferHandler)Delegate.Remove(prev, value), prev);
        } while (curr != prev);
      }
    }
    /// <summary>
    /// direction, bytesTransferred, percentDone and the text bytes go into the args as given, with
    /// no check that text is non-null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (onTransfer != null) {
        DropboxTransferEventArgs e = new DropboxTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
            this.InvokeEvent(onTransfer, e);
          }
          else onTransfer(this, e);
        } catch (System.Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(ce);
          ((BlobStorage.ProviderBase)this.obj).SetError(ce);
        }

      }
    }
    /// <summary>
    /// Raises the Error event directly on the current thread, with no InvokeThrough marshalling and
    /// no Charset set. It is called from inside the Fire* catch blocks. An exception thrown by an
    /// Error handler here therefore escapes that catch, skips the following SetError call, and
    /// propagates to whoever called the Fire* method.
    /// </summary>
    private void ReportEventError(BlobStorage.MailProtocolException ce)
    {
      if (onError != null) {
        DropboxErrorEventArgs e = new DropboxErrorEventArgs();
        e._ErrorCode = ce.GetErrorCode();
        e._Description = ce.GetErrorText();
        onError(this, e);
      }
    }



    /// <summary>
    /// Null by default, in which case every handler runs on the thread that calls the Fire* method.
    /// </summary>
    private System.Threading.SynchronizationContext invoker ;
    /// <summary>
    /// Any SynchronizationContext is accepted. Events are marshalled only when it is not already
    /// the current thread's context.
    /// </summary>
    [DefaultValue(null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public System.Threading.SynchronizationContext InvokeThrough {
      get { return invoker; } set {  invoker = value; }
    }

    /// <summary>
    /// Posts the handler call to invoker and blocks the calling thread until the posted callback
    /// has run. It polls PlatformUtil.WaitOnMonitor on syncObj with an argument of 10 each round.
    /// DynamicInvoke reports handler failures as TargetInvocationException, so the inner exception
    /// is unwrapped here. It is rethrown on the original thread, where the Fire* method's catch
    /// turns it into an Error event.
    /// </summary>
    private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
      lock (syncObj) {
        bool finished = false;
        System.Exception error = null;
        this.invoker.Post(
          delegate(object _) {
            try {
              onEventDelegate.DynamicInvoke(new object[]{this, onEventArgs});
            }
            catch (System.Exception ex) { error = ex.InnerException ?? ex; }
            finally {
              finished = true;
            }
          }, null);
        while (!finished) {
          BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
        }
        if (error != null) throw error;
      }
    }
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      // Reads and writes obj's sync root. Setting it does not replace the syncObj field that
      // InvokeEvent locks.
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }

    /// <summary>
    /// Wraps obj's account data in a new DropboxAccount on each read and returns null when obj has
    /// none. Like every property below, a MailProtocolException from obj is rethrown as
    /// CloudStorageDropboxException.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [Description("Details about the current user's account and space usage.")]
    [ReadOnly(true)]
    public DropboxAccount Account {
      get {try{BlobStorage.DropboxAccountInfo ret=(BlobStorage.DropboxAccountInfo)obj.GetAccount();return ret!=null?new DropboxAccount(ret):null;}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }
    /// <summary>
    /// Returning false keeps the designer from writing this read-only value into generated code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeAccount() { return false; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue("")]
    [Category("Dropbox")]
    [Description("OAuth 2.0 Authorization Token.")]
    public string Authorization {
      get { try { return obj.GetAuthorization(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetAuthorization(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("A marker indicating what page of changes to return next.")]
    public string ChangeMarker {
      get { try { return obj.GetListMarker(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.Get(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue(DropboxDownloadTypes.ddtFileContent)]
    [Description("The download type to use for file resources.")]
    public DropboxDownloadTypes DownloadType {
      // Enum values cross to obj as plain integers in both directions. C# casts accept any
      // integer, so a value outside DropboxDownloadTypes reaches obj unchecked.
      // EncryptionAlgorithm, SearchKind and SSLProvider convert the same way.
      get {try{return (DropboxDownloadTypes)obj.GetDownloadType();}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
      set {try{obj.SetDownloadType((int)value);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(DropboxEncryptionAlgorithms.eaAES)]
    [Category("Dropbox")]
    [Description("The encryption algorithm.")]
    public DropboxEncryptionAlgorithms EncryptionAlgorithm {
      get { try { return (DropboxEncryptionAlgorithms)obj.GetEncryptionAlgorithm(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetEncryptionAlgorithm((int)value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("The encryption password.")]
    public string EncryptionPassword {
      get { try { return obj.GetEncryptionPassword(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetEncryptionPassword(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("A set of properties related to firewall access.")]
    public Firewall Firewall {
      // Each read builds a new Firewall wrapper around obj's settings. Assigning null passes null
      // to obj instead of throwing.
      get {try{BlobStorage.FirewallSettings2 ret=(BlobStorage.FirewallSettings2)obj.GetFirewall();return ret!=null?new Firewall(ret):null;}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
      set {try{obj.SetFirewall(value != null ? value.Unwrap() : null);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }
    /// <summary>
    /// Serializes whenever the getter yields a non-null wrapper. Because it calls the getter, a
    /// failure in obj surfaces here as CloudStorageDropboxException during designer serialization.
    /// The same holds for ShouldSerializeProxy and the two certificate checks.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return this.Firewall != null; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue(true)]
    [Description("The current status of the component.")]
    [ReadOnly(true)]
    public bool Idle {
      // No setter; the value is read from obj on every access.
      get { try { return obj.IsIdle(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("The location of the local file.")]
    public string LocalFile {
      // The getter reads obj.GetLocalFileSource while the setter writes through SetLocalFile. The
      // constructor's SetLocalFile("") provides the empty default.
      get { try { return obj.GetLocalFileSource(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetLocalFile(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    public string LocalHost {
      get { try { return obj.GetLocalHost(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetLocalHost(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("A marker indicating what page of changes to return in the future.")]
    public string NextChangeMarker {
      get { try { return obj.GetNextChangeMarker(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.DeleteEntry(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    /// <summary>
    /// There is no setter, and ShouldSerializeOAuth returning false keeps it out of designer
    /// output.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [Description("This property holds the OAuth Settings.")]
    [ReadOnly(true)]
    public OAuthSettings OAuth {
      get {try{BlobStorage.ClientConfig ret=(BlobStorage.ClientConfig)obj.GetOAuth();return ret!=null?new OAuthSettings(ret):null;}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeOAuth() { return false; }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("This property includes other headers as determined by the user (optional).")]
    public string OtherHeaders {
      get { try { return obj.GetOtherHeaders(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetOtherHeaders(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Dropbox")]
    [DefaultValue(false)]
    [Description("Whether to overwrite the local or remote file.")]
    public bool Overwrite {
      get { try { return obj.GetOverwrite(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetOverwrite(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    /// <summary>
    /// Builds a new HeaderList over obj's response headers on every read, passing true as its
    /// second argument. QueryParams, Resources and SharedLinks build their lists the same way but
    /// pass false.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Category("Dropbox")]
    [Description("This property includes a collection of headers returned from the last request.")]
    public HeaderList ParsedHeaders {
      get {try{return new HeaderList(obj.GetResponseHeaders(), true);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("This property includes a set of properties related to proxy access.")]
    public Proxy Proxy {
      get {try{BlobStorage.ProxySettings ret=(BlobStorage.ProxySettings)obj.GetProxy();return ret!=null?new Proxy(ret):null;}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
      set {try{obj.SetProxySettings(value != null ? value.Unwrap() : null);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return this.Proxy != null; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("Additional query parameters to be included in the request.")]
    public QueryParamList QueryParams {
      get {try{return new QueryParamList(obj.GetQueryParams(), false);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public byte[] ResourceDataB {
      get { try { return obj.iR(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      // The setter clones a non-null array before handing it to obj, so later changes to the
      // caller's array do not alter the stored data. Null is passed through as null.
      set { try { obj.Ck(value!=null ? (byte[])value.Clone() : null); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    public string ResourceData {
      // Reads and writes the same storage as ResourceDataB, passing obj.GetCharset() to the
      // TextEncoding helpers each time. Unlike the byte setter, there is no Clone call here.
      get { try { return BlobStorage.TextEncoding.T(obj.iR(), obj.GetCharset()); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.Ck(BlobStorage.TextEncoding.a(value, obj.GetCharset())); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }
    /// <summary>
    /// Passes value, offset and length to ByteSlicer.T and stores the result in obj. Unlike the
    /// other public methods, it does not call RTKCheck.
    /// </summary>
    public void SetResourceData(byte[] value, int offset, int length) {
      try { obj.Ck(BlobStorage.ByteSlicer.T(value, offset, length)); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("A marker indicating what page of resources to return next.")]
    public string ResourceMarker {
      get { try { return obj.GetRecursiveMarker(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetRecursiveMarker(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("A collection of resources.")]
    public DropboxResourceList Resources {
      get {try{return new DropboxResourceList(obj.GetResources(), false);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }

    /// <summary>
    /// Both search filters are plain strings handed to obj without parsing or validation in this
    /// wrapper.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("Resource categories to restrict the search to.")]
    public string SearchCategories {
      get { try { return obj.GetFileCategories(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetFileCategories(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("File extensions to restrict the search to.")]
    public string SearchFileExtensions {
      get { try { return obj.GetFileExtensions(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetFileExtensions(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue(DropboxSearchKinds.dskActive)]
    [Description("The kind of resources to search for.")]
    public DropboxSearchKinds SearchKind {
      get {try{return (DropboxSearchKinds)obj.GetSearchMode();}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
      set {try{obj.SetSearchMode((int)value);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("A marker indicating what page of search results to return next.")]
    public string SearchMarker {
      get { try { return obj.GetSearchMarker(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetSearchMarker(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue(false)]
    [Description("Whether to match against resource names only when searching.")]
    public bool SearchNamesOnly {
      get { try { return obj.GetSearchFilenameOnly(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetSearchFilenameOnly(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("A marker indicating what page of shared links to return next.")]
    public string SharedLinkMarker {
      get { try { return obj.GetSharedLinksMarker(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetSharedLinksMarker(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("A collection of shared links created by the current user.")]
    public DropboxSharedLinkList SharedLinks {
      get {try{return new DropboxSharedLinkList(obj.GetSharedLinks(), false);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLAcceptServerCert {
      // Returns a new Certificate wrapper on each read, or null if obj has none. Assigning null
      // passes a null handle to obj.
      get {try{BlobStorage.CertificateHandle ret=(BlobStorage.CertificateHandle)obj.GetSslAcceptServerCert();return ret!=null?new Certificate(ret):null;}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
      set {try{obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }
    /// <summary>
    /// Calls the getter, so designer serialization of this property can raise
    /// CloudStorageDropboxException.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("The certificate to be used during SSL negotiation.")]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public Certificate SSLCert {
      get {try{BlobStorage.CertificateHandle ret=(BlobStorage.CertificateHandle)obj.GetSslCert();return ret!=null?new Certificate(ret):null;}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
      // The setter goes through the ISslCertificateSettings interface, while the getter calls obj
      // directly.
      set {try{((BlobStorage.ISslCertificateSettings)obj).SetSslCert(value != null ? value.Unwrap() : null);}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() { return SSLCert != null; }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(DropboxSSLProviders.sslpAutomatic)]
    [Category("Dropbox")]
    [Description("This specifies the SSL/TLS implementation to use.")]
    public DropboxSSLProviders SSLProvider {
      get { try { return (DropboxSSLProviders)obj.GetSslProvider(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      // Starts at 0 from the constructor's SetSslProvider(0).
      set { try { obj.SetSslProvider((int)value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    /// <summary>
    /// Read-only and never serialized; the value comes from obj at read time.
    /// </summary>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("Dropbox")]
    [Description("The server certificate for the last established connection.")]
    [ReadOnly(true)]
    public Certificate SSLServerCert {
      get {try{BlobStorage.CertificateHandle ret=(BlobStorage.CertificateHandle)obj.GetSslServerCert();return ret!=null?new Certificate(ret):null;}catch(BlobStorage.MailProtocolException ex){throw new CloudStorageDropboxException(ex);}}
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() { return false; }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue(0L)]
    [Description("The byte offset from which to start the upload or download.")]
    public long StartByte {
      // A long offset passed to obj unchanged. No range check happens here, so a negative value
      // reaches obj as given.
      get { try { return obj.GetStartByte(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetStartByte(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [DefaultValue(60)]
    [Category("Dropbox")]
    [Description("A timeout for the component.")]
    public int Timeout {
      // The getter reads through the ITimeoutSettings interface and the setter calls obj directly.
      // Both work on the 60 set in the constructor.
      get { try { return ((BlobStorage.ITimeoutSettings)obj).J(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetTimeout(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue("")]
    [Description("The Id of the resumable upload session.")]
    public string UploadSessionId {
      get { try { return obj.GetUploadSessionId(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetUploadSessionId(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("Dropbox")]
    [DefaultValue(false)]
    [Description("Whether to use resumable uploads.")]
    public bool UseResumableUpload {
      // Maps to obj's DeferRequest flag rather than a member with a matching name.
      get { try { return obj.GetDeferRequest(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
      set { try { obj.SetDeferRequest(value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); } }
    }

    /// <summary>
    /// Apart from Config's fixed keys, each public method from here on calls RTKCheck before
    /// touching obj. Like the properties, each rethrows MailProtocolException as
    /// CloudStorageDropboxException, and other exception types pass through unchanged.
    /// </summary>
    public void AddQueryParam(string name, string value) {
      RTKCheck();
      try { obj.MoveEntry(name, value); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void Authorize() {
      RTKCheck();
      try { obj.Authorize(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// Makes exactly the same obj.Authorize call as Authorize, so the two methods behave
    /// identically as written.
    /// </summary>
    public void CalcAuthorization() {
      RTKCheck();
      try { obj.Authorize(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// Static, so every instance shares it. UnlockContext must receive the same object that
    /// LockContext was given, which the constructor's finally block relies on.
    /// </summary>
    private static readonly object licenseManagerLock = new object();
    /// <summary>
    /// Four keys are answered here without RTKCheck or any call to obj: NodeID, BuildInfo,
    /// MajorVersion and LicenseInfo, matched exactly and case-sensitively. A UseFIPSCompliantAPI
    /// setting is matched after leading whitespace and ignoring case, and needs an '=' past
    /// position 0. It first calls LicenseKeyHelper.r with rtk, then continues like any other string
    /// to RTKCheck and obj.ApplyConfig. Null also goes to ApplyConfig. Example: "
    /// usefipscompliantapi=true" takes the FIPS step, while "nodeid" is sent to obj.
    /// </summary>
    public string Config(string configurationString) {
      if (configurationString == "NodeID") return BlobStorage.NodeIdentity.B();
      if (configurationString == "BuildInfo") return "22.0.8669";
      if (configurationString == "MajorVersion") return "22";
      if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.x(22, typeof(Dropbox), rtk, "");
      if (configurationString != null && configurationString.TrimStart().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) BlobStorage.LicenseKeyHelper.r(rtk);
      RTKCheck();
      try { return obj.ApplyConfig(configurationString); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// Returns obj's string result unchanged; the call it forwards to is obj.SetCookie.
    /// </summary>
    public string CopyResource(string fromResource, string toResourcePath) {
      RTKCheck();
      try { return obj.SetCookie(fromResource, toResourcePath); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public string CreateFolder(string newFolderPath) {
      RTKCheck();
      try { return obj.CreateFolder(newFolderPath); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public string CreateLink(string resource) {
      RTKCheck();
      try { return obj.CreateLink(resource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void DeleteResource(string resource) {
      RTKCheck();
      try { obj.DeleteResource(resource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// Passes only the resource name. Any other input to the download can only come from state
    /// already set on obj through this component's properties or SetDownloadStream.
    /// </summary>
    public void DownloadFile(string resource) {
      RTKCheck();
      try { obj.DownloadResource(resource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void GetAccountInfo() {
      RTKCheck();
      try { obj.GetAccountInfo(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void GetCurrentChangeMarker(string folderResource) {
      RTKCheck();
      try { obj.GetLatestChangeMarker(folderResource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void GetResourceInfo(string resource) {
      RTKCheck();
      try { obj.ListResource(resource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// Forwards to obj.Cancel after RTKCheck, so a license failure raises an exception instead of
    /// cancelling.
    /// </summary>
    public void Interrupt() {
      RTKCheck();
      try { obj.Cancel(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// ListChanges forwards to obj.ListFolder and ListResources to obj.ListFolderRecursive; neither
    /// returns anything directly.
    /// </summary>
    public void ListChanges(string folderResource) {
      RTKCheck();
      try { obj.ListFolder(folderResource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void ListResources(string folderResource) {
      RTKCheck();
      try { obj.ListFolderRecursive(folderResource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void ListRevisions(string fileResource) {
      RTKCheck();
      try { obj.ListRevisions(fileResource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void ListSharedLinks(string resource) {
      RTKCheck();
      try { obj.ListSharedLinks(resource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void MoveResource(string fromResource, string toResourcePath) {
      RTKCheck();
      try { obj.AppendPath(fromResource, toResourcePath); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// Delegates entirely to obj.Reset. The rtk, lob, invoker and event handler fields of this
    /// wrapper are left as they were.
    /// </summary>
    public void Reset() {
      RTKCheck();
      try { obj.Reset(); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public string RestoreResource(string revision, string toResourcePath) {
      RTKCheck();
      try { return obj.RestoreResource(revision, toResourcePath); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void RevokeLink(string sharedLink) {
      RTKCheck();
      try { obj.RevokeLink(sharedLink); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public void Search(string folderResource, string query) {
      RTKCheck();
      try { obj.Search(folderResource, query); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// The three strings go to obj unchanged; this wrapper checks neither the HTTP method nor the
    /// path.
    /// </summary>
    public void SendCustomRequest(string httpMethod, string requestPath, string requestBody) {
      RTKCheck();
      try { obj.SendCustomRequest(httpMethod, requestPath, requestBody); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// The Stream is cast to BlobStorage.IStreamAdapter, so a stream that does not implement it
    /// fails with InvalidCastException. That exception is not translated, because only
    /// MailProtocolException is caught. Null passes the cast and reaches obj as null.
    /// </summary>
    public void SetDownloadStream(Stream downloadStream) {
      RTKCheck();
      try { obj.SetDownloadStream((BlobStorage.IStreamAdapter)downloadStream); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// Same cast rules as SetDownloadStream; the stream is passed to obj.SetUploadStream2.
    /// </summary>
    public void SetUploadStream(Stream uploadStream) {
      RTKCheck();
      try { obj.SetUploadStream2((BlobStorage.IStreamAdapter)uploadStream); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    public string UploadFile(string newFileResource) {
      RTKCheck();
      try { return obj.UploadFile(newFileResource); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }

    /// <summary>
    /// timeout is passed through unchanged, and this call returns obj's bool once obj's
    /// WaitForChanges returns.
    /// </summary>
    public bool WaitForChanges(int timeout) {
      RTKCheck();
      try { return obj.WaitForChanges(timeout); } catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageDropboxException(ex); }
    }
    /// <summary>
    /// License granted by LicenseManager.Validate in the constructor's last branch. It stays null
    /// on the rtk and HTTP-context paths and is disposed and cleared by MyDispose.
    /// </summary>
    private System.ComponentModel.License lob;
  }
}
