using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using BlobStorage;

namespace nsoftware.@async.CloudStorage {
  using CloudStorage = nsoftware.async.CloudStorage;

	/// <summary>
	///   <para>The Linode component provides access to any cloud object storage based on the S3 style protocol.</para>
	/// </summary>
	/// <remarks>
	///   <para>
	///   The Linode component can be used to manage accounts on any object storage based on the S3 style protocol.</para>
	/// </remarks>
	[DefaultEvent("OnTransfer")]
	[LicenseProviderAttribute(typeof(LinodeExtraValues))]
	public partial class Linode : System.ComponentModel.Component, BlobStorage.IStorageClient, BlobStorage.IPartListEvents, BlobStorage.IObjectListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
		#region Properties
		/// <summary>
		/// This property includes a collection of headers returned from the last request.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Linode")]
		[Description("This property includes a collection of headers returned from the last request.")]
		[Browsable(false)]
		public HeaderList ParsedHeaders {
			get {
				try {
					// Each read wraps the current value from obj in a new HeaderList, so two reads
					// give two distinct wrapper objects.
					return new HeaderList(obj.IV(), true);
				}
				catch (BlobStorage.MailException err) {
					// Property accessors convert BlobStorage.MailException to
					// CloudStorageLinodeException, passing the original err along, so callers of
					// this class catch one exception type.
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// Additional query parameters to be included in the request.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Linode")]
		[Description("Additional query parameters to be included in the request.")]
		[Browsable(true)]
		public QueryParamList QueryParams {
			get {
				try {
					// A new QueryParamList is built on every read, as with ParsedHeaders, but here
					// it is created with false where ParsedHeaders passes true.
					return new QueryParamList(obj.Br(), false);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// This property includes a set of properties related to proxy access.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("Linode")]
		[Description("This property includes a set of properties related to proxy access.")]
		public nsoftware.@async.CloudStorage.Proxy Proxy {
			get {
				try {
					BlobStorage.ProxyCredential c = (BlobStorage.ProxyCredential)obj.pa();
					// A null from obj comes back as null rather than an empty Proxy, so callers
					// need to check before using it.
					return c != null ? new nsoftware.@async.CloudStorage.Proxy(c) : null;
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// Assigning null hands null to obj instead of throwing. A non-null Proxy is
					// passed as the object returned by Unwrap.
					obj.Bm(value != null ? value.Unwrap() : null);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The designer finds this method by its name, "ShouldSerialize" plus the property name, so
		/// it must be renamed together with Proxy. When it returns false, Proxy is left out of
		/// designer-generated code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }
 		
 		
		/// <summary>
		/// This specifies the SSL/TLS implementation to use.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(LinodeSSLProviders.sslpAutomatic)]
		[Category("Linode")]
		[Description("This specifies the SSL/TLS implementation to use.")]
		[Browsable(true)]
		public LinodeSSLProviders SSLProvider {
			get {
				try {
					// The int from GetSslProvider is cast to LinodeSSLProviders without a range
					// check. A number with no matching member gives an unnamed enum value rather
					// than an error. If obj is not a ProxyConnection, the cast throws
					// InvalidCastException, which the catch below does not convert.
					return (LinodeSSLProviders) ((BlobStorage.ProxyConnection)obj).GetSslProvider();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// obj receives the member's numeric value, so the numbers behind
					// LinodeSSLProviders and the values SetSslProvider accepts have to stay in
					// step.
					obj.SetSslProvider((int)value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("Linode")]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		public nsoftware.async.CloudStorage.Certificate SSLServerCert {
			get {
				try {
					// The cast to ProxyConnection, like the one to CertificateHandle2, throws
					// InvalidCastException rather than MailException on a type mismatch, so that
					// failure escapes this catch. A null from obj returns null, not an empty
					// Certificate.
					BlobStorage.CertificateHandle2 c = (BlobStorage.CertificateHandle2)((BlobStorage.ProxyConnection)obj).GetLocalCertificate();
					return c != null ? new nsoftware.async.CloudStorage.Certificate(c) : null;
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// This always returns false, so the certificate of the last connection is never written
		/// into designer-generated code, whatever it holds.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {return false;}
		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("Linode")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public nsoftware.async.CloudStorage.Certificate SSLAcceptServerCert {
			get {
				try {
					BlobStorage.CertificateHandle2 c = (BlobStorage.CertificateHandle2)((BlobStorage.ProxyConnection)obj).GetClientCertificate();
					return c != null ? new nsoftware.async.CloudStorage.Certificate(c) : null;
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// A null value is passed on as null, which clears the setting. A non-null
					// value is unwrapped and cast to CertificateHandle2, and that cast throws
					// InvalidCastException if Unwrap yields another type.
					obj.SetClientCertificate((BlobStorage.CertificateHandle2)(value != null ? value.Unwrap() : null));
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The certificate is written into designer code only while one is set. The check reads
		/// SSLAcceptServerCert through obj, so a MailException during serialization surfaces as
		/// CloudStorageLinodeException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }
		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[Category("Linode")]
		public nsoftware.async.CloudStorage.Certificate SSLCert {
			get {
				try {
					BlobStorage.CertificateHandle2 c = (BlobStorage.CertificateHandle2)((BlobStorage.ProxyConnection)obj).GetServerCertificate();
					return c != null ? new nsoftware.async.CloudStorage.Certificate(c) : null;
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// Assigning null passes null on to clear the certificate. Only a non-null
					// Certificate goes through Unwrap.
					obj.SetSslCertificate((BlobStorage.CertificateHandle2)(value != null ? value.Unwrap() : null));
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// As with SSLAcceptServerCert, the certificate is serialized only while one is set, and
		/// reading it can throw CloudStorageLinodeException.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }
		/// <summary>
		/// This property includes a collection of multipart upload parts.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Linode")]
		[Description("A collection of multipart upload parts.")]
		[Browsable(false)]
		public S3PartList Parts {
			get {
				try {
					// Parts is rebuilt as a new S3PartList on every read and is never cached in
					// this class.
					return new S3PartList(obj.BA(), true);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// A marker indicating what page of parts to return next.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("Linode")]
		[Description("A marker indicating what page of parts to return next.")]
		[Browsable(false)]
		public string PartMarker {
			get {
				try {
					return obj.Bo();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// The value goes to obj as given, so null or "" is not filtered here. The
					// DefaultValue("") above only marks "" as unchanged for the designer.
					obj.Tq(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The byte offset from which to resume the upload or download.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(0L)]
		[Category("Linode")]
		[Description("The byte offset from which to resume the upload or download.")]
		[Browsable(false)]
		public long StartByte {
			get {
				try {
					// StartByte is a long, so offsets beyond 2 GB fit. The value in effect is
					// whatever obj holds, not the 0L in DefaultValue.
					return obj.GetStartByte();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			// The setter calls SetStartByte through a cast to BlobStorage.TransferEngine, while
			// the getter does not. A cast failure here throws InvalidCastException, not
			// CloudStorageLinodeException.
			set {
				try {
					((BlobStorage.TransferEngine)obj).SetStartByte(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The range of bytes to request.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("Linode")]
		[Description("The range of bytes to request.")]
		[Browsable(false)]
		public string Range {
			get {
				try {
					return obj.Bw();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// Range is stored as the raw string given, and this class does not parse or
					// check its format.
					obj.Tu(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The region the component will make requests against.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue("us-east-1")]
		[Category("Linode")]
		[Description("The region the component will make requests against.")]
		[Browsable(true)]
		public string Region {
			get {
				try {
					// The "us-east-1" in DefaultValue is likewise only a designer marker; the
					// region actually used is whatever Bt() returns.
					return obj.Bt();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					obj.Tg(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The secret key to use for authentication.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue("")]
		[Category("Linode")]
		[Description("The secret key to use for authentication.")]
		[Browsable(true)]
		public string SecretKey {
			get {
				try {
					return obj.Bl();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// The secret is handed to obj as a plain string. This class keeps no copy of
					// its own.
					obj.TC(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(60)]
		[Category("Linode")]
		[Description("A timeout for the component.")]
		[Browsable(true)]
		public int Timeout {
			get {
				try {
					// [DefaultValue(60)] only tells the designer which value counts as unchanged.
					// It sets nothing; the timeout in force is whatever obj reports.
					return ((BlobStorage.ExpectClient)obj).GetTimeout();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// The value goes to obj unchecked here, so zero or a negative number reaches
					// SetTimeout as given.
					obj.SetTimeout(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// Determines which style request to use.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(true)]
		[Category("Linode")]
		[Description("Determines which style request to use.")]
		[Browsable(false)]
		public bool UseVirtualHosting {
			get {
				try {
					return obj.Bj();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					// UseVirtualHosting is hidden from both the designer and the property grid, so
					// it can be changed only from code.
					obj.TK(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// The object version to make requests against.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("Linode")]
		[Description("The object version to make requests against.")]
		[Browsable(false)]
		public string VersionId {
			get {
				try {
					return obj.Bq();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					obj.TJ(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		/// <summary>
		/// A marker indicating what page of object versions to return next.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Category("Linode")]
		[Description("A marker indicating what page of object versions to return next.")]
		[Browsable(false)]
		public string VersionMarker {
			get {
				try {
					return obj.BF();
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
			set {
				try {
					obj.Ta(value);
				}
				catch (BlobStorage.MailException err) {
					throw new CloudStorageLinodeException(err);
				}
			}
		}
		#endregion
		#region Methods
        #region AbortMultipartUpload Method

        /// <summary>
        ///   <para>Aborts a multipart upload and deletes any parts uploaded.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to abort an uploading multipart upload and to delete any parts uploaded thus far. If this method is called for a multipart upload that is no longer uploading, this method makes no changes.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="uploadId">The id of the multipart upload being completed.</param>
        public Task AbortMultipartUpload(string objectName, string uploadId) { return AbortMultipartUpload(objectName, uploadId, CancellationToken.None); }

        /// <summary>
        ///   <para>Aborts a multipart upload and deletes any parts uploaded.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to abort an uploading multipart upload and to delete any parts uploaded thus far. If this method is called for a multipart upload that is no longer uploading, this method makes no changes.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="uploadId">The id of the multipart upload being completed.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task AbortMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken) {
            // Only BlobStorage.MailException, NullReferenceException and InvalidOperationException
            // become CloudStorageLinodeException here. Any other exception type,
            // OperationCanceledException and InvalidCastException among them, reaches the caller
            // unchanged. Every async method in this class repeats this same set of catches.
            try{
                await obj.EJ(objectName, uploadId, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                // The caught exception is not bound to a variable, so its message and stack trace
                // are dropped. The replacement is built from BlobStorage.VdG.xMI() alone, so two
                // different failures can look the same to the caller.
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region AddMetadata Method

        /// <summary>
        ///   <para>Adds a metadata item to the next request.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to add a metadata item to the next request.</para>
        /// </remarks>
        /// <param name="name">The name of the metadata item.</param>
        /// <param name="value">The value of the metadata item.</param>
        public Task AddMetadata(string name, string value) { return AddMetadata(name, value, CancellationToken.None); }

        /// <summary>
        ///   <para>Adds a metadata item to the next request.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to add a metadata item to the next request.</para>
        /// </remarks>
        /// <param name="name">The name of the metadata item.</param>
        /// <param name="value">The value of the metadata item.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task AddMetadata(string name, string value, CancellationToken cancellationToken) {
            // This method is async, so any of the exceptions below is stored in the returned Task
            // and thrown only when that Task is awaited, not at the call itself. The same holds
            // for every async method here.
            try{
                // The overload without a token passes CancellationToken.None, so a call made
                // through it cannot be canceled by token. Interrupt is then the only way in this
                // class to stop it.
                await obj.ET(name, value, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region AddQueryParam Method

        /// <summary>
        ///   <para>Adds a query parameter to the next request.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to add a query parameter to the next request.</para>
        /// </remarks>
        /// <param name="name">The name of the query parameter.</param>
        /// <param name="value">The value of the query parameter.</param>
        public Task AddQueryParam(string name, string value) { return AddQueryParam(name, value, CancellationToken.None); }

        /// <summary>
        ///   <para>Adds a query parameter to the next request.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to add a query parameter to the next request.</para>
        /// </remarks>
        /// <param name="name">The name of the query parameter.</param>
        /// <param name="value">The value of the query parameter.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task AddQueryParam(string name, string value, CancellationToken cancellationToken) {
            try{
                await obj.MI(name, value, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region BucketExists Method

        /// <summary>
        ///   <para>Checks whether the bucket already exists.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method checks whether the bucket given in [BucketName] already exists. If it does, true is returned. Otherwise, false is returned.</para>
        /// </remarks>
        public Task<bool> BucketExists() { return BucketExists(CancellationToken.None); }

        /// <summary>
        ///   <para>Checks whether the bucket already exists.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method checks whether the bucket given in [BucketName] already exists. If it does, true is returned. Otherwise, false is returned.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task<bool> BucketExists(CancellationToken cancellationToken) {
            try{
                // The awaited value is cast to bool. A result of any other type would throw
                // InvalidCastException, which passes through these catches unconverted.
                return (bool)(await obj.fL(cancellationToken));
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion
        #region CheckVersioningEnabled Method

        /// <summary>
        ///   <para>Checks whether versioning is enabled for the bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method checks whether versioning is enabled for the bucket given in [BucketName].</para>
        /// </remarks>
        public Task<bool> CheckVersioningEnabled() { return CheckVersioningEnabled(CancellationToken.None); }

        /// <summary>
        ///   <para>Checks whether versioning is enabled for the bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method checks whether versioning is enabled for the bucket given in [BucketName].</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task<bool> CheckVersioningEnabled(CancellationToken cancellationToken) {
            try{
                return (bool)(await obj.Iy(cancellationToken));
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region CompleteMultipartUpload Method

        /// <summary>
        ///   <para>Completes a multipart upload.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to complete an uploading multipart upload after all parts have been uploaded.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="uploadId">The id of the multipart upload being completed.</param>
        public Task CompleteMultipartUpload(string objectName, string uploadId) { return CompleteMultipartUpload(objectName, uploadId, CancellationToken.None); }

        /// <summary>
        ///   <para>Completes a multipart upload.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to complete an uploading multipart upload after all parts have been uploaded.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="uploadId">The id of the multipart upload being completed.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task CompleteMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken) {
            try{
                await obj.jI(objectName, uploadId, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region Config Method

        /// <summary>
        ///   <para>Sets or retrieves a configuration setting.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method can be used to set or retrieve a configuration setting. To retrieve the value of a setting, call this method with only the configuration name (the part prior to the '=' sign).</para>
        /// </remarks>
        /// <param name="configurationString">The configuration name and value in name=value format, or the configuration name to retrieve.</param>
        public Task<string> Config(string configurationString) { return Config(configurationString, CancellationToken.None); }

        /// <summary>
        ///   <para>Sets or retrieves a configuration setting.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method can be used to set or retrieve a configuration setting. To retrieve the value of a setting, call this method with only the configuration name (the part prior to the '=' sign).</para>
        /// </remarks>
        /// <param name="configurationString">The configuration name and value in name=value format, or the configuration name to retrieve.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task<string> Config(string configurationString, CancellationToken cancellationToken) {
            try{
                // The string cast lets a null result through as null instead of throwing, so a
                // null return has to be allowed for.
                return (string)(await obj.Config(configurationString, cancellationToken));
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region CopyObject Method

        /// <summary>
        ///   <para>Copies an object within Linode using server side copying.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to copy an existing object to new a new object using server-side copying.</para>
        /// </remarks>
        /// <param name="srcObjectName">The source name of the object.</param>
        /// <param name="destBucket">The destination bucket.</param>
        /// <param name="destObjectName">The destination name of the object.</param>
        public Task CopyObject(string srcObjectName, string destBucket, string destObjectName) { return CopyObject(srcObjectName, destBucket, destObjectName, CancellationToken.None); }

        /// <summary>
        ///   <para>Copies an object within Linode using server side copying.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to copy an existing object to new a new object using server-side copying.</para>
        /// </remarks>
        /// <param name="srcObjectName">The source name of the object.</param>
        /// <param name="destBucket">The destination bucket.</param>
        /// <param name="destObjectName">The destination name of the object.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task CopyObject(string srcObjectName, string destBucket, string destObjectName, CancellationToken cancellationToken) {
            try{
                // The source comes from srcObjectName alone, while the destination names both a
                // bucket and an object, so a copy can target another bucket.
                await obj.GL(srcObjectName, destBucket, destObjectName, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion
        #region CopyPart Method

        /// <summary>
        ///   <para>Copies an existing object to be used as a part of an existing multipart upload.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to copy an existing object to be used as a part of an existing multipart upload.</para>
        /// </remarks>
        /// <param name="srcObjectName">The source name of the object.</param>
        /// <param name="destBucket">The destination bucket.</param>
        /// <param name="destObjectName">The destination name of the object.</param>
        /// <param name="destPartNumber">The part number of the part being uploaded.</param>
        /// <param name="destUploadId">The id of the multipart upload the part will be uploaded to.</param>
        public Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) { return CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, CancellationToken.None); }

        /// <summary>
        ///   <para>Copies an existing object to be used as a part of an existing multipart upload.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to copy an existing object to be used as a part of an existing multipart upload.</para>
        /// </remarks>
        /// <param name="srcObjectName">The source name of the object.</param>
        /// <param name="destBucket">The destination bucket.</param>
        /// <param name="destObjectName">The destination name of the object.</param>
        /// <param name="destPartNumber">The part number of the part being uploaded.</param>
        /// <param name="destUploadId">The id of the multipart upload the part will be uploaded to.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId, CancellationToken cancellationToken) {
            try{
                // destPartNumber is passed on without a range check, so the part number rules of
                // the service apply only when obj sends the request.
                await obj.NE(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region CreateBucket Method

        /// <summary>
        ///   <para>Creates a new bucket in Linode.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to create a new bucket in Linode. Note that bucket names must be unique.</para>
        /// </remarks>
        public Task CreateBucket() { return CreateBucket(CancellationToken.None); }

        /// <summary>
        ///   <para>Creates a new bucket in Linode.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to create a new bucket in Linode. Note that bucket names must be unique.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task CreateBucket(CancellationToken cancellationToken) {
            try{
                await obj.HB(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region CreateObject Method

        /// <summary>
        ///   <para>Creates a new object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to create a new object in the current bucket, and and with the content specified in the Data configuration setting.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        public Task CreateObject(string objectName) { return CreateObject(objectName, CancellationToken.None); }

        /// <summary>
        ///   <para>Creates a new object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to create a new object in the current bucket, and and with the content specified in the Data configuration setting.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task CreateObject(string objectName, CancellationToken cancellationToken) {
            try{
                await obj.ID(objectName, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion
        #region DeleteBucket Method

        /// <summary>
        ///   <para>Deletes the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to delete the bucket being worked with in Linode.</para>
        /// </remarks>
        public Task DeleteBucket() { return DeleteBucket(CancellationToken.None); }

        /// <summary>
        ///   <para>Deletes the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to delete the bucket being worked with in Linode.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task DeleteBucket(CancellationToken cancellationToken) {
            try{
                await obj.bX(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region DeleteObject Method

        /// <summary>
        ///   <para>Deletes the specified object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to delete an object within the current bucket.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        public Task DeleteObject(string objectName) { return DeleteObject(objectName, CancellationToken.None); }

        /// <summary>
        ///   <para>Deletes the specified object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to delete an object within the current bucket.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task DeleteObject(string objectName, CancellationToken cancellationToken) {
            try{
                // Deleting goes straight to obj with no local check of objectName, so null or ""
                // reaches DL as given.
                await obj.DL(objectName, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region DisableVersioning Method

        /// <summary>
        ///   <para>Disables versioning for the bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method disables versioning for the bucket given in [BucketName].</para>
        ///   <para> Disabling versioning will not remove any versions. Instead, it suspends versioning for all further operations.</para>
        /// </remarks>
        public Task DisableVersioning() { return DisableVersioning(CancellationToken.None); }

        /// <summary>
        ///   <para>Disables versioning for the bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method disables versioning for the bucket given in [BucketName].</para>
        ///   <para> Disabling versioning will not remove any versions. Instead, it suspends versioning for all further operations.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task DisableVersioning(CancellationToken cancellationToken) {
            try{
                await obj.rX(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region DoEvents Method

        /// <summary>
        ///   <para>Processes events from the internal message queue.</para>
        /// </summary>
        public Task DoEvents() { return DoEvents(CancellationToken.None); }

        /// <summary>
        ///   <para>Processes events from the internal message queue.</para>
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task DoEvents(CancellationToken cancellationToken) {
            try{
                // obj is cast to BlobStorage.Zc before the call. If obj is not of that type, the
                // InvalidCastException is thrown inside the try but is not one of the caught
                // types, so it is not converted.
                await ((BlobStorage.Zc)obj).PS(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region EnableVersioning Method

        /// <summary>
        ///   <para>Enables versioning for the bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method will enable versioning for the bucket given in [BucketName].</para>
        /// </remarks>
        public Task EnableVersioning() { return EnableVersioning(CancellationToken.None); }

        /// <summary>
        ///   <para>Enables versioning for the bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method will enable versioning for the bucket given in [BucketName].</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task EnableVersioning(CancellationToken cancellationToken) {
            try{
                await obj.cA(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region GetBucketLocation Method

        /// <summary>
        ///   <para>Returns the location/region of the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>Returns the location/region of the current bucket.</para>
        /// </remarks>
        public Task<string> GetBucketLocation() { return GetBucketLocation(CancellationToken.None); }

        /// <summary>
        ///   <para>Returns the location/region of the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>Returns the location/region of the current bucket.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task<string> GetBucketLocation(CancellationToken cancellationToken) {
            try{
                return (string)(await obj.SefdhL(cancellationToken));
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion
        #region GetLink Method

        /// <summary>
        ///   <para>Gets a link to a private object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to generate a link to a private object within a Linode bucket in a predetermined way that the user can used to provide limited access to a specific bucket object that will expire after a certain amount of time.</para>
        ///   <para> The Expires property determines how long the generated link will be valid until expiration.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="expires">The time in seconds until the link expires.</param>
        public Task<string> GetLink(string objectName, int expires) { return GetLink(objectName, expires, CancellationToken.None); }

        /// <summary>
        ///   <para>Gets a link to a private object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to generate a link to a private object within a Linode bucket in a predetermined way that the user can used to provide limited access to a specific bucket object that will expire after a certain amount of time.</para>
        ///   <para> The Expires property determines how long the generated link will be valid until expiration.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="expires">The time in seconds until the link expires.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task<string> GetLink(string objectName, int expires, CancellationToken cancellationToken) {
            try{
                // expires is in seconds and is handed on unchanged. For example, 3600 gives a link
                // that lasts one hour, and 86400 one that lasts one day. No range check on it is
                // made here, so zero or a negative value reaches obj as given.
                return (string)(await obj.FG(objectName, expires, cancellationToken));
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region GetObject Method

        /// <summary>
        ///   <para>Gets the specified object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to get a copy of the specified object within the current bucket, and is placed within the Data configuration setting.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        public Task GetObject(string objectName) { return GetObject(objectName, CancellationToken.None); }

        /// <summary>
        ///   <para>Gets the specified object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to get a copy of the specified object within the current bucket, and is placed within the Data configuration setting.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task GetObject(string objectName, CancellationToken cancellationToken) {
            try{
                await obj.cL(objectName, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region GetObjectInfo Method

        /// <summary>
        ///   <para>Gets the info of the specified object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to get information about the specified object within the current bucket.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        public Task GetObjectInfo(string objectName) { return GetObjectInfo(objectName, CancellationToken.None); }

        /// <summary>
        ///   <para>Gets the info of the specified object within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to get information about the specified object within the current bucket.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task GetObjectInfo(string objectName, CancellationToken cancellationToken) {
            try{
                await obj.nI(objectName, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region Interrupt Method

        /// <summary>
        ///   <para>Interrupt the current opperation.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method will interrupt the current operation.</para>
        /// </remarks>
        public Task Interrupt() { return Interrupt(CancellationToken.None); }

        /// <summary>
        ///   <para>Interrupt the current opperation.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method will interrupt the current operation.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task Interrupt(CancellationToken cancellationToken) {
            try{
                // Interrupt goes through the same catches as the other methods, so a failure to
                // interrupt also surfaces as CloudStorageLinodeException.
                await obj.Interrupt(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion
        #region ListBuckets Method

        /// <summary>
        ///   <para>Lists Linode buckets.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is the method to use when attempting to list the name of all buckets in Linode for current credentials.</para>
        /// </remarks>
        public Task ListBuckets() { return ListBuckets(CancellationToken.None); }

        /// <summary>
        ///   <para>Lists Linode buckets.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is the method to use when attempting to list the name of all buckets in Linode for current credentials.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task ListBuckets(CancellationToken cancellationToken) {
            try{
                await obj.Ermumv4P1XJLD3rN8(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion
        #region ListMultipartUploads Method

        /// <summary>
        ///   <para>Lists multipart uploads for a bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to list in-progress multipart uploads for a bucket.</para>
        /// </remarks>
        public Task ListMultipartUploads() { return ListMultipartUploads(CancellationToken.None); }

        /// <summary>
        ///   <para>Lists multipart uploads for a bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to list in-progress multipart uploads for a bucket.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task ListMultipartUploads(CancellationToken cancellationToken) {
            try{
                await obj.Id6i2djv(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region ListObjects Method

        /// <summary>
        ///   <para>Lists the objects within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to list the objects within the current bucket. The [StartFrom] configuration setting can be used to filter and only return objects starting from a specific object name in alphabetical order.</para>
        /// </remarks>
        public Task ListObjects() { return ListObjects(CancellationToken.None); }

        /// <summary>
        ///   <para>Lists the objects within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to list the objects within the current bucket. The [StartFrom] configuration setting can be used to filter and only return objects starting from a specific object name in alphabetical order.</para>
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task ListObjects(CancellationToken cancellationToken) {
            try{
                await obj.ha8WguJQ9ZVqJ8v1(cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region ListParts Method

        /// <summary>
        ///   <para>Lists uploaded parts for a multipart upload.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to list uploaded parts for an object being uploaded with multipart upload.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="uploadId">The id of the multipart upload being completed.</param>
        public Task ListParts(string objectName, string uploadId) { return ListParts(objectName, uploadId, CancellationToken.None); }

        /// <summary>
        ///   <para>Lists uploaded parts for a multipart upload.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to list uploaded parts for an object being uploaded with multipart upload.</para>
        /// </remarks>
        /// <param name="objectName">The name of the object.</param>
        /// <param name="uploadId">The id of the multipart upload being completed.</param>
        /// <param name="cancellationToken">A cancellation token to observe.</param>
        public async Task ListParts(string objectName, string uploadId, CancellationToken cancellationToken) {
            try{
                // objectName and uploadId are passed on as given. Results are not returned here
                // but are reached through Parts, which reads obj again.
                await obj.shUfemUaERGGhBWi(objectName, uploadId, cancellationToken);
            } catch (BlobStorage.MailException err) {
                throw new CloudStorageLinodeException(err);
            } catch (NullReferenceException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            } catch (InvalidOperationException ) {
                throw new CloudStorageLinodeException(BlobStorage.VdG.xMI());
            }
        }

        #endregion

        #region ListVersions Method

        /// <summary>
        ///   <para>Lists the versions of objects within the current bucket.</para>
        /// </summary>
        /// <remarks>
        ///   <para>This method is used to list the versions of objects within the current bucket.</para>
        /// </remarks>
        public Task ListVersions() { return ListVersions(CancellationToken.None); }
		#endregion
		#endregion
	
		
	}
}
