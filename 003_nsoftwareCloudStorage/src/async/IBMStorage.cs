/*
 * Exposes an S3-style cloud storage client as a designer-friendly component. Most of its
 * properties forward to one engine object, obj, and its events are raised through the public Fire*
 * methods. Each event keeps its subscribers in a private delegate field that is updated with
 * lock-free compare-and-swap loops, so concurrent subscribes and unsubscribes lose none. Each
 * Fire* method builds its event args and then either calls the handlers directly or, when
 * InvokeThrough holds a context other than the current one, posts them there and blocks until they
 * finish. A handler exception is wrapped in a MailException, reported through errorHandler, then
 * handed to obj.V, while property accessors turn MailException into
 * CloudStorageIbmstorageException.
 */
using System;
using System.ComponentModel;

using BlobStorage;

namespace nsoftware.async.CloudStorage {
	/// <summary>
	///   The IBMStorage component consumes the S3-compatible REST API exposed by cloud object storage.
	/// </summary>
	/// <remarks>
	///   <para>IBM Cloud Object Storage (COS) supports a form of the standard Amazon S3 REST API allowing users to
	/// perform the same S3 operations on their storage buckets.  COS also supports several models of use-case
	/// specific access policies that control which users have access to particular buckets and files.  Each access
	/// policy has its own set of credentials that the user must specify to perform a task.</para>
	/// 
	/// <para>The IBMStorage component allows your application to authenticate to an IBM COS instance using one of
	/// its supported authentication policies. After authentication succeeds you can list the buckets visible to
	/// that instance, create or delete buckets, list the objects contained within a particular bucket, and upload
	/// or download objects within a bucket.</para>
	/// </remarks>
	public partial class Ibmstorage : System.ComponentModel.Component, BlobStorage.ICloudComponent, BlobStorage.IPartListEvents, BlobStorage.IObjectListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {

