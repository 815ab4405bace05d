using System;
using System.ComponentModel;
using System.Threading;
using nsoftware.CloudStorage;
using BlobStorage;

namespace nsoftware.@async.CloudStorage {
	// Backblazeb2's (async) constructors, state, licence check, the events its pieces do not hold and Dispose,
	// as the sync Backblazeb2 (src/nsoftware.CloudStorage/Backblazeb2.cs) has them.
	public partial class Backblazeb2 : System.ComponentModel.Component, IFileListEventsV2, IBaseTransferEvents, ISslEvents {
		private static readonly object licenseManagerLock = new object();
		private B2Client obj;
		private object syncObj;
		private License lob;
		private bool disposed = false;
		private SynchronizationContext invoker;
		private CancellationTokenSource refAsyncOperation;
		private System.EventHandler<Backblazeb2AppKeyListEventArgs> appKeyListHandler;
		private System.EventHandler<Backblazeb2BucketListEventArgs> bucketListHandler;
		private System.EventHandler<Backblazeb2EndTransferEventArgs> endTransferHandler;
		private System.EventHandler<Backblazeb2ErrorEventArgs> errorHandler;
		private System.EventHandler<Backblazeb2FileListEventArgs> fileListHandler;
		private System.EventHandler<Backblazeb2FragmentCompleteEventArgs> fragmentCompleteHandler;
		private System.EventHandler<Backblazeb2HeaderEventArgs> headerHandler;
		private System.EventHandler<Backblazeb2LogEventArgs> logHandler;
		private System.EventHandler<Backblazeb2MetadataListEventArgs> metadataListHandler;
		private System.EventHandler<Backblazeb2PartListEventArgs> partListHandler;
		private System.EventHandler<Backblazeb2ProgressEventArgs> progressHandler;
		private System.EventHandler<Backblazeb2SSLServerAuthenticationEventArgs> sslServerAuthHandler;
		private System.EventHandler<Backblazeb2SSLStatusEventArgs> sslStatusHandler;
		private System.EventHandler<Backblazeb2StartTransferEventArgs> startTransferHandler;
		private System.EventHandler<Backblazeb2TransferEventArgs> transferHandler;
		private SemaphoreSlim SendCustomRequestGuard = new SemaphoreSlim(1, 1);
		private SemaphoreSlim SetDownloadStreamGuard = new SemaphoreSlim(1, 1);
		private SemaphoreSlim SetUploadStreamGuard = new SemaphoreSlim(1, 1);
		private SemaphoreSlim StartMultipartUploadGuard = new SemaphoreSlim(1, 1);
		private SemaphoreSlim UpdateBucketGuard = new SemaphoreSlim(1, 1);
		private SemaphoreSlim UploadFileGuard = new SemaphoreSlim(1, 1);
		private SemaphoreSlim UploadPartGuard = new SemaphoreSlim(1, 1);

		private static object httpCtx = null;

		private static object GetHttpContext() {
			try {
				return httpCtx ?? GetHttpContextBase();
			} catch {
				return null;
			}
		}

		private static object GetHttpContextBase() {
			Type t = Type.GetType("System.Web.HttpContext, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", false);
			if (t == null) return null;
			httpCtx = t.GetProperty("Current").GetValue(null, null);
			return httpCtx;
		}

		/// <summary>
		///   Initializes a new instance of the Backblazeb2 class with no container.
		/// </summary>
		public Backblazeb2() : this(null, null) { }

		/// <summary>
		///   Initializes a new instance of the Backblazeb2 class with a user-supplied runtime key.
		/// </summary>
		public Backblazeb2(string rtk) : this(null, rtk) { }

		/// <summary>
		///   Initializes a new instance of the Backblazeb2 class with a specified container.
		/// </summary>
		public Backblazeb2(IContainer container) : this(container, null) { }

		private bool rtk_pass = false;

