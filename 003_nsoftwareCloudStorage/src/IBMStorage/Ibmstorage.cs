/*
 * Exposes a storage component to application code and to the design-time property grid. Each
 * property reads or writes a value through the obj field, and each operation is an awaitable call
 * passed on to obj. Accessors and methods share one pattern: they catch MailException from obj and
 * rethrow it wrapped in CloudStorageIbmstorageException, so callers see one exception type for
 * those failures. Operations come in pairs, where the short overload passes CancellationToken.None
 * to the long one. The long one ties the token to obj.Cancel only for the length of the awaited
 * call. None of these members store anything in the class itself, and every read and write goes
 * through obj.
 */
using System;
using System.ComponentModel;

namespace nsoftware.@async.CloudStorage{


	using BlobStorage;


	[System.ComponentModel.LicenseProviderAttribute(typeof(nsoftware.@async.CloudStorage.IbmstorageExtraValues))]
	[System.ComponentModel.DefaultEvent("OnTransfer")]public partial class Ibmstorage : System.ComponentModel.Component, ICloudComponent, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents
	{
		/// <summary>
		/// DefaultValue("") only tells the property grid and designer serializer what counts as the
		/// default; it assigns nothing, so the real starting value is whatever obj.BI returns.
		/// Browsable(false) with Hidden keeps the property out of the grid and out of generated
		/// designer code, so it can be set only from code.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("A prefix used to restrict the results returned when listing objects.")]
		public string ObjectPrefix {
			get {
				// Only MailException is caught and rethrown as CloudStorageIbmstorageException;
				// any other exception thrown while calling obj passes through unchanged.
				try {
					return obj.BI();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					// Nothing is checked here, so null or an empty string reaches obj.Tn exactly
					// as given.
					obj.Tn(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		
		[System.ComponentModel.BrowsableAttribute(false)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Description("A collection of objects.")]
		[System.ComponentModel.Category("IBMStorage")]
		public S3ObjectList Objects {
			get{
				try {
					// Each read builds a new S3ObjectList around the result of obj.BN, so two
					// reads yield two distinct instances that are not reference-equal; hold one in
					// a local rather than reading the property repeatedly in a loop.
					return new S3ObjectList(obj.BN(), true);
				
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// Hidden and not browsable, like ObjectPrefix, so only code can assign it.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.Description("This property includes other headers as determined by the user (optional).")]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public string OtherHeaders {
			get {
				try {
					return obj.BV();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.TL(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// With Browsable(true) and DefaultValue(false), the grid shows the value in bold and
		/// offers Reset only when it reads true, and the designer writes an assignment only in that
		/// case.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("Determines if local files are overwritten.")]
		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.BrowsableAttribute(true)]
		public bool Overwrite {
			get {
				try {
					return obj.GetTargetPath();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.SetOverwrite(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("This property includes a collection of headers returned from the last request.")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.BrowsableAttribute(false)]
		public HeaderList ParsedHeaders {
			get{
				try {
					// There is no setter; each read wraps the result of obj.GetProviderOrInternal
					// in a new HeaderList, passing true as the second argument, the same as
					// Objects and Parts.
					return new HeaderList(obj.GetProviderOrInternal(), true);
				
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		[System.ComponentModel.Description("A marker indicating what page of parts to return next.")]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.BrowsableAttribute(false)]
		public string PartMarker {
			get {
				try {
					return obj.Bo();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.Tq(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		[System.ComponentModel.Description("A collection of multipart upload parts.")]
		[System.ComponentModel.BrowsableAttribute(false)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Category("IBMStorage")]
		public S3PartList Parts {
			get{
				try {
					return new S3PartList(obj.BA(), true);
				
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// DesignerSerializationVisibility.Content tells the designer to write the members of the
		/// returned Proxy object rather than assign a new Proxy instance, which suits a getter that
		/// builds a fresh object on every read.
		/// </summary>
		[System.ComponentModel.Description("This property includes a set of properties related to proxy access.")]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Category("IBMStorage")]
		public Proxy Proxy {
			get {
				try {
					ProxyCredential val = obj.NegotiateAsync();
					// A null from obj becomes null here; otherwise each read returns a new Proxy,
					// so two reads are never the same reference.
					return val != null ? new Proxy(val) : null;
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					// Assigning null is accepted and forwarded as null; a non-null Proxy is
					// unwrapped first, so obj.Bm receives the result of Unwrap rather than the
					// Proxy itself.
					obj.Bm((value != null)?value.Unwrap():null);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// The designer finds ShouldSerializeProxy by name through reflection, so it works while
		/// private; returning false for a null Proxy stops the designer from writing the property.
		/// Each call runs the full getter, allocating a Proxy and possibly throwing
		/// CloudStorageIbmstorageException.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }
	
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("Additional query parameters to be included in the request.")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.BrowsableAttribute(true)]
		public QueryParamList QueryParams {
			get{
				try {
					// The second argument is false here, where Objects, Parts and ParsedHeaders
					// pass true. Content with Browsable(true) lets the grid and the designer work
					// on the list's contents, since there is no setter to assign a whole list.
					return new QueryParamList(obj.Br(), false);
				
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}//end QueryParams
	
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.BrowsableAttribute(false)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("The range of bytes to request.")]
		[System.ComponentModel.DefaultValue("")]
		public string Range {
			get {
				try {
					return obj.Bw();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.DeleteLocalFile(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// DefaultValue("us") affects only the designer: an assignment is written to generated code
		/// only when Region differs from "us". If obj started with another value, leaving Region at
		/// "us" in the designer would produce no assignment, and obj would keep its own value.
		/// </summary>
		[System.ComponentModel.DefaultValue("us")]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.Description("The region the component will make requests against.")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Category("IBMStorage")]
		public string Region {
			get {
				try {
					return obj.Bt();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.Tg(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// Being Visible and browsable, a value typed into the grid is written into the generated
		/// designer code as a string literal, the same as any other string property.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.Description("The secret key to use for authentication.")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Category("IBMStorage")]
		public string SecretKey {
			get {
				try {
					return obj.Bl();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.TC(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// The editor and its base type are named by assembly-qualified strings, so the design
		/// assembly is loaded only when the grid opens the editor and is not referenced at compile
		/// time.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor,nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf"
,"System.Drawing.Design.UITypeEditor,System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
)]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// The explicit cast to ProxyConnection throws InvalidCastException if obj is
					// not one, and the catch below does not translate that exception.
					CertificateHandle2 val = ((ProxyConnection)obj).GetClientCertificate();
					return val != null ? new Certificate(val) : null;
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					// The getter reads through the ProxyConnection cast while the setter calls obj
					// directly; both map null to null.
					obj.SetClientCertificate((value != null)?value.Unwrap():null);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// Same by-name convention as ShouldSerializeProxy: the designer writes the certificate
		/// only when one is set.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }
	
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor,nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf"
,"System.Drawing.Design.UITypeEditor,System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
)]
		public Certificate SSLCert {
			get {
				try {
					CertificateHandle2 val = ((ProxyConnection)obj).GetServerCertificate();
					// A null handle yields null; otherwise a new Certificate is built around the
					// handle on each read.
					return val != null ? new Certificate(val) : null;
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.SetSslCertificate((value != null)?value.Unwrap():null);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }
	
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("This specifies the SSL/TLS implementation to use.")]
		[System.ComponentModel.DefaultValue(IbmstorageSSLProviders.sslpAutomatic)]
		public IbmstorageSSLProviders SSLProvider {
			 get {
				try {
					// Casting an int to an enum never fails in C#, so a provider value with no
					// named member comes back as an unnamed IbmstorageSSLProviders value instead
					// of an error.
					return (IbmstorageSSLProviders)((ProxyConnection)obj).GetSslProvider();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					// The reverse cast is unchecked too: any IbmstorageSSLProviders value, named
					// or not, reaches obj.SetSslProvider as its integer.
					obj.SetSslProvider((int)value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// ReadOnly(true), together with the lack of a setter, makes the grid show this certificate
		/// greyed out.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					CertificateHandle2 val = ((ProxyConnection)obj).GetLocalCertificate();
					return val != null ? new Certificate(val) : null;
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// Always false, so the designer never emits an assignment to SSLServerCert, which would
		/// not compile because the property has no setter.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
	
		/// <summary>
		/// The default is written as 0L so its boxed type matches the long property.
		/// DefaultValue(0) would box an int, which never equals a boxed long, and the designer
		/// would then treat 0 as a non-default value.
		/// </summary>
		[System.ComponentModel.DefaultValue(0L)]
		[System.ComponentModel.BrowsableAttribute(false)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("The byte offset from which to resume the upload or download.")]
		public long StartByte {
			get {
				try {
					return obj.GetStartByte();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				// The setter goes through a TransferEngine cast while the getter calls
				// obj.GetStartByte directly; a failed cast raises InvalidCastException, which the
				// catch does not translate.
				try {
					((TransferEngine)obj).SetStartByte(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// DefaultValue(60) only marks 60 as the value the designer leaves unwritten; zero or
		/// negative values are not rejected here and reach obj.SetTimeout unchanged.
		/// </summary>
		[System.ComponentModel.BrowsableAttribute(true)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.DefaultValue(60)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("A timeout for the component.")]
		public int Timeout {
			get {
				try {
					// Reads through an ExpectClient cast, a third view of obj beside
					// ProxyConnection and TransferEngine, with the same untranslated
					// InvalidCastException if the cast fails.
					return ((ExpectClient)obj).GetTimeout();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.SetTimeout(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>
		/// The default is true; Hidden and not browsable, so only code can change it.
		/// </summary>
		[System.ComponentModel.BrowsableAttribute(false)]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.Description("Determines which style request to use.")]
		public bool UseVirtualHosting {
			get {
				try {
					return obj.Bj();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.TK(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("The object version to make requests against.")]
		[System.ComponentModel.BrowsableAttribute(false)]
		[System.ComponentModel.Category("IBMStorage")]
		public string VersionId {
			get {
				try {
					return obj.Bq();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.TJ(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		[System.ComponentModel.Category("IBMStorage")]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("A marker indicating what page of object versions to return next.")]
		[System.ComponentModel.BrowsableAttribute(false)]
		public string VersionMarker {
			get {
				try {
					return obj.BF();
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
			set {
				try {
					obj.Ta(value);
				} catch(MailException e) {
					throw new CloudStorageIbmstorageException(e);
				}
			}
		}
	
		/// <summary>Aborts a multipart upload.</summary>
		public System.Threading.Tasks.Task AbortMultipartUpload(string objectName, string uploadId){
			// Not async: it hands back the task from the overload below, so callers without a
			// token get the same exception wrapping without an extra state machine.
			return AbortMultipartUpload(objectName, uploadId, System.Threading.CancellationToken.None);
		}
		/// <summary>
		/// Every long overload follows this shape: register obj.Cancel on the token, await the obj
		/// call, and let using dispose the registration once the call finishes, so a token
		/// cancelled later no longer reaches obj.
		/// </summary>
		public async System.Threading.Tasks.Task AbortMultipartUpload(string objectName, string uploadId, System.Threading.CancellationToken cancellationToken){

			try {
				// If the token is already cancelled, Register runs obj.Cancel at once on this
				// thread, before obj.ABA even starts; with CancellationToken.None the registration
				// does nothing. The callback targets the shared obj field, not this call alone.
				using (cancellationToken.Register(obj.Cancel)) {
					// The await has no ConfigureAwait, so under a UI or other synchronization
					// context the rest of the method resumes on that context.
					await obj.ABA(objectName, uploadId);
				}


			} catch(MailException e) {
				// By the time this catch runs, the using block has already disposed the
				// registration, so no further cancel callback from this token will fire.
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Adds user-defined metadata.</summary>
		public System.Threading.Tasks.Task AddMetadata(string name, string value){
			return AddMetadata(name, value, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task AddMetadata(string name, string value, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					await obj.ABB(name, value);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Adds a query parameter to be included in the request.</summary>
		public System.Threading.Tasks.Task AddQueryParam(string name, string value){
			return AddQueryParam(name, value, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task AddQueryParam(string name, string value, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// name and value are forwarded unchecked, so null, empty or repeated names are
					// not rejected here.
					await obj.ABC(name, value);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Checks if a bucket exists.</summary>
		public System.Threading.Tasks.Task<bool> BucketExists(){
			return BucketExists(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<bool> BucketExists(System.Threading.CancellationToken cancellationToken){

			bool result;
			try {
				using (cancellationToken.Register(obj.Cancel)) {
					result = await obj.ABD();
				}

				// result is assigned inside the using and returned after it, so the cancel
				// registration is disposed before the caller sees the bool; if obj.ABD throws, no
				// value is returned and only the translated exception reaches the caller.
				return result;

			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Checks that versioning is enabled on a bucket.</summary>
		public System.Threading.Tasks.Task<bool> CheckVersioningEnabled(){
			return CheckVersioningEnabled(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<bool> CheckVersioningEnabled(System.Threading.CancellationToken cancellationToken){

			bool result;
			try {
				using (cancellationToken.Register(obj.Cancel)) {
					result = await obj.ABE();
				}

				return result;

			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Completes a multipart upload.</summary>
		public System.Threading.Tasks.Task CompleteMultipartUpload(string objectName, string uploadId){
			return CompleteMultipartUpload(objectName, uploadId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CompleteMultipartUpload(string objectName, string uploadId, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					await obj.ABF(objectName, uploadId);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Sets or retrieves a configuration setting.</summary>
		public System.Threading.Tasks.Task<string> Config(string configurationString){
			return Config(configurationString, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<string> Config(string configurationString, System.Threading.CancellationToken cancellationToken){

			string result;
			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// The configuration string goes through the same cancellable await as every
					// other operation, and the returned string, null included, is passed back
					// unchanged.
					result = await obj.ABG(configurationString);
				}

				return result;

			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Copies an object to a bucket.</summary>
		public System.Threading.Tasks.Task CopyObject(string srcObjectName, string destBucket, string destObjectName){
			return CopyObject(srcObjectName, destBucket, destObjectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CopyObject(string srcObjectName, string destBucket, string destObjectName, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// Only the destination bucket is a parameter; no source bucket argument is
					// taken here.
					await obj.ABH(srcObjectName, destBucket, destObjectName);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Copies a part of an object to a bucket.</summary>
		public System.Threading.Tasks.Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId){
			return CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// destPartNumber and destUploadId are passed through unchecked, so zero,
					// negative or repeated part numbers are not rejected here.
					await obj.ABI(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Creates a bucket.</summary>
		public System.Threading.Tasks.Task CreateBucket(){
			return CreateBucket(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CreateBucket(System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// No argument names the bucket, so the bucket this affects depends on state
					// held by obj rather than on this call.
					await obj.ABJ();
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Creates an object.</summary>
		public System.Threading.Tasks.Task CreateObject(string objectName){
			return CreateObject(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task CreateObject(string objectName, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					await obj.ABK(objectName);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Deletes a bucket.</summary>
		public System.Threading.Tasks.Task DeleteBucket(){
			return DeleteBucket(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DeleteBucket(System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					await obj.ABL();
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Deletes an object.</summary>
		public System.Threading.Tasks.Task DeleteObject(string objectName){
			return DeleteObject(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DeleteObject(string objectName, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					await obj.ABM(objectName);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Disables versioning on a bucket.</summary>
		public System.Threading.Tasks.Task DisableVersioning(){
			return DisableVersioning(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DisableVersioning(System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					await obj.ABN();
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Processes events from the internal message queue.</summary>
		public System.Threading.Tasks.Task DoEvents(){
			return DoEvents(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task DoEvents(System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// Wrapped the same way as the other operations, so a cancelled token also
					// calls obj.Cancel while obj.ABO is running.
					await obj.ABO();
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Enables versioning on a bucket.</summary>
		public System.Threading.Tasks.Task EnableVersioning(){
			return EnableVersioning(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task EnableVersioning(System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					await obj.ABP();
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Returns the location of a bucket.</summary>
		public System.Threading.Tasks.Task<string> GetBucketLocation(){
			return GetBucketLocation(System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<string> GetBucketLocation(System.Threading.CancellationToken cancellationToken){

			string result;
			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// The location string is passed back as obj.ABQ gives it, with no mapping to
					// the Region property.
					result = await obj.ABQ();
				}

				return result;

			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Returns the URL pointing to an object.</summary>
		public System.Threading.Tasks.Task<string> GetLink(string objectName, int expires){
			return GetLink(objectName, expires, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task<string> GetLink(string objectName, int expires, System.Threading.CancellationToken cancellationToken){

			string result;
			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// expires goes to obj.ABR unchecked, so zero or negative values are not
					// rejected here; the resulting string is returned as is.
					result = await obj.ABR(objectName, expires);
				}

				return result;

			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Returns an object's metadata and contents.</summary>
		public System.Threading.Tasks.Task GetObject(string objectName){
			return GetObject(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task GetObject(string objectName, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// Returns a plain Task, so nothing obj.ABS produces comes back through it.
					await obj.ABS(objectName);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

		/// <summary>Returns an object's metadata.</summary>
		public System.Threading.Tasks.Task GetObjectInfo(string objectName){
			return GetObjectInfo(objectName, System.Threading.CancellationToken.None);
		}
		public async System.Threading.Tasks.Task GetObjectInfo(string objectName, System.Threading.CancellationToken cancellationToken){

			try {
				using (cancellationToken.Register(obj.Cancel)) {
					// Same shape as GetObject, with no value returned through the task.
					await obj.ABT(objectName);
				}


			} catch(MailException e) {
				throw new CloudStorageIbmstorageException(e);
			}
		}

	}
}
