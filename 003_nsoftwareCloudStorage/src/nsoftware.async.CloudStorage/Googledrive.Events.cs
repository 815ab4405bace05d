/*
 * Exposes the Googledrive component's events and a set of its properties as thin wrappers over the
 * inner engine held in obj. Each event keeps its handler list in a field that UpdateHandler
 * changes without locking. Each Fire method builds an event-args object, copies in the engine's
 * codec charset, and calls the handlers either directly or through InvokeEvent, which posts them
 * to the InvokeThrough context and blocks until they finish. A handler exception becomes a
 * MailException with code -1, is passed to ReportEventError, and then goes to obj.V. Each property
 * forwards to an engine call and turns a MailException into a CloudStorageGoogledriveException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using nsoftware.CloudStorage;
using BlobStorage;

namespace nsoftware.@async.CloudStorage {

    public partial class Googledrive : System.ComponentModel.Component, BlobStorage.IResourceListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {

    /// <summary>
    /// Adds or removes one delegate on a handler field without taking a lock. It builds the new
    /// list from a snapshot, then publishes it only if the field still holds that snapshot. For
    /// example, if thread A reads list H while thread B publishes H+b, A's CompareExchange gets
    /// back H+b instead of H, so A loops and combines its delegate onto H+b. B's change is kept
    /// rather than overwritten.
    /// </summary>
    private static void UpdateHandler<T>(ref EventHandler<T> handler, EventHandler<T> value, bool add) {
      // The first read seeds the loop. Later rounds reuse the value that CompareExchange returned,
      // so the field is not read a second time.
      EventHandler<T> current = handler;
      EventHandler<T> expected;
      do {
        expected = current;
        // Delegate.Combine with a null list returns the added delegate. Delegate.Remove drops the
        // last matching occurrence and returns null when nothing is left, which is what the Fire
        // methods' null checks look for.
        EventHandler<T> updated = add ? (EventHandler<T>) Delegate.Combine(expected, value) : (EventHandler<T>) Delegate.Remove(expected, value);
        // CompareExchange writes updated only when handler still equals expected, and it always
        // returns the value it found. The loop ends once that value matches the snapshot the new
        // list was built from.
        current = Interlocked.CompareExchange(ref handler, updated, expected);
      } while (current != expected);
    }
    
    /// <summary>
    /// Subscribers are added and removed through UpdateHandler, so concurrent += and -= calls on
    /// this event do not lose each other's changes.
    /// </summary>
    [Description("Fires once for each resource returned when listing resources.")]
    public event EventHandler<GoogledriveResourceListEventArgs> OnResourceList {
      add { UpdateHandler(ref resourceListHandler, value, true); }
      remove { UpdateHandler(ref resourceListHandler, value, false); }
    }
    
    /// <summary>
    /// Called by the engine once per listed resource. It does nothing when no handler is attached,
    /// so the args object is only allocated when someone is listening.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireResourceList(string id, string name, string extension, string description, int resourceType, string sharedDriveId, string createdTime, string modifiedTime, long size, bool trashed) {
      if (resourceListHandler != null) {
        GoogledriveResourceListEventArgs e = new GoogledriveResourceListEventArgs();
        // The args get the engine's current codec charset along with the raw values.
        e.Charset = obj.GetCodecCharset();
        e._Id = id;
        e._Name = name;
        e._Extension = extension;
        e._Description = description;
        e._ResourceType = resourceType;
        e._SharedDriveId = sharedDriveId;
        e._CreatedTime = createdTime;
        e._ModifiedTime = modifiedTime;
        e._Size = size;
        e._Trashed = trashed;
        try {
          // Handlers are marshalled only when an InvokeThrough context is set and the calling
          // thread is not already running under it. A call that is already on that context runs
          // the handler directly instead of posting to itself and then waiting.
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(resourceListHandler, e);
          } else {
            resourceListHandler(this, e);
          }
        } catch(Exception ex) {
          // A handler exception does not escape to the engine's caller. It is wrapped with code -1
          // and a message naming the event, raised again as the Error event by ReportEventError,
          // and then passed to obj.V.
          BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the ResourceList event handler: " + ex.Message);
          ReportEventError(cex);
          obj.V(cex);
        }
      }
    }
    
    /// <summary>
    /// Like OnResourceList, this event's handler list is updated lock-free through UpdateHandler.
    /// </summary>
    [Description("Fires once for each shared drive returned when listing shared drives.")]
    public event EventHandler<GoogledriveSharedDriveListEventArgs> OnSharedDriveList {
      add { UpdateHandler(ref sharedDriveListHandler, value, true); }
      remove { UpdateHandler(ref sharedDriveListHandler, value, false); }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int capabilities, int restrictions) {
      if (sharedDriveListHandler != null) {
        GoogledriveSharedDriveListEventArgs e = new GoogledriveSharedDriveListEventArgs();
        e.Charset = obj.GetCodecCharset();
        e._Id = id;
        e._Name = name;
        e._CreatedTime = createdTime;
        e._Hidden = hidden;
        e._Capabilities = capabilities;
        e._Restrictions = restrictions;
        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(sharedDriveListHandler, e);
          } else {
            sharedDriveListHandler(this, e);
          }
        } catch(Exception ex) {
          BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the SharedDriveList event handler: " + ex.Message);
          ReportEventError(cex);
          obj.V(cex);
        }
      }
    }
    
    /// <summary>
    /// Handlers can change the Accept flag on the args. FireSSLServerAuthentication copies that
    /// flag back to the engine.
    /// </summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event EventHandler<GoogledriveSSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
      add { UpdateHandler(ref sslServerAuthHandler, value, true); }
      remove { UpdateHandler(ref sslServerAuthHandler, value, false); }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (sslServerAuthHandler != null) {
        GoogledriveSSLServerAuthenticationEventArgs e = new GoogledriveSSLServerAuthenticationEventArgs();
        e.Charset = obj.GetCodecCharset();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // The handler starts from the engine's proposed verdict in accept[0], so a handler that
        // leaves Accept untouched keeps that verdict.
        e._Accept = accept[0];
        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(sslServerAuthHandler, e);
          } else {
            sslServerAuthHandler(this, e);
          }
        } catch(Exception ex) {
          BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(cex);
          obj.V(cex);
        }
        // The write-back sits outside the try block, so it also runs after a handler has thrown.
        // Whatever value Accept held at that point is returned. When no handler is attached,
        // accept[0] is not touched at all.
        accept[0] = e._Accept;
      }
    }
    
    [Description("Shows the progress of the secure connection.")]
    public event EventHandler<GoogledriveSSLStatusEventArgs> OnSSLStatus {
      add { UpdateHandler(ref sslStatusHandler, value, true); }
      remove { UpdateHandler(ref sslStatusHandler, value, false); }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (sslStatusHandler != null) {
        GoogledriveSSLStatusEventArgs e = new GoogledriveSSLStatusEventArgs();
        e.Charset = obj.GetCodecCharset();
        e._Message = message;
        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(sslStatusHandler, e);
          } else {
            sslStatusHandler(this, e);
          }
        } catch(Exception ex) {
          BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(cex);
          obj.V(cex);
        }
      }
    }
    
    [Description("This event fires when a document starts transferring (after the headers).")]
    public event EventHandler<GoogledriveStartTransferEventArgs> OnStartTransfer {
      add { UpdateHandler(ref startTransferHandler, value, true); }
      remove { UpdateHandler(ref startTransferHandler, value, false); }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (startTransferHandler != null) {
        GoogledriveStartTransferEventArgs e = new GoogledriveStartTransferEventArgs();
        e.Charset = obj.GetCodecCharset();
        e._Direction = direction;
        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(startTransferHandler, e);
          } else {
            startTransferHandler(this, e);
          }
        } catch(Exception ex) {
          BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(cex);
          obj.V(cex);
        }
      }
    }
    
    [Description("This event is fired while a document transfers (delivers document).")]
    public event EventHandler<GoogledriveTransferEventArgs> OnTransfer {
      add { UpdateHandler(ref transferHandler, value, true); }
      remove { UpdateHandler(ref transferHandler, value, false); }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (transferHandler != null) {
        GoogledriveTransferEventArgs e = new GoogledriveTransferEventArgs();
        e.Charset = obj.GetCodecCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          if ((invoker != null) && (invoker != SynchronizationContext.Current)) {
            InvokeEvent(transferHandler, e);
          } else {
            transferHandler(this, e);
          }
        } catch(Exception ex) {
          BlobStorage.MailException cex = new BlobStorage.MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(cex);
          obj.V(cex);
        }
      }
    }

    /// <summary>
    /// Turns a wrapped handler exception into an Error event carrying the exception's code and
    /// message. The Error handler is called directly on the current thread, even when InvokeThrough
    /// is set. An exception thrown here is not caught, so it escapes the Fire method before obj.V
    /// runs.
    /// </summary>
    private void ReportEventError(BlobStorage.MailException ce) {
      if (errorHandler != null) {
        GoogledriveErrorEventArgs e = new GoogledriveErrorEventArgs();
        e._ErrorCode = ce.GetCode();
        e._Description = ce.GetMessage();
        errorHandler(this, e);
      }
    }
    
    /// <summary>
    /// Holds the context that all event calls are routed through. Leaving it null means handlers
    /// run on whichever thread raises the event.
    /// </summary>
    [System.ComponentModel.Description("If set to a valid Control, all event calls are synchronized through it.")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DefaultValue(null)]
    public System.Threading.SynchronizationContext InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    }
    
    /// <summary>
    /// Runs a handler on the invoker context and blocks the raising thread until it completes.
    /// Holding syncObj means only one marshalled event is in flight at a time for this component.
    /// </summary>
    private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
      lock (syncObj) {
        bool finished = false;
        Exception error = null;
        // Post queues the callback without waiting. The finished and error locals are captured by
        // the closure, which is how the result comes back to this thread.
        invoker.Post(delegate (object obj) {
          try {
            // DynamicInvoke calls every delegate in the handler list with the sender and args.
            onEventDelegate.DynamicInvoke(new object[]{this, onEventArgs});
          } catch (Exception ex) {
            // DynamicInvoke wraps handler failures in TargetInvocationException. The inner
            // exception is kept so the Fire method's message shows the handler's own error text.
            error = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
          } finally {
            // Setting finished in the finally block means the wait loop always ends, whether the
            // handler returned normally or threw.
            finished = true;
          }
        }, null);
        // The loop re-checks finished after each call to ThreadUtil.WaitOrDelay with syncObj and
        // 10, so it keeps waiting until the posted callback has run.
        while (!finished) {
          ThreadUtil.WaitOrDelay(syncObj, 10);
        }
        if (error != null) {
          // The handler's exception is raised again on the raising thread, where the Fire method's
          // catch block wraps it. Because it is rethrown with throw error, its stack trace starts
          // at this line.
          throw error;
        }
      }
    }
    
    /// <summary>
    /// Reading returns obj.context. Setting goes through obj.SetContext rather than assigning the
    /// field directly.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SyncRoot {
      get { return obj.context; }
      set { obj.SetContext(value); }
    }
    
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [ReadOnly(true)]
    [Category("GoogleDrive")]
    [Description("Details about the current user's account and space usage.")]
    public GDriveAccount Account {
      get {
        try {
          // A new GDriveAccount wrapper is built on each read. When the engine returns null, the
          // property returns null instead of an empty wrapper.
          BlobStorage.TransferPosition retVal = obj.TryReceive();
          return retVal != null ? new GDriveAccount(retVal) : null;
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    /// <summary>
    /// Returning false keeps the designer from writing this read-only value into generated code.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeAccount() { return false; }
    
    [System.ComponentModel.Category("GoogleDrive")]
    [System.ComponentModel.Description("OAuth 2.0 Authorization Token.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string Authorization {
      get {
        try {
          return obj.GetAccessToken();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetAccessToken(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [Category("GoogleDrive")]
    [Description("A marker indicating what page of changes to return next.")]
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ChangeMarker {
      get {
        try {
          return obj.GetFolderId();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetFolderId(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    /// <summary>
    /// Each read builds a new GDriveChangeList around the engine's current data. Callers that need
    /// a stable view should keep the returned object rather than reading the property again.
    /// </summary>
    [Category("GoogleDrive")]
    [Description("A collection of changes.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public GDriveChangeList Changes {
      get {
        try {
          return new GDriveChangeList(obj.RunLoopAsync(), true);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [Category("GoogleDrive")]
    [Description("A marker when child resources are paged.")]
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string ChildMarker {
      get {
        try {
          return obj.FinishAsync();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetEncryptionIv(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    [Category("GoogleDrive")]
    [Description("A collection of child resources.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public GDriveResourceList Children {
      get {
        try {
          return new GDriveResourceList(obj.GetAbsoluteTimeout(), true);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [System.ComponentModel.DefaultValue(GoogledriveEncryptionAlgorithms.eaAES)]
    [Category("GoogleDrive")]
    [Description("The encryption algorithm.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public GoogledriveEncryptionAlgorithms EncryptionAlgorithm {
      get {
        try {
          return (GoogledriveEncryptionAlgorithms) ((BlobStorage.TransferEngine) obj).GetEncryptionAlgorithm();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetRetryCount((int) value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [System.ComponentModel.Category("GoogleDrive")]
    [System.ComponentModel.Description("The encryption password.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string EncryptionPassword {
      get {
        try {
          return ((BlobStorage.TransferEngine) obj).GetTimeout();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetThreadUiCulture(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    [System.ComponentModel.Category("GoogleDrive")]
    [System.ComponentModel.Description("A set of properties related to firewall access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Firewall Firewall {
      get {
        try {
          BlobStorage.FirewallSettings retVal = obj.GetProxySettings();
          return retVal != null ? new Firewall(retVal) : null;
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetProxySettings(value != null ? value.Unwrap() : null);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return this.Firewall != null; }
    
    [Category("GoogleDrive")]
    [Description("The current status of the component.")]
    [DefaultValue(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [ReadOnly(true)]
    [Browsable(true)]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    [System.ComponentModel.Category("GoogleDrive")]
    [System.ComponentModel.Description("Controls the scope of the results when listing resources.")]
    [System.ComponentModel.DefaultValue(GoogledriveListResourcesScopes.lrsUser)]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public GoogledriveListResourcesScopes ListResourcesScope {
      get {
        try {
          return (GoogledriveListResourcesScopes) obj.Release();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetListResourcesScope((int) value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [Category("GoogleDrive")]
    [Description("The location of the local file.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string LocalFile {
      get {
        try {
          return ((BlobStorage.TransferEngine) obj).FinishAsync();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetLocalFilePath(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [System.ComponentModel.Category("GoogleDrive")]
    [System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [System.ComponentModel.DefaultValue("")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [Category("GoogleDrive")]
    [Description("A marker indicating what page of changes to return in the future.")]
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string NextChangeMarker {
      get {
        try {
          return obj.GetSharedDriveId();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetPath(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [ReadOnly(true)]
    [Category("GoogleDrive")]
    [Description("This property holds the OAuth Settings.")]
    public OAuthSettings OAuth {
      get {
        try {
          BlobStorage.ProfileRequest retVal = obj.GetApiService();
          return retVal != null ? new OAuthSettings(retVal) : null;
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeOAuth() { return false; }
    
    [System.ComponentModel.Category("GoogleDrive")]
    [System.ComponentModel.Description("This property includes other headers as determined by the user (optional).")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [DefaultValue("")]
    [Browsable(false)]
    public string OtherHeaders {
      get {
        try {
          return obj.CloseAsync();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.cD(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [Category("GoogleDrive")]
    [Description("Determines if local files are overwritten.")]
    [DefaultValue(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public bool Overwrite {
      get {
        try {
          return obj.GetTargetPath();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetOverwrite(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    [Category("GoogleDrive")]
    [Description("This property includes a collection of headers returned from the last request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public HeaderList ParsedHeaders {
      get {
        try {
          return new HeaderList(obj.GetParsedHeaders(), true);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [Category("GoogleDrive")]
    [Description("A marker when permissions are paged.")]
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string PermissionMarker {
      get {
        try {
          return obj.GetPageToken();
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetSupportedGroups(value);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    [Category("GoogleDrive")]
    [Description("A collection of permissions.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public GDrivePermissionList Permissions {
      get {
        try {
          return new GDrivePermissionList(obj.GetSharedDrives(), false);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }

    [Category("GoogleDrive")]
    [Description("This property includes a set of properties related to proxy access.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public Proxy Proxy {
      get {
        try {
          BlobStorage.ProxyCredential retVal = obj.GetProxy();
          return retVal != null ? new Proxy(retVal) : null;
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
      set {
        try {
          obj.SetProxy(value != null ? value.Unwrap() : null);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
    
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeProxy() { return this.Proxy != null; }

    [Category("GoogleDrive")]
    [Description("Additional query parameters to be included in the request.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    public QueryParamList QueryParams {
      get {
        try {
          return new QueryParamList(obj.GetPendingPermissions(), false);
        } catch(BlobStorage.MailException e) {
          throw new CloudStorageGoogledriveException(e);
        }
      }
    }
  }
}
