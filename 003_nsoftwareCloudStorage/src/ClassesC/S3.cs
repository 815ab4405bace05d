/*
 * Exposes an S3 storage component whose properties forward to a backing object `obj` and whose
 * Fire* methods raise the public events. Every property accessor calls one `obj` member and
 * rethrows any MailException as CloudStorageS3Exception. Each Fire* method runs only when a
 * handler is subscribed. It builds an event-args object and then calls the handler either directly
 * or, when InvokeThrough names a different SynchronizationContext, through InvokeEvent, which
 * waits for the handler to finish. An exception from a handler is wrapped with code -1, raised to
 * the error handler through ReportEventError, and then passed to `obj.V`. The fields `invoker`,
 * `syncObj` and the handler delegates are the state these members share.
 */
#pragma warning disable 1591

using System;
using System.Threading;
using BlobStorage;

namespace nsoftware.@async.CloudStorage {
    using System.ComponentModel;

public partial class S3 : System.ComponentModel.Component, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents
{
	#region Event dispatch

	/// <summary>
	/// Runs an event handler on the `invoker` context and blocks the firing thread until it has
	/// run. Any exception the handler throws is thrown again on the firing thread, so the caller's
	/// catch block sees it just as it would after a direct call.
	/// </summary>
	private void InvokeEvent(Delegate onEventDelegate, object onEventArgs)
    {
        // Holding `syncObj` for the whole dispatch means only one marshalled event at a time can
        // be in flight through this method.
        lock (syncObj)
        {            
            // These locals are captured by the posted delegate, which sets them on the context's
            // thread while this thread checks them in the wait loop below.
            bool finished = false;
            System.Exception error = null;
            invoker.Post
                (                
                    delegate {
                        // DynamicInvoke wraps a handler's exception in a
                        // TargetInvocationException, so InnerException is taken when present to
                        // recover the handler's own exception. The finally block sets `finished`
                        // even when the handler fails, so the wait loop can end.
                        try { onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs }); }
                        catch (System.Exception ex) { error = ex.InnerException ?? ex; }
                        finally { finished = true; } 
                    }
                , null);

