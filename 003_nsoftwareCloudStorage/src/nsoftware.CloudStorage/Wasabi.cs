/*
 * Wraps a BlobStorage.S3ComplianceBase instance, held in m_obj, as a component that can be hosted
 * in a designer. The properties, request methods and Config forward to that instance. The class
 * also implements the BlobStorage event interfaces and passes itself to m_obj, so m_obj's
 * notifications arrive at the public Fire methods and surface as .NET events. The constructor
 * creates m_obj around a lock object that InvokeEvent also uses, seeds defaults that match the
 * DefaultValue attributes, and then validates a license from the rtk argument or through
 * LicenseManager. Most public methods call RTKCheck first, and MailProtocolException from m_obj
 * leaves as CloudStorageWasabiException.
 */
#pragma warning disable 0169

using System;
using System.ComponentModel;
using System.IO;
using System.Security.Authentication;

using nsoftware.CloudStorage;

namespace nsoftware.CloudStorage {
  /// <summary>
  /// DefaultEvent names OnTransfer as the event a designer wires up by default. LicenseProvider
  /// makes LicenseManager.Validate(typeof(Wasabi), this) in the constructor consult
  /// WasabiExtraValues to decide whether a license is granted.
  /// </summary>
  [DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(WasabiExtraValues))]
  public class Wasabi : Component, BlobStorage.IWasabiEvents, BlobStorage.IPartTransferEvents, BlobStorage.IBucketListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
    /// <summary>
    /// Lock object created once per instance and handed to m_obj in the constructor. InvokeEvent
    /// also locks and waits on it, so both sides coordinate through the same monitor.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Single backing instance that holds all request state. Property getters and setters read and
    /// write it directly, so the component keeps no copies of settings of its own.
    /// </summary>
    private BlobStorage.S3ComplianceBase m_obj;
    /// <summary>
    /// License returned by LicenseManager.Validate on the default path of the constructor. It stays
    /// null on the rtk and runtime-context paths, and MyDispose disposes it once and then clears
    /// it.
    /// </summary>
    private License licenseObject;
    /// <summary>
    /// SynchronizationContext set through InvokeThrough. When it is non-null and differs from the
    /// raising thread's context, the Fire methods route handler calls through InvokeEvent instead
    /// of calling them inline.
    /// </summary>
    private System.Threading.SynchronizationContext invoker;
    #region Runtime License
    /// <summary>
    /// Key string given to LicenseKeyHelper. It is set from the constructor argument or the
    /// RuntimeLicense setter, or filled on demand by the RuntimeLicense getter. Null and empty are
    /// both treated as absent.
    /// </summary>
    private string rtk;
    /// <summary>
    /// Set to true after the first RTKCheck, so Register runs at most once per instance whatever
    /// rtk holds at that moment.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>
    /// Static, so a value stored here would apply to every instance. While it is null,
    /// GetHttpContext falls through to GetHttpContextBase.
    /// </summary>
    private static object httpCtx = null;
    /// <summary>
    /// Returns httpCtx when it is set, otherwise GetHttpContextBase's result. The constructor uses
    /// a non-null result, together with runtime usage mode, to choose the temporary
    /// RuntimeLicenseContext branch.
    /// </summary>
    private static object GetHttpContext() {
      try {
        // Any exception from the lookup is swallowed and reported as null, which makes the
        // constructor fall back to the plain LicenseManager.Validate branch.
        return httpCtx ?? GetHttpContextBase();
      }
      catch {
        return null;
      }
    }
    /// <summary>
    /// Returns null as written, so GetHttpContext yields null unless httpCtx holds an object.
    /// </summary>
    private static object GetHttpContextBase() {
      return null;
    }
    #endregion Runtime License
    #region Constructors and Destructors
    /// <summary>
    /// Each shorter constructor passes null for what it leaves out, so all setup lives in the
    /// container-and-key constructor below.
    /// </summary>
    public Wasabi() : this(null, (string)null) {}
    public Wasabi(string rtk) : this(null, rtk) {}
    public Wasabi(IContainer container) : this(container, (string)null) {}
    /// <summary>
    /// Order matters here: register with the container, build and configure m_obj, then validate
    /// the license. Validation is last so that a LicenseException from the default branch fires
    /// only after m_obj exists.
    /// </summary>
    public Wasabi(IContainer container, string rtk) {
      // Added to the container before anything else. If license validation throws later, the
      // container still holds this instance.
      if (container != null)
        container.Add(this);
      try {
        // Must exist before m_obj is created, because the S3ComplianceBase constructor receives it
        // and InvokeEvent later locks on the same object.
        syncObj = new object();
        m_obj = new BlobStorage.S3ComplianceBase(this, syncObj);
        m_obj.SetText("CloudStorage");
        m_obj.SetTag("8669");
        // These defaults mirror the DefaultValue attributes on the matching properties: empty
        // AccessKey, Bucket, LocalFile and SecretKey, Overwrite false, Region us-east-1 and
        // Timeout 60. A fresh instance therefore matches what the designer treats as unchanged and
        // does not serialize.
        m_obj.SetAccessKey("");
        // The enum-typed properties cast these integers back with no range check. A stored 0 reads
        // back as whichever member of WasabiAccessPolicies, WasabiEncryptionAlgorithms,
        // WasabiFollowRedirects or WasabiSSLProviders has value 0.
        m_obj.SetAccessPolicy(0);
        m_obj.SetBucket("");
        m_obj.SetEncryptionAlgorithm(0);
        m_obj.SetFollowRedirects(0);
        m_obj.SetLocalFile("");
        m_obj.SetOverwrite(false);
        m_obj.SetRegion("us-east-1");
        m_obj.SetSecretKey("");
        m_obj.SetSslProvider(0);
        m_obj.SetTimeout(60);
      }
      catch (BlobStorage.MailProtocolException) {
      }
      // Three license paths follow. A non-null rtk argument is stored and registered. A non-null
      // HTTP context in runtime mode validates under a temporary RuntimeLicenseContext with
      // failures ignored. Otherwise LicenseManager.Validate runs normally; it throws
      // LicenseException when no license is granted and keeps the result in licenseObject.
      if (rtk != null) {
        this.rtk = rtk;
        // Runs RTKCheck at once, so the rtk passed in is registered and rtk_pass is set before any
        // property is used. A later RuntimeLicense assignment is then never registered.
        RTKCheck();
      }
      else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
        // CurrentContext is process-wide, so locking on the LicenseManager type serializes the
        // save, swap and restore below across all threads that take this lock.
        lock (typeof(LicenseManager)) {
          // Saved so the finally block can put back whatever context was active before the swap.
          LicenseContext currentContext = LicenseManager.CurrentContext;
          try {
            // Swaps in a runtime license context only for the duration of this Validate call.
            LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
            // Locks the context with licenseManagerLock as the key, so other code cannot change
            // CurrentContext until UnlockContext is called with the same object.
            LicenseManager.LockContext(licenseManagerLock);
            // The returned license is discarded, and the empty catch below absorbs any
            // LicenseException. Construction therefore always succeeds on this path and
            // licenseObject stays null.
            LicenseManager.Validate(typeof(Wasabi), this);
          }
          catch (Exception) {}
          finally {
            // Must run before CurrentContext is restored, because LicenseManager rejects setting
            // CurrentContext while the context is locked.
            LicenseManager.UnlockContext(licenseManagerLock);
            // Restores the saved context even when Validate threw, so other components see the
            // context they had before.
            LicenseManager.CurrentContext = currentContext;
          }
        }
      }
      else licenseObject = LicenseManager.Validate(typeof(Wasabi), this);
    }

    /// <summary>
    /// The About text is decorative. The getter returns a fixed string and the setter discards its
    /// value, so the designer can show the entry without storing anything.
    /// </summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("Cloud Storage 2022 - www.nsoftware.example")]
    [ParenthesizePropertyName(true)]
    [Editor("nsoftware.CloudStorage.AboutWasabiTypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    public string About {
      get {
        return "Cloud Storage 2022 [Build 8669]";
      }
      // Intentionally empty, so designer writes to About have no effect.
      set { }
    }

    /// <summary>
    /// Exposes rtk. Reading it may request a key from LicenseKeyHelper; writing "-" clears it;
    /// writing null or an empty string leaves it unchanged.
    /// </summary>
    [Browsable(false)]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DefaultValue("")]
    [Category("Wasabi")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense {
      get {
        // A previously set or previously obtained key is returned without another request.
        if (rtk != null && rtk.Length > 0) return rtk;
        try {
          int ctx = 0;
          // ctx is passed by reference and then ignored. Any exception leaves rtk as it was (null
          // or empty), and the catch below hides the failure.
          rtk = BlobStorage.LicenseKeyHelper.RequestRuntimeKey(51, typeof(Wasabi), ref ctx);
        } catch(Exception) {}
        // Never returns null: a missing key reads back as an empty string.
        return rtk != null ? rtk : "";
      }
      set {
        // Null and empty assignments are ignored, so they cannot clear an existing key.
        if(value != null && value.Length > 0) {
          rtk = value;
        }
        // Example: assigning "-" first stores "-" through the check above, then this line resets
        // rtk to null, so the next get requests a fresh key.
        if(value == "-") rtk = null;
      }
    }
    /// <summary>
    /// Registers rtk with LicenseKeyHelper on first use only. Called before most public operations
    /// and outside their try blocks, so an exception from Register reaches the caller unwrapped.
    /// </summary>
    private void RTKCheck() {
      if (!rtk_pass) {
        // Registers whatever rtk holds at that moment, which may be null. Because rtk_pass is then
        // set, set RuntimeLicense before the first operation.
        BlobStorage.LicenseKeyHelper.Register(51, typeof(Wasabi), rtk);
        // Set after Register returns, so if Register throws, the next call tries again.
        rtk_pass = true;
      }
    }
    #endregion

    #region " Component Methods "

    /// <summary>
    /// One static object shared by all instances, used as the key for LockContext and
    /// UnlockContext. The same object must be passed to both calls.
    /// </summary>
    private static readonly object licenseManagerLock = new object();

    /// <summary>
    /// Releases resources in this order: license first, then m_obj. licenseObject is nulled so a
    /// repeat call skips it; m_obj is disposed but keeps its reference.
    /// </summary>
    private void MyDispose() {
      if (licenseObject != null) {
        licenseObject.Dispose();
        licenseObject = null;
      }
      // m_obj is not set to null, so a second Dispose calls m_obj.Dispose again.
      if (m_obj != null) m_obj.Dispose();
    }

    /// <summary>
    /// The try/finally runs base.Dispose even when MyDispose throws, so the component is still
    /// removed from its site or container.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      } finally {
        base.Dispose(disposing);
      }
    }
    #endregion
 
    #region Events
    /// <summary>
    /// Each event below has its own delegate type and a public Fire method that m_obj calls back.
    /// The Fire methods share one pattern: build the args, run the handler inline or through
    /// InvokeEvent, and turn handler exceptions into a reported error.
    /// </summary>
    public delegate void OnBucketListHandler(object sender, WasabiBucketListEventArgs e);
    /// <summary>Fires once for each bucket returned when listing buckets.</summary>
    [Description("Fires once for each bucket returned when listing buckets.")]
    public event OnBucketListHandler OnBucketList;

    /// <summary>
    /// Copies the four listing values into a WasabiBucketListEventArgs and raises OnBucketList.
    /// Nothing happens, not even creating args, when no handler is attached.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
      // A check on the field itself. With no subscribers the method returns without touching
      // m_obj.
      if (OnBucketList != null) {
      WasabiBucketListEventArgs e = new WasabiBucketListEventArgs();
      // Charset comes from m_obj on each call, so string members of the args decode with the
      // charset current when the event fires.
      e.Charset = m_obj.GetCharset();
        e._BucketName = bucketName;
        e._CreationDate = creationDate;
        e._OwnerId = ownerId;
        e._OwnerName = ownerName;
        try {
          // InvokeEvent is used only when an invoker is set and the raising thread's context is a
          // different object. Example: a background request thread with InvokeThrough set to a UI
          // context posts there; a call already on that context runs inline.
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            // Blocks until the posted handler has finished, and rethrows its exception here, where
            // the catch below handles it.
            InvokeEvent(OnBucketList, e);
          }
          else OnBucketList(this, e);
        }catch(Exception ex) {
          // Handler exceptions do not propagate to m_obj directly. They are wrapped with error
          // code -1 and a message naming the event, keeping the original as the inner exception.
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
          // Reports the wrapped error to OnError first, then stores it on m_obj with SetError. An
          // exception thrown by an OnError handler inside ReportEventError is not caught here, so
          // SetError is then skipped.
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnEndTransferHandler(object sender, WasabiEndTransferEventArgs e);
    /// <summary>This event fires when a document finishes transferring.</summary>
    [Description("This event fires when a document finishes transferring.")]
    public event OnEndTransferHandler OnEndTransfer;

    /// <summary>
    /// Same pattern as FireBucketList, carrying only the transfer direction integer as received
    /// from m_obj.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
      WasabiEndTransferEventArgs e = new WasabiEndTransferEventArgs();
      e.Charset = m_obj.GetCharset();
        e._Direction = direction;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnEndTransfer, e);
          }
          else OnEndTransfer(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnErrorHandler(object sender, WasabiErrorEventArgs e);
    /// <summary>Information about errors during data delivery.</summary>
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    /// <summary>
    /// Raises OnError with m_obj's code and text. Unlike the other Fire methods, a failing handler
    /// here is only stored through SetError and not sent back through ReportEventError, because
    /// that would invoke the same OnError handler again.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
      WasabiErrorEventArgs e = new WasabiErrorEventArgs();
      e.Charset = m_obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnError, e);
          }
          else OnError(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          // The wrapped handler error goes only to m_obj; nothing is raised to user code.
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnFragmentCompleteHandler(object sender, WasabiFragmentCompleteEventArgs e);
    /// <summary>Fires after each part in an automatic multipart upload is complete.</summary>
    [Description("Fires after each part in an automatic multipart upload is complete.")]
    public event OnFragmentCompleteHandler OnFragmentComplete;

    /// <summary>
    /// interrupt is a one-element array used as an in-out flag: its current value goes into the
    /// args, and the handler's choice is copied back for m_obj to read. An empty array throws
    /// IndexOutOfRangeException before any handler runs.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
      if (OnFragmentComplete != null) {
      WasabiFragmentCompleteEventArgs e = new WasabiFragmentCompleteEventArgs();
      e.Charset = m_obj.GetCharset();
        e._FragmentNumber = fragmentNumber;
        e._FragmentCount = fragmentCount;
        // Seeds the args with the caller's current value, so a handler that does not touch
        // Interrupt leaves the flag as it was.
        e._Interrupt = interrupt[0];
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnFragmentComplete, e);
          }
          else OnFragmentComplete(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      // Copied back even when the handler threw, after the error has been reported. With no
      // handler attached the array is left untouched because this line sits inside the if.
      interrupt[0] = e._Interrupt;
      }
    }
    public delegate void OnHeaderHandler(object sender, WasabiHeaderEventArgs e);
    /// <summary>This event is fired every time a header line comes in.</summary>
    [Description("This event is fired every time a header line comes in.")]
    public event OnHeaderHandler OnHeader;

    /// <summary>
    /// Raises OnHeader once per call with one field and its value; the values are passed through as
    /// received.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader != null) {
      WasabiHeaderEventArgs e = new WasabiHeaderEventArgs();
      e.Charset = m_obj.GetCharset();
        e._Field = field;
        e._Value = value;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnHeader, e);
          }
          else OnHeader(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnLogHandler(object sender, WasabiLogEventArgs e);
    /// <summary>This event fires once for each log message.</summary>
    [Description("This event fires once for each log message.")]
    public event OnLogHandler OnLog;

    /// <summary>
    /// Raises OnLog with the level, message and log type unchanged. Like the others, a handler
    /// exception is reported through OnError rather than stopping the operation here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireLog(int logLevel, string message, string logType) {
      if (OnLog != null) {
      WasabiLogEventArgs e = new WasabiLogEventArgs();
      e.Charset = m_obj.GetCharset();
        e._LogLevel = logLevel;
        e._Message = message;
        e._LogType = logType;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnLog, e);
          }
          else OnLog(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnMetadataListHandler(object sender, WasabiMetadataListEventArgs e);
    /// <summary>Fires once for each metadata item returned when object information and metadata is retrieved.</summary>
    [Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
    public event OnMetadataListHandler OnMetadataList;

    /// <summary>
    /// Raises OnMetadataList with one name and value pair per call.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMetadataList(string name, string value) {
      if (OnMetadataList != null) {
      WasabiMetadataListEventArgs e = new WasabiMetadataListEventArgs();
      e.Charset = m_obj.GetCharset();
        e._Name = name;
        e._Value = value;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnMetadataList, e);
          }
          else OnMetadataList(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnObjectListHandler(object sender, WasabiObjectListEventArgs e);
    /// <summary>Fires once for each object, object version, or multipart upload returned when listing such items.</summary>
    [Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
    public event OnObjectListHandler OnObjectList;

    /// <summary>
    /// Copies all eleven values into a WasabiObjectListEventArgs. The same args type covers plain
    /// objects, versions and uploads, distinguished by which of uploadId, versionId, latestVersion
    /// and deleted carry values.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
      if (OnObjectList != null) {
      WasabiObjectListEventArgs e = new WasabiObjectListEventArgs();
      e.Charset = m_obj.GetCharset();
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
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnObjectList, e);
          }
          else OnObjectList(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnPartListHandler(object sender, WasabiPartListEventArgs e);
    /// <summary>Fires once for every part returned when listing a multipart upload's parts.</summary>
    [Description("Fires once for every part returned when listing a multipart upload's parts.")]
    public event OnPartListHandler OnPartList;

    /// <summary>
    /// Raises OnPartList with one part's number, name, timestamp, size, ETag and owner per call.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
      if (OnPartList != null) {
      WasabiPartListEventArgs e = new WasabiPartListEventArgs();
      e.Charset = m_obj.GetCharset();
        e._PartNumber = partNumber;
        e._ObjectName = objectName;
        e._LastModified = lastModified;
        e._Size = size;
        e._ETag = ETag;
        e._OwnerId = ownerId;
        e._OwnerName = ownerName;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnPartList, e);
          }
          else OnPartList(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnPrefixListHandler(object sender, WasabiPrefixListEventArgs e);
    /// <summary>Fires once for each common prefix returned when listing objects.</summary>
    [Description("Fires once for each common prefix returned when listing objects.")]
    public event OnPrefixListHandler OnPrefixList;

    /// <summary>
    /// Raises OnPrefixList with the bucket and one prefix per call.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePrefixList(string bucketName, string prefix) {
      if (OnPrefixList != null) {
      WasabiPrefixListEventArgs e = new WasabiPrefixListEventArgs();
      e.Charset = m_obj.GetCharset();
        e._BucketName = bucketName;
        e._Prefix = prefix;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnPrefixList, e);
          }
          else OnPrefixList(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnProgressHandler(object sender, WasabiProgressEventArgs e);
    /// <summary>Fires during an upload or download to indicate transfer progress.</summary>
    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event OnProgressHandler OnProgress;

    /// <summary>
    /// Passes the progress figures through unchanged; percentDone is not recomputed from
    /// bytesTransferred and totalBytes here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
      if (OnProgress != null) {
      WasabiProgressEventArgs e = new WasabiProgressEventArgs();
      e.Charset = m_obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnProgress, e);
          }
          else OnProgress(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnSSLServerAuthenticationHandler(object sender, WasabiSSLServerAuthenticationEventArgs e);
    /// <summary>Fired after the server presents its certificate to the client.</summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

    /// <summary>
    /// accept works like the interrupt flag in FireFragmentComplete: the caller's value goes into
    /// the args, the handler may change it, and the final value is written back to accept[0]. The
    /// array must have at least one element.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication != null) {
      WasabiSSLServerAuthenticationEventArgs e = new WasabiSSLServerAuthenticationEventArgs();
      e.Charset = m_obj.GetCharset();
        // The certificate byte array is stored by reference, so a handler that modifies it changes
        // the caller's array.
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        e._Accept = accept[0];
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnSSLServerAuthentication, e);
          }
          else OnSSLServerAuthentication(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
        // Written back even after a handler exception, and only when a handler is attached. With
        // no handler, accept[0] keeps whatever value m_obj supplied.
        accept[0] = e._Accept;
      }
    }
    public delegate void OnSSLStatusHandler(object sender, WasabiSSLStatusEventArgs e);
    /// <summary>Shows the progress of the secure connection.</summary>
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus;

    /// <summary>
    /// Raises OnSSLStatus with one status message per call.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus != null) {
      WasabiSSLStatusEventArgs e = new WasabiSSLStatusEventArgs();
      e.Charset = m_obj.GetCharset();
        e._Message = message;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnSSLStatus, e);
          }
          else OnSSLStatus(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnStartTransferHandler(object sender, WasabiStartTransferEventArgs e);
    /// <summary>This event fires when a document starts transferring (after the headers).</summary>
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event OnStartTransferHandler OnStartTransfer;

    /// <summary>
    /// Raises OnStartTransfer with the direction integer as received from m_obj.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
      WasabiStartTransferEventArgs e = new WasabiStartTransferEventArgs();
      e.Charset = m_obj.GetCharset();
        e._Direction = direction;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnStartTransfer, e);
          }
          else OnStartTransfer(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    public delegate void OnTransferHandler(object sender, WasabiTransferEventArgs e);
    /// <summary>This event is fired while a document transfers (delivers document).</summary>
    [Description("This event is fired while a document transfers (delivers document).")]
    public event OnTransferHandler OnTransfer;

    /// <summary>
    /// Raises OnTransfer with the running byte count, percentage and the chunk of data. The chunk
    /// array is stored by reference, not copied.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
      WasabiTransferEventArgs e = new WasabiTransferEventArgs();
      e.Charset = m_obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          if(invoker != null && !((System.Threading.SynchronizationContext)invoker == System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(OnTransfer, e);
          }
          else OnTransfer(this, e);
        }catch(Exception ex) {
          BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(ce);
          m_obj.SetError(ce);
        }
      }
    }
    /// <summary>
    /// Raises OnError on the current thread, even when InvokeThrough is set. The args are not given
    /// a Charset here, unlike those built in FireError.
    /// </summary>
    private void ReportEventError(BlobStorage.MailProtocolException ce) {
      if (OnError != null) {
        WasabiErrorEventArgs errEVArgs = new WasabiErrorEventArgs();
        // Uses the wrapped exception's code, which is -1 for handler failures from the Fire
        // methods, and its full text, which includes the original message.
        errEVArgs._ErrorCode = ce.GetErrorCode();
        errEVArgs._Description = ce.GetErrorText();
        OnError(this, errEVArgs);
      }
    }
    /// <summary>
    /// Setting a context makes later events marshal onto it through InvokeEvent; null makes
    /// handlers run on whatever thread raises them. The value is stored only here and takes effect
    /// for the next event fired.
    /// </summary>
    [DefaultValue(null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public System.Threading.SynchronizationContext InvokeThrough {
      get { return this.invoker; }
      set { this.invoker = value; }
    }

    /// <summary>
    /// Runs a handler on the invoker context while the raising thread waits. It posts the call,
    /// polls until the callback signals completion, and then rethrows any handler exception on the
    /// raising thread so the calling Fire method can report it.
    /// </summary>
    private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
      // Held for the whole post-and-wait cycle, so events from this instance that need marshaling
      // are delivered one at a time.
      lock (syncObj) {
              bool finished = false;
              System.Exception error = null;
              // Post is asynchronous. finished and error carry the outcome from the posted
              // callback back to this waiting thread.
              invoker.Post(delegate {
                try {
                  // DynamicInvoke wraps handler exceptions in TargetInvocationException. The catch
                  // keeps the InnerException when present, so the rethrown error is the handler's
                  // own exception.
                  onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
                } catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
                  // Set in finally so the wait loop ends even if the handler throws.
                  finished = true;
                }
              }, null);
              // Ends only after the posted callback has run. If the invoker context never
              // processes posted work, for example because its thread is blocked waiting on this
              // operation, the loop keeps waiting.
              while(!finished) {
                // Waits up to 10 ms per round on syncObj before checking finished again.
                BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
              }
              // Rethrows on the raising thread, where the calling Fire method's catch wraps it
              // with code -1 and reports it.
              if (error != null) throw error;
            }
    }
    #endregion
  
    #region Component Config
    /// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      // Forwards directly to m_obj. This is the only property here without a try/catch, so a
      // MailProtocolException from either accessor is not converted.
      get { return m_obj.GetSyncRoot(); }
      set { m_obj.SetSyncRoot(value); }
    }

    #endregion

    #region Public Properties
    /// <summary>The access key to use for authentication.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The access key to use for authentication.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string AccessKey {
      // Shape used by the wrapped properties below: forward to m_obj and convert
      // MailProtocolException into CloudStorageWasabiException, keeping the original as the
      // constructor argument. Other exception types pass through unchanged.
      get {
        try {
          return m_obj.GetAccessKey();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      // Stored as given; validation, if any, happens inside m_obj.SetAccessKey.
      set {
        try {
          m_obj.SetAccessKey(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The canned access policy to apply to a bucket or object.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(WasabiAccessPolicies.ptPrivate)]
    [Category("Wasabi")]
    [Description("The canned access policy to apply to a bucket or object.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public WasabiAccessPolicies AccessPolicy {
      // Converts between the enum and m_obj's integer with plain casts. Any integer m_obj returns
      // becomes an enum value, even one with no named member.
      get {
        try {
          return (WasabiAccessPolicies) m_obj.GetAccessPolicy();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          // (int) cast without checking, so an undefined enum value such as
          // (WasabiAccessPolicies)99 reaches m_obj as 99.
          m_obj.SetAccessPolicy((int) value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Selects a bucket.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("Selects a bucket.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string Bucket {
      // Plain forwarding of the selected bucket name.
      get {
        try {
          return m_obj.GetBucket();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetBucket(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Represents a bucket's compliance settings.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("Represents a bucket's compliance settings.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public WasabiBucketCompliance BucketCompliance {
      // Builds a new WasabiBucketCompliance wrapper on every read, so two reads give two distinct
      // objects. A null from m_obj reads back as null.
      get {
        try {
          BlobStorage.BucketComplianceData objwasabiBucketCompliance;
          objwasabiBucketCompliance = m_obj.GetBucketCompliance();
          return objwasabiBucketCompliance != null ? new WasabiBucketCompliance(objwasabiBucketCompliance) : null;
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          // Unwrap passes the inner data object to m_obj; assigning null passes null through.
          m_obj.SetBucketCompliance(value != null ? value.Unwrap() : null);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    /// <summary>
    /// Found by the designer by naming convention. It serializes BucketCompliance only when the
    /// getter returns non-null, and a getter failure surfaces here as CloudStorageWasabiException.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeBucketCompliance() {
      return this.BucketCompliance != null;
    }

    /// <summary>A collection of buckets.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("A collection of buckets.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public S3BucketList Buckets {
      // Read-only. Each read wraps m_obj.GetBuckets() in a new S3BucketList, passing true as the
      // second argument, as Parts and ParsedHeaders also do.
      get {
        try {
          return new S3BucketList(m_obj.GetBuckets(), true);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Content disposition to send for an object.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("Content disposition to send for an object.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ContentDisposition {
      // Plain forwarding. Hidden from designer serialization, so it is set only in code.
      get {
        try {
          return m_obj.GetContentDisposition();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetContentDisposition(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Content type to send for an object.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("Content type to send for an object.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ContentType {
      // Plain forwarding, hidden from designer serialization like ContentDisposition.
      get {
        try {
          return m_obj.GetContentType();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetContentType(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The encryption algorithm.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(WasabiEncryptionAlgorithms.eaAES)]
    [Category("Wasabi")]
    [Description("The encryption algorithm.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public WasabiEncryptionAlgorithms EncryptionAlgorithm {
      // Same cast pattern as AccessPolicy; the constructor's 0 is read back through
      // WasabiEncryptionAlgorithms.
      get {
        try {
          return (WasabiEncryptionAlgorithms) m_obj.GetEncryptionAlgorithm();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetEncryptionAlgorithm((int) value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The encryption password.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The encryption password.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string EncryptionPassword {
      // Hidden and not browsable, so the designer neither shows nor writes it; it is stored
      // through m_obj only when assigned in code.
      get {
        try {
          return m_obj.GetEncryptionPassword();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetEncryptionPassword(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A set of properties related to firewall access.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("A set of properties related to firewall access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Firewall Firewall {
      // Same wrapping as BucketCompliance: a new Firewall around m_obj's FirewallSettings2 on each
      // read, null when m_obj returns null.
      get {
        try {
          BlobStorage.FirewallSettings2 objFirewall;
          objFirewall = m_obj.GetFirewall();
          return objFirewall != null ? new Firewall(objFirewall) : null;
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetFirewall(value != null ? value.Unwrap() : null);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    /// <summary>
    /// Serializes Firewall only when the getter returns non-null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() {
      return this.Firewall != null;
    }

    /// <summary>Determines what happens when the server issues a redirect.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(WasabiFollowRedirects.frNever)]
    [Category("Wasabi")]
    [Description("Determines what happens when the server issues a redirect.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public WasabiFollowRedirects FollowRedirects {
      // Same cast pattern; the constructor stores 0 as the initial value.
      get {
        try {
          return (WasabiFollowRedirects) m_obj.GetFollowRedirects();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetFollowRedirects((int) value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The current status of the component.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [ReadOnly(true)]
    [DefaultValue(true)]
    [Category("Wasabi")]
    [Description("The current status of the component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Idle {
      // Read-only and not serialized; each read asks m_obj.IsIdle() for the current value.
      get {
        try {
          return m_obj.IsIdle();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The location of the local file.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The location of the local file.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string LocalFile {
      // Plain forwarding; the constructor starts it as an empty string.
      get {
        try {
          return m_obj.GetLocalFile();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetLocalFile(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string LocalHost {
      // Plain forwarding of the local interface setting, hidden from designer serialization.
      get {
        try {
          return m_obj.GetLocalHost();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetLocalHost(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A collection of metadata items.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("A collection of metadata items.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public S3MetadataList Metadata {
      // Each read wraps m_obj.GetMetadata() in a new S3MetadataList with false as the second
      // argument, as Objects and QueryParams also do.
      get {
        try {
          return new S3MetadataList(m_obj.GetMetadata(), false);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Represents an object's compliance settings.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("Represents an object's compliance settings.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public WasabiObjectCompliance ObjectCompliance {
      // Same wrapping as BucketCompliance, building a new WasabiObjectCompliance around m_obj's
      // data on each non-null read.
      get {
        try {
          BlobStorage.ObjectComplianceData objwasabiObjectCompliance;
          objwasabiObjectCompliance = m_obj.GetObjectCompliance();
          return objwasabiObjectCompliance != null ? new WasabiObjectCompliance(objwasabiObjectCompliance) : null;
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetObjectCompliance(value != null ? value.Unwrap() : null);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    /// <summary>
    /// Serializes ObjectCompliance only when the getter returns non-null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeObjectCompliance() {
      return this.ObjectCompliance != null;
    }

    /// <summary>The data that was downloaded, or that should be uploaded.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectData {
      // Text view of the same bytes as ObjectDataB, decoded with m_obj's current charset. Changing
      // the charset between a set and a get can make the string read back differently.
      get {
        try {
          return BlobStorage.TextEncoding.BytesToString(m_obj.GetObjectData(), m_obj.GetCharset());
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          // Encodes with the charset current at assignment time, so set the charset first when it
          // matters.
          m_obj.SetObjectData(BlobStorage.TextEncoding.StringToBytes(value, m_obj.GetCharset()));
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The data that was downloaded, or that should be uploaded.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte[] ObjectDataB {
      // Returns the array reference that m_obj.GetObjectData gives back, without copying it here.
      get {
        try {
          return m_obj.GetObjectData();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          // Clones before storing, so changes to the caller's array after assignment do not alter
          // the stored data. Null passes through as null.
          m_obj.SetObjectData(value != null ? (byte[])value.Clone() : null);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    /// <summary>
    /// Stores the result of ByteSlicer.Slice(value, offset, length) as the object data. It is not
    /// wrapped in RTKCheck, unlike the methods after the properties.
    /// </summary>
    public void SetObjectData(byte[] value, int offset, int length) {
      try {
        m_obj.SetObjectData(BlobStorage.ByteSlicer.Slice(value, offset, length));
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>The delimiter string to use when listing objects.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The delimiter string to use when listing objects.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectDelimiter {
      // Plain forwarding of the listing delimiter, hidden from designer serialization.
      get {
        try {
          return m_obj.GetObjectDelimiter();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetObjectDelimiter(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A marker indicating what page of objects to return next.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("A marker indicating what page of objects to return next.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectMarker {
      // Plain forwarding of the object paging marker.
      get {
        try {
          return m_obj.GetObjectMarker();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetObjectMarker(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A prefix used to restrict the results returned when listing objects.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("A prefix used to restrict the results returned when listing objects.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ObjectPrefix {
      // Plain forwarding of the listing prefix.
      get {
        try {
          return m_obj.GetObjectPrefix();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetObjectPrefix(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A collection of objects.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("A collection of objects.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public S3ObjectList Objects {
      // Read-only list wrapper rebuilt on each read, with false as the second argument.
      get {
        try {
          return new S3ObjectList(m_obj.GetObjects(), false);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>This property includes other headers as determined by the user (optional).</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("This property includes other headers as determined by the user (optional).")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string OtherHeaders {
      // Plain forwarding of the extra header text, set only in code because it is hidden.
      get {
        try {
          return m_obj.GetOtherHeaders();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetOtherHeaders(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Determines if local files are overwritten.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(false)]
    [Category("Wasabi")]
    [Description("Determines if local files are overwritten.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public bool Overwrite {
      // Plain forwarding; the constructor starts it as false, matching its DefaultValue.
      get {
        try {
          return m_obj.GetOverwrite();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetOverwrite(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>This property includes a collection of headers returned from the last request.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("This property includes a collection of headers returned from the last request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public HeaderList ParsedHeaders {
      // Read-only; a new HeaderList over m_obj's parsed headers on each read, constructed with
      // true.
      get {
        try {
          return new HeaderList(m_obj.GetParsedHeaders(), true);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A marker indicating what page of parts to return next.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("A marker indicating what page of parts to return next.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string PartMarker {
      // Plain forwarding of the part paging marker.
      get {
        try {
          return m_obj.GetPartMarker();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetPartMarker(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A collection of multipart upload parts.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("A collection of multipart upload parts.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public S3PartList Parts {
      // Read-only; a new S3PartList on each read, constructed with true.
      get {
        try {
          return new S3PartList(m_obj.GetParts(), true);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>This property includes a set of properties related to proxy access.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("This property includes a set of properties related to proxy access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Proxy Proxy {
      // Same wrapper pattern as Firewall, building a new Proxy on each non-null read.
      get {
        try {
          BlobStorage.ProxySettings objProxy;
          objProxy = m_obj.GetProxy();
          return objProxy != null ? new Proxy(objProxy) : null;
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetProxy(value != null ? value.Unwrap() : null);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    /// <summary>
    /// Serializes Proxy only when the getter returns non-null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() {
      return this.Proxy != null;
    }

    /// <summary>Additional query parameters to be included in the request.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Category("Wasabi")]
    [Description("Additional query parameters to be included in the request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public QueryParamList QueryParams {
      // Read-only wrapper; entries are added through AddQueryParam or the list object, not by
      // assigning this property.
      get {
        try {
          return new QueryParamList(m_obj.GetQueryParams(), false);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The range of bytes to request.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The range of bytes to request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Range {
      // Plain forwarding of the range string, hidden from designer serialization.
      get {
        try {
          return m_obj.GetRange();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetRange(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The region the component will make requests against.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("us-east-1")]
    [Category("Wasabi")]
    [Description("The region the component will make requests against.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string Region {
      // Plain forwarding; us-east-1 here matches both the constructor and DefaultValue.
      get {
        try {
          return m_obj.GetRegion();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetRegion(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The secret key to use for authentication.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The secret key to use for authentication.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public string SecretKey {
      // Plain forwarding. It is browsable and visible to designer serialization, so a value set in
      // the designer is written out like the other visible settings.
      get {
        try {
          return m_obj.GetSecretKey();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetSecretKey(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Category("Wasabi")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Certificate SSLAcceptServerCert {
      // Same wrapper pattern: a new Certificate around m_obj's handle on each non-null read;
      // Unwrap passes the handle back on assignment.
      get {
        try {
          BlobStorage.CertificateHandle objCert;
          objCert = m_obj.GetSslAcceptServerCert();
          return objCert != null ? new Certificate(objCert) : null;
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    /// <summary>
    /// Serializes the accepted server certificate only when the getter returns non-null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLAcceptServerCert() {
      return this.SSLAcceptServerCert != null;
    }

    /// <summary>The certificate to be used during SSL negotiation.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    [Category("Wasabi")]
    [Description("The certificate to be used during SSL negotiation.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Certificate SSLCert {
      // Read goes through m_obj.GetSslCert and is wrapped in a new Certificate when non-null.
      get {
        try {
          BlobStorage.CertificateHandle objCert;
          objCert = m_obj.GetSslCert();
          return objCert != null ? new Certificate(objCert) : null;
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      // The write calls SetSslCert through the BlobStorage.ISslCertificateSettings interface
      // rather than a direct member call, so it relies on m_obj implementing that interface.
      set {
        try {
          ((BlobStorage.ISslCertificateSettings)m_obj).SetSslCert(value != null ? value.Unwrap() : null);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    /// <summary>
    /// Serializes SSLCert only when the getter returns non-null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLCert() {
      return this.SSLCert != null;
    }

    /// <summary>This specifies the SSL/TLS implementation to use.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(WasabiSSLProviders.sslpAutomatic)]
    [Category("Wasabi")]
    [Description("This specifies the SSL/TLS implementation to use.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public WasabiSSLProviders SSLProvider {
      // Same cast pattern as the other enum properties; the constructor seeds 0.
      get {
        try {
          return (WasabiSSLProviders) m_obj.GetSslProvider();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetSslProvider((int) value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The server certificate for the last established connection.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [ReadOnly(true)]
    [Category("Wasabi")]
    [Description("The server certificate for the last established connection.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Certificate SSLServerCert {
      // Read-only view of m_obj's server certificate, wrapped anew on each non-null read.
      get {
        try {
          BlobStorage.CertificateHandle objCert;
          objCert = m_obj.GetSslServerCert();
          return objCert != null ? new Certificate(objCert) : null;
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSSLServerCert() {
      // Always false, so the designer never writes this read-only value even when a certificate is
      // present.
      return false;
    }

    /// <summary>The byte offset from which to resume the upload or download.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(0L)]
    [Category("Wasabi")]
    [Description("The byte offset from which to resume the upload or download.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public long StartByte {
      // Plain forwarding of the resume offset as a long; no range check here, so a negative value
      // reaches m_obj as given.
      get {
        try {
          return m_obj.GetStartByte();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetStartByte(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A timeout for the component.</summary>
    [Browsable(true)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(60)]
    [Category("Wasabi")]
    [Description("A timeout for the component.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public int Timeout {
      // The read goes through BlobStorage.ITimeoutSettings while the write calls SetTimeout
      // directly; both reach the value the constructor seeded as 60.
      get {
        try {
          return ((BlobStorage.ITimeoutSettings)m_obj).GetTimeout();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetTimeout(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Whether to use SSL/TLS when connecting.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(true)]
    [Category("Wasabi")]
    [Description("Whether to use SSL/TLS when connecting.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool UseSSL {
      // Plain forwarding. It is hidden from the designer, so it keeps whatever m_obj starts with
      // unless code assigns it.
      get {
        try {
          return m_obj.GetUseSsl();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetUseSsl(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Determines which style request to use.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue(true)]
    [Category("Wasabi")]
    [Description("Determines which style request to use.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool UseVirtualHosting {
      // Plain forwarding of the request-style flag, hidden from designer serialization.
      get {
        try {
          return m_obj.GetUseVirtualHosting();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetUseVirtualHosting(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>The object version to make requests against.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("The object version to make requests against.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string VersionId {
      // Plain forwarding of the version identifier.
      get {
        try {
          return m_obj.GetVersionId();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetVersionId(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>Controls whether versioning is enabled for the currently selected bucket.</summary>
    [Browsable(false)]
    [Obsolete("Please use the CheckVersioningEnabled method or the EnableVersioning method or the DisableVersioning method instead.")]
    [DefaultValue(false)]
    [Category("Wasabi")]
    [Description("Controls whether versioning is enabled for the currently selected bucket.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool VersioningEnabled {
      // Obsolete. It still forwards reads and writes to m_obj; the attribute points callers to
      // CheckVersioningEnabled, EnableVersioning and DisableVersioning.
      get {
        try {
          return m_obj.GetVersioningEnabled();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetVersioningEnabled(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }

    /// <summary>A marker indicating what page of object versions to return next.</summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Always)]
    [DefaultValue("")]
    [Category("Wasabi")]
    [Description("A marker indicating what page of object versions to return next.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string VersionMarker {
      // Plain forwarding of the version paging marker.
      get {
        try {
          return m_obj.GetVersionMarker();
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
      set {
        try {
          m_obj.SetVersionMarker(value);
        }
        catch (BlobStorage.MailProtocolException ex) {
          throw new CloudStorageWasabiException(ex);
        }
      }
    }
    #endregion

    #region Public Methods

    ///<summary>Sends an AbortMultipartUpload request.</summary>
    public void AbortMultipartUpload(string objectName, string uploadId) {
      // Pattern for the methods below: RTKCheck runs before and outside the try, then the call is
      // forwarded and MailProtocolException is rethrown as CloudStorageWasabiException. Arguments
      // are passed unchanged.
      RTKCheck();
      try {
        m_obj.AbortMultipartUpload(objectName, uploadId);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Adds an item to the Metadata collection.</summary>
    public void AddMetadata(string name, string value) {
      // Forwards the pair to m_obj; no duplicate or empty-name check happens here.
      RTKCheck();
      try {
        m_obj.AddMetadata(name, value);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Adds an item to the QueryParams collection.</summary>
    public void AddQueryParam(string name, string value) {
      // Forwards the pair to m_obj, which backs the list that QueryParams wraps.
      RTKCheck();
      try {
        m_obj.AddQueryParam(name, value);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Appends data to the end of an existing object.</summary>
    public void AppendObject(string objectName) {
      // Forwards only the object name; the data to append comes from state already held by m_obj.
      RTKCheck();
      try {
        m_obj.AppendObject(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Checks whether a bucket exists.</summary>
    public Boolean BucketExists() {
      // Returns m_obj's result unchanged. A failed request surfaces as CloudStorageWasabiException
      // rather than false.
      RTKCheck();
      try {
        return m_obj.BucketExists();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Sends a GetBucketVersioning request.</summary>
    public Boolean CheckVersioningEnabled() {
      // Returns m_obj's result as is, without updating the obsolete VersioningEnabled property
      // here.
      RTKCheck();
      try {
        return m_obj.CheckVersioningEnabled();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards the name and upload id unchanged.
    /// </summary>
    public void CompleteMultipartUpload(string objectName, string uploadId) {
      RTKCheck();
      try {
        m_obj.CompleteMultipartUpload(objectName, uploadId);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Compose a new object from the specified multipart upload.</summary>
    public void ComposeObjects(string composedObjectName) {
      // Forwards only the name of the object to be composed.
      RTKCheck();
      try {
        m_obj.ComposeObjects(composedObjectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Answers four fixed keys locally, by exact case-sensitive match, and returns before RTKCheck
    /// and m_obj. Every other string, including null, goes through RTKCheck and then
    /// m_obj.ApplyConfig.
    /// </summary>
    public string Config(string configurationString) {
      // Example: "NodeID" returns NodeIdentity.GetNodeId(), while "nodeid" fails the exact match
      // and goes to ApplyConfig.
      if (configurationString == "NodeID") return BlobStorage.NodeIdentity.GetNodeId();
      else if (configurationString == "BuildInfo") return "22.0.8669";
      else if (configurationString == "MajorVersion") return "22";
      else if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.GetLicenseInfo(51, typeof(Wasabi), rtk, "");
      else {
        // An empty char array makes TrimStart remove leading whitespace. Example: "
        // usefipscompliantapi=true" trims, matches ignoring case, and its '=' sits at index 20
        // (greater than 0), so CheckKey(rtk) runs first. Without '=', the check is skipped.
        if (configurationString != null && configurationString.TrimStart(new char[]{}).StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0)
          BlobStorage.LicenseKeyHelper.CheckKey(rtk);
        // Runs after any CheckKey above, and outside the try, so its exceptions are not wrapped.
        RTKCheck();
      }
      try {
        // Returns ApplyConfig's string unchanged, for both settings and queries.
        return m_obj.ApplyConfig(configurationString);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards the source name, destination bucket and destination name unchanged.
    /// </summary>
    public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
      RTKCheck();
      try {
        m_obj.CopyObject(srcObjectName, destBucket, destObjectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards all five arguments, including the destination part number and upload id, unchanged.
    /// </summary>
    public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
      RTKCheck();
      try {
        m_obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Creates a new bucket.</summary>
    public void CreateBucket() {
      // Takes no arguments; everything it needs comes from m_obj's current state.
      RTKCheck();
      try {
        m_obj.CreateBucket();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Creates a new empty object.</summary>
    public void CreateObject(string objectName) {
      // Forwards the object name.
      RTKCheck();
      try {
        m_obj.CreateObject(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Deletes an existing bucket.</summary>
    public void DeleteBucket() {
      // Takes no arguments and forwards to m_obj.DeleteBucket.
      RTKCheck();
      try {
        m_obj.DeleteBucket();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Deletes an existing object.</summary>
    public void DeleteObject(string objectName) {
      // Forwards the object name.
      RTKCheck();
      try {
        m_obj.DeleteObject(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Disables versioning for a bucket.</summary>
    public void DisableVersioning() {
      // Forwards to m_obj.DisableVersioning.
      RTKCheck();
      try {
        m_obj.DisableVersioning();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards to m_obj.DoEvents after the usual RTKCheck.
    /// </summary>
    public void DoEvents() {
      RTKCheck();
      try {
        m_obj.DoEvents();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Enables versioning for a bucket.</summary>
    public void EnableVersioning() {
      // Forwards to m_obj.EnableVersioning.
      RTKCheck();
      try {
        m_obj.EnableVersioning();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Sends a GetBucketLocation request.</summary>
    public String GetBucketLocation() {
      // Returns m_obj's string unchanged.
      RTKCheck();
      try {
        return m_obj.GetBucketLocation();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Calls m_obj.ParseCompliance rather than a method named like this one; it returns nothing, so
    /// any result lands in m_obj state such as ObjectCompliance.
    /// </summary>
    public void GetCompliance(string objectName) {
      RTKCheck();
      try {
        m_obj.ParseCompliance(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards the name and the expires integer untouched and returns m_obj's string as is.
    /// </summary>
    public string GetLink(string objectName, int expires) {
      RTKCheck();
      try {
        return m_obj.GetLink(objectName, expires);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Downloads an existing object where data is stored in a local file or a stream.</summary>
    public void GetObject(string objectName) {
      // Forwards the object name; where the data goes depends on LocalFile, SetDownloadStream or
      // other m_obj state.
      RTKCheck();
      try {
        m_obj.GetObject(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Retrieves object information (and optionally metadata).</summary>
    public void GetObjectInfo(string objectName) {
      // Forwards the object name; returns nothing directly.
      RTKCheck();
      try {
        m_obj.GetObjectInfo(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards to m_obj.Interrupt. It still passes through RTKCheck first like the other methods.
    /// </summary>
    public void Interrupt() {
      RTKCheck();
      try {
        m_obj.Interrupt();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards to m_obj.ListBuckets; returns nothing directly.
    /// </summary>
    public void ListBuckets() {
      RTKCheck();
      try {
        m_obj.ListBuckets();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Lists multipart uploads that have been started, but have not been completed.</summary>
    public void ListMultipartUploads() {
      // Forwards to m_obj.ListMultipartUploads.
      RTKCheck();
      try {
        m_obj.ListMultipartUploads();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards to m_obj.ListObjects.
    /// </summary>
    public void ListObjects() {
      RTKCheck();
      try {
        m_obj.ListObjects();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Lists parts related to a multipart upload.</summary>
    public void ListParts(string objectName, string uploadId) {
      // Forwards the name and upload id unchanged.
      RTKCheck();
      try {
        m_obj.ListParts(objectName, uploadId);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Gets a list of versions for all objects in a bucket.</summary>
    public void ListVersions() {
      // Forwards to m_obj.ListVersions.
      RTKCheck();
      try {
        m_obj.ListVersions();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Renames an existing bucket.</summary>
    public void RenameBucket(string bucketName, string newName) {
      // Delegates to the two-argument m_obj.CopyObject overload with the bucket name and new name,
      // not to a rename-specific call.
      RTKCheck();
      try {
        m_obj.CopyObject(bucketName, newName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Renames a virtual folder in S3.</summary>
    public void RenameFolder(string folderName, string newName) {
      // Delegates to m_obj.CopyObjectWithPrefix with the folder name and the new name.
      RTKCheck();
      try {
        m_obj.CopyObjectWithPrefix(folderName, newName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Renames an existing object.</summary>
    public void RenameObject(string objectName, string newName) {
      // Delegates to m_obj.CopyObjectWithoutPrefix with the object name and the new name.
      RTKCheck();
      try {
        m_obj.CopyObjectWithoutPrefix(objectName, newName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards to m_obj.Reset. It does not touch licenseObject, rtk, rtk_pass or InvokeThrough,
    /// which live on this wrapper.
    /// </summary>
    public void Reset() {
      RTKCheck();
      try {
        m_obj.Reset();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards to m_obj.ResetHeaders.
    /// </summary>
    public void ResetHeaders() {
      RTKCheck();
      try {
        m_obj.ResetHeaders();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards the method, name and body strings unchanged.
    /// </summary>
    public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
      RTKCheck();
      try {
        m_obj.SendCustomRequest(httpMethod, objectName, requestBody);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// The Stream is cast to BlobStorage.IStreamAdapter before forwarding, so the argument must
    /// implement that interface. Otherwise an InvalidCastException is thrown, and the
    /// MailProtocolException catch does not convert it.
    /// </summary>
    public void SetDownloadStream(Stream downloadStream) {
      RTKCheck();
      try {
        // A null argument passes the cast and reaches m_obj as null.
        m_obj.SetDownloadStream((BlobStorage.IStreamAdapter)downloadStream);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Same cast rule as SetDownloadStream: the stream must implement BlobStorage.IStreamAdapter.
    /// </summary>
    public void SetUploadStream(Stream uploadStream) {
      RTKCheck();
      try {
        m_obj.SetUploadStream((BlobStorage.IStreamAdapter)uploadStream);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Returns m_obj's string unchanged. The uploadId parameters of UploadPart, CopyPart,
    /// ListParts, CompleteMultipartUpload and AbortMultipartUpload are where such a value is passed
    /// back.
    /// </summary>
    public string StartMultipartUpload(string objectName) {
      RTKCheck();
      try {
        return m_obj.StartMultipartUpload(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    /// <summary>
    /// Forwards to m_obj.UpdateBucketACL.
    /// </summary>
    public void UpdateBucketACL() {
      RTKCheck();
      try {
        m_obj.UpdateBucketACL();
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Updates the metadata for an object, toggle versioning, and/or enable/disable the object for legal hold or for a retention period.</summary>
    public void UpdateCompliance(string objectName) {
      // Calls m_obj.WriteCompliance, the counterpart of the ParseCompliance call made by
      // GetCompliance.
      RTKCheck();
      try {
        m_obj.WriteCompliance(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Sends an UpdateACL request.</summary>
    public void UpdateObjectACL(string objectName) {
      // Forwards the object name to m_obj.UpdateObjectACL.
      RTKCheck();
      try {
        m_obj.UpdateObjectACL(objectName);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }

    ///<summary>Uploads one part to a multipart upload.</summary>
    public void UploadPart(string objectName, int partNumber, string uploadId) {
      // Forwards the name, part number and upload id unchanged.
      RTKCheck();
      try {
        m_obj.UploadPart(objectName, partNumber, uploadId);
      }
      catch (BlobStorage.MailProtocolException ex) {
        throw new CloudStorageWasabiException(ex);
      }
    }
    #endregion
  }
}