		/// <summary>
		///   Initializes a new instance of the Backblazeb2 class with a specified container and user-supplied runtime key.
		/// </summary>
		public Backblazeb2(IContainer container, string rtk) {
			if (container != null) container.Add(this);

			try {
				syncObj = new object();
				obj = new B2Client(this, syncObj);
				obj.SetApplicationKeyIdValue("");
				obj.SetApplicationKeyValue("");
				obj.SetRetryCount((int)Backblazeb2EncryptionAlgorithms.eaAES);
				((TransferEngine)obj).SetLocalFilePath("");
				obj.SetOverwrite(false);
				obj.SetSslProvider((int)Backblazeb2SSLProviders.sslpAutomatic);
				obj.SetTimeout(60);
			} catch (MailException) { }

			if (rtk != null) {
				this.rtk = rtk;
				RTKCheck();
			} else if ((GetHttpContext() != null) && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				lock (typeof(LicenseManager)) {
					LicenseContext context = LicenseManager.CurrentContext;
					try {
						LicenseManager.CurrentContext = new RuntimeLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);
						LicenseManager.Validate(typeof(Backblazeb2), this);
					} catch (Exception) { }
					finally {
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = context;
					}
				}
			} else {
				lob = LicenseManager.Validate(typeof(Backblazeb2), this);
			}
		}