		/// <summary>Fires once for every part returned when listing a multipart upload's parts.</summary>
		[Description("Fires once for every part returned when listing a multipart upload's parts.")]
		public event System.EventHandler<IbmstoragePartListEventArgs> OnPartList {
			// Lock-free subscribe: take a snapshot of the current delegate, build a new combined
			// delegate, and publish it with CompareExchange only if the field still holds the
			// snapshot. If another thread subscribed in between, CompareExchange returns that
			// newer delegate, seen differs from expected, and the loop retries on top of it.
			// Example: threads A and B both read null; A wins and stores A; B's exchange returns
			// A, so B retries and stores A+B.
			add {
				System.EventHandler<IbmstoragePartListEventArgs> seen = this.partListHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.partListHandler, (System.EventHandler<IbmstoragePartListEventArgs>)System.Delegate.Combine(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
			// The same compare-and-swap loop, used to unsubscribe. Delegate.Remove drops the last
			// matching occurrence of value and yields null once the list is empty, so the Fire*
			// null check then skips building event args. Removing a handler that was never added
			// leaves the list unchanged.
			remove {
				System.EventHandler<IbmstoragePartListEventArgs> seen = this.partListHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.partListHandler, (System.EventHandler<IbmstoragePartListEventArgs>)System.Delegate.Remove(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
		}

		/// <summary>
		/// Raises OnPartList with one listed part's details. It allocates nothing when there are no
		/// subscribers, and although it is public, EditorBrowsable.Never hides it from
		/// IntelliSense.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName)
		{
			if (this.partListHandler != null) {
				IbmstoragePartListEventArgs e = new IbmstoragePartListEventArgs();
				e.Charset = this.obj.Og();
				e._PartNumber = partNumber;
				e._ObjectName = objectName;
				e._LastModified = lastModified;
				e._Size = size;
				e._ETag = ETag;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try {
					// The call goes through InvokeEvent only when a context is set and the current
					// thread is not already running in it. Otherwise the handler runs inline, so
					// the thread never posts work to the same context it would then block waiting
					// on.
					if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
						this.InvokeEvent(this.partListHandler, e);
					}
					else {
						this.partListHandler(this, e);
					}
				}
				catch (System.Exception ex) {
					// Any exception from a handler, including one rethrown by InvokeEvent after
					// marshalling, is wrapped with code -1 and a prefixed message. For example, a
					// handler throwing "boom" yields "An unhandled error occurred in the PartList
					// event handler: boom".
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
					// The error is reported to errorHandler first and then passed to obj.V. If the
					// error handler itself throws, obj.V is not reached and that exception leaves
					// FirePartList.
					this.ReportEventError(ce);
					this.obj.V(ce);
				}
			}
		}

		/// <summary>Fires once for each common prefix returned when listing objects.</summary>
		[Description("Fires once for each common prefix returned when listing objects.")]
		public event System.EventHandler<IbmstoragePrefixListEventArgs> OnPrefixList {
			// The same lock-free subscribe loop as OnPartList, applied to prefixListHandler.
			add {
				System.EventHandler<IbmstoragePrefixListEventArgs> seen = this.prefixListHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.prefixListHandler, (System.EventHandler<IbmstoragePrefixListEventArgs>)System.Delegate.Combine(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
			remove {
				System.EventHandler<IbmstoragePrefixListEventArgs> seen = this.prefixListHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.prefixListHandler, (System.EventHandler<IbmstoragePrefixListEventArgs>)System.Delegate.Remove(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
		}

		/// <summary>
		/// Raises OnPrefixList for one common prefix found under bucketName, using the same
		/// dispatch and error path as FirePartList.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePrefixList(string bucketName, string prefix)
		{
			if (this.prefixListHandler != null) {
				IbmstoragePrefixListEventArgs e = new IbmstoragePrefixListEventArgs();
				e.Charset = this.obj.Og();
				e._BucketName = bucketName;
				e._Prefix = prefix;
				try {
					if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
						this.InvokeEvent(this.prefixListHandler, e);
					}
					else {
						this.prefixListHandler(this, e);
					}
				}
				catch (System.Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
					this.ReportEventError(ce);
					this.obj.V(ce);
				}
			}
		}

		/// <summary>Fires during an upload or download to indicate transfer progress.</summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event System.EventHandler<IbmstorageProgressEventArgs> OnProgress {
			// The same lock-free subscribe loop, applied to progressHandler.
			add {
				System.EventHandler<IbmstorageProgressEventArgs> seen = this.progressHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.progressHandler, (System.EventHandler<IbmstorageProgressEventArgs>)System.Delegate.Combine(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
			remove {
				System.EventHandler<IbmstorageProgressEventArgs> seen = this.progressHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.progressHandler, (System.EventHandler<IbmstorageProgressEventArgs>)System.Delegate.Remove(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
		}

		/// <summary>
		/// Raises OnProgress. direction, the byte counts and percentDone are copied into the args
		/// unchanged, with no check that percentDone lies within 0 to 100 or that bytesTransferred
		/// stays at or below totalBytes.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
		{
			if (this.progressHandler != null) {
				IbmstorageProgressEventArgs e = new IbmstorageProgressEventArgs();
				e.Charset = this.obj.Og();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
					if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
						this.InvokeEvent(this.progressHandler, e);
					}
					else {
						this.progressHandler(this, e);
					}
				}
				catch (System.Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					this.ReportEventError(ce);
					this.obj.V(ce);
				}
			}
		}

		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event System.EventHandler<IbmstorageSSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
			// The same lock-free subscribe loop, applied to sslServerAuthHandler.
			add {
				System.EventHandler<IbmstorageSSLServerAuthenticationEventArgs> seen = this.sslServerAuthHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.sslServerAuthHandler, (System.EventHandler<IbmstorageSSLServerAuthenticationEventArgs>)System.Delegate.Combine(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
			remove {
				System.EventHandler<IbmstorageSSLServerAuthenticationEventArgs> seen = this.sslServerAuthHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.sslServerAuthHandler, (System.EventHandler<IbmstorageSSLServerAuthenticationEventArgs>)System.Delegate.Remove(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
		}

		/// <summary>
		/// Raises OnSSLServerAuthentication and lets handlers change whether the certificate is
		/// accepted. accept works as an in/out array: element 0 carries the incoming decision and
		/// receives the handlers' final one. When there are subscribers, accept must have at least
		/// one element, or the indexing throws before any handler runs.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if (this.sslServerAuthHandler != null) {
				IbmstorageSSLServerAuthenticationEventArgs e = new IbmstorageSSLServerAuthenticationEventArgs();
				e.Charset = this.obj.Og();
				// certEncoded is stored by reference, not copied, so the args expose the caller's
				// own array.
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				e._Accept = accept[0];
				try {
					if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
						this.InvokeEvent(this.sslServerAuthHandler, e);
					}
					else {
						this.sslServerAuthHandler(this, e);
					}
				}
				catch (System.Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					this.ReportEventError(ce);
					this.obj.V(ce);
				}
				// The handlers' decision is copied back after the try/catch, so this also runs
				// when a handler threw and the error path returned normally. In that case the last
				// Accept value assigned to e is what the caller receives.
				accept[0] = e._Accept;
			}
		}

		/// <summary>Shows the progress of the secure connection.</summary>
		[Description("Shows the progress of the secure connection.")]
		public event System.EventHandler<IbmstorageSSLStatusEventArgs> OnSSLStatus {
			// The same lock-free subscribe loop, applied to sslStatusHandler.
			add {
				System.EventHandler<IbmstorageSSLStatusEventArgs> seen = this.sslStatusHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.sslStatusHandler, (System.EventHandler<IbmstorageSSLStatusEventArgs>)System.Delegate.Combine(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
			remove {
				System.EventHandler<IbmstorageSSLStatusEventArgs> seen = this.sslStatusHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.sslStatusHandler, (System.EventHandler<IbmstorageSSLStatusEventArgs>)System.Delegate.Remove(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
		}

		/// <summary>
		/// Raises OnSSLStatus with one progress message, using the same dispatch and error path as
		/// the other Fire* methods.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message)
		{
			if (this.sslStatusHandler != null) {
				IbmstorageSSLStatusEventArgs e = new IbmstorageSSLStatusEventArgs();
				e.Charset = this.obj.Og();
				e._Message = message;
				try {
					if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
						this.InvokeEvent(this.sslStatusHandler, e);
					}
					else {
						this.sslStatusHandler(this, e);
					}
				}
				catch (System.Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					this.ReportEventError(ce);
					this.obj.V(ce);
				}
			}
		}

		/// <summary>This event fires when a document starts transferring (after the headers).</summary>
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event System.EventHandler<IbmstorageStartTransferEventArgs> OnStartTransfer {
			// The same lock-free subscribe loop, applied to startTransferHandler.
			add {
				System.EventHandler<IbmstorageStartTransferEventArgs> seen = this.startTransferHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.startTransferHandler, (System.EventHandler<IbmstorageStartTransferEventArgs>)System.Delegate.Combine(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
			remove {
				System.EventHandler<IbmstorageStartTransferEventArgs> seen = this.startTransferHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.startTransferHandler, (System.EventHandler<IbmstorageStartTransferEventArgs>)System.Delegate.Remove(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
		}

		/// <summary>
		/// Raises OnStartTransfer, carrying only the transfer direction.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction)
		{
			if (this.startTransferHandler != null) {
				IbmstorageStartTransferEventArgs e = new IbmstorageStartTransferEventArgs();
				e.Charset = this.obj.Og();
				e._Direction = direction;
				try {
					if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
						this.InvokeEvent(this.startTransferHandler, e);
					}
					else {
						this.startTransferHandler(this, e);
					}
				}
				catch (System.Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					this.ReportEventError(ce);
					this.obj.V(ce);
				}
			}
		}

		/// <summary>This event is fired while a document transfers (delivers document).</summary>
		[Description("This event is fired while a document transfers (delivers document).")]
		public event System.EventHandler<IbmstorageTransferEventArgs> OnTransfer {
			// The same lock-free subscribe loop, applied to transferHandler.
			add {
				System.EventHandler<IbmstorageTransferEventArgs> seen = this.transferHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.transferHandler, (System.EventHandler<IbmstorageTransferEventArgs>)System.Delegate.Combine(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
			remove {
				System.EventHandler<IbmstorageTransferEventArgs> seen = this.transferHandler, expected;
				do {
					expected = seen;
					seen = System.Threading.Interlocked.CompareExchange(ref this.transferHandler, (System.EventHandler<IbmstorageTransferEventArgs>)System.Delegate.Remove(expected, value), expected);
				} while (!object.ReferenceEquals(seen, expected));
			}
		}

		/// <summary>
		/// Raises OnTransfer for one chunk of a transfer. text is assigned by reference, not
		/// copied, so the args expose the caller's own array.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (this.transferHandler != null) {
				IbmstorageTransferEventArgs e = new IbmstorageTransferEventArgs();
				e.Charset = this.obj.Og();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					if (this.invoker != null && this.invoker != System.Threading.SynchronizationContext.Current) {
						this.InvokeEvent(this.transferHandler, e);
					}
					else {
						this.transferHandler(this, e);
					}
				}
				catch (System.Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					this.ReportEventError(ce);
					this.obj.V(ce);
				}
			}
		}

		/// <summary>
		/// Turns a wrapped handler failure into an error callback carrying the exception's code and
		/// message. It calls errorHandler directly on the current thread, without the InvokeThrough
		/// marshalling the other events use, and does nothing when no error handler is subscribed.
		/// </summary>
		private void ReportEventError(MailException ce) {
			if (this.errorHandler != null) {
				IbmstorageErrorEventArgs e = new IbmstorageErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetMessage();
				this.errorHandler(this, e);
			}
		}

		///<summary>
		///<para>If set to a valid Control, all event calls are synchronized through it.</para>
		///</summary>
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		[Browsable(true)]
		[DefaultValue(null)]
		public System.Threading.SynchronizationContext InvokeThrough {
			// Backed by invoker. Null, the default, means handlers run on the thread that fires
			// them. A non-null context makes the Fire* methods marshal to it whenever they are
			// called from a different context.
			get {
				return this.invoker;
			}
			set {
				this.invoker = value;
			}
		}

		/// <summary>
		/// Runs a handler on the InvokeThrough context and blocks the firing thread until it has
		/// finished. Post is asynchronous, so the loop below keeps checking finished and calls
		/// ThreadUtil.q(syncObj, 10) between checks. It returns only after the posted callback's
		/// finally block has run.
		/// </summary>
		private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
			lock (syncObj) {
				bool finished = false;
				System.Exception error = null;
				this.invoker.Post(delegate (object foo) {
					try {
						// DynamicInvoke wraps a handler's exception in TargetInvocationException.
						// Taking InnerException recovers the handler's own exception, and ex is
						// used when there is no inner one.
						onEventDelegate.DynamicInvoke(new object[] {this, onEventArgs});
					} catch (System.Exception ex) {
						error = ex.InnerException ?? ex;
					} finally {
						// finished is set in finally so the waiting loop ends whether the handler
						// succeeded or threw.
						finished = true;
					}
				}, null);
				while (!finished) {
					ThreadUtil.q(syncObj, 10);
				}
				if (error != null) {
					// The error is rethrown on the firing thread, so the catch in the calling
					// Fire* method handles it exactly like an inline handler failure.
					throw error;
				}
			}
		}

		/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// Forwards to the engine. It is hidden from the property grid and from designer
			// serialization.
			get {
				return this.obj.z();
			}
			set {
				this.obj.N(value);
			}
		}

		/// <summary>The access key to use for authentication.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("The access key to use for authentication.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string AccessKey {
			// All properties that read from obj use this pattern: call obj and rethrow
			// MailException as a CloudStorageIbmstorageException wrapping the original, so callers
			// see the component's own exception type. Exceptions of other types pass through
			// unwrapped.
			get{
				try { return this.obj.c(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.T(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The canned access policy to apply to a bucket or object.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue(IbmstorageAccessPolicies.ptPrivate)]
		[Description("The canned access policy to apply to a bucket or object.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public IbmstorageAccessPolicies AccessPolicy {
			get{
				// The engine's int is cast straight to the enum, and C# does not validate that
				// cast, so an int with no matching member still comes back as an
				// IbmstorageAccessPolicies value. The setter sends the enum's underlying int.
				try { return (IbmstorageAccessPolicies)this.obj.I(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.n((int)value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>Selects a bucket.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("Selects a bucket.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string Bucket {
			get{
				try { return this.obj.o(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.r(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>A collection of buckets.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[Description("A collection of buckets.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3BucketList Buckets {
			get{
				// Builds a new S3BucketList on every read, so two reads return different wrapper
				// objects, and there is no setter. The second constructor argument is true here,
				// whereas Metadata passes false.
				try { return new S3BucketList(this.obj.G(), true); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>Content disposition to send for an object.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("Content disposition to send for an object.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ContentDisposition {
			get{
				try { return this.obj.D(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.m(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>Content type to send for an object.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("Content type to send for an object.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ContentType {
			get{
				try { return this.obj.k(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.J(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The encryption algorithm.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue(IbmstorageEncryptionAlgorithms.eaAES)]
		[Description("The encryption algorithm.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public IbmstorageEncryptionAlgorithms EncryptionAlgorithm {
			get{
				// Uses the same unchecked int-to-enum cast as AccessPolicy, and the setter sends
				// the underlying int.
				try { return (IbmstorageEncryptionAlgorithms)this.obj.n(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.T((int)value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The encryption password.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("The encryption password.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string EncryptionPassword {
			get{
				// obj is cast to BlobStorage.TransferEngine for both accessors; an
				// InvalidCastException from that cast would not be caught by the MailException
				// handler. Browsable(false) and Hidden keep the password out of the property grid
				// and out of designer-generated code.
				try { return ((BlobStorage.TransferEngine)(this.obj)).GetTimeout(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { ((BlobStorage.TransferEngine)(this.obj)).SetThreadUiCulture(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>A set of properties related to firewall access.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[Description("A set of properties related to firewall access.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Firewall Firewall {
			get{
				// Returns null when the engine has no proxy settings; otherwise it wraps them in a
				// new Firewall on each read.
				try { BlobStorage.FirewallSettings tmp = this.obj.GetProxySettings();
					return tmp == null ? null : new Firewall(tmp); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				// A null value is passed to the engine as null. Otherwise the engine receives the
				// settings object returned by the Firewall's Unwrap.
				try { this.obj.SetProxySettings(value == null ? null : value.Unwrap()); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}
		///<summary>
		///<para>Determines if a Firewall type should be serialized.</para>
		///</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			// Follows the designer's ShouldSerialize convention: Firewall contents are written to
			// generated code only when the getter returns non-null. Because it calls the getter,
			// an engine failure surfaces here as CloudStorageIbmstorageException.
			return this.Firewall != null;
		}

		/// <summary>Determines what happens when the server issues a redirect.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue(IbmstorageFollowRedirects.frNever)]
		[Description("Determines what happens when the server issues a redirect.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public IbmstorageFollowRedirects FollowRedirects {
			get{
				// Uses the same unchecked int-to-enum cast as AccessPolicy, and its declared
				// default is frNever.
				try { return (IbmstorageFollowRedirects)this.obj.GetSslProvider(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.cH((int)value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The current status of the component.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue(true)]
		[Description("The current status of the component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public bool Idle {
			get{
				// Read-only: there is no setter, ReadOnly(true) blocks editing in the property
				// grid, and Hidden keeps it out of designer serialization.
				try { return this.obj.GetBufferCount(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The location of the local file.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("The location of the local file.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string LocalFile {
			get{
				// Uses the same TransferEngine cast as EncryptionPassword for both get and set.
				try { return ((BlobStorage.TransferEngine)(this.obj)).FinishAsync(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { ((BlobStorage.TransferEngine)(this.obj)).SetLocalFilePath(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
		[Browsable(true)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string LocalHost {
			get{
				// Plain forwarding to the engine, with the usual MailException translation.
				try { return this.obj.GetLocalHost(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.SetLocalHost(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>A collection of metadata items.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[Description("A collection of metadata items.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public S3MetadataList Metadata {
			get{
				// Creates a new wrapper on each read and has no setter. Content visibility makes
				// the designer serialize the collection's items rather than assign the property.
				try { return new S3MetadataList(this.obj.Z(), false); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The data that was downloaded, or that should be uploaded.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public byte[] ObjectDataB {
			get{
				// The getter returns whatever obj.BB() returns. The setter stores a Clone, so
				// later changes to the caller's array do not reach the stored data, and null is
				// passed through as null.
				try { return this.obj.BB(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.Tb((value != null) ? (byte[])value.Clone() : null); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>The data that was downloaded, or that should be uploaded.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectData {
			get{
				// A text view of the same data as ObjectDataB, converted through TextConverter
				// with obj.Og(). That is the same value every event's args receive as Charset, so
				// both views and the events stay on one setting.
				try { return TextConverter.J(this.obj.BB(), this.obj.Og()); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.Tb(TextConverter.B(value, this.obj.Og())); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>
		/// Passes value, offset and length through StringUtil.a into the same Tb call the
		/// ObjectDataB setter uses. Unlike that setter, this method applies no Clone of its own.
		/// </summary>
		public void SetObjectData(byte[] value, int offset, int length) {
			try { this.obj.Tb(StringUtil.a(value, offset, length)); }
			catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
		}

		/// <summary>The delimiter string to use when listing objects.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("The delimiter string to use when listing objects.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectDelimiter {
			get{
				// Plain forwarding with MailException translation; the property is hidden from the
				// property grid and not serialized.
				try { return this.obj.Bc(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.TT(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

		/// <summary>A marker indicating what page of objects to return next.</summary>
		[Browsable(false)]
		[Category("IBMStorage")]
		[DefaultValue("")]
		[Description("A marker indicating what page of objects to return next.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectMarker {
			get{
				// Forwarded to the engine in the same way as ObjectDelimiter, and likewise kept
				// out of the property grid and designer serialization.
				try { return this.obj.BE(); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
			set {
				try { this.obj.Tp(value ); }
				catch (MailException e) { throw new CloudStorageIbmstorageException(e); }
			}
		}

	}

}
