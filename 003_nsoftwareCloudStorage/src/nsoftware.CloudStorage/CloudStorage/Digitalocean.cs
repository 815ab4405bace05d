/*
 * Presents DigitalOcean storage as a designer-aware Component whose properties and task-based
 * operations all delegate to ComponentCore. Every property accessor calls a matching getter or
 * setter on the core inside a try block and rethrows any BlobStorage.MailException as
 * CloudStorageDigitaloceanException. Certificate, proxy and list properties wrap the handles the
 * core returns in public wrapper types, and unwrap values on set, with null mapped to null both
 * ways. Each operation comes as a pair of overloads. The token-less one forwards
 * CancellationToken.None, and the other passes a lambda calling the matching _async method to
 * runSync and awaits it.
 */
namespace nsoftware.async.CloudStorage {
	#pragma warning disable

	using System;
	using System.Timers;
	using System.Threading;
	using System.Threading.Tasks;
  using System.Runtime.ConstrainedExecution;
  using System.ComponentModel;
  using System.Security.Permissions; 
	using System.Runtime.InteropServices;

	using nsoftware.CloudStorage;
	using BlobStorage;

  [DefaultEvent("OnTransfer")]
  [LicenseProvider(typeof(DigitaloceanExtraValues))]
	public partial class Digitalocean : System.ComponentModel.Component, BlobStorage.ICloudStorageCore, BlobStorage.IPartListEvents, BlobStorage.IObjectListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents {
		/// <summary>
		/// Nested license provider named by the class's LicenseProvider attribute; it overrides
		/// three key hooks of BlobStorage.DigitaloceanLicenseProvider.
		/// </summary>
		internal class DigitaloceanExtraValues : BlobStorage.DigitaloceanLicenseProvider
		{
			/// <summary>
			/// Returns a fixed string compiled into the class; no lookup, argument or state is
			/// involved.
			/// </summary>
			public override string GetLicenseKey() {
			  return "LICENSE_KEY_PLACEHOLDER";
			}

			/// <summary>
			/// Setting a key through this override is not supported: every call throws
			/// System.Exception, so no caller can change the key this way.
			/// </summary>
			public override void SetLicenseKey(string licenseKey) {
			  throw new System.Exception("Operation not supported, please see: https://www.vendor.example/kb/articles/cs-setlicensekey.rst");
			}
			/// <summary>
			/// Passes the key unchanged to SetRuntimeLicenseInternal, always tagged with the Design
			/// runtime license context whatever context the caller runs in.
			/// </summary>
			public override void SetRuntimeLicense(string key) {
				DigitaloceanExtraValues.SetRuntimeLicenseInternal(DigitaloceanExtraValues.RuntimeLicenseContext.Design, key);
			}
		}	

