/*
 * Wraps a storage client behind a designer-friendly component with task-based operations,
 * forwarding every property and operation to the inner obj. Property accessors read and write obj
 * synchronously and turn any MailException into CloudStorageAmazons3Exception, so callers see one
 * exception type. Collection-valued properties build a new wrapper around obj's list on each read.
 * Each operation comes as a pair: a token-free overload that passes CancellationToken.None, and an
 * async overload that ties the token to Cancel(), awaits obj's Task, runs StatusCheck on it and
 * returns its result, if any. Exceptions raised inside those async overloads reach callers as
 * CloudStorageAmazons3Exception, wrapped at most once.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using BlobStorage;

namespace nsoftware.@async.CloudStorage {
	/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/*'/>
	 public partial class Amazons3 : Component, IStorageClient3, IPartListEvents, IObjectListEvents, IBaseTransferEvents, ISslEvents {

		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/Objects/*'/>
		[Description("A collection of objects.")]
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public S3ObjectList Objects {
			// Each read builds a new S3ObjectList around what obj.getObjects() returns, so two
			// reads yield two distinct wrapper instances; compare their contents, not their
			// references. This property, like every accessor in the class, converts MailException
			// into CloudStorageAmazons3Exception.
			get {
        		try {
					return new S3ObjectList(obj.getObjects(), true);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/OtherHeaders/*'/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Description("This property includes other headers as determined by the user (optional).")]
		[Category("AmazonS3")]
		public String OtherHeaders {
			// Returns obj's header string as is; no parsing or checking happens at this layer.
			get {
        		try {
					return obj.getOtherHeaders();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// The value, including null, is forwarded unchanged; any validation is left to obj.
			set {
				try {
					obj.setOtherHeaders(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/Overwrite/*'/>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(false)]
		[Description("Determines if local files are overwritten.")]
		[Category("AmazonS3")]
		public bool Overwrite {
			// With DefaultValue(false) and no ShouldSerialize method, the designer writes this
			// property into generated code only when it is true.
			get {
        		try {
					return obj.getOverwrite();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// The setter calls SetOverwrite while the getter calls getOverwrite; both reach the
			// same obj.
			set {
				try {
					obj.SetOverwrite(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/ParsedHeaders/*'/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("This property includes a collection of headers returned from the last request.")]
		[Category("AmazonS3")]
		public HeaderList ParsedHeaders {
			// A new HeaderList wrapper is made on every read, so keep one reference when walking
			// the headers rather than re-reading the property inside a loop.
			get {
        		try {
					return new HeaderList(obj.getParsedHeaders(), true);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/PartMarker/*'/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Description("A marker indicating what page of parts to return next.")]
		[Category("AmazonS3")]
		public String PartMarker {
			// Hidden from both the property grid and designer code, so a paging marker can only be
			// set at run time, never restored from a form.
			get {
        		try {
					return obj.getPartMarker();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Forwarded to obj untouched; this layer does not track or reset the marker between
			// calls.
			set {
				try {
					obj.setPartMarker(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/Parts/*'/>
		[Description("A collection of multipart upload parts.")]
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(false)]
		public S3PartList Parts {
			// Like Objects, this returns a fresh S3PartList around obj's parts on each access.
			get {
        		try {
					return new S3PartList(obj.getParts(), true);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/Proxy/*'/>
		[Description("This property includes a set of properties related to proxy access.")]
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Proxy Proxy {
			// A null credential from obj maps to null; otherwise a new Proxy wrapper is built
			// around it on every read.
			get {
        		try {
					ProxyCredential val = obj.getProxy();
					return (val == null) ? null : new Proxy(val);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// null is forwarded as null instead of being unwrapped, which avoids a
			// NullReferenceException; any other value is handed to obj through Unwrap().
			set {
				try {
					obj.setProxy((value == null) ? null : value.Unwrap());
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}
		/// <summary>
		/// By the designer's ShouldSerialize&lt;Name&gt; convention, the proxy is persisted only
		/// when the getter returns non-null. Because this goes through the getter, a MailException
		/// raised during designer serialization still surfaces as CloudStorageAmazons3Exception.
		/// EditorBrowsable(Never) keeps the helper out of IntelliSense.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }

		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/QueryParams/*'/>
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("Additional query parameters to be included in the request.")]
		public QueryParamList QueryParams {
			// There is no setter. Content visibility makes the designer persist the list's entries
			// rather than assign a new list. Unlike the other list properties, the wrapper is
			// built with false.
			get {
        		try {
					return new QueryParamList(obj.getQueryParams(), false);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/Range/*'/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Description("The range of bytes to request.")]
		[Category("AmazonS3")]
		public String Range {
			// Returns obj's current range text; the format of that text is not checked here.
			get {
        		try {
					return obj.getRange();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Any string, including null, goes straight to obj.
			set {
				try {
					obj.setRange(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/Region/*'/>
		[Description("The region the component will make requests against.")]
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[DefaultValue("us-east-1")]
		public String Region {
			// With DefaultValue("us-east-1"), the designer omits the assignment when the region
			// equals "us-east-1" and writes it for any other value.
			get {
        		try {
					return obj.getRegion();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// The region string is passed through without checking.
			set {
				try {
					obj.setRegion(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/SecretKey/*'/>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue("")]
		[Category("AmazonS3")]
		[Description("The secret key to use for authentication.")]
		public String SecretKey {
			// Returns the value held by obj with no masking at this layer.
			get {
        		try {
					return obj.getSecretKey();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Visible serialization with DefaultValue("") means a key entered in the designer is
			// written into the generated designer code.
			set {
				try {
					obj.setSecretKey(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/SSLAcceptServerCert/*'/>
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public Certificate SSLAcceptServerCert {
			// A null handle from obj gives null; otherwise each read wraps the handle in a new
			// Certificate.
			get {
        		try {
					CertificateHandle2 val = ((ProxyConnection)obj).GetClientCertificate();
					return (val == null) ? null : new Certificate(val);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// null is forwarded as null; otherwise the wrapper's underlying handle is obtained
			// through Unwrap().
			set {
				try {
					obj.SetClientCertificate((value == null) ? null : value.Unwrap());
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}
		/// <summary>
		/// Persisted by the designer only when the getter returns a certificate; reading it here
		/// can throw the wrapped exception.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/SSLCert/*'/>
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public Certificate SSLCert {
			// The cast to ProxyConnection sits inside the try, but only MailException is caught,
			// so a failed cast would escape as InvalidCastException without wrapping.
			get {
        		try {
					CertificateHandle2 val = ((ProxyConnection)obj).GetServerCertificate();
					return (val == null) ? null : new Certificate(val);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// A null value clears nothing here by itself; it is simply passed to obj as null.
			set {
				try {
					obj.SetSslCertificate((value == null) ? null : value.Unwrap());
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}
		/// <summary>
		/// True only while the getter yields a certificate, so the designer skips an unset SSLCert.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/SSLProvider/*'/>
		[Description("This specifies the SSL/TLS implementation to use.")]
		[Category("AmazonS3")]
		[DefaultValue(Amazons3SSLProviders.sslpAutomatic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		public Amazons3SSLProviders SSLProvider {
			// Casting an int to an enum performs no range check in C#, so a number from obj that
			// has no named member still comes back as an Amazons3SSLProviders value.
			get {
        		try {
					return (Amazons3SSLProviders) ((ProxyConnection)obj).GetSslProvider();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// The enum's underlying number is sent, so the enum's numeric values must match what
			// obj expects.
			set {
				try {
					obj.SetSslProvider((int) value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/SSLServerCert/*'/>
		[Description("The server certificate for the last established connection.")]
		[Category("AmazonS3")]
		[Browsable(true)]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert {
			// There is no setter and the property is marked ReadOnly(true), so the property grid
			// shows it greyed out.
			get {
        		try {
					CertificateHandle2 val = ((ProxyConnection)obj).GetLocalCertificate();
					return (val == null) ? null : new Certificate(val);
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}
		/// <summary>
		/// Always false, because there is no setter for generated designer code to call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/StartByte/*'/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("AmazonS3")]
		[Description("The byte offset from which to resume the upload or download.")]
		[DefaultValue(0L)]
		public long StartByte {
			// Returns obj's offset as a long; the designer omits it while it equals 0L.
			get {
        		try {
					return obj.GetStartByte();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Negative or oversized offsets are not rejected here and go straight to obj.
			set {
				try {
					((TransferEngine)obj).SetStartByte(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/Timeout/*'/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("AmazonS3")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		[Browsable(true)]
		public int Timeout {
			// The designer omits the assignment while the timeout equals 60.
			get {
        		try {
					return ((ExpectClient)obj).GetTimeout();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Any int, including 0 or a negative value, is passed to obj unchecked.
			set {
				try {
					obj.SetTimeout(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/UseSSL/*'/>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Whether to use SSL/TLS when connecting.")]
		[Category("AmazonS3")]
		[DefaultValue(true)]
		public bool UseSSL {
			// With DefaultValue(true), only a false setting would be worth persisting, but the
			// Hidden setting keeps it out of designer code anyway.
			get {
        		try {
					return obj.getUseSSL();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Forwards the flag to obj as is.
			set {
				try {
					obj.setUseSSL(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/UseVirtualHosting/*'/>
		[Description("Determines which URL style to use when making requests.")]
		[Category("AmazonS3")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue(true)]
		public bool UseVirtualHosting {
			// Hidden and not browsable, so the URL style can be changed only from code.
			get {
        		try {
					return obj.getUseVirtualHosting();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// The flag is forwarded unchanged.
			set {
				try {
					obj.setUseVirtualHosting(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/VersionId/*'/>
		[Category("AmazonS3")]
		[Description("The object version to make requests against.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		public String VersionId {
			// Returns the version string obj currently holds for requests.
			get {
        		try {
					return obj.getVersionId();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Set this before the operation it should apply to; the value stays on obj for later
			// calls as well.
			set {
				try {
					obj.setVersionId(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}


		/// <include file='CloudStorage_docs.xml' path='docs/type[@name="Amazons3"]/VersionMarker/*'/>
		[Category("AmazonS3")]
		[Description("A marker indicating what page of object versions to return next.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[DefaultValue("")]
		public String VersionMarker {
			// Another paging marker, visible only at run time.
			get {
        		try {
					return obj.getVersionMarker();
       			} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
			// Forwarded untouched; clearing it is up to the caller.
			set {
				try {
					obj.setVersionMarker(value);
				} catch(MailException e) { throw new CloudStorageAmazons3Exception(e); }
			}
		}

		
		// version of AbortMultipartUpload() that uses the CancellationToken class for cancelling operations
public Task AbortMultipartUpload(String objectName, String uploadId) {
// CancellationToken.None can never be canceled, so the registration in the overload below never
// fires. The Task is returned directly, with no extra async state machine.
return AbortMultipartUpload(objectName, uploadId, CancellationToken.None);
}

/// <summary>
/// Awaits obj's operation while cancellation is tied to this component; every token-taking overload
/// below follows the same four steps.
/// </summary>
public async Task AbortMultipartUpload(String objectName, String uploadId, CancellationToken cancellationToken) {
// When the token is canceled, Cancel() runs synchronously on the canceling thread;
// useSynchronizationContext false keeps it from being posted to a captured context. If the token
// is already canceled, Register runs the callback at once, before obj starts. Disposing the
// registration when the method exits, by return or throw, stops a later cancel from reaching a
// subsequent operation.
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// The Task is awaited here instead of being returned, so its failure passes through the catch
// below.
Task task = obj.AbortMultipartUploadAsync(objectName, uploadId);
await task;
 // StatusCheck runs only after the task has finished; anything it throws is wrapped by the same
 // catch.
 task.StatusCheck();
}
catch(Exception ex) {
 // `as` gives null for any other exception type, OperationCanceledException included.
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
// An existing CloudStorageAmazons3Exception is rethrown as is to avoid double wrapping; any other
// exception is passed to a new CloudStorageAmazons3Exception.
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of AddMetadata() that uses the CancellationToken class for cancelling operations
public Task AddMetadata(String name, String value) {
// Uses CancellationToken.None, so this call cannot be canceled through a token.
return AddMetadata(name, value, CancellationToken.None);
}

public async Task AddMetadata(String name, String value, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// The name and value go to obj in that order; both are strings, so swapped arguments would not be
// caught at compile time.
Task task = obj.AddMetadataAsync(name, value);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of AddQueryParam() that uses the CancellationToken class for cancelling operations
public Task AddQueryParam(String name, String value) {
// The token-free form delegates to the overload below.
return AddQueryParam(name, value, CancellationToken.None);
}

public async Task AddQueryParam(String name, String value, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// The query parameter is handed to obj; the QueryParams property then exposes the list through a
// new wrapper on each read.
Task task = obj.AddQueryParamAsync(name, value);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of AppendObject() that uses the CancellationToken class for cancelling operations
public Task AppendObject(String objectName) {
// Delegates with a token that never fires.
return AppendObject(objectName, CancellationToken.None);
}

public async Task AppendObject(String objectName, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Only the object name is passed; any content to append comes from obj's state.
Task task = obj.AppendObjectAsync(objectName);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of BucketExists() that uses the CancellationToken class for cancelling operations
public Task<bool> BucketExists() {
// The Task<bool> comes straight from the overload below.
return BucketExists(CancellationToken.None);
}

public async Task<bool> BucketExists(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// obj's Task<bool> is awaited so that a fault is wrapped before the caller sees it.
Task<bool> task = obj.BucketExistsAsync();
await task;
 task.StatusCheck();
 // The task has already completed by now, so Result returns the bool without blocking.
 return(task).Result; ;
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of CheckVersioningEnabled() that uses the CancellationToken class for cancelling operations
public Task<bool> CheckVersioningEnabled() {
// Delegates with CancellationToken.None.
return CheckVersioningEnabled(CancellationToken.None);
}

public async Task<bool> CheckVersioningEnabled(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// The answer comes from obj as a Task<bool>.
Task<bool> task = obj.CheckVersioningEnabledAsync();
await task;
 task.StatusCheck();
 // Reading Result after await cannot deadlock, because the task is already finished.
 return(task).Result; ;
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of CompleteMultipartUpload() that uses the CancellationToken class for cancelling operations
public Task CompleteMultipartUpload(String objectName, String uploadId) {
// Cannot be canceled through a token; it delegates below.
return CompleteMultipartUpload(objectName, uploadId, CancellationToken.None);
}

public async Task CompleteMultipartUpload(String objectName, String uploadId, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// objectName and uploadId are forwarded in that order.
Task task = obj.CompleteMultipartUploadAsync(objectName, uploadId);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of Config() that uses the CancellationToken class for cancelling operations
public Task<string> Config(String configurationString) {
// Returns the overload's Task<string> directly.
return Config(configurationString, CancellationToken.None);
}

public async Task<string> Config(String configurationString, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// The configuration text goes to obj unchanged, and obj's string reply becomes this method's
// result.
Task<string> task = obj.ConfigAsync(configurationString);
await task;
 task.StatusCheck();
 // The string is read only after StatusCheck succeeds, so a failed check throws instead of
 // returning a value.
 return(task).Result; ;
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of CopyObject() that uses the CancellationToken class for cancelling operations
public Task CopyObject(String srcObjectName, String destBucket, String destObjectName) {
// The three strings are forwarded positionally, with no token.
return CopyObject(srcObjectName, destBucket, destObjectName, CancellationToken.None);
}

public async Task CopyObject(String srcObjectName, String destBucket, String destObjectName, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// The source comes first, then the destination bucket and name; since all three are strings, their
// order is not checked at compile time.
Task task = obj.CopyObjectAsync(srcObjectName, destBucket, destObjectName);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of CopyPart() that uses the CancellationToken class for cancelling operations
public Task CopyPart(String srcObjectName, String destBucket, String destObjectName, int destPartNumber, String destUploadId) {
// Passes all five arguments plus CancellationToken.None.
return CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, CancellationToken.None);
}

public async Task CopyPart(String srcObjectName, String destBucket, String destObjectName, int destPartNumber, String destUploadId, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// destPartNumber is forwarded as is; 0 or a negative number is not rejected at this layer.
Task task = obj.CopyPartAsync(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of CreateBucket() that uses the CancellationToken class for cancelling operations
public Task CreateBucket() {
// This operation takes no arguments; the bucket comes from obj's state.
return CreateBucket(CancellationToken.None);
}

public async Task CreateBucket(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Awaited so that a creation failure is wrapped like the others.
Task task = obj.CreateBucketAsync();
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of CreateObject() that uses the CancellationToken class for cancelling operations
public Task CreateObject(String objectName) {
// Delegates with a token that never fires.
return CreateObject(objectName, CancellationToken.None);
}

public async Task CreateObject(String objectName, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Only the object name is passed; the data to upload is taken from obj's state.
Task task = obj.CreateObjectAsync(objectName);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of DeleteBucket() that uses the CancellationToken class for cancelling operations
public Task DeleteBucket() {
// Forwards to the token overload.
return DeleteBucket(CancellationToken.None);
}

public async Task DeleteBucket(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Once the registration has been made, a cancel raised during this await calls Cancel() on the
// component.
Task task = obj.DeleteBucketAsync();
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of DeleteObject() that uses the CancellationToken class for cancelling operations
public Task DeleteObject(String objectName) {
// Cannot be canceled through a token.
return DeleteObject(objectName, CancellationToken.None);
}

public async Task DeleteObject(String objectName, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Targets the named object.
Task task = obj.DeleteObjectAsync(objectName);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of DisableVersioning() that uses the CancellationToken class for cancelling operations
public Task DisableVersioning() {
// Delegates with CancellationToken.None.
return DisableVersioning(CancellationToken.None);
}

public async Task DisableVersioning(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Awaited inside the registration's using, so the registration lasts exactly as long as the call.
Task task = obj.DisableVersioningAsync();
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of DoEvents() that uses the CancellationToken class for cancelling operations
public Task DoEvents() {
// Returns the overload's Task directly.
return DoEvents(CancellationToken.None);
}

public async Task DoEvents(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Same wrap-and-await flow as the other operations; this one takes no parameters.
Task task = obj.DoEventsAsync();
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of EnableVersioning() that uses the CancellationToken class for cancelling operations
public Task EnableVersioning() {
// Token-free form of EnableVersioning.
return EnableVersioning(CancellationToken.None);
}

public async Task EnableVersioning(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Paired with DisableVersioning above; CheckVersioningEnabled reads the resulting setting.
Task task = obj.EnableVersioningAsync();
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of GetBucketLocation() that uses the CancellationToken class for cancelling operations
public Task<string> GetBucketLocation() {
// The Task<string> from the overload below is returned as is.
return GetBucketLocation(CancellationToken.None);
}

public async Task<string> GetBucketLocation(CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// obj supplies the location as a string once the task completes.
Task<string> task = obj.GetBucketLocationAsync();
await task;
 task.StatusCheck();
 // Read from the finished task, so this does not block.
 return(task).Result; ;
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of GetLink() that uses the CancellationToken class for cancelling operations
public Task<string> GetLink(String objectName, int expires) {
// expires is forwarded with CancellationToken.None.
return GetLink(objectName, expires, CancellationToken.None);
}

public async Task<string> GetLink(String objectName, int expires, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// expires is passed unchanged; its unit and range are not checked here.
Task<string> task = obj.GetLinkAsync(objectName, expires);
await task;
 task.StatusCheck();
 // The link is returned only after StatusCheck passes.
 return(task).Result; ;
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of GetObject() that uses the CancellationToken class for cancelling operations
public Task GetObject(String objectName) {
// Delegates with a token that never fires.
return GetObject(objectName, CancellationToken.None);
}

public async Task GetObject(String objectName, CancellationToken cancellationToken) {
using(cancellationToken.Register(() => Cancel(), useSynchronizationContext: false)) {
try {
// Only the object name is passed; where the data goes is decided by obj's state.
Task task = obj.GetObjectAsync(objectName);
await task;
 task.StatusCheck();
}
catch(Exception ex) {
 CloudStorageAmazons3Exception rex = ex as CloudStorageAmazons3Exception;
throw (rex != null) ? rex : new CloudStorageAmazons3Exception(ex);
}
}
}


		// version of GetObjectInfo() that uses the CancellationToken class for cancelling operations
public Task GetObjectInfo(String objectName) {
// Passes CancellationToken.None, so this GetObjectInfo call cannot be canceled through a token.
return GetObjectInfo(objectName, CancellationToken.None);
}
	}
}
