/*
 * Exposes a DigitalOcean storage component whose settings and operations live in a shared
 * ComponentCore object. Each property here reads or writes a ComponentCore value and turns a
 * MailException into a CloudStorageDigitaloceanException. Enum-typed settings cross that boundary
 * as int casts, and text object data is converted with the core's charset. In the other direction,
 * the core calls the public Fire methods, which build event arguments and run the attached
 * handlers. A handler runs either directly or, when InvokeThrough holds another
 * SynchronizationContext, by being posted there while the raising thread blocks until it returns.
 */
namespace nsoftware.async.CloudStorage {
	using System;
	using System.ComponentModel;
	using System.Security;
	using System.Threading;
	using BlobStorage;

	public partial class Digitalocean : Component, ICloudStorageCore, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents {


		/// <summary>
		/// Like the other settings below, the value is stored only in ComponentCore, so the
		/// accessors keep no state of their own. The try/catch in each accessor makes callers see
		/// CloudStorageDigitaloceanException instead of the core's MailException.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("The access key to use for authentication.")]
		[DefaultValue("")]
		public string AccessKey {
			get {
				try {
					return ComponentCore.GetAccessKey();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetAccessKey((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("The canned access policy to apply to a bucket or object.")]
		[DefaultValue(DigitaloceanAccessPolicies.ptPrivate)]
		public DigitaloceanAccessPolicies AccessPolicy {
			get {
				try {
					// The core keeps the policy as an int, and the cast maps it back onto
					// DigitaloceanAccessPolicies. A number outside the enum's members would still
					// cast without error, since C# enum casts do not check range.
					return (DigitaloceanAccessPolicies)ComponentCore.GetAccessPolicy();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetAccessPolicy((int)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("Selects a bucket.")]
		[DefaultValue("")]
		public string Bucket {
			get {
				try {
					return ComponentCore.GetBucket();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetBucket((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("A collection of buckets.")]
		public S3BucketList Buckets {
			get {
				try {
					// A new S3BucketList is built around the core's list on every read, so two
					// reads give two distinct wrapper objects. The property has no setter.
					return new S3BucketList(ComponentCore.GetBuckets(), true);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("Content disposition to send for an object.")]
		[DefaultValue("")]
		public string ContentDisposition {
			get {
				try {
					return ComponentCore.GetContentDisposition();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetContentDisposition((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("Content type to send for an object.")]
		[DefaultValue("")]
		public string ContentType {
			get {
				try {
					return ComponentCore.GetContentType();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetContentType((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("The encryption algorithm.")]
		[DefaultValue(DigitaloceanEncryptionAlgorithms.eaAES)]
		public DigitaloceanEncryptionAlgorithms EncryptionAlgorithm {
			get {
				try {
					return (DigitaloceanEncryptionAlgorithms)ComponentCore.GetEncryptionAlgorithm();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetEncryptionAlgorithm((int)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		/// <summary>
		/// Hidden from designer serialization, so the designer never writes this value into
		/// generated initialization code.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The encryption password.")]
		[DefaultValue("")]
		public string EncryptionPassword {
			get {
				try {
					return ((TransferEngine)ComponentCore).GetTimeout();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					((TransferEngine)ComponentCore).SetThreadUiCulture((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("DigitalOcean")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					// The core's FirewallSettings is wrapped in a new Firewall object on each
					// read. A null from the core stays null rather than becoming an empty wrapper.
					FirewallSettings _val = ComponentCore.GetProxySettings();
					return (_val != null ? new Firewall(_val) : null);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					// Unwrap hands the core the settings behind the Firewall object, and assigning
					// null passes null through to the core.
					ComponentCore.SetProxySettings((value != null ? value.Unwrap() : null));
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		/// <summary>
		/// Follows the designer's ShouldSerialize naming convention: Firewall content is written to
		/// designer code only when the getter returns non-null. Because the getter builds a new
		/// wrapper, this check calls into the core each time.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return (this.Firewall != null);
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("Determines what happens when the server issues a redirect.")]
		[DefaultValue(DigitaloceanFollowRedirects.frNever)]
		public DigitaloceanFollowRedirects FollowRedirects {
			get {
				try {
					return (DigitaloceanFollowRedirects)ComponentCore.GetFollowRedirects();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetFollowRedirects((int)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		/// <summary>
		/// Read-only view of the core's idle state. The ReadOnly attribute keeps the property grid
		/// from offering an edit.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		[ReadOnly(true)]
		public bool Idle {
			get {
				try {
					return ComponentCore.IsIdle();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("The location of the local file.")]
		[DefaultValue("")]
		public string LocalFile {
			get {
				try {
					return ((TransferEngine)ComponentCore).FinishAsync();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					((TransferEngine)ComponentCore).SetLocalFilePath((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try {
					return ComponentCore.GetLocalHost();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetLocalHost((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("DigitalOcean")]
		[Description("A collection of metadata items.")]
		public S3MetadataList Metadata {
			get {
				try {
					// Unlike Buckets, the wrapper is built with false as its second argument. The
					// property has no setter, and DesignerSerializationVisibility.Content tells
					// the designer to serialize the list's contents rather than assign a new list.
					return new S3MetadataList(ComponentCore.GetMetadata(), false);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		public byte[] ObjectDataB {
			get {
				try {
					return ComponentCore.GetObjectData();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					// The setter stores a clone, so later changes the caller makes to its own
					// array do not alter the data handed to the core. Null is passed on unchanged.
					ComponentCore.SetObjectData((value != null ? (byte[])value.Clone() : null));
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		[DefaultValue("")]
		public string ObjectData {
			get {
				try {
					// Both directions use the charset the core reports at the time of the call.
					// Changing the charset between a set and a get can therefore yield different
					// text from the same bytes.
					return TextConverter.GetString(ComponentCore.GetObjectData(), ComponentCore.GetCharset());
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetObjectData(TextConverter.GetBytes(value, ComponentCore.GetCharset()));
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		/// <summary>
		/// Passes value, offset and length to StringUtil.CopyRange and stores its result as the
		/// object data. Any checking of the range is left to that helper.
		/// </summary>
		public void SetObjectData(byte[] value, int offset, int length) {
			try {
				ComponentCore.SetObjectData(StringUtil.CopyRange(value, offset, length));
			}
			catch (MailException _ex) {
				throw new CloudStorageDigitaloceanException(_ex);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The delimiter string to use when listing objects.")]
		[DefaultValue("")]
		public string ObjectDelimiter {
			get {
				try {
					return ComponentCore.GetObjectDelimiter();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetObjectDelimiter((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("A marker indicating what page of objects to return next.")]
		[DefaultValue("")]
		public string ObjectMarker {
			get {
				try {
					return ComponentCore.GetObjectMarker();
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
			set {
				try {
					ComponentCore.SetObjectMarker((string)value);
				}
				catch (MailException _ex) {
					throw new CloudStorageDigitaloceanException(_ex);
				}
			}
		}

		/// <summary>
		/// Adds or removes one delegate from an event's backing field without taking a lock. It
		/// reads the field, builds the combined or reduced delegate, and publishes it only if the
		/// field still holds the value it started from; otherwise it retries with the newer value.
		/// Removing a delegate that is not attached leaves the list unchanged, as Delegate.Remove
		/// returns the source in that case.
		/// </summary>
		private static void ChangeEventHandler<T>(ref T field, T value, bool add) where T : class {
			T current = field;
			T previous;
			do {
				previous = current;
				Delegate combined = add
					? Delegate.Combine((Delegate)(object)previous, (Delegate)(object)value)
					: Delegate.Remove((Delegate)(object)previous, (Delegate)(object)value);
				// CompareExchange returns what the field held just before the attempt. For
				// example, this thread reads list H, but another thread swaps in H2 first. The
				// exchange then fails and returns H2, and the loop repeats with H2 as the base, so
				// neither thread's change is lost.
				current = Interlocked.CompareExchange(ref field, (T)(object)combined, previous);
			} while (current != previous);
		}

		/// <summary>
		///   Fires once for every part returned when listing a multipart upload's parts.
		/// </summary>
		[Description("Fires once for every part returned when listing a multipart upload's parts.")]
		public event System.EventHandler<DigitaloceanPartListEventArgs> OnPartList {
			// Routes through ChangeEventHandler so subscriptions made from several threads do not
			// overwrite one another; every event below does the same.
			add { ChangeEventHandler(ref partListHandler, value, true); }
			remove { ChangeEventHandler(ref partListHandler, value, false); }
		}

		/// <summary>
		/// Called by the core once per listed part. It returns at once when no handler is attached,
		/// so no argument object is built in that case.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
			if (partListHandler != null) {
				DigitaloceanPartListEventArgs e = new DigitaloceanPartListEventArgs();
				// Each Fire method copies the core's current charset into its event arguments
				// alongside the raw values.
				e.Charset = ComponentCore.GetCharset();
				e._PartNumber = partNumber;
				e._ObjectName = objectName;
				e._LastModified = lastModified;
				e._Size = size;
				e._ETag = ETag;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try {
					// A handler runs on the raising thread unless InvokeThrough is set to a
					// context other than the current one; in that case it is marshalled through
					// InvokeEvent. Comparing with SynchronizationContext.Current keeps a call that
					// is already on that context from posting to itself and waiting on its own
					// queue.
					if (invoker != null && !(invoker == SynchronizationContext.Current)) {
						InvokeEvent(partListHandler, e);
					} else {
						partListHandler(this, e);
					}
				} catch (Exception _ex) {
					// Any exception from the handler, including one rethrown by InvokeEvent from
					// the other context, is wrapped with code -1 and a message naming the event.
					// It is not rethrown here as is.
					MailException _ce = new MailException(_ex, -1, "An unhandled error occurred in the PartList event handler: " + _ex.Message);
					ReportEventError(_ce);
					// The Error event sees the problem first, and the core then decides what
					// HandleEventError does with it.
					ComponentCore.HandleEventError(_ce);
				}
			}
		}

		/// <summary>
		///   Fires once for each common prefix returned when listing objects.
		/// </summary>
		[Description("Fires once for each common prefix returned when listing objects.")]
		public event System.EventHandler<DigitaloceanPrefixListEventArgs> OnPrefixList {
			add { ChangeEventHandler(ref prefixListHandler, value, true); }
			remove { ChangeEventHandler(ref prefixListHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePrefixList(string bucketName, string prefix) {
			// Uses the same dispatch and error routing as FirePartList, once per common prefix.
			if (prefixListHandler != null) {
				DigitaloceanPrefixListEventArgs e = new DigitaloceanPrefixListEventArgs();
				e.Charset = ComponentCore.GetCharset();
				e._BucketName = bucketName;
				e._Prefix = prefix;
				try {
					if (invoker != null && !(invoker == SynchronizationContext.Current)) {
						InvokeEvent(prefixListHandler, e);
					} else {
						prefixListHandler(this, e);
					}
				} catch (Exception _ex) {
					MailException _ce = new MailException(_ex, -1, "An unhandled error occurred in the PrefixList event handler: " + _ex.Message);
					ReportEventError(_ce);
					ComponentCore.HandleEventError(_ce);
				}
			}
		}

		/// <summary>
		///   Fires during an upload or download to indicate transfer progress.
		/// </summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event System.EventHandler<DigitaloceanProgressEventArgs> OnProgress {
			add { ChangeEventHandler(ref progressHandler, value, true); }
			remove { ChangeEventHandler(ref progressHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			// Progress values come straight from the core; this method neither checks nor clamps
			// percentDone.
			if (progressHandler != null) {
				DigitaloceanProgressEventArgs e = new DigitaloceanProgressEventArgs();
				e.Charset = ComponentCore.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._TotalBytes = totalBytes;
				e._PercentDone = percentDone;
				try {
					if (invoker != null && !(invoker == SynchronizationContext.Current)) {
						InvokeEvent(progressHandler, e);
					} else {
						progressHandler(this, e);
					}
				} catch (Exception _ex) {
					MailException _ce = new MailException(_ex, -1, "An unhandled error occurred in the Progress event handler: " + _ex.Message);
					ReportEventError(_ce);
					ComponentCore.HandleEventError(_ce);
				}
			}
		}

		/// <summary>
		///   Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event System.EventHandler<DigitaloceanSSLServerAuthenticationEventArgs> OnSSLServerAuthentication {
			add { ChangeEventHandler(ref sslServerAuthHandler, value, true); }
			remove { ChangeEventHandler(ref sslServerAuthHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (sslServerAuthHandler != null) {
				DigitaloceanSSLServerAuthenticationEventArgs e = new DigitaloceanSSLServerAuthenticationEventArgs();
				e.Charset = ComponentCore.GetCharset();
				// The certificate byte array is assigned by reference, so the handler sees the
				// same array the caller passed in.
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// accept is a one-element array used as an in/out flag. Element 0 seeds the Accept
				// value shown to the handler, so callers must pass a non-null array with at least
				// one element.
				e._Accept = accept[0];
				try {
					if (invoker != null && !(invoker == SynchronizationContext.Current)) {
						InvokeEvent(sslServerAuthHandler, e);
					} else {
						sslServerAuthHandler(this, e);
					}
				} catch (Exception _ex) {
					MailException _ce = new MailException(_ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + _ex.Message);
					ReportEventError(_ce);
					ComponentCore.HandleEventError(_ce);
				}
				// The handler's decision is written back into accept[0] for the caller to read
				// after this call. This line also runs after a handler exception that was caught,
				// keeping whatever Accept held at that point.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		///   Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event System.EventHandler<DigitaloceanSSLStatusEventArgs> OnSSLStatus {
			add { ChangeEventHandler(ref sslStatusHandler, value, true); }
			remove { ChangeEventHandler(ref sslStatusHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (sslStatusHandler != null) {
				DigitaloceanSSLStatusEventArgs e = new DigitaloceanSSLStatusEventArgs();
				e.Charset = ComponentCore.GetCharset();
				e._Message = message;
				try {
					if (invoker != null && !(invoker == SynchronizationContext.Current)) {
						InvokeEvent(sslStatusHandler, e);
					} else {
						sslStatusHandler(this, e);
					}
				} catch (Exception _ex) {
					MailException _ce = new MailException(_ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + _ex.Message);
					ReportEventError(_ce);
					ComponentCore.HandleEventError(_ce);
				}
			}
		}

		/// <summary>
		///   This event fires when a document starts transferring (after the headers).
		/// </summary>
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event System.EventHandler<DigitaloceanStartTransferEventArgs> OnStartTransfer {
			add { ChangeEventHandler(ref startTransferHandler, value, true); }
			remove { ChangeEventHandler(ref startTransferHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (startTransferHandler != null) {
				DigitaloceanStartTransferEventArgs e = new DigitaloceanStartTransferEventArgs();
				e.Charset = ComponentCore.GetCharset();
				e._Direction = direction;
				try {
					if (invoker != null && !(invoker == SynchronizationContext.Current)) {
						InvokeEvent(startTransferHandler, e);
					} else {
						startTransferHandler(this, e);
					}
				} catch (Exception _ex) {
					MailException _ce = new MailException(_ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + _ex.Message);
					ReportEventError(_ce);
					ComponentCore.HandleEventError(_ce);
				}
			}
		}

		/// <summary>
		///   This event is fired while a document transfers (delivers document).
		/// </summary>
		[Description("This event is fired while a document transfers (delivers document).")]
		public event System.EventHandler<DigitaloceanTransferEventArgs> OnTransfer {
			add { ChangeEventHandler(ref transferHandler, value, true); }
			remove { ChangeEventHandler(ref transferHandler, value, false); }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (transferHandler != null) {
				DigitaloceanTransferEventArgs e = new DigitaloceanTransferEventArgs();
				e.Charset = ComponentCore.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				// The transferred bytes are handed over by reference without a copy, so a handler
				// that keeps the array holds the same array the caller passed in.
				e._TextB = text;
				try {
					if (invoker != null && !(invoker == SynchronizationContext.Current)) {
						InvokeEvent(transferHandler, e);
					} else {
						transferHandler(this, e);
					}
				} catch (Exception _ex) {
					MailException _ce = new MailException(_ex, -1, "An unhandled error occurred in the Transfer event handler: " + _ex.Message);
					ReportEventError(_ce);
					ComponentCore.HandleEventError(_ce);
				}
			}
		}

		/// <summary>
		/// Raises the Error event with the wrapped exception's code and message. It is called from
		/// inside the Fire methods' catch blocks, before HandleEventError.
		/// </summary>
		private void ReportEventError(MailException ce) {
			if (errorHandler != null) {
				DigitaloceanErrorEventArgs eventArgs = new DigitaloceanErrorEventArgs();
				eventArgs._ErrorCode = ce.GetCode();
				eventArgs._Description = ce.GetMessage();
				// Unlike the other events, this handler is called directly on the current thread,
				// never through InvokeThrough. Any exception it throws leaves the catch block
				// before ComponentCore.HandleEventError is reached.
				errorHandler(this, eventArgs);
			}
		}

		/// <summary>
		///   If set to a valid Control, all event calls are synchronized through it.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(null)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		public SynchronizationContext InvokeThrough {
			// Null, the default, makes every Fire method call its handler on whatever thread
			// raised it.
			get { return invoker; }
			set { invoker = value; }
		}

		/// <summary>
		/// Runs a handler on the invoker context and blocks the raising thread until it has
		/// finished, turning an asynchronous Post into a synchronous call. As a result, values a
		/// handler sets on its event arguments, such as Accept, are in place when the Fire method
		/// reads them back.
		/// </summary>
		void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
			// Holding syncObj means only one marshalled event from this component is in flight at
			// a time.
			lock (syncObj) {
				bool finished = false;
				System.Exception error = null;
				invoker.Post(delegate(object o) {
					try {
						// DynamicInvoke wraps a handler's exception in TargetInvocationException,
						// so the inner exception is kept when present. finished is set in finally
						// so the waiting loop ends even on failure.
						onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
					} catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
						finished = true;
					}
				}, null);
				// The raising thread keeps calling ThreadUtil.Wait on syncObj with 10 and
				// rechecking finished until the posted callback has run.
				while (!finished) {
					ThreadUtil.Wait(syncObj, 10);
				}
				// The handler's exception is rethrown on the raising thread, where the calling
				// Fire method's catch turns it into a MailException.
				if (error != null) throw error;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[Browsable(false)]
		public object SyncRoot {
			// Both accessors forward to ComponentCore, which holds the object; this class keeps no
			// field for it.
			set { ComponentCore.SetSyncRoot(value); }
			get { return ComponentCore.GetSyncRoot(); }
		}
	}
}