		/// <summary>
		/// Listing prefix kept on ComponentCore; hidden from the property grid and from
		/// designer-generated code, with an empty default.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("A prefix used to restrict the results returned when listing objects.")]
		public string ObjectPrefix {
			get {
				// Shared pattern for every accessor below: the core call runs inside try, and only
				// BlobStorage.MailException is converted into CloudStorageDigitaloceanException
				// built from the caught exception; any other exception type passes through
				// unchanged.
				try {
					return ComponentCore.GetObjectPrefix();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					// The value goes to the core with no check here, so null or empty input is
					// handled, or rejected, by SetObjectPrefix itself.
					ComponentCore.SetObjectPrefix(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Read-only property; each read builds a new S3ObjectList around what GetObjects returns,
		/// so two reads give two distinct wrapper objects.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Description("A collection of objects.")]
		[Category("DigitalOcean")]
		public S3ObjectList Objects {
			get {
				try {
					// The second constructor argument is true here, as for ParsedHeaders and
					// Parts, while QueryParams passes false in the same position.
					return new S3ObjectList(ComponentCore.GetObjects(), true);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Extra request headers held as a single string on the core; hidden from the designer,
		/// empty by default.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("This property includes other headers as determined by the user (optional).")]
		public string OtherHeaders {
			get {
				try {
					return ComponentCore.GetOtherHeaders();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetOtherHeaders(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// DefaultValue false only tells the designer which value counts as unchanged and need not
		/// be written out; it does not set the core's value.
		/// </summary>
		[DefaultValue(false)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("Determines if local files are overwritten.")]
		public bool Overwrite {
			get {
				try {
					return ComponentCore.GetOverwrite();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetOverwrite(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Headers from the last request, rebuilt as a fresh HeaderList on each read; there is no
		/// setter.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Description("This property includes a collection of headers returned from the last request.")]
		[Category("DigitalOcean")]
		public HeaderList ParsedHeaders {
			get {
				try {
					return new HeaderList(ComponentCore.GetParsedHeaders(), true);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Paging marker for part listings, read and written straight through to the core.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("A marker indicating what page of parts to return next.")]
		public string PartMarker {
			get {
				try {
					return ComponentCore.GetPartMarker();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetPartMarker(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Fresh S3PartList per read, wrapping what GetParts returns; there is no setter.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		[Description("A collection of multipart upload parts.")]
		[Category("DigitalOcean")]
		public S3PartList Parts {
			get {
				try {
					return new S3PartList(ComponentCore.GetParts(), true);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Content visibility makes the designer serialize the members of the returned Proxy rather
		/// than assigning a whole new object.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("This property includes a set of properties related to proxy access.")]
		[Category("DigitalOcean")]
		public Proxy Proxy {
			get {
				try {
					BlobStorage.ProxyCredential credential = ComponentCore.GetProxy();
					// A null credential from the core yields a null Proxy; only a non-null
					// credential is wrapped, so no Proxy ever wraps null.
					return credential != null ? new Proxy(credential) : null;
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					// Unwrap is only called on a non-null value; assigning null passes null to
					// SetProxy.
					ComponentCore.SetProxy(value != null ? value.Unwrap() : null);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Found by the designer through the ShouldSerialize naming convention; Proxy is persisted
		/// only while its getter returns non-null, and the method is hidden from code completion.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() {
			return this.Proxy != null;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Additional query parameters to be included in the request.")]
		[Category("DigitalOcean")]
		public QueryParamList QueryParams {
			get {
				try {
					// No setter, so the QueryParams property itself cannot be reassigned; each
					// read wraps the core's current query parameters in a new QueryParamList.
					return new QueryParamList(ComponentCore.GetQueryParams(), false);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Byte range kept as a string and forwarded as given; its format is not checked here.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The range of bytes to request.")]
		public string Range {
			get {
				try {
					return ComponentCore.GetRange();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetRange(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Declares nyc3 as the designer default for the region string held by the core.
		/// </summary>
		[DefaultValue("nyc3")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("The region the component will make requests against.")]
		public string Region {
			get {
				try {
					return ComponentCore.GetRegion();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetRegion(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Browsable and designer-visible like Region; the value is forwarded to the core without
		/// checks.
		/// </summary>
		[DefaultValue("")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("The secret key to use for authentication.")]
		public string SecretKey {
			get {
				try {
					return ComponentCore.GetSecretKey();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetSecretKey(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// The editor is named by assembly-qualified strings, so the type is resolved only when a
		/// designer needs it. The getter reads GetClientCertificate through a ProxyConnection cast,
		/// and the setter calls SetClientCertificate.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[Category("DigitalOcean")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// If ComponentCore is not a ProxyConnection the cast throws
					// InvalidCastException, which the MailException handler does not catch.
					BlobStorage.CertificateHandle2 handle = ((BlobStorage.ProxyConnection)ComponentCore).GetClientCertificate();
					// Wraps a non-null handle in a new Certificate on each read; a null handle
					// gives null.
					return handle != null ? new Certificate(handle) : null;
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetClientCertificate(value != null ? value.Unwrap() : null);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Calls the getter, so any exception it raises surfaces while the designer decides whether
		/// to write the property.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return SSLAcceptServerCert != null;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[Category("DigitalOcean")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			// Getter reads GetServerCertificate through the ProxyConnection cast, while the setter
			// goes through SetSslCertificate.
			get {
				try {
					BlobStorage.CertificateHandle2 handle = ((BlobStorage.ProxyConnection)ComponentCore).GetServerCertificate();
					return handle != null ? new Certificate(handle) : null;
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					// A null Certificate clears the value by passing null; otherwise its unwrapped
					// handle is sent.
					ComponentCore.SetSslCertificate(value != null ? value.Unwrap() : null);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return SSLCert != null;
		}

		/// <summary>
		/// sslpAutomatic is only the designer default; the actual value is read from and written to
		/// the core as an integer.
		/// </summary>
		[DefaultValue(DigitaloceanSSLProviders.sslpAutomatic)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("This specifies the SSL/TLS implementation to use.")]
		public DigitaloceanSSLProviders SSLProvider {
			get {
				try {
					// The integer from the core is cast to the enum with no range check, so an
					// unknown number gives an enum value with no named member.
					return (DigitaloceanSSLProviders)((BlobStorage.ProxyConnection)ComponentCore).GetSslProvider();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					// The enum is sent as its underlying integer.
					ComponentCore.SetSslProvider((int)value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// ReadOnly with no setter; it reports what the core returns from GetLocalCertificate via
		/// the ProxyConnection cast.
		/// </summary>
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Category("DigitalOcean")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					BlobStorage.CertificateHandle2 handle = ((BlobStorage.ProxyConnection)ComponentCore).GetLocalCertificate();
					return handle != null ? new Certificate(handle) : null;
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Always false, so this read-only certificate is never written into designer-generated
		/// code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}

		/// <summary>
		/// Resume offset as a 64-bit value with a default of 0.
		/// </summary>
		[DefaultValue(0L)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The byte offset from which to resume the upload or download.")]
		public long StartByte {
			get {
				try {
					return ComponentCore.GetStartByte();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				// Unlike the getter, the setter casts the core to TransferEngine before calling
				// SetStartByte; a failed cast escapes as InvalidCastException.
				try {
					((BlobStorage.TransferEngine)ComponentCore).SetStartByte(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Designer default is 60; the value is forwarded without range checks here.
		/// </summary>
		[DefaultValue(60)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("DigitalOcean")]
		[Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					// The getter goes through an ExpectClient cast while the setter calls the core
					// directly.
					return ((BlobStorage.ExpectClient)ComponentCore).GetTimeout();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetTimeout(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Request-style flag, true by default and hidden from the designer.
		/// </summary>
		[DefaultValue(true)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("Determines which style request to use.")]
		public bool UseVirtualHosting {
			get {
				try {
					return ComponentCore.GetUseVirtualHosting();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetUseVirtualHosting(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Object version for requests; empty by default and passed through as given.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("The object version to make requests against.")]
		public string VersionId {
			get {
				try {
					return ComponentCore.GetVersionId();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetVersionId(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Paging marker for version listings, read and written straight through to the core.
		/// </summary>
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("DigitalOcean")]
		[Description("A marker indicating what page of object versions to return next.")]
		public string VersionMarker {
			get {
				try {
					return ComponentCore.GetVersionMarker();
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
			set {
				try {
					ComponentCore.SetVersionMarker(value);
				} catch (BlobStorage.MailException ex) {
					throw new CloudStorageDigitaloceanException(ex);
				}
			}
		}

		/// <summary>
		/// Shared pattern for every operation below: the token-less overload is not async and
		/// simply returns the Task of the token overload given CancellationToken.None.
		/// </summary>
		public System.Threading.Tasks.Task AbortMultipartUpload(string objectName, string uploadId) {
			return AbortMultipartUpload(objectName, uploadId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task AbortMultipartUpload(string objectName, string uploadId, System.Threading.CancellationToken cancellationToken)
		{
			// The lambda delays the call to AbortMultipartUpload_async until runSync invokes it;
			// the same token goes to both. The value runSync produces is discarded because this
			// overload returns a plain Task.
			_ = await this.runSync(() => AbortMultipartUpload_async(objectName, uploadId, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task AddMetadata(string name, string value) {
			return AddMetadata(name, value, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task AddMetadata(string name, string value, System.Threading.CancellationToken cancellationToken)
		{
			// The name and value are captured by the lambda and reach AddMetadata_async unchanged.
			_ = await this.runSync(() => AddMetadata_async(name, value, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task AddQueryParam(string name, string value) {
			return AddQueryParam(name, value, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task AddQueryParam(string name, string value, System.Threading.CancellationToken cancellationToken)
		{
			// Same wrapping for AddQueryParam_async; nothing is validated before runSync runs it.
			_ = await this.runSync(() => AddQueryParam_async(name, value, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task<bool> BucketExists() {
			return BucketExists(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<bool> BucketExists(System.Threading.CancellationToken cancellationToken)
		{
			// The bool produced through runSync is awaited and returned as the result.
			return await this.runSync(() => BucketExists_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task<bool> CheckVersioningEnabled() {
			return CheckVersioningEnabled(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<bool> CheckVersioningEnabled(System.Threading.CancellationToken cancellationToken)
		{
			// Returns the bool from CheckVersioningEnabled_async as delivered through runSync.
			return await this.runSync(() => CheckVersioningEnabled_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task CompleteMultipartUpload(string objectName, string uploadId) {
			return CompleteMultipartUpload(objectName, uploadId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CompleteMultipartUpload(string objectName, string uploadId, System.Threading.CancellationToken cancellationToken)
		{
			// Object name and upload id pass through unchanged; any result is discarded.
			_ = await this.runSync(() => CompleteMultipartUpload_async(objectName, uploadId, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task<string> Config(string configurationString) {
			return Config(configurationString, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<string> Config(string configurationString, System.Threading.CancellationToken cancellationToken)
		{
			// The string from Config_async, as delivered by runSync, is returned to the caller.
			return await this.runSync(() => Config_async(configurationString, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task CopyObject(string srcObjectName, string destBucket, string destObjectName) {
			return CopyObject(srcObjectName, destBucket, destObjectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CopyObject(string srcObjectName, string destBucket, string destObjectName, System.Threading.CancellationToken cancellationToken)
		{
			// All three names are captured as given, including the destination bucket.
			_ = await this.runSync(() => CopyObject_async(srcObjectName, destBucket, destObjectName, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			return CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId, System.Threading.CancellationToken cancellationToken)
		{
			// destPartNumber is forwarded as given; no range check happens at this level.
			_ = await this.runSync(() => CopyPart_async(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task CreateBucket() {
			return CreateBucket(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CreateBucket(System.Threading.CancellationToken cancellationToken)
		{
			// Takes no arguments, so the target comes only from the state held by ComponentCore.
			_ = await this.runSync(() => CreateBucket_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task CreateObject(string objectName) {
			return CreateObject(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CreateObject(string objectName, System.Threading.CancellationToken cancellationToken)
		{
			// Same discard pattern: only completion or an exception reaches the caller.
			_ = await this.runSync(() => CreateObject_async(objectName, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task DeleteBucket() {
			return DeleteBucket(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DeleteBucket(System.Threading.CancellationToken cancellationToken)
		{
			_ = await this.runSync(() => DeleteBucket_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task DeleteObject(string objectName) {
			return DeleteObject(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DeleteObject(string objectName, System.Threading.CancellationToken cancellationToken)
		{
			// The object name is captured and forwarded; a failure surfaces when the returned Task
			// is awaited.
			_ = await this.runSync(() => DeleteObject_async(objectName, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task DisableVersioning() {
			return DisableVersioning(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DisableVersioning(System.Threading.CancellationToken cancellationToken)
		{
			_ = await this.runSync(() => DisableVersioning_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task DoEvents() {
			return DoEvents(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DoEvents(System.Threading.CancellationToken cancellationToken)
		{
			// DoEvents follows the same runSync path as the transfer operations.
			_ = await this.runSync(() => DoEvents_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task EnableVersioning() {
			return EnableVersioning(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task EnableVersioning(System.Threading.CancellationToken cancellationToken)
		{
			_ = await this.runSync(() => EnableVersioning_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task<string> GetBucketLocation() {
			return GetBucketLocation(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<string> GetBucketLocation(System.Threading.CancellationToken cancellationToken)
		{
			// Returns the location string produced through runSync.
			return await this.runSync(() => GetBucketLocation_async(cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task<string> GetLink(string objectName, int expires) {
			return GetLink(objectName, expires, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<string> GetLink(string objectName, int expires, System.Threading.CancellationToken cancellationToken)
		{
			// expires is forwarded as an int without checks; the link string comes back through
			// runSync.
			return await this.runSync(() => GetLink_async(objectName, expires, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task GetObject(string objectName) {
			return GetObject(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task GetObject(string objectName, System.Threading.CancellationToken cancellationToken)
		{
			_ = await this.runSync(() => GetObject_async(objectName, cancellationToken), cancellationToken);
		}

		public System.Threading.Tasks.Task GetObjectInfo(string objectName) {
			return GetObjectInfo(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task GetObjectInfo(string objectName, System.Threading.CancellationToken cancellationToken)
		{
			// Any result of GetObjectInfo_async is discarded, so only completion or an exception
			// reaches the caller.
			_ = await this.runSync(() => GetObjectInfo_async(objectName, cancellationToken), cancellationToken);
		}
	}
}
