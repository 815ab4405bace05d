/*
 * Exposes a set of listing, transfer and SSL events plus a group of settings properties on the
 * Azureblob component, all of them backed by the inner obj instance. Each Fire method builds an
 * event-args object and sets its Charset from obj.Og(). It then either calls the subscribed
 * handlers directly or, when InvokeThrough holds a SynchronizationContext other than the current
 * one, sends them through InvokeEvent, which posts to that context and waits. A handler exception
 * is wrapped as a MailException with code -1, raised again through the Error event by
 * ReportEventError, and then handed to obj.V. Subscriptions use lock-free compare-and-swap loops
 * on the handler fields, and every property accessor turns a MailException from obj into a
 * CloudStorageAzureblobException.
 */
using System;
using System.ComponentModel;
using System.Threading;

using nsoftware.async.CloudStorage;
using BlobStorage;
namespace nsoftware.async.CloudStorage {
  public partial class Azureblob : System.ComponentModel.Component, IBlobEvents, IBaseTransferEvents, ISslEvents {
    /// <summary>
    /// Raises MetadataList for one name/value pair of a container, blob or snapshot. When no
    /// handler is subscribed, nothing is built or run. The handlers run inline on the firing thread
    /// unless InvokeThrough names a different SynchronizationContext. In that case InvokeEvent runs
    /// them on that context and this thread waits until they finish.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMetadataList(string container, string blob, string snapshot, string name, string value)  {
      if (metadataListHandlers != null) {
        AzureblobMetadataListEventArgs e = new AzureblobMetadataListEventArgs();
        e.Charset = obj.Og();
        e._Container = container; e._Blob = blob; e._Snapshot = snapshot; e._Name = name; e._Value = value;
        try {
          // Comparing with SynchronizationContext.Current means a Fire call already running on the
          // target context calls its handlers inline rather than posting to itself and waiting.
          if((invoker != null) && (invoker != System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(metadataListHandlers, e);
          }
          else {
            metadataListHandlers(this, e);
          }
        }
        catch (Exception ex) {
          // Any handler exception ends up here, including one rethrown by InvokeEvent after it ran
          // on another context. It is wrapped with code -1 and the handler's message, reported
          // through the Error event, then passed to obj.V.
          MailException ex_ = new MailException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
          ReportEventError(ex_);
          obj.V(ex_);
        }
      }
    }

