using System;
using System.ComponentModel;
using System.Threading;
using System.ComponentModel.Design;
using System.IO;
using BlobStorage;

namespace nsoftware.CloudStorage{
	[DefaultEvent("OnTransfer")]
	[LicenseProvider(typeof(Amazons3ExtraValues))]
	public partial class Amazons3: Component, BlobStorage.IAmazons3Events, BlobStorage.IPartTransferEvents, BlobStorage.IBucketListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
		private object syncObj;
		private string rtk;
		private bool rtk_pass;
		private License lob;

		private static readonly object licenseManagerLock = new object();

		private static object httpCtx=null;

		private static object GetHttpContext() {
			try{
				return(httpCtx ?? GetHttpContextBase()); 
			}
			catch{
				return null;
			}
		}
		private static object GetHttpContextBase(){
			return null;
		}


		#region Constructors
		public Amazons3() : this((IContainer) null) {
		}

		public Amazons3(string rtk) : this((IContainer) null, rtk) {
		}

		public Amazons3(IContainer container) : this(container, null) {
		}

		public Amazons3(IContainer container, string rtk) {
			rtk_pass=false;
			if (container != null) container.Add(this);

			try {
				syncObj = new object();
				this.obj = new BlobStorage.ForwardingClient(this, syncObj);
				obj.SetText("CloudStorage"); obj.SetTag("8669"); obj.SetAccessKey(""); obj.SetAccessPolicy(0); obj.SetBucket(""); obj.SetEncryptionAlgorithm(0); obj.SetFollowRedirects(0); obj.SetLocalFile(""); obj.SetOverwrite(false); obj.SetRegion("us-east-1"); obj.SetSecretKey(""); obj.SetSslProvider(0); obj.SetTimeout(60); 
			}
			catch (BlobStorage.MailProtocolException) {
			}

			if (rtk!=null) {
				this.rtk = rtk;
				RTKCheck();
			}
			else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				lock (typeof(System.ComponentModel.LicenseManager)) {
					LicenseContext ctx = System.ComponentModel.LicenseManager.CurrentContext;
					try {
						System.ComponentModel.LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
						System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.Validate(typeof(Amazons3), this);
					}
					catch (Exception) {
					}
					finally {
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.CurrentContext = ctx;
					}
				}
			}
			else {
				lob = System.ComponentModel.LicenseManager.Validate(typeof(Amazons3), this);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Information about the component. Click to visit the product web page.
		/// </summary>
		[DefaultValue("Cloud Storage 2022 - www.nsoftware.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		[ParenthesizePropertyName(true)]
		[Editor("nsoftware.CloudStorage.AboutAmazons3TypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public string About {
			get { return "Cloud Storage 2022 [Build 8669]"; }
			set { }
		}

		/// <summary>
		/// Runtime license key (derived automatically from the development license).
		/// </summary>
		[Category("AmazonS3")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Runtime license key (derived automatically from the development license).")]
		[Browsable(false)]
		public string RuntimeLicense {
			get {
				if (rtk != null && rtk.Length > 0) return rtk;
				try {
					int count = 0;
					rtk = BlobStorage.LicenseKeyHelper.f(16, typeof(Amazons3), ref count);
				}
				catch (Exception) {
				}
				return rtk ?? "";
			}
			set {
				if (value != null && value.Length > 0) rtk = value;
				if (value == "-") rtk = null;
			}
		}
		#endregion

		private void RTKCheck() {
			if (!rtk_pass) {
				BlobStorage.LicenseKeyHelper.H(16, typeof(Amazons3), rtk);
				rtk_pass = true;
			}
		}

		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
		}

		protected override void Dispose(bool disposing) {
			try {
				MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		#region Public Methods
		/// <summary>
		/// Aborts a multipart upload.
		/// </summary>
		public void AbortMultipartUpload(string objectName, string uploadId) {
			RTKCheck();
			try {
				obj.AbortMultipartUpload(objectName, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Adds metadata to the collection.
		/// </summary>
		public void AddMetadata(string name, string value) {
			RTKCheck();
			try {
				obj.AddMetadata(name, value);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Adds a query parameter to the collection.
		/// </summary>
		public void AddQueryParam(string name, string value) {
			RTKCheck();
			try {
				obj.AddQueryParam(name, value);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Appends data to the end of an object.
		/// </summary>
		public void AppendObject(string objectName) {
			RTKCheck();
			try {
				obj.AppendObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Checks whether a bucket exists.
		/// </summary>
		public bool BucketExists() {
			RTKCheck();
			try {
				return obj.BucketExists();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves the current versioning status of the currently selected bucket.
		/// </summary>
		public bool CheckVersioningEnabled() {
			RTKCheck();
			try {
				return obj.CheckVersioningEnabled();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Completes a multipart upload.
		/// </summary>
		public void CompleteMultipartUpload(string objectName, string uploadId) {
			RTKCheck();
			try {
				obj.CompleteMultipartUpload(objectName, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
		  if (configurationString=="NodeID")
		    return BlobStorage.NodeIdentity.B();
		  if (configurationString=="BuildInfo")
		    return "22.0.8669";
		  if (configurationString=="MajorVersion")
		    return "22";
		  if (configurationString=="LicenseInfo")
		    return BlobStorage.LicenseKeyHelper.x(16, typeof(Amazons3), rtk, "");
		  if (configurationString!=null && configurationString.TrimStart().StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=')>0)
		    BlobStorage.LicenseKeyHelper.r(rtk);
			RTKCheck();
			try {
				return obj.ApplyConfig(configurationString);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Copies the object from the current bucket to the target bucket.
		/// </summary>
		public void CopyObject(string srcObjectName, string destBucket, string destObjectName) {
			RTKCheck();
			try {
				obj.CopyObject(srcObjectName, destBucket, destObjectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Copies the object from the current bucket to the target bucket.
		/// </summary>
		public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			RTKCheck();
			try {
				obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Creates a new bucket.
		/// </summary>
		public void CreateBucket() {
			RTKCheck();
			try {
				obj.CreateBucket();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Creates a zero-length object in the current bucket.
		/// </summary>
		public void CreateObject(string objectName) {
			RTKCheck();
			try {
				obj.CreateObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Deletes the current bucket.
		/// </summary>
		public void DeleteBucket() {
			RTKCheck();
			try {
				obj.DeleteBucket();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Deletes the specified object, or version of an object, from the current bucket.
		/// </summary>
		public void DeleteObject(string objectName) {
			RTKCheck();
			try {
				obj.DeleteObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Disables versioning on the currently selected bucket.
		/// </summary>
		public void DisableVersioning() {
			RTKCheck();
			try {
				obj.DisableVersioning();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Processes events from the internal event queue.
		/// </summary>
		public void DoEvents() {
			RTKCheck();
			try {
				obj.DoEvents();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Enables versioning on the currently selected bucket.
		/// </summary>
		public void EnableVersioning() {
			RTKCheck();
			try {
				obj.EnableVersioning();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves the geographic region where the bucket is stored.
		/// </summary>
		public string GetBucketLocation() {
			RTKCheck();
			try {
				return obj.GetBucketLocation();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Returns a presigned URL to retrieve the specified object from the current bucket.
		/// </summary>
		public string GetLink(string objectName, int expires) {
			RTKCheck();
			try {
				return obj.GetLink(objectName, expires);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves an object from the current bucket and downloads it (via the Transfer event).
		/// </summary>
		public void GetObject(string objectName) {
			RTKCheck();
			try {
				obj.GetObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves an object's information from an item in the current bucket.
		/// </summary>
		public void GetObjectInfo(string objectName) {
			RTKCheck();
			try {
				obj.GetObjectInfo(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves a torrent file for the specified object in the current bucket.
		/// </summary>
		public void GetTorrent(string objectName) {
			RTKCheck();
			try {
				obj.GetTorrent(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Interrupts the current method.
		/// </summary>
		public void Interrupt() {
			RTKCheck();
			try {
				obj.Interrupt();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves the list of buckets.
		/// </summary>
		public void ListBuckets() {
			RTKCheck();
			try {
				obj.ListBuckets();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves the list of multipart uploads in progress.
		/// </summary>
		public void ListMultipartUploads() {
			RTKCheck();
			try {
				obj.ListMultipartUploads();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves the list of objects in the current bucket.
		/// </summary>
		public void ListObjects() {
			RTKCheck();
			try {
				obj.ListObjects();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves the list of parts in a multipart upload.
		/// </summary>
		public void ListParts(string objectName, string uploadId) {
			RTKCheck();
			try {
				obj.ListParts(objectName, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Retrieves the object versions for every object in the bucket that begins with the specified prefix.
		/// </summary>
		public void ListVersions() {
			RTKCheck();
			try {
				obj.ListVersions();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Resets the component to its initial state.
		/// </summary>
		public void Reset() {
			RTKCheck();
			try {
				obj.Reset();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Resets the headers to their default values.
		/// </summary>
		public void ResetHeaders() {
			RTKCheck();
			try {
				obj.ResetHeaders();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Sends a custom request along to the server.
		/// </summary>
		public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
			RTKCheck();
			try {
				obj.SendCustomRequest(httpMethod, objectName, requestBody);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Sets a stream to be used for object downloads.
		/// </summary>
		public void SetDownloadStream(Stream downloadStream) {
			RTKCheck();
			try {
				obj.SetDownloadStream((BlobStorage.IStreamAdapter)downloadStream);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Sets a stream to be used for object uploads.
		/// </summary>
		public void SetUploadStream(Stream uploadStream) {
			RTKCheck();
			try {
				obj.SetUploadStream((BlobStorage.IStreamAdapter)uploadStream);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Starts a multipart upload and retrieves the unique identifier of the upload.
		/// </summary>
		public string StartMultipartUpload(string objectName) {
			RTKCheck();
			try {
				return obj.StartMultipartUpload(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Gets the canned access policy of the currently selected bucket.
		/// </summary>
		public void UpdateBucketACL() {
			RTKCheck();
			try {
				obj.UpdateBucketACL();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Sets an object's ACL to a predefined access policy.
		/// </summary>
		public void UpdateObjectACL(string objectName) {
			RTKCheck();
			try {
				obj.UpdateObjectACL(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		/// <summary>
		/// Uploads a part in a multipart upload.
		/// </summary>
		public void UploadPart(string objectName, int partNumber, string uploadId) {
			RTKCheck();
			try {
				obj.UploadPart(objectName, partNumber, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new nsoftware.CloudStorage.CloudStorageAmazons3Exception(ex);
			}
		}

		#endregion

		#region Event Handling

		#region Delegates

		public delegate void OnBucketListHandler(object sender, Amazons3BucketListEventArgs e);
		public delegate void OnEndTransferHandler(object sender, Amazons3EndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, Amazons3ErrorEventArgs e);
		public delegate void OnFragmentCompleteHandler(object sender, Amazons3FragmentCompleteEventArgs e);
		public delegate void OnHeaderHandler(object sender, Amazons3HeaderEventArgs e);
		public delegate void OnLogHandler(object sender, Amazons3LogEventArgs e);
		public delegate void OnMetadataListHandler(object sender, Amazons3MetadataListEventArgs e);
		public delegate void OnObjectListHandler(object sender, Amazons3ObjectListEventArgs e);
		public delegate void OnPartListHandler(object sender, Amazons3PartListEventArgs e);
		public delegate void OnPrefixListHandler(object sender, Amazons3PrefixListEventArgs e);
		public delegate void OnProgressHandler(object sender, Amazons3ProgressEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, Amazons3SSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, Amazons3SSLStatusEventArgs e);
		public delegate void OnStartTransferHandler(object sender, Amazons3StartTransferEventArgs e);
		public delegate void OnTransferHandler(object sender, Amazons3TransferEventArgs e);

		#endregion

		#region OnBucketList

		/// <summary>
		/// Fires once for each bucket returned when listing buckets.
		/// </summary>
		[Description("Fires once for each bucket returned when listing buckets.")]
		public event OnBucketListHandler OnBucketList;

		/// <summary>
		/// Fires once for each bucket returned when listing buckets.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
			if (OnBucketList != null) {
				Amazons3BucketListEventArgs e = new Amazons3BucketListEventArgs();
				e.Charset = obj.GetCharset();
				e._BucketName = bucketName;	e._CreationDate = creationDate;	e._OwnerId = ownerId;	e._OwnerName = ownerName;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnBucketList, e);
					else
						OnBucketList(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnEndTransfer

		/// <summary>
		/// This event fires when a document finishes transferring.
		/// </summary>
		[Description("This event fires when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;

		/// <summary>
		/// This event fires when a document finishes transferring.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (OnEndTransfer != null) {
				Amazons3EndTransferEventArgs e = new Amazons3EndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnEndTransfer, e);
					else
						OnEndTransfer(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnError

		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (OnError != null) {
				Amazons3ErrorEventArgs e = new Amazons3ErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;	e._Description = description;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnError, e);
					else
						OnError(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnFragmentComplete

		/// <summary>
		/// Fires after each part in an automatic multipart upload is complete.
		/// </summary>
		[Description("Fires after each part in an automatic multipart upload is complete.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;

		/// <summary>
		/// Fires after each part in an automatic multipart upload is complete.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (OnFragmentComplete != null) {
				Amazons3FragmentCompleteEventArgs e = new Amazons3FragmentCompleteEventArgs();
				e.Charset = obj.GetCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				e._Interrupt = interrupt[0];
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnFragmentComplete, e);
					else
						OnFragmentComplete(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
				interrupt[0] = e._Interrupt;
			}
		}

		#endregion

		#region OnHeader

		/// <summary>
		/// This event is fired every time a header line comes in.
		/// </summary>
		[Description("This event is fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;

		/// <summary>
		/// This event is fired every time a header line comes in.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			if (OnHeader != null) {
				Amazons3HeaderEventArgs e = new Amazons3HeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;	e._Value = value;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnHeader, e);
					else
						OnHeader(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnLog

		/// <summary>
		/// This event fires once for each log message.
		/// </summary>
		[Description("This event fires once for each log message.")]
		public event OnLogHandler OnLog;

		/// <summary>
		/// This event fires once for each log message.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			if (OnLog != null) {
				Amazons3LogEventArgs e = new Amazons3LogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;	e._Message = message;	e._LogType = logType;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnLog, e);
					else
						OnLog(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnMetadataList

		/// <summary>
		/// Fires once for each metadata item returned when object information and metadata is retrieved.
		/// </summary>
		[Description("Fires once for each metadata item returned when object information and metadata is retrieved.")]
		public event OnMetadataListHandler OnMetadataList;

		/// <summary>
		/// Fires once for each metadata item returned when object information and metadata is retrieved.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMetadataList(string name, string value) {
			if (OnMetadataList != null) {
				Amazons3MetadataListEventArgs e = new Amazons3MetadataListEventArgs();
				e.Charset = obj.GetCharset();
				e._Name = name;	e._Value = value;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnMetadataList, e);
					else
						OnMetadataList(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnObjectList

		/// <summary>
		/// Fires once for each object, object version, or multipart upload returned when listing such items.
		/// </summary>
		[Description("Fires once for each object, object version, or multipart upload returned when listing such items.")]
		public event OnObjectListHandler OnObjectList;

		/// <summary>
		/// Fires once for each object, object version, or multipart upload returned when listing such items.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
			if (OnObjectList != null) {
				Amazons3ObjectListEventArgs e = new Amazons3ObjectListEventArgs();
				e.Charset = obj.GetCharset();
				e._BucketName = bucketName;	e._ObjectName = objectName;	e._LastModified = lastModified;	e._Size = size;	e._ETag = ETag;	e._OwnerId = ownerId;	e._OwnerName = ownerName;	e._UploadId = uploadId;	e._VersionId = versionId;	e._LatestVersion = latestVersion;	e._Deleted = deleted;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnObjectList, e);
					else
						OnObjectList(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnPartList

		/// <summary>
		/// Fires once for every part returned when listing a multipart upload's parts.
		/// </summary>
		[Description("Fires once for every part returned when listing a multipart upload's parts.")]
		public event OnPartListHandler OnPartList;

		/// <summary>
		/// Fires once for every part returned when listing a multipart upload's parts.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
			if (OnPartList != null) {
				Amazons3PartListEventArgs e = new Amazons3PartListEventArgs();
				e.Charset = obj.GetCharset();
				e._PartNumber = partNumber;	e._ObjectName = objectName;	e._LastModified = lastModified;	e._Size = size;	e._ETag = ETag;	e._OwnerId = ownerId;	e._OwnerName = ownerName;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnPartList, e);
					else
						OnPartList(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnPrefixList

		/// <summary>
		/// Fires once for each common prefix returned when listing objects.
		/// </summary>
		[Description("Fires once for each common prefix returned when listing objects.")]
		public event OnPrefixListHandler OnPrefixList;

		/// <summary>
		/// Fires once for each common prefix returned when listing objects.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePrefixList(string bucketName, string prefix) {
			if (OnPrefixList != null) {
				Amazons3PrefixListEventArgs e = new Amazons3PrefixListEventArgs();
				e.Charset = obj.GetCharset();
				e._BucketName = bucketName;	e._Prefix = prefix;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnPrefixList, e);
					else
						OnPrefixList(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnProgress

		/// <summary>
		/// Fires during an upload or download to indicate transfer progress.
		/// </summary>
		[Description("Fires during an upload or download to indicate transfer progress.")]
		public event OnProgressHandler OnProgress;

		/// <summary>
		/// Fires during an upload or download to indicate transfer progress.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
			if (OnProgress != null) {
				Amazons3ProgressEventArgs e = new Amazons3ProgressEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;	e._BytesTransferred = bytesTransferred;	e._TotalBytes = totalBytes;	e._PercentDone = percentDone;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnProgress, e);
					else
						OnProgress(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnSSLServerAuthentication

		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (OnSSLServerAuthentication != null) {
				Amazons3SSLServerAuthenticationEventArgs e = new Amazons3SSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;	e._CertSubject = certSubject;	e._CertIssuer = certIssuer;	e._Status = status;	e._Accept = accept[0];
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnSSLServerAuthentication, e);
					else
						OnSSLServerAuthentication(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
				accept[0] = e._Accept;
			}
		}

		#endregion

		#region OnSSLStatus

		/// <summary>
		/// Shows the progress of the secure connection.
		/// </summary>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;

		/// <summary>
		/// Shows the progress of the secure connection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (OnSSLStatus != null) {
				Amazons3SSLStatusEventArgs e = new Amazons3SSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnSSLStatus, e);
					else
						OnSSLStatus(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnStartTransfer

		/// <summary>
		/// This event fires when a document starts transferring (after the headers).
		/// </summary>
		[Description("This event fires when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;

		/// <summary>
		/// This event fires when a document starts transferring (after the headers).
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (OnStartTransfer != null) {
				Amazons3StartTransferEventArgs e = new Amazons3StartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnStartTransfer, e);
					else
						OnStartTransfer(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#region OnTransfer

		/// <summary>
		/// This event is fired while a document transfers (delivers document).
		/// </summary>
		[Description("This event is fired while a document transfers (delivers document).")]
		public event OnTransferHandler OnTransfer;

		/// <summary>
		/// This event is fired while a document transfers (delivers document).
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
			if (OnTransfer != null) {
				Amazons3TransferEventArgs e = new Amazons3TransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;	e._BytesTransferred = bytesTransferred;	e._PercentDone = percentDone;	e._TextB = text;
				try {
					if (invoker != null && !object.ReferenceEquals(invoker, SynchronizationContext.Current))
						InvokeEvent(OnTransfer, e);
					else
						OnTransfer(this, e);
				} catch (Exception ex) {
					BlobStorage.MailProtocolException cse = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
					ReportEventError(cse);
					obj.SetError(cse);
				}
			}
		}

		#endregion

		#endregion

		void ReportEventError(BlobStorage.MailProtocolException ce) {
			if (OnError != null) {
				Amazons3ErrorEventArgs e = new Amazons3ErrorEventArgs();
				e._ErrorCode = ce.GetErrorCode();
				e._Description = ce.GetErrorText();
				OnError(this, e);
			}
		}

		#region InvokeThrough

		private SynchronizationContext invoker;

		/// <summary>
		/// If set to a valid Control, all event calls are synchronized through it.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(true)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		public SynchronizationContext InvokeThrough {
			get { return invoker; }
			set { invoker = value; }
		}

		private void InvokeEvent(System.Delegate onEventDelegate, object onEventArgs) {
			lock (syncObj) {
				bool finished = false;
				System.Exception error = null;
				invoker.Post(delegate(object state) {
					try {
						onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
					} catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
						finished = true;
					}
				}, null);
				while (!finished)
					BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
				if (error != null) throw error;
			}
		}
		#endregion

		#region SyncRoot
		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			set { obj.SetSyncRoot(value); }
			get { return obj.GetSyncRoot(); }
		}
		#endregion SyncRoot

		#region Auto-generated managed properties

		/// <summary>
		/// The access key to use for authentication.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The access key to use for authentication.")]
		public string AccessKey {
			get {
				try { return obj.GetAccessKey(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetAccessKey(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The canned access policy to apply to a bucket or object.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue(Amazons3AccessPolicies.ptPrivate)]
		[Category("AmazonS3")]
		[Description("The canned access policy to apply to a bucket or object.")]
		public Amazons3AccessPolicies AccessPolicy {
			get {
				try { return (Amazons3AccessPolicies) obj.GetAccessPolicy(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetAccessPolicy((int) value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Selects a bucket.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("Selects a bucket.")]
		public string Bucket {
			get {
				try { return obj.GetBucket(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetBucket(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A collection of buckets.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Category("AmazonS3")]
		[Description("A collection of buckets.")]
		public S3BucketList Buckets {
			get {
				try { return new S3BucketList(obj.GetBuckets(), true); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Content disposition to send for an object.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("Content disposition to send for an object.")]
		public string ContentDisposition {
			get {
				try { return obj.GetContentDisposition(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetContentDisposition(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Content type to send for an object.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("Content type to send for an object.")]
		public string ContentType {
			get {
				try { return obj.GetContentType(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetContentType(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The encryption algorithm.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue(Amazons3EncryptionAlgorithms.eaAES)]
		[Category("AmazonS3")]
		[Description("The encryption algorithm.")]
		public Amazons3EncryptionAlgorithms EncryptionAlgorithm {
			get {
				try { return (Amazons3EncryptionAlgorithms) obj.GetEncryptionAlgorithm(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetEncryptionAlgorithm((int) value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The encryption password.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The encryption password.")]
		public string EncryptionPassword {
			get {
				try { return obj.GetEncryptionPassword(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetEncryptionPassword(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("AmazonS3")]
		[Description("A set of properties related to firewall access.")]
		public nsoftware.CloudStorage.Firewall Firewall {
			get {
				try { BlobStorage.FirewallSettings2 val = obj.GetFirewall(); return (val != null) ? new nsoftware.CloudStorage.Firewall(val) : null; }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetFirewall((value != null) ? value.Unwrap() : null); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		/// <summary>
		/// Determines what happens when the server issues a redirect.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue(Amazons3FollowRedirects.frNever)]
		[Category("AmazonS3")]
		[Description("Determines what happens when the server issues a redirect.")]
		public Amazons3FollowRedirects FollowRedirects {
			get {
				try { return (Amazons3FollowRedirects) obj.GetFollowRedirects(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetFollowRedirects((int) value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The current status of the component.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[DefaultValue(true)]
		[Category("AmazonS3")]
		[Description("The current status of the component.")]
		[ReadOnly(true)]
		public bool Idle {
			get {
				try { return obj.IsIdle(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The location of the local file.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The location of the local file.")]
		public string LocalFile {
			get {
				try { return obj.GetLocalFile(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetLocalFile(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		public string LocalHost {
			get {
				try { return obj.GetLocalHost(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetLocalHost(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A collection of metadata items.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
		[Category("AmazonS3")]
		[Description("A collection of metadata items.")]
		public S3MetadataList Metadata {
			get {
				try { return new S3MetadataList(obj.GetMetadata(), false); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The data that was downloaded, or that should be uploaded.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("AmazonS3")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		public byte[] ObjectDataB {
			get {
				try { return obj.GetObjectData(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetObjectData((value != null) ? (byte[]) value.Clone() : null); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The data that was downloaded, or that should be uploaded.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The data that was downloaded, or that should be uploaded.")]
		public string ObjectData {
			get {
				try { return BlobStorage.TextEncoding.T(obj.GetObjectData(), obj.GetCharset()); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetObjectData(BlobStorage.TextEncoding.a(value, obj.GetCharset())); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The data that was downloaded, or that should be uploaded.
		/// </summary>
		public void SetObjectData(byte[] value, int offset, int length) {
			try { obj.SetObjectData(BlobStorage.ByteSlicer.T(value, offset, length)); }
			catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
		}

		/// <summary>
		/// The delimiter string to use when listing objects.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The delimiter string to use when listing objects.")]
		public string ObjectDelimiter {
			get {
				try { return obj.GetObjectDelimiter(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetObjectDelimiter(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A marker indicating what page of objects to return next.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("A marker indicating what page of objects to return next.")]
		public string ObjectMarker {
			get {
				try { return obj.GetObjectMarker(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetObjectMarker(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A prefix used to restrict the results returned when listing objects.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("A prefix used to restrict the results returned when listing objects.")]
		public string ObjectPrefix {
			get {
				try { return obj.GetObjectPrefix(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetObjectPrefix(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A collection of objects.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Category("AmazonS3")]
		[Description("A collection of objects.")]
		public S3ObjectList Objects {
			get {
				try { return new S3ObjectList(obj.GetObjects(), true); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// This property includes other headers as determined by the user (optional).
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("This property includes other headers as determined by the user (optional).")]
		public string OtherHeaders {
			get {
				try { return obj.GetOtherHeaders(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetOtherHeaders(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Determines if local files are overwritten.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue(false)]
		[Category("AmazonS3")]
		[Description("Determines if local files are overwritten.")]
		public bool Overwrite {
			get {
				try { return obj.GetOverwrite(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetOverwrite(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// This property includes a collection of headers returned from the last request.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Category("AmazonS3")]
		[Description("This property includes a collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders {
			get {
				try { return new HeaderList(obj.GetParsedHeaders(), true); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A marker indicating what page of parts to return next.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("A marker indicating what page of parts to return next.")]
		public string PartMarker {
			get {
				try { return obj.GetPartMarker(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetPartMarker(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A collection of multipart upload parts.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Category("AmazonS3")]
		[Description("A collection of multipart upload parts.")]
		public S3PartList Parts {
			get {
				try { return new S3PartList(obj.GetParts(), true); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// This property includes a set of properties related to proxy access.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("AmazonS3")]
		[Description("This property includes a set of properties related to proxy access.")]
		public nsoftware.CloudStorage.Proxy Proxy {
			get {
				try { BlobStorage.ProxySettings val = obj.GetProxy(); return (val != null) ? new nsoftware.CloudStorage.Proxy(val) : null; }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetProxySettings((value != null) ? value.Unwrap() : null); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }

		/// <summary>
		/// Additional query parameters to be included in the request.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("AmazonS3")]
		[Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams {
			get {
				try { return new QueryParamList(obj.GetQueryParams(), false); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The range of bytes to request.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The range of bytes to request.")]
		public string Range {
			get {
				try { return obj.GetRange(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetRange(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The region the component will make requests against.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue("us-east-1")]
		[Category("AmazonS3")]
		[Description("The region the component will make requests against.")]
		public string Region {
			get {
				try { return obj.GetRegion(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetRegion(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The secret key to use for authentication.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The secret key to use for authentication.")]
		public string SecretKey {
			get {
				try { return obj.GetSecretKey(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetSecretKey(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("AmazonS3")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public nsoftware.CloudStorage.Certificate SSLAcceptServerCert {
			get {
				try { BlobStorage.CertificateHandle val = obj.GetSslAcceptServerCert(); return (val != null) ? new nsoftware.CloudStorage.Certificate(val) : null; }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetSslAcceptServerCert((value != null) ? value.Unwrap() : null); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("AmazonS3")]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public nsoftware.CloudStorage.Certificate SSLCert {
			get {
				try { BlobStorage.CertificateHandle val = obj.GetSslCert(); return (val != null) ? new nsoftware.CloudStorage.Certificate(val) : null; }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { ((BlobStorage.ISslCertificateSettings) obj).SetSslCert((value != null) ? value.Unwrap() : null); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>
		/// This specifies the SSL/TLS implementation to use.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue(Amazons3SSLProviders.sslpAutomatic)]
		[Category("AmazonS3")]
		[Description("This specifies the SSL/TLS implementation to use.")]
		public Amazons3SSLProviders SSLProvider {
			get {
				try { return (Amazons3SSLProviders) obj.GetSslProvider(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetSslProvider((int) value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("AmazonS3")]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		public nsoftware.CloudStorage.Certificate SSLServerCert {
			get {
				try { BlobStorage.CertificateHandle val = obj.GetSslServerCert(); return (val != null) ? new nsoftware.CloudStorage.Certificate(val) : null; }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>
		/// The byte offset from which to resume the upload or download.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue(0L)]
		[Category("AmazonS3")]
		[Description("The byte offset from which to resume the upload or download.")]
		public long StartByte {
			get {
				try { return obj.GetStartByte(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetStartByte(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue(60)]
		[Category("AmazonS3")]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try { return ((BlobStorage.ITimeoutSettings) obj).J(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetTimeout(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Whether to use SSL/TLS when connecting.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue(true)]
		[Category("AmazonS3")]
		[Description("Whether to use SSL/TLS when connecting.")]
		public bool UseSSL {
			get {
				try { return obj.GetUseSsl(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetUseSsl(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Determines which URL style to use when making requests.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue(true)]
		[Category("AmazonS3")]
		[Description("Determines which URL style to use when making requests.")]
		public bool UseVirtualHosting {
			get {
				try { return obj.GetUseVirtualHosting(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetUseVirtualHosting(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// The object version to make requests against.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The object version to make requests against.")]
		public string VersionId {
			get {
				try { return obj.GetVersionId(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetVersionId(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// Controls whether versioning is enabled for the currently selected bucket.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		[Category("AmazonS3")]
		[Description("Controls whether versioning is enabled for the currently selected bucket.")]
		[Obsolete("Please use the CheckVersioningEnabled method or the EnableVersioning method or the DisableVersioning method instead.")]
		[Browsable(false)]
		public bool VersioningEnabled {
			get {
				try { return obj.GetVersioningEnabled(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetVersioningEnabled(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		/// <summary>
		/// A marker indicating what page of object versions to return next.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("A marker indicating what page of object versions to return next.")]
		public string VersionMarker {
			get {
				try { return obj.GetVersionMarker(); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
			set {
				try { obj.SetVersionMarker(value); }
				catch (BlobStorage.MailProtocolException ex) { throw (new CloudStorageAmazons3Exception(ex)); }
			}
		}

		#endregion Auto-generated managed properties
	}
}