            while (!finished) ThreadUtil.q(syncObj, 10);
            // Reached only after the posted delegate has set `finished`, so `error` holds the
            // handler's final outcome: null on success, otherwise its exception.
            if (error != null) throw error;
        }        
    }

	/// <summary>
	/// When this is non-null and differs from SynchronizationContext.Current on the firing thread,
	/// every Fire* method sends its handler through InvokeEvent. When it is null, or when events
	/// fire on that same context, handlers run directly on the firing thread.
	/// </summary>
	[DefaultValue(null)]
	[Browsable(true)]
	[Description("If set to a valid Control, all event calls are synchronized through it.")]
	public SynchronizationContext InvokeThrough {
		get {
			return invoker;
		}
		set {
			invoker = value;
		}

	}

	/// <summary>
	/// Hidden from the designer and not serialized. Reads and writes pass straight to `obj.z` and
	/// `obj.SetContext`.
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		get {
			return obj.z();
		}
		set {
			obj.SetContext(value);
		}
	}

	#endregion Event dispatch

	#region Events

	/// <summary>
	/// Turns a MailException into S3ErrorEventArgs that carry its code and message. It raises the
	/// error event only when `errorHandler` is subscribed; otherwise the error is dropped here, and
	/// only the caller's later `obj.V` call sees it.
	/// </summary>
	private void ReportEventError(MailException ce) {
		if (errorHandler != null) {
			S3ErrorEventArgs e = new S3ErrorEventArgs();
			e._ErrorCode = ce.GetCode();
			e._Description = ce.GetMessage();
			errorHandler(this, e);
		}
	}

    /// <summary>
    /// Fires to list parts in a multi part upload.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName)
	{
		// When no handler is subscribed, no args object is built and nothing else happens, so an
		// unobserved event costs only this null check.
		if (partListHandler != null) {
			S3PartListEventArgs e = new S3PartListEventArgs();
            // Each args object takes its Charset from `obj.Og()`, the same value ObjectData uses
            // for its text conversion.
            e.Charset = obj.Og();
			e._PartNumber = partNumber;
			e._ObjectName = objectName;
			e._LastModified = lastModified;
			e._Size = size;
			e._ETag = ETag;
			e._OwnerId = ownerId;
			e._OwnerName = ownerName;
			try {
				// Two dispatch paths: marshal through InvokeEvent only when a context is set and
				// the current thread is not already on it. Otherwise the handler is called inline,
				// which also avoids posting to the current context and then blocking that same
				// context while it waits.
				if (invoker != null && invoker != SynchronizationContext.Current) InvokeEvent(partListHandler, e);
				else partListHandler(this, e);
			}
			catch (Exception ge) {
				// An exception from the handler, or one rethrown by InvokeEvent, never leaves this
				// method directly. It becomes a MailException with code -1 and a message that
				// names the event, is reported through the error event, and is then handed to
				// `obj.V`.
				MailException tempError = new MailException(ge, -1, "An unhandled error occurred in the PartList event handler: " + ge.Message);
				ReportEventError(tempError);  obj.V(tempError);
			}
		}
	}

	/// <summary>
	/// The add and remove accessors combine delegates into the private `prefixListHandler` field,
	/// which FirePrefixList checks for null before it builds any args.
	/// </summary>
	[Description("This event fires once for each common prefix returned when listing objects.")]
	public event EventHandler<S3PrefixListEventArgs> OnPrefixList {
		add { prefixListHandler += value; }
		remove { prefixListHandler -= value; }
	}
    /// <summary>
    /// Shows the prefixes that were grouped under the existing delimiter character when listing objects using the ObjectDelimiter property.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	public void FirePrefixList(string bucketName, string prefix)
	{
		// Fires once per common prefix. The handler gets the bucket name together with the prefix.
		if (prefixListHandler != null) {
			S3PrefixListEventArgs e = new S3PrefixListEventArgs();
            e.Charset = obj.Og();
			e._BucketName = bucketName;
			e._Prefix = prefix;
			try {
				// Same dispatch rule as the other Fire* methods: marshal only when `invoker` is
				// set and is not the current context.
				if (invoker != null && invoker != SynchronizationContext.Current) InvokeEvent(prefixListHandler, e);
				else prefixListHandler(this, e);
			}
			catch (Exception ge) {
				// The message names PrefixList, so a subscriber to the error event can tell which
				// handler failed.
				MailException tempError = new MailException(ge, -1, "An unhandled error occurred in the PrefixList event handler: " + ge.Message);
				ReportEventError(tempError);  obj.V(tempError);
			}
		}
	}

	/// <summary>
	/// Subscriptions are stored in `progressHandler`. FireProgress reads that field to decide
	/// whether to raise the event at all.
	/// </summary>
	[Description("This event fires during an upload or download to indicate transfer progress.")]
	public event EventHandler<S3ProgressEventArgs> OnProgress {
		add { progressHandler += value; }
		remove { progressHandler -= value; }
	}
    /// <summary>
    /// Fires while a document upload or download is in progress.
    /// <para>This event fires during an upload or download to indicate transfer progress.</para>
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
	{
		// The values in `direction`, `bytesTransferred`, `totalBytes` and `percentDone` are copied
		// into the args as given. No range is checked here.
		if (progressHandler != null) {
			S3ProgressEventArgs e = new S3ProgressEventArgs();
            e.Charset = obj.Og();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._TotalBytes = totalBytes;
			e._PercentDone = percentDone;
			try {
				// When marshalled, this call blocks until the handler has run on the target
				// context, so a slow progress handler on that context slows the transfer that
				// fires it.
				if (invoker != null && invoker != SynchronizationContext.Current) InvokeEvent(progressHandler, e);
				else progressHandler(this, e);
			}
			catch (Exception ge) {
				// This wrapping and reporting follows the same path used for every other event.
				MailException tempError = new MailException(ge, -1, "An unhandled error occurred in the Progress event handler: " + ge.Message);
				ReportEventError(tempError);  obj.V(tempError);
			}
		}
	}

	/// <summary>
	/// Handlers receive the certificate details and can change `Accept`.
	/// FireSSLServerAuthentication copies that choice back to its caller.
	/// </summary>
	[Description("Fired after the server presents its certificate to the client.")]
	public event EventHandler<S3SSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
		add { sslServerAuthenticationHandler += value; }
		remove { sslServerAuthenticationHandler -= value; }
	}
    /// <summary>
    /// Fires after the server presents its certificate to the client.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
	{
		// When no handler is subscribed, `accept[0]` is left untouched, so the caller's own
		// default stands.
		if (sslServerAuthenticationHandler != null) {
			S3SSLServerAuthenticationEventArgs e = new S3SSLServerAuthenticationEventArgs();
            e.Charset = obj.Og();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			// `accept` is a one-element in/out array. Its incoming value sets the initial `Accept`
			// that the handler sees, so a non-empty array is needed whenever a handler is
			// subscribed.
			e._Accept = accept[0];
			try {
				// Even through InvokeEvent, the handler has finished before this returns, so a
				// change it makes to `e.Accept` on the other context is in place before the
				// write-back below.
				if (invoker != null && invoker != SynchronizationContext.Current) InvokeEvent(sslServerAuthenticationHandler, e);
				else sslServerAuthenticationHandler(this, e);
			}
			catch (Exception ge) {
				// A failing handler is reported the same way as a failure in any other event.
				MailException tempError = new MailException(ge, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ge.Message);
				ReportEventError(tempError);  obj.V(tempError);
			}
			// Writes the handler's decision back after the try/catch, so it runs even when the
			// handler threw. For example, if `accept[0]` comes in false and the handler sets
			// Accept to true, `accept[0]` leaves as true. A handler that throws before changing it
			// leaves the incoming value in place.
			accept[0] = e._Accept;
		}
	}

	/// <summary>
	/// The SSL status event carries one message string for each step reported during the secure
	/// handshake.
	/// </summary>
	[Description("Shows the progress of the secure connection.")]
	public event EventHandler<S3SSLStatusEventArgs> OnSSLStatus {
		add { sslStatusHandler += value; }
		remove { sslStatusHandler -= value; }
	}
    /// <summary>
    /// Shows the progress of the secure connection.
    /// <para>Shows the progress of the secure connection by indicating the SSL/TLS handshake message currently being processed.</para>
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLStatus(string message)
	{
		// The message is copied into the args object exactly as received.
		if (sslStatusHandler != null) {
			S3SSLStatusEventArgs e = new S3SSLStatusEventArgs();
            e.Charset = obj.Og();
			e._Message = message;
			try {
				// The handler is marshalled or called inline by the same test used for every
				// event.
				if (invoker != null && invoker != SynchronizationContext.Current) InvokeEvent(sslStatusHandler, e);
				else sslStatusHandler(this, e);
			}
			catch (Exception ge) {
				// An error in a status handler goes through the error event and `obj.V`, like an
				// error in any other handler.
				MailException tempError = new MailException(ge, -1, "An unhandled error occurred in the SSLStatus event handler: " + ge.Message);
				ReportEventError(tempError);  obj.V(tempError);
			}
		}
	}

	/// <summary>
	/// `startTransferHandler` holds the subscribers. FireStartTransfer raises the event only when
	/// that field is non-null.
	/// </summary>
	[Description("This event fires when a document starts transferring (after the headers).")]
	public event EventHandler<S3StartTransferEventArgs> OnStartTransfer {
		add { startTransferHandler += value; }
		remove { startTransferHandler -= value; }
	}
    /// <summary>
    /// Fires when an upload or download initiates.
    /// <para>This event fires when a document starts transferring (after the headers).</para>
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartTransfer(int direction)
	{
		// Only the direction value is passed to handlers of this event.
		if (startTransferHandler != null) {
			S3StartTransferEventArgs e = new S3StartTransferEventArgs();
            e.Charset = obj.Og();
			e._Direction = direction;
			try {
				// Dispatch follows the `invoker` rule described at InvokeThrough.
				if (invoker != null && invoker != SynchronizationContext.Current) InvokeEvent(startTransferHandler, e);
				else startTransferHandler(this, e);
			}
			catch (Exception ge) {
				// A handler failure is converted and reported here, and the firing code continues
				// after this method.
				MailException tempError = new MailException(ge, -1, "An unhandled error occurred in the StartTransfer event handler: " + ge.Message);
				ReportEventError(tempError);  obj.V(tempError);
			}
		}
	}

	/// <summary>
	/// Handlers are kept in `transferHandler` and reached only through FireTransfer.
	/// </summary>
	[Description("This event is fired while a document transfers (delivers document).")]
	public event EventHandler<S3TransferEventArgs> OnTransfer {
		add { transferHandler += value; }
		remove { transferHandler -= value; }
	}
    /// <summary>
    /// Fires during a document download.
    /// <para>This event is fired while a document transfers (delivers document).</para>
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
	{
		// Each call carries one chunk of transferred data together with the running count and
		// percentage.
		if (transferHandler != null) {
			S3TransferEventArgs e = new S3TransferEventArgs();
            e.Charset = obj.Og();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			// The byte array received as `text` is stored on the args and reaches the handler
			// through `_TextB`.
			e._TextB = text;
			try {
				// Marshalled calls wait for the handler, so the handler runs while the transfer
				// that fires it waits.
				if (invoker != null && invoker != SynchronizationContext.Current) InvokeEvent(transferHandler, e);
				else transferHandler(this, e);
			}
			catch (Exception ge) {
				// Handler exceptions are wrapped and reported rather than passed on through this
				// method.
				MailException tempError = new MailException(ge, -1, "An unhandled error occurred in the Transfer event handler: " + ge.Message);
				ReportEventError(tempError);  obj.V(tempError);
			}
		}
	}
	#endregion Events

	#region Properties

	/// <summary>
	/// This property includes the access key to use for authentication.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes the access key to use for authentication.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public string AccessKey {
		// Every property accessor below follows one pattern: a single call into `obj`, with only
		// MailException caught and rethrown as CloudStorageS3Exception. Any other exception type
		// passes to the caller unchanged.
		get { 
			try {
				return obj.c(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The value is passed to `obj.SetRegion` exactly as given, with no check here.
		set { 
			try {
				obj.SetRegion(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the canned access policy to apply to a bucket or object.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue(S3AccessPolicies.ptPrivate)]
	[Description("This property includes the canned access policy to apply to a bucket or object.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public S3AccessPolicies AccessPolicy {
		get { 
			try {
				// The int from `obj` is cast to the enum without validation, so an undefined
				// number would come back as an unnamed S3AccessPolicies value.
				return (S3AccessPolicies) obj.GetUseMasterThread(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				// The enum is passed to `obj` as its underlying int.
				obj.n((int) value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property selects a bucket.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property selects a bucket.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public string Bucket {
		// The getter reads through `obj.GetEcdheCurves` and the setter stores through `obj.r`.
		get { 
			try {
				return obj.GetEcdheCurves(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				obj.r(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the collection of buckets.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[Description("This property includes the collection of buckets.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public S3BucketList Buckets {
		get { 
			try {
				// Every read builds a new S3BucketList over `obj.G()` with the flag `true`, so two
				// reads give two different wrapper objects.
				return new S3BucketList(obj.G(), true); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes content disposition to send for an object.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes content disposition to send for an object.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string ContentDisposition {
		// Reads go through `obj.GetAbsoluteTimeout` and writes go through `obj.m`.
		get { 
			try {
				return obj.GetAbsoluteTimeout(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				obj.m(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the content type to send for an object.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes the content type to send for an object.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string ContentType {
		// Reads use `obj.k` and writes use `obj.J`, both under the same exception conversion.
		get { 
			try {
				return obj.k(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				obj.J(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the encryption algorithm.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue(S3EncryptionAlgorithms.eaAES)]
	[Description("This property includes the encryption algorithm.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public S3EncryptionAlgorithms EncryptionAlgorithm {
		get { 
			try {
				// The algorithm is stored as an int. The setter passes the enum's underlying value
				// to `obj.SetRetryCount`.
				return (S3EncryptionAlgorithms) obj.GetEncryptionAlgorithm(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				obj.SetRetryCount((int) value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the encryption password.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes the encryption password.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string EncryptionPassword {
		get { 
			try {
				// `obj` is cast to TransferEngine here. If that cast failed, the resulting
				// InvalidCastException would not be caught by this MailException handler.
				return ((TransferEngine)obj).GetTimeout(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The setter goes through the same TransferEngine cast as the getter.
		set { 
			try {
				((TransferEngine)obj).SetThreadUiCulture(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// A set of properties related to firewall access.
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Browsable(true)]
	[Category("S3")]
	[Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		get { 
			try {
				// A null FirewallSettings reads as a null Firewall. Otherwise each read wraps the
				// settings in a new Firewall object.
				FirewallSettings firewallSettings = obj.GetProxySettings(); return firewallSettings == null ? null : new Firewall(firewallSettings); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				// Assigning null passes null to `obj`. Otherwise the wrapper's inner settings are
				// stored through `Unwrap()`.
				obj.SetProxySettings(value == null ? null : value.Unwrap()); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// Follows the designer's ShouldSerialize&lt;Property&gt; convention: Firewall is written to
	/// designer code only when the getter returns non-null.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() {
		return this.Firewall != null;
	}

	/// <summary>
	/// This property determines what happens when the server issues a redirect.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue(S3FollowRedirects.frNever)]
	[Description("This property determines what happens when the server issues a redirect.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public S3FollowRedirects FollowRedirects {
		get { 
			try {
				// The int from `obj.GetSslProvider` is cast to S3FollowRedirects without a range
				// check.
				return (S3FollowRedirects) obj.GetSslProvider(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				// The setter passes the enum to `obj.cH` as its underlying int.
				obj.cH((int) value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// The current status of the component.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue(true)]
	[Description("The current status of the component.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[ReadOnly(true)]
	public bool Idle {
		// Read-only: the value comes from `obj.GetBufferCount()`, and no setter exists.
		get { 
			try {
				return obj.GetBufferCount(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the location of the local file.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes the location of the local file.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public string LocalFile {
		get { 
			try {
				// Like EncryptionPassword, this property reaches `obj` through the TransferEngine
				// cast.
				return ((TransferEngine)obj).FinishAsync(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The path goes to `obj` through `SetLocalFilePath` on the TransferEngine cast.
		set { 
			try {
				((TransferEngine)obj).SetLocalFilePath(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string LocalHost {
		// The value is read from `obj.GetLocalHost()`.
		get { 
			try {
				return obj.GetLocalHost(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The value is stored through `obj.SetLocalHost()`.
		set { 
			try {
				obj.SetLocalHost(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes a collection of metadata items.
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Browsable(false)]
	[Category("S3")]
	[Description("This property includes a collection of metadata items.")]
	public S3MetadataList Metadata {
		get { 
			try {
				// Every read builds a new S3MetadataList over `obj.GetUseCustomEventQueue()` with
				// the flag `false`, unlike Buckets and Objects, which pass `true`.
				return new S3MetadataList(obj.GetUseCustomEventQueue(), false); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the data that were downloaded or that should be uploaded.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[Description("This property includes the data that were downloaded or that should be uploaded.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public byte[] ObjectDataB {
		// This property, ObjectData and SetObjectData all read or write the same stored data
		// through `obj.BB` and `obj.Tb`, so setting any one of them changes what the others
		// return.
		get { 
			try {
				return obj.BB(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				// The setter stores a clone of the array, so later changes to the caller's array
				// do not alter the stored data. Null is passed through as null.
				obj.Tb(value == null ? null : (byte[]) value.Clone()); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes the data that were downloaded or that should be uploaded.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes the data that were downloaded or that should be uploaded.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string ObjectData {
		get { 
			try {
				// A string view of the same bytes as ObjectDataB, converted with TextConverter
				// using the charset from `obj.Og()`.
				return TextConverter.J(obj.BB(), obj.Og()); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		set { 
			try {
				// Stores the string through the same `obj.Tb` used by ObjectDataB, converted with
				// the same charset.
				obj.Tb(TextConverter.B(value, obj.Og())); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This method sets the data that were downloaded or that should be uploaded using length and offset parameters.
	/// </summary>
	public void SetObjectData(byte[] value, int offset, int length)
	{ 
			try {
				// Stores the result of `StringUtil.a(value, offset, length)` through `obj.Tb`,
				// replacing what ObjectData and ObjectDataB return. Exceptions other than
				// MailException pass to the caller unconverted.
				obj.Tb(StringUtil.a(value, offset, length));
			}
			catch (MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
	}

	/// <summary>
	/// This property includes the delimiter string to use when listing objects.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes the delimiter string to use when listing objects.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string ObjectDelimiter {
		// The stored delimiter is what makes common prefixes come back through the PrefixList
		// event when objects are listed.
		get { 
			try {
				return obj.Bc(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The value is stored through `obj.TT`.
		set { 
			try {
				obj.TT(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes a marker indicating what page of objects to return next.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes a marker indicating what page of objects to return next.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string ObjectMarker {
		// The paging marker is read from `obj.BE`.
		get { 
			try {
				return obj.BE(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The value is stored through `obj.Tp`.
		set { 
			try {
				obj.Tp(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes a prefix used to restrict the results returned when listing objects.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes a prefix used to restrict the results returned when listing objects.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string ObjectPrefix {
		// The listing prefix is read from `obj.BI`.
		get { 
			try {
				return obj.BI(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The value is stored through `obj.Tn`.
		set { 
			try {
				obj.Tn(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes a collection of objects.
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[Description("This property includes a collection of objects.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public S3ObjectList Objects {
		get { 
			try {
				// Every read builds a new S3ObjectList over `obj.BN()` with the flag `true`.
				return new S3ObjectList(obj.BN(), true); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property includes other headers as determined by the user (optional).
	/// </summary>
	[Browsable(false)]
	[Category("S3")]
	[DefaultValue("")]
	[Description("This property includes other headers as determined by the user (optional).")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string OtherHeaders {
		// The extra headers are read from `obj.BV`.
		get { 
			try {
				return obj.BV(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The value is stored through `obj.TL`.
		set { 
			try {
				obj.TL(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	/// <summary>
	/// This property determines if local files are overwritten.
	/// </summary>
	[Browsable(true)]
	[Category("S3")]
	[DefaultValue(false)]
	[Description("This property determines if local files are overwritten.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	public bool Overwrite {
		// The getter reads `obj.GetTargetPath()`, while the setter writes through
		// `obj.SetOverwrite`.
		get { 
			try {
				return obj.GetTargetPath(); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
		// The new flag goes to `obj.SetOverwrite`, and any MailException becomes a
		// CloudStorageS3Exception.
		set { 
			try {
				obj.SetOverwrite(value); 
			}	
			catch(MailException ex) {
				throw new CloudStorageS3Exception(ex); 
			}
		} 
	}

	#endregion Properties

}
#pragma warning restore 1591
}
