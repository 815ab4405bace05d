using System;
using System.ComponentModel;
using BlobStorage;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {
	/// <summary>
	///   The Backblazeb2 component securely uploads and downloads files to and from Backblaze B2 Content Service with support for file versions, file listing, and multipart transfers.
	/// </summary>
	[DefaultEvent("OnTransfer")]
	[LicenseProvider(typeof(Backblazeb2ExtraValues))]
	public partial class Backblazeb2 : System.ComponentModel.Component, BlobStorage.IFileListEventsV2, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
		/// <summary>
		///   Determines if local files are overwritten.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Determines if local files are overwritten.")]
		[DefaultValue(false)]
		public bool Overwrite {
			get { try { return ((TransferEngine)obj).GetTargetPath(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
			set { try { obj.SetOverwrite(value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
		}

		/// <summary>
		///   This property includes a collection of headers returned from the last request.
		/// </summary>
		/// <remarks>
		///   This property is a collection of the headers returned from the last request. Each item in the collection is a name/value pair returned in the response.
		/// </remarks>
		[Category("BackblazeB2")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("This property includes a collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders { get { try { return new HeaderList(obj.GetParsedHeaders(), true); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }

		/// <summary>
		///   A marker indicating what page of parts to return next.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("A marker indicating what page of parts to return next.")]
		[DefaultValue("")]
		public string PartMarker {
			get { try { return obj.GetPartMarker(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
			set { try { obj.SetPartMarker(value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
		}

		/// <summary>
		///   A collection of multipart upload parts.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("A collection of multipart upload parts.")]
		public B2PartList Parts { get { try { return new B2PartList(obj.GetParts(), true); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }

		/// <summary>
		///   A prefix used to restrict the results returned when listing files.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("A prefix used to restrict the results returned when listing files.")]
		[DefaultValue("")]
		public string Prefix {
			get { try { return obj.GetPrefix(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
			set { try { obj.SetPrefix(value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
		}

		/// <summary>
		///   This property includes a set of properties related to proxy access.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("This property includes a set of properties related to proxy access.")]
		public Proxy Proxy { get { try { ProxyCredential a = obj.GetProxy(); return a!=null?new Proxy(a):null; } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } set { try { obj.SetProxy(value!=null?value.Unwrap():null); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return Proxy != null; }

		/// <summary>
		///   Additional query parameters to be included in the request.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams { get { try { return new QueryParamList(obj.GetQueryParams(), false); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }

		/// <summary>
		///   The range of bytes to request.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The range of bytes to request.")]
		[DefaultValue("")]
		public string Range {
			get { try { return obj.GetRange(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
			set { try { obj.SetRange(value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
		}

		/// <summary>
		///   Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(true)]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLAcceptServerCert { get { try { CertificateHandle2 a = ((ProxyConnection)obj).GetClientCertificate(); return a!=null?new Certificate(a):null; } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } set { try { obj.SetClientCertificate(value!=null?value.Unwrap():null); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>
		///   The certificate to be used during SSL negotiation.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(true)]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[Description("The certificate to be used during SSL negotiation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLCert { get { try { CertificateHandle2 a = ((ProxyConnection)obj).GetServerCertificate(); return a!=null?new Certificate(a):null; } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } set { try { obj.SetSslCertificate(value!=null?value.Unwrap():null); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>
		///   This specifies the SSL/TLS implementation to use.
		/// </summary>
		[Description("This specifies the SSL/TLS implementation to use.")]
		[Browsable(true)]
		[DefaultValue(Backblazeb2SSLProviders.sslpAutomatic)]
		[Category("BackblazeB2")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Backblazeb2SSLProviders SSLProvider { get { try { return (Backblazeb2SSLProviders)((ProxyConnection)obj).GetSslProvider(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } set { try { obj.SetSslProvider((int)value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }

		/// <summary>
		///   The server certificate for the last established connection.
		/// </summary>
		[Description("The server certificate for the last established connection.")]
		[Browsable(true)]
		[ReadOnly(true)]
		[Category("BackblazeB2")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert { get { try { CertificateHandle2 a = ((ProxyConnection)obj).GetLocalCertificate(); return a!=null?new Certificate(a):null; } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>
		///   The byte offset from which to resume the upload or download.
		/// </summary>
		/// <remarks>
		///   This property specifies the start of the range of bytes to transfer with a byte offset from the beginning of the remote file.
		/// </remarks>
		[Category("BackblazeB2")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The byte offset from which to resume the upload or download.")]
		[DefaultValue(0L)]
		public long StartByte {
			get { try { return obj.GetStartByte(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
			set { try { obj.SetStartByte(value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
		}

		/// <summary>
		///   A timeout for the component.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get { try { return ((ExpectClient)obj).GetTimeout(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
			set { try { obj.SetTimeout(value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
		}

		/// <summary>
		///   A marker indicating what page of file versions to return next.
		/// </summary>
		[Category("BackblazeB2")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("A marker indicating what page of file versions to return next.")]
		[DefaultValue("")]
		public string VersionMarker {
			get { try { return obj.GetVersionMarker(); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
			set { try { obj.SetVersionMarker(value); } catch(MailException e) { throw(new CloudStorageBackblazeb2Exception(e)); } }
		}


		/// <summary>
		///   Cancels an unfinished file upload.
		/// </summary>
		/// <remarks>
		///   Cancels an unfinished file upload.
		/// </remarks>
		public System.Threading.Tasks.Task AbortMultipartUpload(string multipartFileId) {
			return AbortMultipartUpload(multipartFileId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task AbortMultipartUpload(string multipartFileId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.AbortMultipartUploadAsync(multipartFileId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Adds specified metadata to be uploaded with the file.
		/// </summary>
		/// <remarks>
		///   Adds specified metadata to be uploaded with the file.
		/// </remarks>
		public System.Threading.Tasks.Task AddMetadata(string name, string value) {
			return AddMetadata(name, value, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task AddMetadata(string name, string value, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.AddMetadataAsync(name, value);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Adds an additional query parameter for the request.
		/// </summary>
		/// <remarks>
		///   Adds an additional query parameter for the request.
		///   <para>This method adds a new query parameter to the QueryParams property for extra control of the component's operation.</para>
		/// </remarks>
		public System.Threading.Tasks.Task AddQueryParam(string name, string value) {
			return AddQueryParam(name, value, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task AddQueryParam(string name, string value, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.AddQueryParamAsync(name, value);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Authorizes the accounts accessing service.
		/// </summary>
		public System.Threading.Tasks.Task Authorize() {
			return Authorize(System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task Authorize(System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.AuthorizeAsync();
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Completes an unfinished file upload.
		/// </summary>
		/// <remarks>
		///   Completes an unfinished file upload.
		/// </remarks>
		public System.Threading.Tasks.Task CompleteMultipartUpload(string multipartFileId) {
			return CompleteMultipartUpload(multipartFileId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task CompleteMultipartUpload(string multipartFileId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.CompleteMultipartUploadAsync(multipartFileId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Sets or retrieves a single configuration setting for the component.
		/// </summary>
		/// <remarks>
		///   Sets or retrieves a single configuration setting for the component.
		/// </remarks>
		public System.Threading.Tasks.Task<string> Config(string configurationString) {
			return Config(configurationString, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task<string> Config(string configurationString, System.Threading.CancellationToken cancellationToken) { 
			if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
			else if (configurationString == "BuildInfo") return "22.0.8669";
			else if (configurationString == "MajorVersion") return "22";
			else if (configurationString == "LicenseInfo") return LicenseKeyHelper.GetLicenseInfo(71, typeof(Backblazeb2), rtk, "");
			else if (configurationString != null && configurationString.TrimStart(new char[0]).StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) LicenseKeyHelper.ApplyFipsSetting(rtk);
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					return await obj.ConfigAsync(configurationString);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Copies a file.
		/// </summary>
		/// <remarks>
		///   Copies the file with the given fileId to the specified bucket and file name.
		/// </remarks>
		public System.Threading.Tasks.Task<string> CopyFile(string srcFileId, string destBucketId, string destFileName) {
			return CopyFile(srcFileId, destBucketId, destFileName, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task<string> CopyFile(string srcFileId, string destBucketId, string destFileName, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					return await obj.CopyFileAsync(srcFileId, destBucketId, destFileName);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Copies a part of a file as part of a multipart upload.
		/// </summary>
		/// <remarks>
		///   Copies a part of a file as part of a multipart upload.
		/// </remarks>
		public System.Threading.Tasks.Task CopyPart(string srcFileId, string multipartFileId, int partNumber) {
			return CopyPart(srcFileId, multipartFileId, partNumber, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task CopyPart(string srcFileId, string multipartFileId, int partNumber, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.CopyPartAsync(srcFileId, multipartFileId, partNumber);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Creates a new applciation key.
		/// </summary>
		/// <remarks>
		///   Creates a new application key for the account.
		/// </remarks>
		public System.Threading.Tasks.Task<string> CreateAppKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validityDuration) {
			return CreateAppKey(keyName, capabilities, allowedBucketId, allowedPrefix, validityDuration, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task<string> CreateAppKey(string keyName, string capabilities, string allowedBucketId, string allowedPrefix, long validityDuration, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					return await obj.CreateAppKeyAsync(keyName, capabilities, allowedBucketId, allowedPrefix, validityDuration);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Creates a new bucket.
		/// </summary>
		/// <remarks>
		///   Creates a new bucket on the remote service.
		/// </remarks>
		public System.Threading.Tasks.Task<string> CreateBucket(string bucketName, string kind) {
			return CreateBucket(bucketName, kind, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task<string> CreateBucket(string bucketName, string kind, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					return await obj.CreateBucketAsync(bucketName, kind);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Deletes an app key.
		/// </summary>
		/// <remarks>
		///   Deletes the application key with the specified keyID.
		/// </remarks>
		public System.Threading.Tasks.Task DeleteAppKey(string keyId) {
			return DeleteAppKey(keyId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task DeleteAppKey(string keyId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.DeleteKeyAsync(keyId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Deletes a bucket.
		/// </summary>
		/// <remarks>
		///   Deletes the bucket with the specified bucketID.
		/// </remarks>
		public System.Threading.Tasks.Task DeleteBucket(string bucketId) {
			return DeleteBucket(bucketId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task DeleteBucket(string bucketId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.DeleteBucketAsync(bucketId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Deletes the file with the given bucketId and fileName.
		/// </summary>
		/// <remarks>
		///   Deletes the file with the given bucketId and fileName. If there are multiple versions of the file in the bucket this method will delete all versions at once.
		/// </remarks>
		public System.Threading.Tasks.Task DeleteFile(string bucketId, string fileName) {
			return DeleteFile(bucketId, fileName, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task DeleteFile(string bucketId, string fileName, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.DeleteAllFileVersionsAsync(bucketId, fileName);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Deletes the version of the file uniquely identified by the given fileId.
		/// </summary>
		/// <remarks>
		///   Deletes the version of the file uniquely identified by the given fileId.
		/// </remarks>
		public System.Threading.Tasks.Task DeleteFileVersion(string fileId) {
			return DeleteFileVersion(fileId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task DeleteFileVersion(string fileId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.DeleteFileVersionAsync(fileId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Downloads the latest version of the specified file and verifies its SHA-1.
		/// </summary>
		/// <remarks>
		///   Downloads the latest version of the specified file and verifies its SHA-1.
		/// </remarks>
		public System.Threading.Tasks.Task DownloadFile(string bucketName, string fileName) {
			return DownloadFile(bucketName, fileName, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task DownloadFile(string bucketName, string fileName, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.DownloadFileByNameAsync(bucketName, fileName);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Downloads that version of the specified file associated with the specified FileId.
		/// </summary>
		/// <remarks>
		///   Downloads that version of the specified file associated with the specified FileId.
		/// </remarks>
		public System.Threading.Tasks.Task DownloadFileById(string fileId) {
			return DownloadFileById(fileId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task DownloadFileById(string fileId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.DownloadFileByIdAsync(fileId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Gets information for a bucket.
		/// </summary>
		/// <remarks>
		///   Makes a request to the service for information about a bucket.
		/// </remarks>
		public System.Threading.Tasks.Task GetBucketInfo(string bucketId) {
			return GetBucketInfo(bucketId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task GetBucketInfo(string bucketId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.GetBucketAsync(bucketId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Returns an authorization token for downloading files.
		/// </summary>
		/// <remarks>
		///   Returns an authorization token for later use in downloading non-public files from the specified bucket and file prefix.
		/// </remarks>
		public System.Threading.Tasks.Task<string> GetDownloadAuthToken(string allowedBucketId, string allowedPrefix, int validityDuration) {
			return GetDownloadAuthToken(allowedBucketId, allowedPrefix, validityDuration, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task<string> GetDownloadAuthToken(string allowedBucketId, string allowedPrefix, int validityDuration, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					return await obj.GetDownloadAuthorizationAsync(allowedBucketId, allowedPrefix, validityDuration);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Gets information for a file.
		/// </summary>
		/// <remarks>
		///   Makes a request to the service for information about a file.
		/// </remarks>
		public System.Threading.Tasks.Task GetFileInfo(string fileId) {
			return GetFileInfo(fileId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task GetFileInfo(string fileId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.GetFileInfoAsync(fileId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Hides the file.
		/// </summary>
		/// <remarks>
		///   Hides the file with the given bucketId and fileName.
		/// </remarks>
		public System.Threading.Tasks.Task<string> HideFile(string bucketId, string fileName) {
			return HideFile(bucketId, fileName, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task<string> HideFile(string bucketId, string fileName, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					return await obj.HideFileAsync(bucketId, fileName);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Interrupts the current method.
		/// </summary>
		public System.Threading.Tasks.Task Interrupt() {
			return Interrupt(System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task Interrupt(System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.InterruptSessionAsync();
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Lists app keys.
		/// </summary>
		/// <remarks>
		///   Lists the app keys for the specified profile.
		/// </remarks>
		public System.Threading.Tasks.Task ListAppKeys() {
			return ListAppKeys(System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task ListAppKeys(System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.ListAppKeysAsync();
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Lists the buckets in the account.
		/// </summary>
		/// <remarks>
		///   Lists all buckets in the account for the specified profile.
		/// </remarks>
		public System.Threading.Tasks.Task ListBuckets() {
			return ListBuckets(System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task ListBuckets(System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.ListBucketsAsync();
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}

		/// <summary>
		///   Lists files in a buckets.
		/// </summary>
		/// <remarks>
		///   Lists the files in a bucket for the specified profile.
		/// </remarks>
		public System.Threading.Tasks.Task ListFiles(string bucketId) {
			return ListFiles(bucketId, System.Threading.CancellationToken.None);
		}


		public async System.Threading.Tasks.Task ListFiles(string bucketId, System.Threading.CancellationToken cancellationToken) { 
			RTKCheck();
			try { 
				using (cancellationToken.Register(() => refAsyncOperation.Cancel(), useSynchronizationContext: false)) {
					await obj.ListFilesAsync(bucketId);
				}
			}
			finally {
				this.refAsyncOperation = null;
			}
		}
	}
}