    /// <summary>
    /// The handlers are held in prefixListHandlers, which FirePrefixList reads; the add and remove
    /// accessors below are its only writers in this code.
    /// </summary>
    [Description("Fires once for each common prefix returned when listing blobs.")]
    public event System.EventHandler<AzureblobPrefixListEventArgs> OnPrefixList {
      // Lock-free subscribe: read the current delegate, build a combined one, and store it only if
      // the field still holds what was read. If another thread changed it in between,
      // CompareExchange returns the newer value and the loop retries with it. Example: two threads
      // adding A and B to a null field each build a one-handler delegate. One swap wins, and the
      // other thread sees a non-null current, recombines, and ends with both handlers.
      add {
        System.EventHandler<AzureblobPrefixListEventArgs> current = prefixListHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref prefixListHandlers, (System.EventHandler<AzureblobPrefixListEventArgs>)Delegate.Combine(seen, value), seen);
        } while (current != seen);
      }
      // Same compare-and-swap loop as add, using Delegate.Remove. Removing a handler that is not
      // subscribed leaves the list as it was, so the first CompareExchange succeeds and the loop
      // exits after one pass.
      remove {
        System.EventHandler<AzureblobPrefixListEventArgs> current = prefixListHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref prefixListHandlers, (System.EventHandler<AzureblobPrefixListEventArgs>)Delegate.Remove(seen, value), seen);
        } while (current != seen);
      }
    }
    /// <summary>
    /// Raises PrefixList once per common prefix passed in, using the same dispatch and error path
    /// as FireMetadataList.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePrefixList(string prefix)  {
      if (prefixListHandlers != null) {
        AzureblobPrefixListEventArgs e = new AzureblobPrefixListEventArgs();
        e.Charset = obj.Og();
        e._Prefix = prefix;
        try {
          if((invoker != null) && (invoker != System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(prefixListHandlers, e);
          }
          else {
            prefixListHandlers(this, e);
          }
        }
        catch (Exception ex) {
          MailException ex_ = new MailException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
          ReportEventError(ex_);
          obj.V(ex_);
        }
      }
    }

    [Description("Fires during an upload or download to indicate transfer progress.")]
    public event System.EventHandler<AzureblobProgressEventArgs> OnProgress {
      // Same compare-and-swap subscription as the other events, on progressHandlers.
      add {
        System.EventHandler<AzureblobProgressEventArgs> current = progressHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref progressHandlers, (System.EventHandler<AzureblobProgressEventArgs>)Delegate.Combine(seen, value), seen);
        } while (current != seen);
      }
      remove {
        System.EventHandler<AzureblobProgressEventArgs> current = progressHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref progressHandlers, (System.EventHandler<AzureblobProgressEventArgs>)Delegate.Remove(seen, value), seen);
        } while (current != seen);
      }
    }
    /// <summary>
    /// Copies direction, both byte counts and percentDone into the args without checking them.
    /// Nothing here ties percentDone to bytesTransferred and totalBytes, so handlers see exactly
    /// the numbers the caller passed.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)  {
      if (progressHandlers != null) {
        AzureblobProgressEventArgs e = new AzureblobProgressEventArgs();
        e.Charset = obj.Og();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._TotalBytes = totalBytes;
        e._PercentDone = percentDone;
        try {
          if((invoker != null) && (invoker != System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(progressHandlers, e);
          }
          else {
            progressHandlers(this, e);
          }
        }
        catch (Exception ex) {
          MailException ex_ = new MailException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
          ReportEventError(ex_);
          obj.V(ex_);
        }
      }
    }

    [Description("Fired after the server presents its certificate to the client.")]
    public event System.EventHandler<AzureblobSSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
      // Subscribes to certificate checks; the handlers stored here decide the value that
      // FireSSLServerAuthentication writes back to its caller.
      add {
        System.EventHandler<AzureblobSSLServerAuthenticationEventArgs> current = sslServerAuthHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref sslServerAuthHandlers, (System.EventHandler<AzureblobSSLServerAuthenticationEventArgs>)Delegate.Combine(seen, value), seen);
        } while (current != seen);
      }
      remove {
        System.EventHandler<AzureblobSSLServerAuthenticationEventArgs> current = sslServerAuthHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref sslServerAuthHandlers, (System.EventHandler<AzureblobSSLServerAuthenticationEventArgs>)Delegate.Remove(seen, value), seen);
        } while (current != seen);
      }
    }
    /// <summary>
    /// Lets handlers inspect the server certificate and change the accept decision. The one-element
    /// accept array carries the decision in and out: its first slot seeds e._Accept before the
    /// handlers run and receives the final value afterwards.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)  {
      if (sslServerAuthHandlers != null) {
        AzureblobSSLServerAuthenticationEventArgs e = new AzureblobSSLServerAuthenticationEventArgs();
        e.Charset = obj.Og();
        e._CertEncodedB = certEncoded;
        e._CertSubject = certSubject;
        e._CertIssuer = certIssuer;
        e._Status = status;
        // Only accept[0] is read, so the caller must pass an array with at least one element
        // whenever handlers are subscribed. With no handlers, the array is never touched and keeps
        // the caller's value.
        e._Accept = accept[0];
        try {
          if((invoker != null) && (invoker != System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(sslServerAuthHandlers, e);
          }
          else {
            sslServerAuthHandlers(this, e);
          }
        }
        catch (Exception ex) {
          MailException ex_ = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
          ReportEventError(ex_);
          obj.V(ex_);
        }
        // Copied back after the try/catch, so a choice made by a handler reaches the caller even
        // when a later handler threw, unless the error path itself throws. With several handlers,
        // each one sees the value the previous handler left in the same args object.
        accept[0] = e._Accept;
      }
    }

    [Description("Shows the progress of the secure connection.")]
    public event System.EventHandler<AzureblobSSLStatusEventArgs> OnSSLStatus {
      add {
        System.EventHandler<AzureblobSSLStatusEventArgs> current = sslStatusHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref sslStatusHandlers, (System.EventHandler<AzureblobSSLStatusEventArgs>)Delegate.Combine(seen, value), seen);
        } while (current != seen);
      }
      remove {
        System.EventHandler<AzureblobSSLStatusEventArgs> current = sslStatusHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref sslStatusHandlers, (System.EventHandler<AzureblobSSLStatusEventArgs>)Delegate.Remove(seen, value), seen);
        } while (current != seen);
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message)  {
      // Each status message becomes one SSLStatus call; no handlers means the message is dropped
      // here.
      if (sslStatusHandlers != null) {
        AzureblobSSLStatusEventArgs e = new AzureblobSSLStatusEventArgs();
        e.Charset = obj.Og();
        e._Message = message;
        try {
          if((invoker != null) && (invoker != System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(sslStatusHandlers, e);
          }
          else {
            sslStatusHandlers(this, e);
          }
        }
        catch (Exception ex) {
          MailException ex_ = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
          ReportEventError(ex_);
          obj.V(ex_);
        }
      }
    }

    [Description("This event fires when a document starts transferring (after the headers).")]
    public event System.EventHandler<AzureblobStartTransferEventArgs> OnStartTransfer {
      add {
        System.EventHandler<AzureblobStartTransferEventArgs> current = startTransferHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref startTransferHandlers, (System.EventHandler<AzureblobStartTransferEventArgs>)Delegate.Combine(seen, value), seen);
        } while (current != seen);
      }
      remove {
        System.EventHandler<AzureblobStartTransferEventArgs> current = startTransferHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref startTransferHandlers, (System.EventHandler<AzureblobStartTransferEventArgs>)Delegate.Remove(seen, value), seen);
        } while (current != seen);
      }
    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction)  {
      // Reports only the direction; byte counts arrive later through FireTransfer and
      // FireProgress.
      if (startTransferHandlers != null) {
        AzureblobStartTransferEventArgs e = new AzureblobStartTransferEventArgs();
        e.Charset = obj.Og();
        e._Direction = direction;
        try {
          if((invoker != null) && (invoker != System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(startTransferHandlers, e);
          }
          else {
            startTransferHandlers(this, e);
          }
        }
        catch (Exception ex) {
          MailException ex_ = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(ex_);
          obj.V(ex_);
        }
      }
    }

    [Description("This event is fired while a document transfers (delivers document).")]
    public event System.EventHandler<AzureblobTransferEventArgs> OnTransfer {
      add {
        System.EventHandler<AzureblobTransferEventArgs> current = transferHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref transferHandlers, (System.EventHandler<AzureblobTransferEventArgs>)Delegate.Combine(seen, value), seen);
        } while (current != seen);
      }
      remove {
        System.EventHandler<AzureblobTransferEventArgs> current = transferHandlers, seen;
        do {
          seen = current;
          current = Interlocked.CompareExchange(ref transferHandlers, (System.EventHandler<AzureblobTransferEventArgs>)Delegate.Remove(seen, value), seen);
        } while (current != seen);
      }
    }
    /// <summary>
    /// Hands each chunk to the Transfer handlers. The text array is assigned to _TextB as given,
    /// alongside a Charset taken from obj.Og() as in every other event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)  {
      if (transferHandlers != null) {
        AzureblobTransferEventArgs e = new AzureblobTransferEventArgs();
        e.Charset = obj.Og();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;
        try {
          if((invoker != null) && (invoker != System.Threading.SynchronizationContext.Current)) {
            InvokeEvent(transferHandlers, e);
          }
          else {
            transferHandlers(this, e);
          }
        }
        catch (Exception ex) {
          MailException ex_ = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(ex_);
          obj.V(ex_);
        }
      }
    }
    /// <summary>
    /// Raises the Error event with the code and message taken from the wrapped exception. It calls
    /// errorHandlers directly on the current thread, without going through InvokeThrough, and does
    /// nothing when no Error handler is subscribed. An exception thrown by an Error handler is not
    /// caught here, so it leaves the calling Fire method's catch block before obj.V runs.
    /// </summary>
    private void ReportEventError(MailException ipe){
      if(errorHandlers != null){
        AzureblobErrorEventArgs ea = new AzureblobErrorEventArgs();
        ea._ErrorCode = ipe.GetCode();
        ea._Description = ipe.GetMessage();
        errorHandlers(this, ea);
      }
    }

    /// <summary>
    /// Null, the default, makes every Fire method call handlers on whichever thread raises them.
    /// Setting a context makes Fire calls from other contexts post the handlers there and block
    /// until they return.
    /// </summary>
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    [DefaultValue((string)null)]
    [Browsable(true)]
    public SynchronizationContext InvokeThrough {
      get { return this.invoker; }
      set { this.invoker = value; }
    }
    /// <summary>
    /// Posts the handler call to invoker, then keeps the firing thread here until the callback's
    /// finally block sets finished. Any handler exception is rethrown on this thread, so the
    /// calling Fire method's catch block handles marshalled and inline errors the same way. The
    /// wait runs inside a lock on syncObj.
    /// </summary>
    private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs)  {
      lock( syncObj ) {
        bool finished = false;
        System.Exception error = null;
        invoker.Post(new SendOrPostCallback(delegate(object obj) {
          try {
            onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
          } catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
            // Set in finally so the waiting loop ends whether the handler returned or threw.
            finished = true;
          }
        }),null);
        // Each pass calls ThreadUtil.q with syncObj and 10, then rechecks the flag written by the
        // posted callback.
        while (!finished) {
          ThreadUtil.q(syncObj, 10);
        }
        // Rethrown on the firing thread, where the Fire method's catch block wraps it as a
        // MailException with code -1.
        if (error != null) throw error;
      }
    }

    /*<summary>Gets or sets an object that can be used to synchronize access to this component.</summary>*/
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    [Browsable(false)]
    public object SyncRoot {
      // The value is kept by obj: reads come from obj.z() and writes go to obj.SetContext, with no
      // copy held in this wrapper.
      get { return obj.z(); }
      set { obj.SetContext(value); }
    }



    /*<summary>The Azure access key to use for authentication.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The Azure access key to use for authentication.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string AccessKey {
        // Both directions go through obj.RequestId. A MailException from either one is rethrown as
        // a CloudStorageAzureblobException built from it, the same translation used by every
        // property in this class.
        get {
          try {
            return obj.RequestId();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.RequestId(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>A collection of access policies.</summary>*/
    [Category("AzureBlob")]
    [Description("A collection of access policies.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Browsable(false)]
    public AzureAccessPolicyList AccessPolicies {
      // Each read builds a new AzureAccessPolicyList over obj.RequestHeaders(), so two reads
      // return two distinct wrapper objects.
      get {
        try {
          return new AzureAccessPolicyList(obj.RequestHeaders(), false);
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }



    /*<summary>The Azure storage account name.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The Azure storage account name.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string Account {
        // Reads and writes pass straight through to obj.AccountName, with only the exception type
        // translated.
        get {
          try {
            return obj.AccountName();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.AccountName(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>OAuth 2.0 Authorization Token.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("OAuth 2.0 Authorization Token.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      public string Authorization {
        // Both the getter and the setter use obj.LeaseId. The property is Browsable and Visible,
        // unlike most others here, so designers show and serialize it.
        get {
          try {
            return obj.LeaseId();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.LeaseId(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>The data that was downloaded, or that should be uploaded.</summary>*/
    [Category("AzureBlob")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public byte[] BlobDataB {
        get {
          try {
            return obj.ContentBytes();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        // A non-null array is cloned before it is stored, so later changes to the caller's array
        // do not alter the data obj holds. Null is passed on as null.
        set {
          try {
            obj.ContentBytes((value != null)&&(value is byte[]) ? (byte[])((byte[])value).Clone() : null);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>The data that was downloaded, or that should be uploaded.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The data that was downloaded, or that should be uploaded.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string BlobData {
        // Text form of the same content that BlobDataB exposes. It is converted both ways through
        // TextConverter using obj.Og(), the same value given to each event's Charset, so a string
        // written here and read back depends on that value.
        get {
          try {
            return TextConverter.J(obj.ContentBytes(), obj.Og());
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.ContentBytes(TextConverter.B(value, obj.Og()));
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }
      /// <summary>
      /// Stores part of an array as the blob content: value, offset and length go through
      /// StringUtil.a, and the result is what BlobDataB and BlobData then read back from
      /// obj.ContentBytes.
      /// </summary>
      public void SetBlobData(byte[] value, int offset, int length) {
        try {
          obj.ContentBytes(StringUtil.a(value, offset, length));
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }



    /*<summary>The delimiter string to use when listing blobs.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The delimiter string to use when listing blobs.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string BlobDelimiter {
        // Getter and setter both use obj.BlobName; the value set here is what obj holds for the
        // next listing call.
        get {
          try {
            return obj.BlobName();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.BlobName(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>A marker indicating what page of blobs to return next.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("A marker indicating what page of blobs to return next.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string BlobMarker {
        // Both directions use obj.ContainerName; the marker is read back from obj after each
        // listing, so the last page's value can be passed again.
        get {
          try {
            return obj.ContainerName();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.ContainerName(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>A collection of blobs.</summary>*/
    [Category("AzureBlob")]
    [Description("A collection of blobs.")]
      [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public AzureBlobBlobList Blobs {
      // Each read builds a new AzureBlobBlobList over obj.ResponseHeaders().
      get {
        try {
          return new AzureBlobBlobList(obj.ResponseHeaders(), false);
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }



    /*<summary>A collection of blocks.</summary>*/
    [Category("AzureBlob")]
    [Description("A collection of blocks.")]
      [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public AzureBlobBlockList Blocks {
      // Each read builds a new AzureBlobBlockList over obj.BlockEntries().
      get {
        try {
          return new AzureBlobBlockList(obj.BlockEntries(), false);
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }



    /*<summary>Selects a container.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("Selects a container.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string Container {
        // Getter and setter both go through obj.BlobPath.
        get {
          try {
            return obj.BlobPath();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.BlobPath(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>A marker indicating what page of containers to return next.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("A marker indicating what page of containers to return next.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string ContainerMarker {
        // Both directions use obj.CopySource.
        get {
          try {
            return obj.CopySource();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.CopySource(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>A collection of containers.</summary>*/
    [Category("AzureBlob")]
    [Description("A collection of containers.")]
      [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public AzureBlobContainerList Containers {
      // Unlike the other collection properties in this class, this one passes true as the list's
      // second argument and is marked Visible to designers rather than Content.
      get {
        try {
          return new AzureBlobContainerList(obj.PageRanges(), true);
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }



    /*<summary>The encryption algorithm.</summary>*/
      
    [Category("AzureBlob")]
    [Description("The encryption algorithm.")]
    [DefaultValue(AzureblobEncryptionAlgorithms.eaAES)]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public AzureblobEncryptionAlgorithms EncryptionAlgorithm {
      // The int from obj.GetEncryptionAlgorithm is cast to the enum without validation, so a
      // number outside the named values comes back as that raw number.
      get {
        try {
          return (AzureblobEncryptionAlgorithms) obj.GetEncryptionAlgorithm();
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
      set {
        try {
          obj.SetRetryCount((int) value);
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }



    /*<summary>The encryption password.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The encryption password.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string EncryptionPassword {
        get {
          try {
            // obj is cast to TransferEngine before the read. If that cast fails, it throws
            // InvalidCastException, which the MailException catch does not translate.
            return ((TransferEngine)obj).GetTimeout();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.SetThreadUiCulture(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>A set of properties related to firewall access.</summary>*/
    [Category("AzureBlob")]
    [Description("A set of properties related to firewall access.")]
      [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public Firewall Firewall {
      // Returns null when obj has no proxy settings; otherwise each read wraps the
      // FirewallSettings in a new Firewall object.
      get {
        try {
          FirewallSettings cfg = obj.GetProxySettings();
          return (cfg != null) ? new Firewall(cfg) : null;
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
      set {
        try {
          // Setting null passes null to obj.SetProxySettings; otherwise the Firewall's unwrapped
          // settings are handed over.
          obj.SetProxySettings(value != null ? value.Unwrap() : null);
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }
    /// <summary>
    /// Follows the designer's ShouldSerialize naming pattern: the Firewall is written out only when
    /// the getter returns a non-null object.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeFirewall() { return this.Firewall != null; }




    /*<summary>The current status of the component.</summary>*/
      
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("The current status of the component.")]
    [Category("AzureBlob")]
    [ReadOnly(true)]
    [DefaultValue(true)]
    public bool Idle {
      // Read-only, with no setter, so the value changes only through obj. The DefaultValue of true
      // is a designer hint and is not applied by this code.
      get {
        try {
          return obj.GetBufferCount();
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }



    /*<summary>The lease Id to include when making requests.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The lease Id to include when making requests.")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string LeaseId {
        // Reads and writes go through obj.Marker.
        get {
          try {
            return obj.Marker();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.Marker(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>The location of the local file.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The location of the local file.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      public string LocalFile {
        get {
          try {
            // Like EncryptionPassword, the getter casts obj to TransferEngine first, while the
            // setter calls obj.SetLocalFilePath directly.
            return ((TransferEngine)obj).FinishAsync();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.SetLocalFilePath(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>*/
    [DefaultValue("")]
    [Category("AzureBlob")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public string LocalHost {
        get {
          try {
            // Pass-through to obj.GetLocalHost and obj.SetLocalHost, with only the exception type
            // translated.
            return obj.GetLocalHost();
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
        set {
          try {
            obj.SetLocalHost(value);
          }
          catch (MailException e) {
            throw new CloudStorageAzureblobException(e);
          }
        }
      }



    /*<summary>A collection of metadata items.</summary>*/
    [Category("AzureBlob")]
    [Description("A collection of metadata items.")]
      [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public AzureMetadataList Metadata {
      get {
        try {
          // Each read builds a new AzureMetadataList over obj.ItemMetadata().
          return new AzureMetadataList(obj.ItemMetadata(), false);
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }



    /*<summary>This property holds the OAuth Settings.</summary>*/
    [Category("AzureBlob")]
    [Description("This property holds the OAuth Settings.")]
    [Browsable(false)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public OAuthSettings OAuth {
      get {
        try {
          // Returns null when obj has no client settings; otherwise each read wraps them in a new
          // OAuthSettings object.
          ProfileRequest cfg = obj.GetClientSettings();
          return (cfg != null) ? new OAuthSettings(cfg) : null;
        }
        catch (MailException e) {
          throw new CloudStorageAzureblobException(e);
        }
      }
    }
    /// <summary>
    /// Always returns false, so designers never serialize OAuth even though the getter can return
    /// an object.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeOAuth() { return false; }


  }
}
