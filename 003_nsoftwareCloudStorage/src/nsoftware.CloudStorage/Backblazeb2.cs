/*
 * Exposes Backblaze B2 storage operations as a designer-friendly Component that holds one
 * BlobStorage.StorageClient in obj and forwards nearly every property read, property write and
 * method call to it. Each forwarding member catches BlobStorage.MailProtocolException and rethrows
 * it wrapped in CloudStorageBackblazeb2Exception, and most methods first run RTKCheck so the
 * runtime license is validated once before any client work. The client is built with this
 * component and the shared syncObj. The public Fire methods turn raw values into typed event-args
 * objects and raise the matching events, either directly or marshalled through the
 * SynchronizationContext in InvokeThrough.
 */
using System;
using System.ComponentModel;
using System.Threading;


using BlobStorage;

namespace nsoftware.CloudStorage {
	/// <summary>
	///   The Backblazeb2 control allows developers to access Backblaze B2 services with
	///   REST requests.
	/// </summary>
	///
	/// <remarks>
	///   <para>
	///     The Backblazeb2 control makes building an application to upload, download, and
	///     manage files with Backblaze B2 (https://www.backblaze.com/) as easy as setting a
	///     few properties and calling simple methods.
	///   </para>
	///   <para><b>Authentication</b></para>
	///   <para>
	///     The first step in using any of the other operations is to obtain authorization by calling
	///     the <see cref="Backblazeb2.Authorize">Authorize</see> method.
	///     The application key associated with the account must be set into the
	///     <see cref="Backblazeb2.ApplicationKey">ApplicationKey</see>  property.
	///     If using an application key specific to a bucket, the Id must be set in the
	///     <see cref="Backblazeb2.ApplicationKeyId">ApplicationKeyId</see>  property.
	///   </para>
	///   <para><b>Bucket Management</b></para>
	///   <para>
	///     Buckets may be created using the <see cref="Backblazeb2.CreateBucket">CreateBucket</see>
	///     method. Buckets can be listed with the <see cref="Backblazeb2.ListBuckets">ListBuckets</see> method
	///     and deleted using the <see cref="Backblazeb2.DeleteBucket">DeleteBucket</see> method.
	///   </para>
	///   <para>
	///     Buckets must be empty before they can be deleted. All versions of all files and any unfinished
	///     multipart file uploads must be removed first.
	///   </para>
	///   <para><b>File Management</b></para>
	///   <para>
	///     The main features in the control are file uploads
	///     (<see cref="Backblazeb2.UploadFile">UploadFile</see>) and
	///     downloads (<see cref="Backblazeb2.DownloadFile">DownloadFile</see> and
	///     <see cref="Backblazeb2.DownloadFileById">DownloadFileById</see>).
	///   </para>
	///   <para>
	///     Listing of files can be done using <see cref="Backblazeb2.ListFiles">ListFiles</see>
	///     and <see cref="Backblazeb2.ListFileVersions">ListFileVersions</see>. The system allows
	///     storage of multiple versions of files. When multiple versions exist, the most recent
	///     version is known as the current version. Non-current versions can be deleted between
	///     applications as needed using the <see cref="Backblazeb2.DeleteFileVersion">DeleteFileVersion</see>
	///     method. The current version can be explicitly marked as deleted by using the
	///     <see cref="Backblazeb2.DeleteFile">DeleteFile</see> method.
	///   </para>
	///   <para><b>Multipart File Uploads</b></para>
	///   <para>
	///     Multipart file uploads are performed using  <see cref="Backblazeb2.StartMultipartUpload">StartMultipartUpload</see>,
	///     <see cref="Backblazeb2.UploadPart">UploadPart</see> or <see cref="Backblazeb2.CopyPart">CopyPart</see>, and
	///     <see cref="Backblazeb2.CompleteMultipartUpload">CompleteMultipartUpload</see>.
	///   </para>
	///   <para>
	///     Unfinished uploads can be listed using <see cref="Backblazeb2.ListMultipartUploads">ListMultipartUploads</see>.
	///     Individual parts can be listed using <see cref="Backblazeb2.ListParts">ListParts</see>. To remove
	///     unfinished uploads use <see cref="Backblazeb2.AbortMultipartUpload">AbortMultipartUpload</see>.
	///   </para>
	///   <para><b>File Information and Metadata</b></para>
	///   <para>
	///     Information about files can be retrieved using the <see cref="Backblazeb2.GetFileInfo">GetFileInfo</see>
	///     method. Metadata can be added using <see cref="Backblazeb2.AddMetadata">AddMetadata</see>.
	///   </para>
	///   <para><b>Application Keys</b></para>
	///   <para>
	///     Getting information about the current application key is done using the
	///     <see cref="Backblazeb2.Account">Account</see> property. Additional keys can be managed using
	///     the <see cref="Backblazeb2.ListAppKeys">ListAppKeys</see>, <see cref="Backblazeb2.CreateAppKey">CreateAppKey</see> and
	///     <see cref="Backblazeb2.DeleteAppKey">DeleteAppKey</see> methods.
	///   </para>
	/// </remarks>
	[DefaultEvent("OnTransfer")]
	[LicenseProvider(typeof(Backblazeb2ExtraValues))]
	public class Backblazeb2 : Component, BlobStorage.IFileListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
	/// <summary>
	/// About returns a constant build string. Its empty setter accepts and discards any assigned
	/// value, so a designer can write the property without error while reads keep returning the
	/// same text.
	/// </summary>
	[DefaultValue("Cloud Storage 2022 - www.vendor.example"), Description("Information about the component. Click to visit the product web page."), ParenthesizePropertyName(true), Editor("nsoftware.CloudStorage.AboutBackblazeb2TypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	public string About { get { return "Cloud Storage 2022 [Build 8669]"; } set {} }

	/// <summary>
	/// Static lock passed to LicenseManager.LockContext and UnlockContext while the constructor
	/// temporarily replaces the license context. Because it is static, every Backblazeb2 instance
	/// shares this one object.
	/// </summary>
	private static readonly object licenseManagerLock = new object();
	/// <summary>
	/// Each event in this group is raised from its matching Fire method, which builds an args
	/// object only when at least one handler is attached. OnError is also raised from
	/// ReportEventError when another event's handler throws.
	/// </summary>
	[Description("Fires once for each application key returned when listing application keys.")]
	public event OnAppKeyListHandler OnAppKeyList;
	[Description("Fires once for each bucket returned when listing buckets.")]
	public event OnBucketListHandler OnBucketList;
	[Description("This event fires when a document finishes transferring.")]
	public event OnEndTransferHandler OnEndTransfer;
	[Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;
	[Description("Fires once for each file returned when listing files.")]
	public event OnFileListHandler OnFileList;
	[Description("Fires after each part in an automatic multipart upload is complete.")]
	public event OnFragmentCompleteHandler OnFragmentComplete;
	[Description("This event is fired every time a header line comes in.")]
	public event OnHeaderHandler OnHeader;
	[Description("This event fires once for each log message.")]
	public event OnLogHandler OnLog;
	[Description("Fires once for each metadata item returned when bucket or file information and metadata is retrieved.")]
	public event OnMetadataListHandler OnMetadataList;
	[Description("Fires once for each part returned when listing a multipart upload's parts.")]
	public event OnPartListHandler OnPartList;
	[Description("Fires during an upload or download to indicate transfer progress.")]
	public event OnProgressHandler OnProgress;
	[Description("Fired after the server presents its certificate to the client.")]
	public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
	[Description("Shows the progress of the secure connection.")]
	public event OnSSLStatusHandler OnSSLStatus;
	[Description("This event fires when a document starts transferring (after the headers).")]
	public event OnStartTransferHandler OnStartTransfer;
	[Description("This event is fired while a document transfers (delivers document).")]
	public event OnTransferHandler OnTransfer;
	/// <summary>
	/// The client that holds the component's state and performs the requests. The properties below
	/// keep no fields of their own: each read and each write calls the client again, so a property
	/// shows whatever the client holds at that moment.
	/// </summary>
	private BlobStorage.StorageClient obj;
	/// <summary>
	/// Lock object created in the constructor before the client and handed to it. InvokeEvent also
	/// locks it while waiting for a marshalled handler. SyncRoot reads and writes the client's root
	/// instead of this field, so changing SyncRoot leaves this lock unchanged.
	/// </summary>
	private object syncObj;
	/// <summary>
	/// License returned by LicenseManager.Validate on the constructor's last branch. It stays null
	/// when a runtime key was given, and MyDispose disposes and clears it.
	/// </summary>
	private License lob;
	private static object httpCtx = null;

	/// <summary>
	/// Returns httpCtx when it is set, otherwise the result of GetHttpContextBase, and turns any
	/// exception from that lookup into null, so the constructor only needs a null test.
	/// </summary>
	private static object GetHttpContext() {
		try {
			return httpCtx ?? GetHttpContextBase();
		} catch {
			return null;
		}
	}

	private static object GetHttpContextBase()
	{
		return null;
	}

	/// <summary>
	///   Initializes a new instance of the Backblazeb2 class with no container.
	/// </summary>
	public Backblazeb2() : this (null, null) { }

	/// <summary>
	///   Initializes a new instance of the Backblazeb2 class with a user-supplied runtime key.
	/// </summary>
	public Backblazeb2(string rtk) : this (null, rtk) { }

	/// <summary>
	///   Initializes a new instance of the Backblazeb2 class with a specified container.
	/// </summary>
	/// <param name='container'> An IContainer that represents the container.</param>
	public Backblazeb2(System.ComponentModel.IContainer container) : this(container, null) {}

	/// <summary>
	/// Set by RTKCheck once validation has returned. Nothing clears it, so after the first
	/// successful check a later change to RuntimeLicense is not validated again by this instance.
	/// </summary>
	private bool rtk_pass = false;

	/// <summary>
	///   Initializes a new instance of the Backblazeb2 class with a specified container and user-supplied runtime key.
	/// </summary>
	/// <param name='container'> An IContainer that represents the container.</param>
	/// <param name='rtk'> A string containing the runtime key.</param>
	public Backblazeb2(System.ComponentModel.IContainer container, string rtk) {
		// Adding the component to the container means the container's own disposal will dispose
		// this component through Dispose(bool).
		if (container != null) container.Add(this);

		// Seeds the new client with default settings. A MailProtocolException thrown anywhere in
		// this block is swallowed, so construction still completes, and any settings after the
		// failing call keep whatever values the client started with.
		try {
			// syncObj has to exist before the client is constructed, because the client receives
			// this same object and InvokeEvent later locks it.
			this.syncObj = new object();
			// The client receives this component, which implements the BlobStorage file-list,
			// transfer and SSL event interfaces named on the class, together with the shared lock
			// object.
			obj = new BlobStorage.StorageClient(this, this.syncObj);
			obj.SetText("CloudStorage");
			((BlobStorage.ProviderBase)this.obj).SetTag("8669");
			// Writes an empty application key through WriteEmpty, the same call the ApplicationKey
			// setter uses. The following calls give ApplicationKeyId, EncryptionAlgorithm,
			// LocalFile, Overwrite, SSLProvider and Timeout the values their DefaultValue
			// attributes declare. The designer relies on those attributes when deciding what to
			// serialize and what Reset restores, so they match the real starting state.
			obj.WriteEmpty("");
			obj.SetApplicationKeyId("");
			obj.SetEncryptionAlgorithm((int)Backblazeb2EncryptionAlgorithms.eaAES);
			obj.SetLocalFile("");
			obj.SetOverwrite(false);
			obj.SetSslProvider((int)Backblazeb2SSLProviders.sslpAutomatic);
			obj.SetTimeout(60);
		} catch(BlobStorage.MailProtocolException e) { }

		// An explicit runtime key takes precedence over license-manager validation. It is stored
		// and checked at once through RTKCheck, which also records the pass so that later method
		// calls skip the check.
		if (rtk != null) {
			this.rtk = rtk;
			RTKCheck();
		}	else if ((GetHttpContext() != null) && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
			lock (typeof(System.ComponentModel.LicenseManager)) {
				// The current license context is saved first so that the finally block can put it
				// back whether or not Validate throws. The temporary RuntimeLicenseContext is in
				// force only for this single Validate call.
				System.ComponentModel.LicenseContext context = System.ComponentModel.LicenseManager.CurrentContext;
				try {
					System.ComponentModel.LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
					// LockContext with the class-wide lock object stops other code from replacing
					// LicenseManager.CurrentContext until the matching UnlockContext runs in the
					// finally block.
					System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
					System.ComponentModel.LicenseManager.Validate(typeof(Backblazeb2), this);
				} catch (Exception exc) { } 
				finally {
					// The unlock has to come before the saved context is restored, because
					// LicenseManager refuses to change CurrentContext while it is locked. Both
					// steps sit in finally, and the empty catch above swallows any failure from
					// Validate, so neither can be skipped by an exception.
					System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
					System.ComponentModel.LicenseManager.CurrentContext = context;
				}
			}
		}	else { 
			// Last branch: LicenseManager.Validate returns the granted License or throws
			// LicenseException. Nothing here catches that exception, so an invalid license fails
			// the constructor itself.
			this.lob = System.ComponentModel.LicenseManager.Validate(typeof(Backblazeb2), this);
		}
	}

	/// <summary>
	/// EditorBrowsable(Never) hides the Fire methods from IntelliSense, although they stay public.
	/// Like the other Fire methods, this one copies the client's charset and the raw values into a
	/// new args object. It then calls the handlers directly or, when InvokeThrough holds a context
	/// other than the current thread's, through InvokeEvent.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireAppKeyList(string keyId, string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long expirationTime) {
		if (this.OnAppKeyList != null) {
			Backblazeb2AppKeyListEventArgs e = new Backblazeb2AppKeyListEventArgs();
			e.Charset = this.obj.GetCharset();
			e._KeyId = keyId;
			e._KeyName = keyName;
			e._Capabilities = capabilities;
			e._AllowedBucketId = allowedBucketId;
			e._AllowedPrefix = allowedPrefix;
			e._ExpirationTime = expirationTime;
			try {
				// The marshalled path is taken only when an invoker exists and differs from
				// SynchronizationContext.Current. An event raised while already running on the
				// invoker's own context therefore calls its handlers inline instead of posting to
				// itself and then waiting for that post.
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnAppKeyList, e); }
				else this.OnAppKeyList(this, e);
			} catch (Exception exc) {
				// Any exception from a handler, including one rethrown by InvokeEvent, is wrapped
				// with error code -1 and a message naming the event. It is raised to Error
				// handlers through ReportEventError and then recorded on the client with SetError,
				// so it does not propagate out of this method unless an Error handler throws in
				// turn.
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the AppKeyList event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireBucketList(string id, string name, string kind, long revision) {
		// Same dispatch and error handling as FireAppKeyList. The bucket's id, name and kind
		// strings and its long revision are copied into the args without change.
		if (this.OnBucketList != null) {
			Backblazeb2BucketListEventArgs e = new Backblazeb2BucketListEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Id = id;
			e._Name = name;
			e._Kind = kind;
			e._Revision = revision;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnBucketList, e); }
				else this.OnBucketList(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the BucketList event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndTransfer(int direction) {
		// direction is passed through as the int the caller supplied. No transfer totals are
		// gathered here; Progress and Transfer carry the byte counts.
		if (this.OnEndTransfer != null) {
			Backblazeb2EndTransferEventArgs e = new Backblazeb2EndTransferEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Direction = direction;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnEndTransfer, e); }
				else this.OnEndTransfer(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the EndTransfer event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		// Error is the one event that skips ReportEventError when its own handler throws. Calling
		// it here would raise OnError again from inside the failing Error handler. The wrapped
		// exception is therefore only recorded on the client with SetError.
		if (this.OnError != null) {
			Backblazeb2ErrorEventArgs e = new Backblazeb2ErrorEventArgs();
			e.Charset = this.obj.GetCharset();
			e._ErrorCode = errorCode;
			e._Description = description;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnError, e); }
				else this.OnError(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Error event handler: " + exc.Message);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireFileList(string id, string name, string bucketId, long size, string contentType, long createdTime, long modifiedTime, string SHA1Hash, string kind) {
		// With no FileList handler attached, no args object is built and these values go no
		// further. The Files property is read from the client's collection, not from these events.
		if (this.OnFileList != null) {
			Backblazeb2FileListEventArgs e = new Backblazeb2FileListEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Id = id;
			e._Name = name;
			e._BucketId = bucketId;
			e._Size = size;
			e._ContentType = contentType;
			e._CreatedTime = createdTime;
			e._ModifiedTime = modifiedTime;
			e._Kind = kind;
			// SHA1Hash is copied last, after kind, although the signature lists it before kind.
			// Each value still goes to its own field, so the order of these assignments has no
			// effect.
			e._SHA1Hash = SHA1Hash;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnFileList, e); }
				else this.OnFileList(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the FileList event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
		if (this.OnFragmentComplete != null) {
			Backblazeb2FragmentCompleteEventArgs e = new Backblazeb2FragmentCompleteEventArgs();
			e.Charset = this.obj.GetCharset();
			e._FragmentNumber = fragmentNumber;
			e._FragmentCount = fragmentCount;
			e._Interrupt = interrupt[0];
			try {
				// When the call goes through InvokeEvent, that method blocks until the posted
				// handler has finished. Without that wait, the write-back below could run before
				// the handler had set Interrupt.
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnFragmentComplete, e); }
				else this.OnFragmentComplete(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the FragmentComplete event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
			// The write-back comes after the catch, so it also runs when the handler threw,
			// carrying whatever Interrupt value had been set before the exception. When no handler
			// is attached, the whole block is skipped and the array keeps the caller's value.
			interrupt[0] = e._Interrupt;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireHeader(string field, string value) {
		// Raised once for each header field and value pair passed in. With InvokeThrough set, each
		// call blocks the raising thread until the posted handler returns, so many headers mean
		// many round trips to the invoker.
		if (this.OnHeader != null) {
			Backblazeb2HeaderEventArgs e = new Backblazeb2HeaderEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Field = field;
			e._Value = value;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnHeader, e); }
				else this.OnHeader(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Header event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireLog(int logLevel, string message, string logType) {
		// logLevel, message and logType are passed through as given. No filtering by level happens
		// here; any such filtering is left to the handler or to the caller.
		if (this.OnLog != null) {
			Backblazeb2LogEventArgs e = new Backblazeb2LogEventArgs();
			e.Charset = this.obj.GetCharset();
			e._LogLevel = logLevel;
			e._Message = message;
			e._LogType = logType;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnLog, e); }
				else this.OnLog(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Log event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireMetadataList(string bucketId, string fileId, string name, string value) {
		// Both bucketId and fileId are copied alongside the name and value, so one handler can
		// serve both bucket and file metadata listings and tell them apart.
		if (this.OnMetadataList != null) {
			Backblazeb2MetadataListEventArgs e = new Backblazeb2MetadataListEventArgs();
			e.Charset = this.obj.GetCharset();
			e._BucketId = bucketId;
			e._FileId = fileId;
			e._Name = name;
			e._Value = value;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnMetadataList, e); }
				else this.OnMetadataList(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the MetadataList event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FirePartList(int partNumber, string multipartFileId, long size, long createdTime, string SHA1Hash) {
		// partNumber is an int while size and createdTime are long values; all are copied
		// unchanged, together with the multipart file id and the SHA1 hash string.
		if (this.OnPartList != null) {
			Backblazeb2PartListEventArgs e = new Backblazeb2PartListEventArgs();
			e.Charset = this.obj.GetCharset();
			e._PartNumber = partNumber;
			e._MultipartFileId = multipartFileId;
			e._Size = size;
			e._CreatedTime = createdTime;
			e._SHA1Hash = SHA1Hash;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnPartList, e); }
				else this.OnPartList(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the PartList event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
		// percentDone is supplied by the caller together with bytesTransferred and totalBytes. No
		// arithmetic is done on these values here.
		if (this.OnProgress != null) {
			Backblazeb2ProgressEventArgs e = new Backblazeb2ProgressEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._TotalBytes = totalBytes;
			e._PercentDone = percentDone;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnProgress, e); }
				else this.OnProgress(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Progress event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		if (this.OnSSLServerAuthentication != null) {
			Backblazeb2SSLServerAuthenticationEventArgs e = new Backblazeb2SSLServerAuthenticationEventArgs();
			e.Charset = this.obj.GetCharset();
			e._CertEncodedB = certEncoded;
			e._CertSubject = certSubject;
			e._CertIssuer = certIssuer;
			e._Status = status;
			e._Accept = accept[0];
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnSSLServerAuthentication, e); }
				else this.OnSSLServerAuthentication(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
			// This runs after the catch, so a handler that throws still hands back whatever Accept
			// value it had already set. With no handler attached, accept[0] stays exactly as the
			// caller passed it.
			accept[0] = e._Accept;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLStatus(string message) {
		// Carries a single status message string. Dispatch and error handling follow the same
		// pattern as the other Fire methods.
		if (this.OnSSLStatus != null) {
			Backblazeb2SSLStatusEventArgs e = new Backblazeb2SSLStatusEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Message = message;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnSSLStatus, e); }
				else this.OnSSLStatus(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the SSLStatus event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartTransfer(int direction) {
		// Raised at the start of a transfer with the caller's direction value. Its counterpart
		// FireEndTransfer takes the same parameter.
		if (this.OnStartTransfer != null) {
			Backblazeb2StartTransferEventArgs e = new Backblazeb2StartTransferEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Direction = direction;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnStartTransfer, e); }
				else this.OnStartTransfer(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the StartTransfer event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
		// The payload here is a byte array, stored in the args as _TextB together with the
		// client's charset. The counters direction, bytesTransferred and percentDone are passed
		// through as given.
		if (this.OnTransfer != null) {
			Backblazeb2TransferEventArgs e = new Backblazeb2TransferEventArgs();
			e.Charset = this.obj.GetCharset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			e._TextB = text;
			try {
				if((this.invoker != null) & (this.invoker != SynchronizationContext.Current)) { this.InvokeEvent(this.OnTransfer, e); }
				else this.OnTransfer(this, e);
			} catch (Exception exc) {
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(exc, -1, "An unhandled error occurred in the Transfer event handler: " + exc.Message);
				this.ReportEventError(ce);
				((BlobStorage.ProviderBase)this.obj).SetError(ce);
			}
		}
	}

	/// <summary>
	/// Raises OnError with the wrapped exception's error code and text. Unlike the Fire methods, it
	/// calls the handlers directly on the current thread even when InvokeThrough is set, and it
	/// does not set Charset. It has no try/catch of its own, so an exception from an Error handler
	/// escapes the calling Fire method's catch block, and the SetError call after it is then not
	/// reached.
	/// </summary>
	private void ReportEventError(BlobStorage.MailProtocolException ce) {
		if (this.OnError != null) {
			Backblazeb2ErrorEventArgs args = new Backblazeb2ErrorEventArgs();
			args._ErrorCode = ce.GetErrorCode();
			args._Description = ce.GetErrorText();
			this.OnError(this, args);
		}
	}

	/// <summary>
	/// Context that event handlers are marshalled to. While it is null, every event runs on
	/// whatever thread raises it.
	/// </summary>
	private SynchronizationContext invoker;
	///<summary>If set to a valid Control, all event calls are synchronized through it.</summary>
	[DefaultValue(null), Browsable(true), Description("If set to a valid Control, all event calls are synchronized through it.")] 
	public SynchronizationContext InvokeThrough {
	get { return this.invoker; }
	// The new value takes effect for the next event raised. Setting null returns to direct handler
	// calls.
	set { this.invoker = value; }
	} 

	/// <summary>
	/// Posts the handler call to the invoker and blocks until it has finished, turning the
	/// asynchronous Post into a synchronous call. This guarantees that in-out values such as
	/// Interrupt and Accept are set before the Fire method copies them back.
	/// </summary>
	private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
		// Holding syncObj makes marshalled events from different threads wait for one another. The
		// same object is also shared with the client.
		lock(this.syncObj) {
			bool finished = false;
			System.Exception error = null;
			this.invoker.Post(new SendOrPostCallback((obj) => { 
				try {
					// DynamicInvoke wraps a handler's exception in TargetInvocationException.
					// Keeping InnerException when it exists means the Fire method's catch sees the
					// handler's own exception and message.
					onEventDelegate.DynamicInvoke(new object[]{this, onEventArgs});
				} catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
					// finished is set in finally, so the wait loop below ends whether the handler
					// returned normally or threw.
					finished = true;
				}
			}), null);
			// Repeatedly calls PlatformUtil.WaitOnMonitor on syncObj with 10 until the posted
			// callback has set finished. The invoker's thread must be free to run posted callbacks
			// while this thread waits, otherwise the loop does not end.
			while (!finished) { 
				BlobStorage.PlatformUtil.WaitOnMonitor(this.syncObj, 10);
			}
			// The handler's exception is rethrown on the raising thread, where the Fire method
			// wraps and reports it just like an exception from a directly called handler.
			if (error != null) throw error;
		}
	}

	/// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Gets or sets an object that can be used to synchronize access to this component."), Browsable(false)]
	public object SyncRoot {
		// The root object is held by the client, so setting it here does not change syncObj.
		get { return this.obj.GetSyncRoot(); }
		set { this.obj.SetSyncRoot(value); }
	}

	#region Managed Properties

	/// <summary>
	/// Runtime key taken from the constructor, set through RuntimeLicense, or fetched lazily by its
	/// getter. RTKCheck and Config's LicenseInfo and FIPS handling read it.
	/// </summary>
	private string rtk;
	/// <summary>Runtime license key (derived automatically from the development license).</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("BackblazeB2"), Browsable(false), DefaultValue(""), Description("Runtime license key (derived automatically from the development license).")] 
	public string RuntimeLicense {
		get {
			// A non-empty stored key is returned as it is. Otherwise the key is looked up through
			// GetRuntimeLicense, any failure is ignored, and the result is cached in rtk; a null
			// result is reported as an empty string. The index variable is passed by reference,
			// and its output is not used.
			if (this.rtk != null && this.rtk.Length > 0) return this.rtk; else { try { int i = 0; rtk = BlobStorage.LicenseKeyHelper.GetRuntimeLicense(71, typeof(Backblazeb2), ref i); } catch (Exception) {} return this.rtk ?? ""; }
		}
		// A null or empty value leaves the current key in place, and "-" clears it. Tracing "-":
		// it is non-empty, so rtk first becomes "-", and then the second test sets rtk to null, so
		// the next read falls back to GetRuntimeLicense.
		set {
			if (value != null && value.Length > 0) {
				this.rtk = value;
			}
			if (value == "-") this.rtk = null;
		}
	}
	/// <summary>
	/// Validates rtk at most once per successful pass. rtk_pass is set only after
	/// ValidateRuntimeLicense returns, so if that call throws the flag stays false and the next
	/// call validates again. Each method calls this before its try block, so exceptions from here
	/// are not wrapped in CloudStorageBackblazeb2Exception.
	/// </summary>
	private void RTKCheck() {
		if (!rtk_pass) {
			BlobStorage.LicenseKeyHelper.ValidateRuntimeLicense(71, typeof(Backblazeb2), this.rtk);
			rtk_pass = true;
		}
	}

	/// <summary>Details about the account and restrictions associated with currently-authenticated application key.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("Details about the account and restrictions associated with currently-authenticated application key."), Browsable(false), Category("BackblazeB2"), ReadOnly(true)] 
	public B2Account Account {
		// Each read calls the client's ResetAuthentication and wraps the returned B2AccountInfo in
		// a new B2Account, or returns null when the client returns none. Nothing is cached, so two
		// reads give two separate wrappers.
		get { 
			try {
				BlobStorage.B2AccountInfo retVal = this.obj.ResetAuthentication();
				return (retVal != null) ? new B2Account(retVal) : null;
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}
	/// <summary>
	/// ShouldSerialize followed by the property name is the method designers consult before writing
	/// a value into generated code. Answering false keeps this read-only property out of
	/// serialization.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeAccount() { return false; }

	/// <summary>A marker indicating what page of application keys to return next.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("A marker indicating what page of application keys to return next."), Browsable(false), DefaultValue(""), Category("BackblazeB2")] 
	public string AppKeyMarker {
		// The marker lives only in the client: the getter reads GetResponseState and the setter
		// passes the value to SetAuthorizationValue.
		get { 
			try {
				return this.obj.GetResponseState();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetAuthorizationValue(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A collection of application keys.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("A collection of application keys."), Browsable(false), Category("BackblazeB2")] 
	public B2AppKeyList AppKeys {
		// Each read builds a new B2AppKeyList over the client's GetChildren collection with true
		// as the second argument. Buckets, Files, ParsedHeaders and Parts do the same, whereas
		// Metadata and QueryParams pass false.
		get { 
			try {
				return new B2AppKeyList( this.obj.GetChildren(), true);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The application key to use for authentication.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("The application key to use for authentication."), Browsable(true), Category("BackblazeB2"), DefaultValue("")] 
	public string ApplicationKey {
		// Read through GetBodyMode and written through WriteEmpty, the same call the constructor
		// uses to start with an empty key. The key is kept in the client, not in this class.
		get { 
			try {
				return this.obj.GetBodyMode();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.WriteEmpty(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The application key Id to use for authentication.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("The application key Id to use for authentication."), Browsable(true), Category("BackblazeB2"), DefaultValue("")] 
	public string ApplicationKeyId {
		// Read through GetXPath and written through SetApplicationKeyId, which the constructor
		// also calls with an empty string.
		get { 
			try {
				return this.obj.GetXPath();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetApplicationKeyId(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A collection of buckets.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("A collection of buckets."), Browsable(false), Category("BackblazeB2")] 
	public B2BucketList Buckets {
		// Every read wraps the client's GetBuckets collection in a new B2BucketList.
		get { 
			try {
				return new B2BucketList( this.obj.GetBuckets(), true);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The content type to send for a file.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The content type to send for a file."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string ContentType {
		// ContentType lives in the client: reads use GetContentType2, and writes pass the value to
		// PathExists.
		get { 
			try {
				return this.obj.GetContentType2();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.PathExists(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The delimiter string to use when listing files.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The delimiter string to use when listing files."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string Delimiter {
		// Reads use RemoveExpiredCookies, and writes pass the value to HasPath. Nothing is stored
		// in this class.
		get { 
			try {
				return this.obj.RemoveExpiredCookies();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.HasPath(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The encryption algorithm.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("The encryption algorithm."), Browsable(true), Category("BackblazeB2"), DefaultValue(Backblazeb2EncryptionAlgorithms.eaAES)] 
	public Backblazeb2EncryptionAlgorithms EncryptionAlgorithm {
		// The enum and the client's int are converted with plain casts, which do not validate. An
		// int from the client that matches no member comes back as an unnamed enum value, and any
		// enum value set here reaches the client as its underlying int.
		get { 
			try {
				return (Backblazeb2EncryptionAlgorithms) this.obj.GetEncryptionAlgorithm();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetEncryptionAlgorithm((int)value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The encryption password.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The encryption password."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string EncryptionPassword {
		// Hidden from the property grid and from designer serialization, so the password is never
		// written into generated designer code and only reaches the client through code at
		// runtime.
		get { 
			try {
				return this.obj.GetEncryptionPassword();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetEncryptionPassword(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The data that was downloaded, or that should be uploaded.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The data that was downloaded, or that should be uploaded."), Browsable(false), Category("BackblazeB2")] 
	public byte[] FileDataB {
		// Returns whatever the client's GetRequestBody returns. FileData reads the same buffer as
		// text.
		get { 
			try {
				return this.obj.GetRequestBody();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		// Stores a clone of the array, so changes the caller later makes to its own array do not
		// reach the client's body. A null value is passed on as null.
		set { 
			try {
				this.obj.SetRequestBody((byte[])((value!=null) ? value.Clone() : null));
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The data that was downloaded, or that should be uploaded.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The data that was downloaded, or that should be uploaded."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string FileData {
		// Converts between bytes and text with the client's current charset. Changing the charset
		// between a write and a read can therefore give different text. FileData and FileDataB
		// both use GetRequestBody and SetRequestBody, so they are two views of one buffer.
		get { 
			try {
				return BlobStorage.TextEncoding.Decode(this.obj.GetRequestBody(), this.obj.GetCharset());
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetRequestBody((byte[])BlobStorage.TextEncoding.Encode(value, this.obj.GetCharset()));
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>
	/// Passes value, offset and length to ByteSlicer.Slice and stores the result as the request
	/// body, so a caller can hand over part of a larger array. Unlike the members in the Methods
	/// region, it does not call RTKCheck.
	/// </summary>
	public void SetFileData(byte[] value, int offset, int length) {
		try {
			this.obj.SetRequestBody((byte[])BlobStorage.ByteSlicer.Slice(value, offset, length));
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	/// <summary>A marker indicating what page of files to return next.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("A marker indicating what page of files to return next."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string FileMarker {
		// File-listing page marker, read with GetFileNameCursor and written with SetFileNameCursor
		// on the client.
		get { 
			try {
				return this.obj.GetFileNameCursor();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetFileNameCursor(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A collection of files.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("A collection of files."), Browsable(false), Category("BackblazeB2")] 
	public B2FileList Files {
		// Each read wraps the client's ConfigureSecondary result in a new B2FileList.
		get { 
			try {
				return new B2FileList( this.obj.ConfigureSecondary(), true);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A set of properties related to firewall access.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("A set of properties related to firewall access."), Browsable(true), Category("BackblazeB2")] 
	public Firewall Firewall {
		// Wraps the client's FirewallSettings2 in a new Firewall on each read, or returns null
		// when the client has none. The setter passes the wrapped settings back through Unwrap,
		// and null stays null.
		get { 
			try {
				BlobStorage.FirewallSettings2 retVal = this.obj.GetFirewall();
				return (retVal != null) ? new Firewall(retVal) : null;
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetFirewall((value!=null) ? value.Unwrap() : null);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}
	/// <summary>
	/// Firewall is serialized only when its getter returns a non-null wrapper. The check calls that
	/// getter, and so the client, every time the designer asks.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() { return this.Firewall != null; }

	/// <summary>The current status of the component.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The current status of the component."), Browsable(true), Category("BackblazeB2"), ReadOnly(true), DefaultValue(true)] 
	public bool Idle {
		// Read-only view of the client's IsIdle. Nothing in this class sets it.
		get { 
			try {
				return this.obj.IsIdle();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The location of the local file.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("The location of the local file."), Browsable(true), Category("BackblazeB2"), DefaultValue("")] 
	public string LocalFile {
		// Read through GetLocalFileSource and written through SetLocalFile, the call the
		// constructor also uses to start with an empty path.
		get { 
			try {
				return this.obj.GetLocalFileSource();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetLocalFile(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted."), Browsable(true), Category("BackblazeB2"), DefaultValue("")] 
	public string LocalHost {
		// Plain pass-through to the client's GetLocalHost and SetLocalHost; no value is cached
		// here.
		get { 
			try {
				return this.obj.GetLocalHost();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetLocalHost(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A collection of metadata items.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("A collection of metadata items."), Browsable(false), Category("BackblazeB2")] 
	public B2MetadataList Metadata {
		// Each read builds a new B2MetadataList over GetFileInfoEntries with false as its second
		// argument. AddMetadata reaches the client through AppendPath rather than through this
		// wrapper.
		get { 
			try {
				return new B2MetadataList( this.obj.GetFileInfoEntries(), false);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>This property includes other headers as determined by the user (optional).</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("This property includes other headers as determined by the user (optional)."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string OtherHeaders {
		// Reads use GetResponseHeaders2, and writes call Put with the assigned string.
		get { 
			try {
				return this.obj.GetResponseHeaders2();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.Put(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>Determines if local files are overwritten.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("Determines if local files are overwritten."), Browsable(true), Category("BackblazeB2"), DefaultValue(false)] 
	public bool Overwrite {
		// Pass-through to GetOverwrite and SetOverwrite. The constructor starts it at false to
		// match its DefaultValue.
		get { 
			try {
				return this.obj.GetOverwrite();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetOverwrite(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>This property includes a collection of headers returned from the last request.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("This property includes a collection of headers returned from the last request."), Browsable(false), Category("BackblazeB2")] 
	public HeaderList ParsedHeaders {
		// A new HeaderList is built over the client's GetResponseHeaders on every read, so it
		// reflects the client's headers at the time of the read.
		get { 
			try {
				return new HeaderList( this.obj.GetResponseHeaders(), true);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A marker indicating what page of parts to return next.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("A marker indicating what page of parts to return next."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string PartMarker {
		// Part-listing page marker, read with GetPartNumberCursor and written with
		// SetPartNumberCursor.
		get { 
			try {
				return this.obj.GetPartNumberCursor();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetPartNumberCursor(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A collection of multipart upload parts.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("A collection of multipart upload parts."), Browsable(false), Category("BackblazeB2")] 
	public B2PartList Parts {
		// Every read wraps the client's GetParts collection in a new B2PartList.
		get { 
			try {
				return new B2PartList( this.obj.GetParts(), true);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A prefix used to restrict the results returned when listing files.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("A prefix used to restrict the results returned when listing files."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string Prefix {
		// File-name prefix kept by the client through GetNamePrefix and SetNamePrefix.
		get { 
			try {
				return this.obj.GetNamePrefix();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetNamePrefix(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>This property includes a set of properties related to proxy access.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("This property includes a set of properties related to proxy access."), Browsable(true), Category("BackblazeB2")] 
	public Proxy Proxy {
		// Same shape as Firewall: a new Proxy wrapper over the client's ProxySettings, or null
		// when there are none; the setter unwraps the value and passes null through.
		get { 
			try {
				BlobStorage.ProxySettings retVal = this.obj.GetProxy();
				return (retVal != null) ? new Proxy(retVal) : null;
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetProxySettings((value!=null) ? value.Unwrap() : null);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}
	/// <summary>
	/// Proxy is serialized only when the getter returns a wrapper. As with Firewall, the check
	/// itself reads the client.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeProxy() { return this.Proxy != null; }

	/// <summary>Additional query parameters to be included in the request.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("Additional query parameters to be included in the request."), Browsable(true), Category("BackblazeB2")] 
	public QueryParamList QueryParams {
		// A new QueryParamList over GetCustomHeaders with false as its second argument.
		// AddQueryParam reaches the client separately, through SendRequest.
		get { 
			try {
				return new QueryParamList( this.obj.GetCustomHeaders(), false);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The range of bytes to request.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The range of bytes to request."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string Range {
		// Stored in the client as a string through GetRange2 and SetRange2; nothing here parses or
		// checks the range.
		get { 
			try {
				return this.obj.GetRange2();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetRange2(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate."), Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), Browsable(true), Category("BackblazeB2")] 
	public Certificate SSLAcceptServerCert {
		// Wraps the client's CertificateHandle in a new Certificate on each read, or returns null
		// when there is none. The setter unwraps the value and passes null through.
		get { 
			try {
				BlobStorage.CertificateHandle retVal = this.obj.GetSslAcceptServerCert();
				return (retVal != null) ? new Certificate(retVal) : null;
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetSslAcceptServerCert((value!=null) ? value.Unwrap() : null);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}
	/// <summary>
	/// Serialized only while an accepted certificate is set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }

	/// <summary>The certificate to be used during SSL negotiation.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("The certificate to be used during SSL negotiation."), Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"), Browsable(true), Category("BackblazeB2")] 
	public Certificate SSLCert {
		// The getter calls GetSslCert directly, while the setter goes through the client's
		// ISslCertificateSettings interface.
		get { 
			try {
				BlobStorage.CertificateHandle retVal = this.obj.GetSslCert();
				return (retVal != null) ? new Certificate(retVal) : null;
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				((BlobStorage.ISslCertificateSettings)this.obj).SetSslCert((value!=null) ? value.Unwrap() : null);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}
	/// <summary>
	/// Serialized only while a client certificate is set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() { return SSLCert != null; }

	/// <summary>This specifies the SSL/TLS implementation to use.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("This specifies the SSL/TLS implementation to use."), Browsable(true), Category("BackblazeB2"), DefaultValue(Backblazeb2SSLProviders.sslpAutomatic)] 
	public Backblazeb2SSLProviders SSLProvider {
		// Converted with plain casts in both directions, as EncryptionAlgorithm is, so values with
		// no matching enum member pass through unchecked.
		get { 
			try {
				return (Backblazeb2SSLProviders) this.obj.GetSslProvider();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetSslProvider((int)value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>The server certificate for the last established connection.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Description("The server certificate for the last established connection."), Browsable(true), Category("BackblazeB2"), ReadOnly(true)] 
	public Certificate SSLServerCert {
		// Read-only, with no setter. Each read wraps the client's current server certificate
		// handle in a new Certificate, or returns null.
		get { 
			try {
				BlobStorage.CertificateHandle retVal = this.obj.GetSslServerCert();
				return (retVal != null) ? new Certificate(retVal) : null;
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}
	/// <summary>
	/// Never serialized, because the value comes from a live connection and is not a setting.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() { return false; }

	/// <summary>The byte offset from which to resume the upload or download.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("The byte offset from which to resume the upload or download."), Browsable(false), Category("BackblazeB2"), DefaultValue(0L)] 
	public long StartByte {
		// Offset kept in the client as a long through GetStartByte and SetStartByte.
		get { 
			try {
				return this.obj.GetStartByte();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetStartByte(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A timeout for the component.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Description("A timeout for the component."), Browsable(true), Category("BackblazeB2"), DefaultValue(60)] 
	public int Timeout {
		// Read through the client's ITimeoutSettings interface and written with SetTimeout. Its
		// DefaultValue of 60 matches the value the constructor sets.
		get { 
			try {
				return ((BlobStorage.ITimeoutSettings)this.obj).GetTimeout();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetTimeout(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}

	/// <summary>A marker indicating what page of file versions to return next.</summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Description("A marker indicating what page of file versions to return next."), Browsable(false), Category("BackblazeB2"), DefaultValue("")] 
	public string VersionMarker {
		// Version-listing page marker, read with GetFileVersionCursor and written with
		// SetFileVersionCursor.
		get { 
			try {
				return this.obj.GetFileVersionCursor();
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
		set { 
			try {
				this.obj.SetFileVersionCursor(value);
			} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
		}
	}
	#endregion

	#region Methods

	/// <summary>
	/// Disposes the license first and clears lob, so a second call skips it. obj is disposed but
	/// not cleared, so repeated disposal calls obj.Dispose again.
	/// </summary>
	private void MyDispose() {
		if (this.lob != null) {
			this.lob.Dispose();
			this.lob = null;
		}
		if (this.obj != null) this.obj.Dispose();
	}

	/// <summary>Dispose of this Component</summary>
	protected override void Dispose(bool disposing) {
		// MyDispose runs for both values of disposing. base.Dispose sits in finally, so the
		// Component's own cleanup still runs when disposing the license or the client throws.
		try {
			this.MyDispose();
		} finally { 
			base.Dispose(disposing);
		}
	}

	///<summary>Aborts the multipart upload.</summary>
	public void AbortMultipartUpload(string multipartFileId) {
		// Every method from here on runs RTKCheck before its try block and then makes one client
		// call, translating only MailProtocolException into CloudStorageBackblazeb2Exception. This
		// one passes the multipart file id to the client's CancelLargeFile.
		this.RTKCheck();
		try {
			this.obj.CancelLargeFile(multipartFileId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Adds a metadata item.</summary>
	public void AddMetadata(string name, string value) {
		this.RTKCheck();
		try {
			// Passes the name and value pair to the client's AppendPath; no duplicate check is
			// made here.
			this.obj.AppendPath(name, value);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Adds a query string parameter.</summary>
	public void AddQueryParam(string name, string value) {
		this.RTKCheck();
		try {
			// Passes the name and value to the client's SendRequest; the pair is not added to the
			// QueryParams wrapper directly.
			this.obj.SendRequest(name, value);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Authorizes the account.</summary>
	public void Authorize() {
		this.RTKCheck();
		try {
			// Calls the client's Authorize2 with no arguments. The key and key id are taken from
			// what ApplicationKey and ApplicationKeyId stored in the client.
			this.obj.Authorize2();
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Indicates to Backblaze that all parts have been uploaded and the file can be reconstructed.</summary>
	public void CompleteMultipartUpload(string multipartFileId) {
		this.RTKCheck();
		try {
			// Passes the multipart file id to the client's FinishLargeFile.
			this.obj.FinishLargeFile(multipartFileId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Set or retrieve a configuration setting.</summary>
	public string Config(string configurationString) {
		// Four exact, case-sensitive keys are answered locally and return before RTKCheck, so they
		// work even when no valid license has been checked yet.
		if (configurationString == "NodeID") return BlobStorage.NodeIdentity.GetNodeId();
		else if (configurationString == "BuildInfo") return "22.0.8669";
		else if (configurationString == "MajorVersion") return "22";
		else if (configurationString == "LicenseInfo") return BlobStorage.LicenseKeyHelper.GetLicenseInfo(71, typeof(Backblazeb2), this.rtk, "");

		else if (configurationString != null && configurationString.TrimStart(new Char[0]).StartsWith("UseFIPSCompliantAPI", System.StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
			BlobStorage.LicenseKeyHelper.ApplyFipsSetting(rtk);
		}
		// Every string that is not one of the four local keys reaches ApplyConfig, and its return
		// value is passed back. A null string fails every test above and reaches ApplyConfig as
		// null.
		this.RTKCheck();
		try {
			return this.obj.ApplyConfig(configurationString);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Copies an entire file.</summary>
	public string CopyFile(string srcFileId, string destBucketId, string destFileName) {
		this.RTKCheck();
		try {
			// Returns the string the client's CopyFile returns for the source file id, destination
			// bucket id and file name.
			return this.obj.CopyFile(srcFileId, destBucketId, destFileName);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Copies part of a file.</summary>
	public void CopyPart(string srcFileId, string multipartFileId, int partNumber) {
		this.RTKCheck();
		try {
			// Passes the source file id, the multipart file id and the part number to the client's
			// CopyPart.
			this.obj.CopyPart(srcFileId, multipartFileId, partNumber);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Create a new application key.</summary>
	public string CreateAppKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validityDuration) {
		this.RTKCheck();
		try {
			// validityDuration is a long here, while GetDownloadAuthToken takes an int. The
			// client's CreateKey result is returned as is.
			return this.obj.CreateKey(keyName, capabilities, allowedBucketId, allowedPrefix, validityDuration);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Create a new bucket.</summary>
	public string CreateBucket(string bucketName, string kind) {
		this.RTKCheck();
		try {
			// Returns the string the client's CreateBucket returns for the name and kind.
			return this.obj.CreateBucket(bucketName, kind);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Delete an application key.</summary>
	public void DeleteAppKey(string keyId) {
		this.RTKCheck();
		try {
			// Passes the key id to the client's DeleteKey.
			this.obj.DeleteKey(keyId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Delete an empty bucket.</summary>
	public void DeleteBucket(string bucketId) {
		this.RTKCheck();
		try {
			// Passes the bucket id to the client's DeleteBucket.
			this.obj.DeleteBucket(bucketId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Deletes the current version of a file.</summary>
	public void DeleteFile(string bucketId, string fileName) {
		this.RTKCheck();
		try {
			// Works by bucket id and file name and delegates to the client's DeleteFileVersion.
			// The by-id counterpart, DeleteFileVersion, calls the client's DeleteFile.
			this.obj.DeleteFileVersion(bucketId, fileName);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Deletes a specific version of a file.</summary>
	public void DeleteFileVersion(string fileId) {
		this.RTKCheck();
		try {
			// Works by file id and delegates to the client's DeleteFile.
			this.obj.DeleteFile(fileId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Downloads the specified file.</summary>
	public void DownloadFile(string bucketName, string fileName) {
		this.RTKCheck();
		try {
			// Takes a bucket name, not a bucket id as UploadFile does, and passes it with the file
			// name to the client's WriteString.
			this.obj.WriteString(bucketName, fileName);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Downloads the file with the given ID.</summary>
	public void DownloadFileById(string fileId) {
		this.RTKCheck();
		try {
			// Passes the file id to the client's DownloadFileById.
			this.obj.DownloadFileById(fileId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Gets information about a bucket.</summary>
	public void GetBucketInfo(string bucketId) {
		this.RTKCheck();
		try {
			// Calls the client's RefreshBucket and returns nothing, so any details it obtains stay
			// in the client.
			this.obj.RefreshBucket(bucketId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Gets a token that can be used to download files.</summary>
	public string GetDownloadAuthToken(string allowedBucketId, string allowedPrefix, int validityDuration) {
		this.RTKCheck();
		try {
			// validityDuration is an int here. The client's GetDownloadAuthorization result is
			// returned as is.
			return this.obj.GetDownloadAuthorization(allowedBucketId, allowedPrefix, validityDuration);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Gets information about a file.</summary>
	public void GetFileInfo(string fileId) {
		this.RTKCheck();
		try {
			// Calls the client's GetFileInfo and returns nothing.
			this.obj.GetFileInfo(fileId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Hides a file, so that downloading by name (not by file ID) will not find the file.</summary>
	public string HideFile(string bucketId, string fileName) {
		this.RTKCheck();
		try {
			// Returns the string the client's HideFile returns for the bucket id and file name.
			return this.obj.HideFile(bucketId, fileName);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Interrupt the current method.</summary>
	public void Interrupt() {
		this.RTKCheck();
		try {
			// Calls the client's Cancel. Like the other methods it runs RTKCheck first, so on an
			// instance whose check has not yet passed, validation happens before the cancel.
			this.obj.Cancel();
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>List app keys.</summary>
	public void ListAppKeys() {
		this.RTKCheck();
		try {
			// Calls the client's ListKeys with no arguments. The page position is set beforehand
			// through AppKeyMarker.
			this.obj.ListKeys();
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>List buckets.</summary>
	public void ListBuckets() {
		this.RTKCheck();
		try {
			// Calls the client's ListBuckets with no arguments.
			this.obj.ListBuckets();
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>List files within a bucket.</summary>
	public void ListFiles(string bucketId) {
		this.RTKCheck();
		try {
			// Passes the bucket id to the client's ListFileNames. Prefix, Delimiter and FileMarker
			// are set beforehand on the client through their properties.
			this.obj.ListFileNames(bucketId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Lists all versions of a file in a bucket.</summary>
	public void ListFileVersions(string bucketId) {
		this.RTKCheck();
		try {
			// Passes the bucket id to the client's ListFileVersions. VersionMarker is read and
			// written through the same client.
			this.obj.ListFileVersions(bucketId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Lists unfinished multipart uploads.</summary>
	public void ListMultipartUploads(string bucketId) {
		this.RTKCheck();
		try {
			// Passes the bucket id to the client's ListUnfinishedLargeFiles.
			this.obj.ListUnfinishedLargeFiles(bucketId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Lists all parts of an unfinished multipart upload.</summary>
	public void ListParts(string multipartFileId) {
		this.RTKCheck();
		try {
			// Passes the multipart file id to the client's ListParts. PartMarker is read and
			// written through the same client.
			this.obj.ListParts(multipartFileId);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Reset the control.</summary>
	public void Reset() {
		this.RTKCheck();
		try {
			// Calls the client's Reset. Values this class keeps itself, such as rtk, rtk_pass, lob
			// and InvokeThrough, are not touched by it.
			this.obj.Reset();
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	/// <summary>Sends a custom request.</summary>
	public void SendCustomRequest(string httpMethod, string operation, string requestBody) {
		this.RTKCheck();
		try {
			// Passes the HTTP method, operation and request body to the client's CallApi
			// unchanged.
			this.obj.CallApi(httpMethod, operation, requestBody);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	/// <summary>Associates a System.IO.Stream with this component for downloads.</summary>
	public void SetDownloadStream(System.IO.Stream downloadStream) {
		this.RTKCheck();
		try {
			// The stream must also implement BlobStorage.IStreamAdapter; otherwise the explicit
			// cast throws InvalidCastException, which is not caught here. A null stream casts to
			// null and is passed on.
			this.obj.SetDownloadStream((BlobStorage.IStreamAdapter)downloadStream);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	/// <summary>Associates a System.IO.Stream with this component for uploads.</summary>
	public void SetUploadStream(System.IO.Stream uploadStream) {
		this.RTKCheck();
		try {
			// Same cast rule as SetDownloadStream, handed to the client's SetUploadStream2.
			this.obj.SetUploadStream2((BlobStorage.IStreamAdapter)uploadStream);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Starts a multipart upload. Returns the Id of the newly-created multipart upload.</summary>
	public string StartMultipartUpload(string bucketId, string fileName) {
		this.RTKCheck();
		try {
			// Returns the id the client's StartLargeFile returns. UploadPart, CopyPart, ListParts,
			// CompleteMultipartUpload and AbortMultipartUpload take that id.
			return this.obj.StartLargeFile(bucketId, fileName);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Changes attributes of an existing bucket.</summary>
	public void UpdateBucket(string bucketId, string newKind, bool newMetadata) {
		this.RTKCheck();
		try {
			// Passes the bucket id, new kind and metadata flag to the client's UpdateBucket.
			this.obj.UpdateBucket(bucketId, newKind, newMetadata);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Uploads a file.</summary>
	public string UploadFile(string bucketId, string fileName) {
		this.RTKCheck();
		try {
			// Returns the string the client's UploadFile returns for the bucket id and file name.
			return this.obj.UploadFile(bucketId, fileName);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	///<summary>Uploads one part of a multipart file.</summary>
	public void UploadPart(string multipartFileId, int partNumber) {
		this.RTKCheck();
		try {
			// Passes the multipart file id and part number to the client's UploadPart.
			this.obj.UploadPart(multipartFileId, partNumber);
		} catch(BlobStorage.MailProtocolException e) { throw new CloudStorageBackblazeb2Exception(e); }
	}

	#endregion
	/// <summary>
	/// Each handler type takes a sender and its own args class. The Fire methods, InvokeEvent and
	/// ReportEventError pass this component as the sender.
	/// </summary>
	public delegate void OnAppKeyListHandler(object sender, Backblazeb2AppKeyListEventArgs e);
	public delegate void OnBucketListHandler(object sender, Backblazeb2BucketListEventArgs e);
	public delegate void OnEndTransferHandler(object sender, Backblazeb2EndTransferEventArgs e);
	public delegate void OnErrorHandler(object sender, Backblazeb2ErrorEventArgs e);
	public delegate void OnFileListHandler(object sender, Backblazeb2FileListEventArgs e);
	public delegate void OnFragmentCompleteHandler(object sender, Backblazeb2FragmentCompleteEventArgs e);
	public delegate void OnHeaderHandler(object sender, Backblazeb2HeaderEventArgs e);
	public delegate void OnLogHandler(object sender, Backblazeb2LogEventArgs e);
	public delegate void OnMetadataListHandler(object sender, Backblazeb2MetadataListEventArgs e);
	public delegate void OnPartListHandler(object sender, Backblazeb2PartListEventArgs e);
	public delegate void OnProgressHandler(object sender, Backblazeb2ProgressEventArgs e);
	public delegate void OnSSLServerAuthenticationHandler(object sender, Backblazeb2SSLServerAuthenticationEventArgs e);
	public delegate void OnSSLStatusHandler(object sender, Backblazeb2SSLStatusEventArgs e);
	public delegate void OnStartTransferHandler(object sender, Backblazeb2StartTransferEventArgs e);
	public delegate void OnTransferHandler(object sender, Backblazeb2TransferEventArgs e);
	}
}
