/*
 * Raises the Backblazeb2 component's events and exposes its settings as properties, nearly all of
 * which forward to the inner object `obj`. Each OnX event keeps its subscribers in a delegate
 * field that add and remove update without locks, through a CompareExchange retry loop. Each FireX
 * method packs its arguments and obj's codec charset into an args object. It then calls the
 * handlers directly or marshals them through InvokeEvent onto the InvokeThrough context. A handler
 * exception becomes a MailException that goes to the Error handlers and to obj.FireAndKeepError
 * instead of reaching the caller. The properties call obj and rethrow any MailException as
 * CloudStorageBackblazeb2Exception.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using BlobStorage;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {

	public partial class Backblazeb2 : Component, IFileListEventsV2, IBaseTransferEvents, ISslEvents {

		/// <summary>
		/// Delivers one bucket id, file id, name and value to the MetadataList subscribers. If no
		/// handler is attached, nothing is built or called.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMetadataList(string bucketId, string fileId, string name, string value) {
			if (metadataListHandler != null) {
				Backblazeb2MetadataListEventArgs e = new Backblazeb2MetadataListEventArgs();
				// Copies obj's current codec charset into the args, so the args convert text with
				// the same charset that the FileData property uses.
				e.Charset = obj.GetCodecCharset();
				e._BucketId = bucketId;
				e._FileId = fileId;
				e._Name = name;
				e._Value = value;
				try {
					// Marshals only when a context is set and the calling thread is not already on
					// it. Posting from the target context itself would make InvokeEvent wait for a
					// callback that can only run on the thread that is waiting.
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(metadataListHandler, e);
					} else {
						metadataListHandler(this, e);
					}
				} catch (Exception ex) {
					// Handler failures are caught and not rethrown. They are wrapped with code -1
					// and the handler's message, so the operation that fired the event continues.
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
					// Reports to the Error subscribers first, then records the error on obj
					// through FireAndKeepError.
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}


		/// <summary>
		/// Only the field partListHandler holds the subscribers; FirePartList reads it, and these
		/// accessors replace it.
		/// </summary>
		[Description("Fires once for each part returned when listing a multipart upload's parts.")]
		public event System.EventHandler<Backblazeb2PartListEventArgs> OnPartList {
			// Lock-free add: it reads the current list, builds a combined list and stores it only
			// if the field still equals the value it read. If another thread changed the field in
			// between, CompareExchange returns the newer value, so next != prev and the loop
			// retries with it. For example, when handlers A and B are added at once, one thread
			// loses the race and combines again onto the list that already holds the other
			// handler.
			add {
				System.EventHandler<Backblazeb2PartListEventArgs> prev;
				System.EventHandler<Backblazeb2PartListEventArgs> next = partListHandler;
				do {
					prev = next;
					// Delegate.Combine returns a new delegate and leaves prev unchanged. A fire in
					// progress that already read the field therefore keeps a consistent list.
					System.EventHandler<Backblazeb2PartListEventArgs> after = (System.EventHandler<Backblazeb2PartListEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref partListHandler, after, prev);
				} while (next != prev);
			}
			// Mirrors add. If value is not subscribed, Delegate.Remove returns prev itself, so the
			// exchange stores the same list and the loop ends after one pass. Removing the last
			// handler leaves the field null, which turns FirePartList into a no-op.
			remove {
				System.EventHandler<Backblazeb2PartListEventArgs> prev;
				System.EventHandler<Backblazeb2PartListEventArgs> next = partListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2PartListEventArgs> after = (System.EventHandler<Backblazeb2PartListEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref partListHandler, after, prev);
				} while (next != prev);
			}
		}

		/// <summary>
		/// Passes one part's number, multipart file id, size, created time and SHA-1 hash to the
		/// subscribers. The values are copied into the args exactly as the caller supplied them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string multipartFileId, long size, long createdTime, string SHA1Hash) {
			if (partListHandler != null) {
				Backblazeb2PartListEventArgs e = new Backblazeb2PartListEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._PartNumber = partNumber;
				e._MultipartFileId = multipartFileId;
				e._Size = size;
				e._CreatedTime = createdTime;
				e._SHA1Hash = SHA1Hash;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(partListHandler, e);
					} else {
						partListHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}


		/// <summary>
		/// Uses the same lock-free add/remove pattern as OnPartList, on the field progressHandler.
		/// </summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event System.EventHandler<Backblazeb2ProgressEventArgs> OnProgress {
			add {
				System.EventHandler<Backblazeb2ProgressEventArgs> prev;
				System.EventHandler<Backblazeb2ProgressEventArgs> next = progressHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2ProgressEventArgs> after = (System.EventHandler<Backblazeb2ProgressEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref progressHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2ProgressEventArgs> prev;
				System.EventHandler<Backblazeb2ProgressEventArgs> next = progressHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2ProgressEventArgs> after = (System.EventHandler<Backblazeb2ProgressEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref progressHandler, after, prev);
				} while (next != prev);
			}
		}

		/// <summary>
		/// Forwards direction, byte counts and percentage as given. Nothing is computed here, so
		/// the caller must keep percentDone consistent with bytesTransferred and totalBytes.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (progressHandler != null) {
				Backblazeb2ProgressEventArgs e = new Backblazeb2ProgressEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(progressHandler, e);
					} else {
						progressHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}


		/// <summary>
		/// Subscribers are stored in sslServerAuthHandler. FireSSLServerAuthentication reads their
		/// decision back from the args.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
			add {
				System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> prev;
				System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> next = sslServerAuthHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> after = (System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref sslServerAuthHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> prev;
				System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> next = sslServerAuthHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> after = (System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref sslServerAuthHandler, after, prev);
				} while (next != prev);
			}
		}

		/// <summary>
		/// accept is an in/out parameter and must hold at least one element. accept[0] seeds the
		/// args, and afterwards it receives whatever the handlers left in the args.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (sslServerAuthHandler != null) {
				Backblazeb2SSLServerAuthenticationEventArgs e = new Backblazeb2SSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// Reading accept[0] happens before the try block, so a null or empty array throws
				// straight to the caller instead of being reported as a handler error.
				e._Accept = accept[0];
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(sslServerAuthHandler, e);
					} else {
						sslServerAuthHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
				// Runs after the try/catch, so a value a handler set before it threw still reaches
				// the caller. For example, if the caller passes {false} and a handler sets Accept
				// to true, accept[0] becomes true. With no subscribers the whole block is skipped
				// and accept keeps the caller's value.
				accept[0] = e._Accept;
			}
		}


		/// <summary>
		/// Uses the same lock-free add/remove pattern, on the field sslStatusHandler.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event System.EventHandler<Backblazeb2SSLStatusEventArgs> OnSSLStatus {
			add {
				System.EventHandler<Backblazeb2SSLStatusEventArgs> prev;
				System.EventHandler<Backblazeb2SSLStatusEventArgs> next = sslStatusHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2SSLStatusEventArgs> after = (System.EventHandler<Backblazeb2SSLStatusEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref sslStatusHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2SSLStatusEventArgs> prev;
				System.EventHandler<Backblazeb2SSLStatusEventArgs> next = sslStatusHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2SSLStatusEventArgs> after = (System.EventHandler<Backblazeb2SSLStatusEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref sslStatusHandler, after, prev);
				} while (next != prev);
			}
		}

		/// <summary>
		/// Passes one status message to the SSLStatus subscribers, along with the codec charset.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (sslStatusHandler != null) {
				Backblazeb2SSLStatusEventArgs e = new Backblazeb2SSLStatusEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Message = message;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(sslStatusHandler, e);
					} else {
						sslStatusHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}


		/// <summary>
		/// Uses the same lock-free add/remove pattern, on the field startTransferHandler.
		/// </summary>
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event System.EventHandler<Backblazeb2StartTransferEventArgs> OnStartTransfer {
			add {
				System.EventHandler<Backblazeb2StartTransferEventArgs> prev;
				System.EventHandler<Backblazeb2StartTransferEventArgs> next = startTransferHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2StartTransferEventArgs> after = (System.EventHandler<Backblazeb2StartTransferEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref startTransferHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2StartTransferEventArgs> prev;
				System.EventHandler<Backblazeb2StartTransferEventArgs> next = startTransferHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2StartTransferEventArgs> after = (System.EventHandler<Backblazeb2StartTransferEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref startTransferHandler, after, prev);
				} while (next != prev);
			}
		}

		/// <summary>
		/// Passes only the direction value to the StartTransfer subscribers; the meaning of each
		/// direction is set by the caller.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (startTransferHandler != null) {
				Backblazeb2StartTransferEventArgs e = new Backblazeb2StartTransferEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Direction = direction;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(startTransferHandler, e);
					} else {
						startTransferHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}


		/// <summary>
		/// Uses the same lock-free add/remove pattern, on the field transferHandler.
		/// </summary>
		[Description("This event is fired while a document transfers (delivers document).")]
		public event System.EventHandler<Backblazeb2TransferEventArgs> OnTransfer {
			add {
				System.EventHandler<Backblazeb2TransferEventArgs> prev;
				System.EventHandler<Backblazeb2TransferEventArgs> next = transferHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2TransferEventArgs> after = (System.EventHandler<Backblazeb2TransferEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref transferHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2TransferEventArgs> prev;
				System.EventHandler<Backblazeb2TransferEventArgs> next = transferHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2TransferEventArgs> after = (System.EventHandler<Backblazeb2TransferEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref transferHandler, after, prev);
				} while (next != prev);
			}
		}

		/// <summary>
		/// The text array is stored by reference in the args and not copied here. A handler
		/// therefore sees the same buffer the caller passed.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (transferHandler != null) {
				Backblazeb2TransferEventArgs e = new Backblazeb2TransferEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._TextB = text;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(transferHandler, e);
					} else {
						transferHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}

		/// <summary>
		/// Turns a wrapped handler failure into an Error event carrying its code and message. The
		/// Error handlers run directly on the current thread, not through InvokeEvent. An exception
		/// thrown by an Error handler is not caught here: it leaves the Fire method's catch block,
		/// and obj.FireAndKeepError is then skipped.
		/// </summary>
		private void ReportEventError(MailException ce) {
			if (errorHandler != null) {
				Backblazeb2ErrorEventArgs e = new Backblazeb2ErrorEventArgs();
				e._ErrorCode = ce.GetCode();
				e._Description = ce.GetMessage();
				errorHandler(this, e);
			}
		}

		/// <summary>
		/// If set to a valid Control, all event calls are synchronized through it.
		/// </summary>
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		[DefaultValue(null)]
		[Browsable(true)]
		public SynchronizationContext InvokeThrough {
			// Returns the context that every Fire method checks at the moment it fires.
			get { return invoker; }
			// Setting null turns marshalling off, so handlers then always run on whichever thread
			// fires the event. The new value applies from the next fire onward.
			set { invoker = value; }
		}

		/// <summary>
		/// Runs the handlers on the invoker context and blocks the firing thread until they finish,
		/// so the event behaves synchronously for the caller. The lock on syncObj serializes
		/// concurrent marshalled events from this component. Any handler exception is rethrown on
		/// the firing thread, where the Fire method's catch wraps and reports it.
		/// </summary>
		private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
			lock (syncObj) {
				bool finished = false;
				System.Exception error = null;
				// Post queues the callback and returns immediately, which is why the flags below
				// are needed. Inside this callback, obj is the post state (null here), not the
				// component's obj field.
				invoker.Post(delegate(object obj) {
					try {
						// DynamicInvoke calls every subscriber in the multicast list, passing this
						// component as the sender.
						onEventDelegate.DynamicInvoke(new object[] {this, onEventArgs});
					} catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
						// Set in finally, so the waiting loop ends whether the handler succeeded
						// or failed.
						finished = true;
					}
				}, null);
				// Polls until the callback has run, calling PlatformUtil.WaitOnMonitor on syncObj
				// between checks. If the context never runs posted work, the firing thread waits
				// here indefinitely.
				while (!finished) {
					PlatformUtil.WaitOnMonitor(syncObj, 10);
				}
				// Rethrowing the captured exception with `throw error` resets its stack trace to
				// this line.
				if (error != null) throw error;
			}
		}

		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// The value goes through obj.SetContext, and the getter reads obj.context back. obj
			// owns the stored object.
			set { obj.SetContext(value); }
			// Returns obj's stored context object.
			get { return obj.context; }
		}

		/// <summary>
		/// Details about the account and restrictions associated with currently-authenticated application key.
		/// </summary>
		[ReadOnly(true)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Details about the account and restrictions associated with currently-authenticated application key.")]
		[Category("BackblazeB2")]
		public B2Account Account {
			// Each read asks obj for fresh account info and wraps it in a new B2Account. A null
			// result stays null.
			get {
				try {
					B2AccountInfo ret = obj.GetAccount();
					return ret == null ? null : new B2Account(ret);
				} catch (MailException ex) {
					// Like every property here, this converts an internal MailException into the
					// component's public exception type.
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}
		/// <summary>
		/// By the standard designer ShouldSerialize convention, returning false keeps the designer
		/// from ever writing this read-only value into generated code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeAccount() {
			return false;
		}

		/// <summary>
		/// A marker indicating what page of application keys to return next.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("A marker indicating what page of application keys to return next.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string AppKeyMarker {
			// Reads the marker obj currently holds. It can be set before a listing call to
			// continue from a given page.
			get {
				try {
					return obj.GetAppKeyMarker();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stores the marker in obj, and the next app-key listing starts from there.
			set {
				try {
					obj.SetAppKeyMarker(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// A collection of application keys.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("A collection of application keys.")]
		[Category("BackblazeB2")]
		public B2AppKeyList AppKeys {
			// Every read builds a new B2AppKeyList wrapper around the result of obj.GetAppKeys().
			get {
				try {
					return new B2AppKeyList(obj.GetAppKeys(), true);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		///   <para>The application key to use for authentication.</para>
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("The application key to use for authentication.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string ApplicationKey {
			// Reads the key obj currently stores.
			get {
				try {
					return obj.GetApplicationKey();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stored through SetApplicationKeyValue on obj, which is not the same method as the
			// getter uses.
			set {
				try {
					obj.SetApplicationKeyValue(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The application key Id to use for authentication.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("The application key Id to use for authentication.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string ApplicationKeyId {
			// Reads the key id from obj.
			get {
				try {
					return obj.GetApplicationKeyId();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stored through SetApplicationKeyIdValue. The key id and the key are kept separately
			// on obj.
			set {
				try {
					obj.SetApplicationKeyIdValue(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// A collection of buckets.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("A collection of buckets.")]
		[Category("BackblazeB2")]
		public B2BucketList Buckets {
			// Every read builds a new B2BucketList wrapper around obj.GetBuckets().
			get {
				try {
					return new B2BucketList(obj.GetBuckets(), true);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The content type to send for a file.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The content type to send for a file.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string ContentType {
			// Reads the content type from obj.
			get {
				try {
					return obj.GetContentType();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stores the content type on obj for the file operations that send it.
			set {
				try {
					obj.SetContentType(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The delimiter string to use when listing files.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The delimiter string to use when listing files.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string Delimiter {
			// Reads the listing delimiter from obj.
			get {
				try {
					return obj.GetDelimiter();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stores the delimiter on obj, where file listings read it.
			set {
				try {
					obj.SetDelimiter(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The encryption algorithm.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("The encryption algorithm.")]
		[Category("BackblazeB2")]
		[DefaultValue(Backblazeb2EncryptionAlgorithms.eaAES)]
		public Backblazeb2EncryptionAlgorithms EncryptionAlgorithm {
			get {
				try {
					return (Backblazeb2EncryptionAlgorithms) ((TransferEngine) obj).GetEncryptionAlgorithm();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			set {
				try {
					obj.SetRetryCount((int) value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The encryption password.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The encryption password.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string EncryptionPassword {
			get {
				try {
					return ((TransferEngine) obj).GetTimeout();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			set {
				try {
					obj.SetThreadUiCulture(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The data that was downloaded, or that should be uploaded.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Category("BackblazeB2")]
		public byte[] FileDataB {
			// Returns the array from obj.GetFileData() without cloning it, unlike the setter.
			get {
				try {
					return obj.GetFileData();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// The array is cloned before it is stored, so the caller's later edits to its own
			// array do not change the data to upload. Null is stored as null.
			set {
				try {
					obj.SetFileData(value == null ? null : (byte[]) value.Clone());
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The data that was downloaded, or that should be uploaded.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string FileData {
			// Decodes the same stored bytes as FileDataB with obj's codec charset. The string and
			// byte views therefore share one buffer.
			get {
				try {
					return TextConverter.GetString(obj.GetFileData(), obj.GetCodecCharset());
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Encodes the string with obj's codec charset and replaces the stored bytes, so
			// FileDataB then returns the encoded form.
			set {
				try {
					obj.SetFileData(TextConverter.GetBytes(value, obj.GetCodecCharset()));
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}
		/// <summary>
		/// Stores the result of StringUtil.CopyRange over value, offset and length, rather than the
		/// caller's array itself. The range rules are those of CopyRange.
		/// </summary>
		public void SetFileData(byte[] value, int offset, int length) {
			try {
				obj.SetFileData(StringUtil.CopyRange(value, offset, length));
			} catch (MailException ex) {
				throw new CloudStorageBackblazeb2Exception(ex);
			}
		}

		/// <summary>
		/// A marker indicating what page of files to return next.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("A marker indicating what page of files to return next.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string FileMarker {
			// Reads the file-page marker from obj.
			get {
				try {
					return obj.GetFileMarker();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stores the marker on obj, where the next file listing reads it.
			set {
				try {
					obj.SetFileMarker(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// A collection of files.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("A collection of files.")]
		[Category("BackblazeB2")]
		public B2FileList Files {
			// Every read builds a new B2FileList wrapper around obj.GetFiles().
			get {
				try {
					return new B2FileList(obj.GetFiles(), true);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
		[Category("BackblazeB2")]
		public Firewall Firewall {
			// Wraps obj's proxy settings in a new Firewall object on every read. A null result
			// stays null.
			get {
				try {
					FirewallSettings ret = obj.GetProxySettings();
					return ret == null ? null : new Firewall(ret);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stores the unwrapped settings on obj. Null clears them, since null is passed through
			// without calling Unwrap.
			set {
				try {
					obj.SetProxySettings(value == null ? null : value.Unwrap());
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}
		/// <summary>
		/// The designer persists Firewall only when the getter returns an object. Because the
		/// getter builds a new wrapper each time, this makes one extra call to obj.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return this.Firewall != null;
		}

		/// <summary>
		/// The current status of the component.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The current status of the component.")]
		[Category("BackblazeB2")]
		[ReadOnly(true)]
		[DefaultValue(true)]
		public bool Idle {
			// True exactly when the TransferEngine view of obj reports no active transfer. The
			// getter casts obj, so obj must be a TransferEngine.
			get {
				try {
					return !((TransferEngine) obj).IsTransferActive();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		///   <para>The location of the local file.</para>
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("The location of the local file.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string LocalFile {
			get {
				try {
					return ((TransferEngine) obj).FinishAsync();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Casts obj to TransferEngine and hands the path to SetLocalFilePath.
			set {
				try {
					((TransferEngine) obj).SetLocalFilePath(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string LocalHost {
			// Reads the local host or interface from obj.
			get {
				try {
					return obj.GetLocalHost();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stores it on obj, where it is used when connections are opened.
			set {
				try {
					obj.SetLocalHost(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// A collection of metadata items.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A collection of metadata items.")]
		[Category("BackblazeB2")]
		public B2MetadataList Metadata {
			// Every read builds a new B2MetadataList wrapper around obj.GetMetadata(), passing
			// false where the other list wrappers pass true.
			get {
				try {
					return new B2MetadataList(obj.GetMetadata(), false);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}

		/// <summary>
		/// This property includes other headers as determined by the user (optional).
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes other headers as determined by the user (optional).")]
		[Category("BackblazeB2")]
		[DefaultValue("")]
		public string OtherHeaders {
			// Reads the extra header text stored on obj.
			get {
				try {
					return obj.GetOtherHeaders();
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
			// Stores the header text on obj as given; it is not parsed or checked here.
			set {
				try {
					obj.SetOtherHeaders(value);
				} catch (MailException ex) {
					throw new CloudStorageBackblazeb2Exception(ex);
				}
			}
		}
	}
}