		private string rtk;
		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("BackblazeB2"), Browsable(false), DefaultValue(""), Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get {
				if (rtk != null && rtk.Length > 0) return rtk; else { try { int i = 0; rtk = LicenseKeyHelper.GetRuntimeLicense(71, typeof(Backblazeb2), ref i); } catch (Exception) {} return rtk ?? ""; }
			}
			set {
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				if (value == "-") rtk = null;
			}
		}

		private void RTKCheck() {
			if (!rtk_pass) {
				LicenseKeyHelper.ValidateRuntimeLicense(71, typeof(Backblazeb2), rtk);
				rtk_pass = true;
			}
		}

		// a method's error that came of its cancellation is reported as the cancellation
		private void CheckCancelException(MailException e) {
			CancellationToken token = obj.GetCancellationToken();
			if (token.IsCancellationRequested) throw new OperationCanceledException(e.GetMessage(), e, token);
		}

		[Description("Fires once for each application key returned when listing application keys.")]
		public event System.EventHandler<Backblazeb2AppKeyListEventArgs> OnAppKeyList {
			add {
				System.EventHandler<Backblazeb2AppKeyListEventArgs> prev;
				System.EventHandler<Backblazeb2AppKeyListEventArgs> next = appKeyListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2AppKeyListEventArgs> after = (System.EventHandler<Backblazeb2AppKeyListEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref appKeyListHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2AppKeyListEventArgs> prev;
				System.EventHandler<Backblazeb2AppKeyListEventArgs> next = appKeyListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2AppKeyListEventArgs> after = (System.EventHandler<Backblazeb2AppKeyListEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref appKeyListHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireAppKeyList(string keyId, string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long expirationTime) {
			if (appKeyListHandler != null) {
				Backblazeb2AppKeyListEventArgs e = new Backblazeb2AppKeyListEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._KeyId = keyId;
				e._KeyName = keyName;
				e._Capabilities = capabilities;
				e._AllowedBucketId = allowedBucketId;
				e._AllowedPrefix = allowedPrefix;
				e._ExpirationTime = expirationTime;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(appKeyListHandler, e);
					} else {
						appKeyListHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the AppKeyList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}

		[Description("Fires once for each bucket returned when listing buckets.")]
		public event System.EventHandler<Backblazeb2BucketListEventArgs> OnBucketList {
			add {
				System.EventHandler<Backblazeb2BucketListEventArgs> prev;
				System.EventHandler<Backblazeb2BucketListEventArgs> next = bucketListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2BucketListEventArgs> after = (System.EventHandler<Backblazeb2BucketListEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref bucketListHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2BucketListEventArgs> prev;
				System.EventHandler<Backblazeb2BucketListEventArgs> next = bucketListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2BucketListEventArgs> after = (System.EventHandler<Backblazeb2BucketListEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref bucketListHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireBucketList(string id, string name, string kind, long revision) {
			if (bucketListHandler != null) {
				Backblazeb2BucketListEventArgs e = new Backblazeb2BucketListEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Id = id;
				e._Name = name;
				e._Kind = kind;
				e._Revision = revision;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(bucketListHandler, e);
					} else {
						bucketListHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}

		[Description("This event fires when a document finishes transferring.")]
		public event System.EventHandler<Backblazeb2EndTransferEventArgs> OnEndTransfer {
			add {
				System.EventHandler<Backblazeb2EndTransferEventArgs> prev;
				System.EventHandler<Backblazeb2EndTransferEventArgs> next = endTransferHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2EndTransferEventArgs> after = (System.EventHandler<Backblazeb2EndTransferEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref endTransferHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2EndTransferEventArgs> prev;
				System.EventHandler<Backblazeb2EndTransferEventArgs> next = endTransferHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2EndTransferEventArgs> after = (System.EventHandler<Backblazeb2EndTransferEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref endTransferHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (endTransferHandler != null) {
				Backblazeb2EndTransferEventArgs e = new Backblazeb2EndTransferEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Direction = direction;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(endTransferHandler, e);
					} else {
						endTransferHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}

		[Description("Fires once for each file returned when listing files.")]
		public event System.EventHandler<Backblazeb2FileListEventArgs> OnFileList {
			add {
				System.EventHandler<Backblazeb2FileListEventArgs> prev;
				System.EventHandler<Backblazeb2FileListEventArgs> next = fileListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2FileListEventArgs> after = (System.EventHandler<Backblazeb2FileListEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref fileListHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2FileListEventArgs> prev;
				System.EventHandler<Backblazeb2FileListEventArgs> next = fileListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2FileListEventArgs> after = (System.EventHandler<Backblazeb2FileListEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref fileListHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFileList(string id, string name, string bucketId, long size, string contentType, long createdTime, long modifiedTime, string SHA1Hash, string kind) {
			if (fileListHandler != null) {
				Backblazeb2FileListEventArgs e = new Backblazeb2FileListEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Id = id;
				e._Name = name;
				e._BucketId = bucketId;
				e._Size = size;
				e._ContentType = contentType;
				e._CreatedTime = createdTime;
				e._ModifiedTime = modifiedTime;
				e._SHA1Hash = SHA1Hash;
				e._Kind = kind;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(fileListHandler, e);
					} else {
						fileListHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the FileList event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}

		[Description("Fires after each part in an automatic multipart upload is complete.")]
		public event System.EventHandler<Backblazeb2FragmentCompleteEventArgs> OnFragmentComplete {
			add {
				System.EventHandler<Backblazeb2FragmentCompleteEventArgs> prev;
				System.EventHandler<Backblazeb2FragmentCompleteEventArgs> next = fragmentCompleteHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2FragmentCompleteEventArgs> after = (System.EventHandler<Backblazeb2FragmentCompleteEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref fragmentCompleteHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2FragmentCompleteEventArgs> prev;
				System.EventHandler<Backblazeb2FragmentCompleteEventArgs> next = fragmentCompleteHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2FragmentCompleteEventArgs> after = (System.EventHandler<Backblazeb2FragmentCompleteEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref fragmentCompleteHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (fragmentCompleteHandler != null) {
				Backblazeb2FragmentCompleteEventArgs e = new Backblazeb2FragmentCompleteEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				e._Interrupt = interrupt[0];
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(fragmentCompleteHandler, e);
					} else {
						fragmentCompleteHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
				interrupt[0] = e._Interrupt;
			}
		}

		[Description("This event is fired every time a header line comes in.")]
		public event System.EventHandler<Backblazeb2HeaderEventArgs> OnHeader {
			add {
				System.EventHandler<Backblazeb2HeaderEventArgs> prev;
				System.EventHandler<Backblazeb2HeaderEventArgs> next = headerHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2HeaderEventArgs> after = (System.EventHandler<Backblazeb2HeaderEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref headerHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2HeaderEventArgs> prev;
				System.EventHandler<Backblazeb2HeaderEventArgs> next = headerHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2HeaderEventArgs> after = (System.EventHandler<Backblazeb2HeaderEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref headerHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (headerHandler != null) {
				Backblazeb2HeaderEventArgs e = new Backblazeb2HeaderEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._Field = field;
				e._Value = value;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(headerHandler, e);
					} else {
						headerHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}

		[Description("This event fires once for each log message.")]
		public event System.EventHandler<Backblazeb2LogEventArgs> OnLog {
			add {
				System.EventHandler<Backblazeb2LogEventArgs> prev;
				System.EventHandler<Backblazeb2LogEventArgs> next = logHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2LogEventArgs> after = (System.EventHandler<Backblazeb2LogEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref logHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2LogEventArgs> prev;
				System.EventHandler<Backblazeb2LogEventArgs> next = logHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2LogEventArgs> after = (System.EventHandler<Backblazeb2LogEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref logHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (logHandler != null) {
				Backblazeb2LogEventArgs e = new Backblazeb2LogEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try {
					if (invoker != null && invoker != SynchronizationContext.Current) {
						InvokeEvent(logHandler, e);
					} else {
						logHandler(this, e);
					}
				} catch (Exception ex) {
					MailException ce = new MailException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(ce);
					obj.FireAndKeepError(ce);
				}
			}
		}

		[Description("Information about errors during data delivery.")]
		public event System.EventHandler<Backblazeb2ErrorEventArgs> OnError {
			add {
				System.EventHandler<Backblazeb2ErrorEventArgs> prev;
				System.EventHandler<Backblazeb2ErrorEventArgs> next = errorHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2ErrorEventArgs> after = (System.EventHandler<Backblazeb2ErrorEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref errorHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2ErrorEventArgs> prev;
				System.EventHandler<Backblazeb2ErrorEventArgs> next = errorHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2ErrorEventArgs> after = (System.EventHandler<Backblazeb2ErrorEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref errorHandler, after, prev);
				} while (next != prev);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (errorHandler != null) {
				Backblazeb2ErrorEventArgs e = new Backblazeb2ErrorEventArgs();
				e.Charset = obj.GetCodecCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				if (invoker != null && invoker != SynchronizationContext.Current) {
					InvokeEvent(errorHandler, e);
				} else {
					errorHandler(this, e);
				}
			}
		}

		[Description("Fires once for each metadata item returned when bucket or file information and metadata is retrieved.")]
		public event System.EventHandler<Backblazeb2MetadataListEventArgs> OnMetadataList {
			add {
				System.EventHandler<Backblazeb2MetadataListEventArgs> prev;
				System.EventHandler<Backblazeb2MetadataListEventArgs> next = metadataListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2MetadataListEventArgs> after = (System.EventHandler<Backblazeb2MetadataListEventArgs>)Delegate.Combine(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref metadataListHandler, after, prev);
				} while (next != prev);
			}
			remove {
				System.EventHandler<Backblazeb2MetadataListEventArgs> prev;
				System.EventHandler<Backblazeb2MetadataListEventArgs> next = metadataListHandler;
				do {
					prev = next;
					System.EventHandler<Backblazeb2MetadataListEventArgs> after = (System.EventHandler<Backblazeb2MetadataListEventArgs>)Delegate.Remove(prev, value);
					next = System.Threading.Interlocked.CompareExchange(ref metadataListHandler, after, prev);
				} while (next != prev);
			}
		}

		private void MyDispose() {
			disposed = true;
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
		}

		/// <summary>Dispose of this Component</summary>
		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}
	}
}
