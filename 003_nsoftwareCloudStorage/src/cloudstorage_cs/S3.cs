/*
 * Exposes S3 bucket, object, multipart-upload and versioning operations as a designer-visible
 * component by forwarding every property access and method call to the wrapped field obj. Each
 * property getter or setter calls one member of obj inside a try block. Each method does the same,
 * and any BlobStorage.MailException is rethrown as a CloudStorageS3Exception built from it, so
 * callers only have to catch that one type. Every operation comes as a pair: an overload without a
 * token passes CancellationToken.None to an async overload that awaits obj's task. The only state
 * is obj itself, since property values are handed straight to it and are never cached in this
 * class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

#pragma warning disable 1591

namespace nsoftware.@async.CloudStorage {

  public partial class S3 : System.ComponentModel.Component
		, BlobStorage.IPartListEvents, BlobStorage.IObjectListEvents, BlobStorage.IBaseTransferEvents, BlobStorage.ISslEvents
  {
	#region Properties
		/// <summary>
		/// Browsable(false) keeps this collection out of the property grid.
		/// DesignerSerializationVisibility.Visible still lets the designer serialize its value.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		[Description("This property includes a collection of headers returned from the last request.")]
		public HeaderList ParsedHeaders { 
			// There is no setter, so the collection can only be replaced through obj.
			get { 
				try {
					// A new HeaderList is built from obj.IV() on every read, so two reads return
					// two separate wrapper objects. Hold one reference when iterating rather than
					// reading the property in a loop.
					return new HeaderList(obj.IV(), true);
				} catch(BlobStorage.MailException obje) {
					// Only BlobStorage.MailException is translated, and the caught exception is
					// passed to the new exception's constructor. Any other exception type escapes
					// this getter unchanged; the same holds for every accessor and method below.
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// Hidden stops the designer from writing this value into generated code. DefaultValue("")
		/// marks the empty string as the reset value in the property grid.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes a marker indicating what page of parts to return next.")]
		[DefaultValue("")]
		public string PartMarker { 
			get { 
				try {
					return obj.Bo();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			// The value goes to obj unchanged; this setter does no null or format check of its
			// own.
			set { 
				try {
					obj.Tq(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// Like ParsedHeaders, this property is read-only and is rebuilt on each read. Here it is
		/// built from obj.BA() with the flag true, whereas QueryParams passes false.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		[Description("This property includes a collection of multipart upload parts.")]
		public S3PartList Parts { 
			get { 
				try {
					return new S3PartList(obj.BA(), true);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// Content visibility makes the designer serialize the proxy's own properties instead of
		/// assigning a new Proxy object.
		/// </summary>
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[Description("This property includes a set of properties related to proxy access.")]
		public Proxy Proxy { 
			get { 
				try {
					// A null from obj.pa() is returned as null rather than wrapped, so callers
					// must handle a missing proxy.
					BlobStorage.ProxyCredential rc = obj.pa();
					return (rc==null) ? null : new Proxy(rc);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					// Assigning null passes null through instead of calling Unwrap on it, so
					// clearing the proxy does not throw a NullReferenceException here.
					obj.Bm((value==null)?(null):(value.Unwrap()));
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// The WinForms designer finds ShouldSerializeProxy by name and writes Proxy only when it
		/// returns true. It reads Proxy, so it can throw CloudStorageS3Exception too.
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return Proxy != null; } 
		/// <summary>
		/// The property has no setter, and Content serialization makes the designer fill in the
		/// returned list's entries rather than assign the property.
		/// </summary>
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[Description("This property includes the additional query parameters to be included in the request.")]
		public S3QueryParamList QueryParams { 
			get { 
				try {
					// Each read wraps obj.Br() in a new S3QueryParamList with the flag false.
					// Entries can still be added through AddQueryParam.
					return new S3QueryParamList(obj.Br(), false);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// The string is forwarded as given; no parsing or range checking happens in this class.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes the range of bytes to request.")]
		[DefaultValue("")]
		public string Range { 
			get { 
				try {
					return obj.Bw();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.Tu(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// DefaultValue("us-east-1") makes the property grid show that value in normal weight and
		/// lets Reset restore it. It must match what obj.Bt() returns on a new component, or the
		/// designer will serialize the value needlessly.
		/// </summary>
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		[Description("This property includes the region the component will make requests against.")]
		[DefaultValue("us-east-1")]
		public string Region { 
			get { 
				try {
					return obj.Bt();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.Tg(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// Browsable and Visible, so a value typed in the designer is written into generated code
		/// as a plain string.
		/// </summary>
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		[Description("This property includes the secret key to use for authentication.")]
		[DefaultValue("")]
		public string SecretKey { 
			get { 
				try {
					return obj.Bl();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.TC(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// The property converts between the enum and an int with plain casts. An int that matches
		/// no named member still casts without error and is returned as an unnamed enum value.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes the S3 service provider to use.")]
		[DefaultValue(S3ServiceProviders.spAmazonS3)]
		public S3ServiceProviders ServiceProvider { 
			get { 
				try {
					return (S3ServiceProviders) obj.cw();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					// The setter passes the enum's underlying int, so the numeric values of
					// S3ServiceProviders have to stay in line with what obj.pq accepts.
					obj.pq((int) value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// The Editor attribute names a design-time type editor by its assembly-qualified string.
		/// That type is loaded only when the property is edited in a designer, not when the
		/// component runs.
		/// </summary>
		[Category("S3")]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert { 
			get { 
				try {
					// The getter casts obj to BlobStorage.ProxyConnection before the call, while
					// the setter calls obj directly. If obj were not that type, the resulting
					// InvalidCastException would not be caught by the MailException handler.
					BlobStorage.CertificateHandle2 rc = ((BlobStorage.ProxyConnection) obj).GetClientCertificate();
					return (rc==null) ? null : new Certificate(rc);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					// As with Proxy, null is forwarded instead of being unwrapped, which is how a
					// previously set certificate is cleared.
					obj.SetClientCertificate((value==null)?(null):(value.Unwrap()));
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// The designer writes SSLAcceptServerCert only when the getter returns a non-null
		/// certificate.
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; } 
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public Certificate SSLCert { 
			get { 
				try {
					BlobStorage.CertificateHandle2 rc = ((BlobStorage.ProxyConnection) obj).GetServerCertificate();
					return (rc==null) ? null : new Certificate(rc);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.SetSslCertificate((value==null)?(null):(value.Unwrap()));
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; } 
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		[Description("This specifies the SSL/TLS implementation to use.")]
		[DefaultValue(S3SSLProviders.sslpAutomatic)]
		public S3SSLProviders SSLProvider { 
			get { 
				try {
					// The result of GetSslProvider is cast straight to S3SSLProviders, so an
					// unrecognised number comes back as an unnamed enum value rather than an
					// error.
					return (S3SSLProviders) ((BlobStorage.ProxyConnection) obj).GetSslProvider();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.SetSslProvider((int) value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// ReadOnlyAttribute(true) greys the property out in the grid, and there is no setter. Its
		/// value only reflects whatever obj reports after a connection.
		/// </summary>
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		[Description("The server certificate for the last established connection.")]
		[ReadOnlyAttribute(true)]
		public Certificate SSLServerCert { 
			get { 
				try {
					BlobStorage.CertificateHandle2 rc = ((BlobStorage.ProxyConnection) obj).GetLocalCertificate();
					return (rc==null) ? null : new Certificate(rc);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// Returns false unconditionally, so the designer never writes SSLServerCert into generated
		/// code, even when a certificate is present.
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; } 
		/// <summary>
		/// DefaultValue must be the long literal 0L. DefaultValueAttribute compares with Equals,
		/// and a boxed int 0 never equals a boxed long 0, so an int default would make the designer
		/// always treat the value as changed.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes the byte offset from which to resume the upload or download.")]
		[DefaultValue(0L)]
		public long StartByte { 
			get { 
				try {
					return obj.GetStartByte();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					((BlobStorage.TransferEngine) obj).SetStartByte(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}

		/// <summary>
		/// DefaultValue(60) is an int literal matching the property's int type, so the designer's
		/// Equals comparison works.
		/// </summary>
		[Category("S3")]
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout { 
			get { 
				try {
					// Only the getter casts obj to BlobStorage.ExpectClient. The value is passed
					// through without a check for zero or negative numbers here.
					return ((BlobStorage.ExpectClient) obj).GetTimeout();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.SetTimeout(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}

		/// <summary>
		/// Both accessors of this bool forward to obj without conversion. DefaultValue(true) only
		/// affects designer reset and serialization; it does not set the value at runtime.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This method includes whether to use SSL/TLS when connecting.")]
		[DefaultValue(true)]
		public bool UseSSL { 
			get { 
				try {
					return obj.Bs();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.Ty(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// DefaultValue(true) is what the property grid compares against; the runtime value comes
		/// from obj.Bj().
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This property determines which URL style to use when making requests.")]
		[DefaultValue(true)]
		public bool UseVirtualHosting { 
			get { 
				try {
					return obj.Bj();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.TK(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// Hidden and non-browsable, so this is set only in code, typically just before a request
		/// that should target one version.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes the object version to make requests against.")]
		[DefaultValue("")]
		public string VersionId { 
			get { 
				try {
					return obj.Bq();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.TJ(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
		/// <summary>
		/// Set this property from code when paging version listings. Like PartMarker, the
		/// empty-string default is the reset value.
		/// </summary>
		[Category("S3")]
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Description("This property includes a marker indicating what page of object versions to return next.")]
		[DefaultValue("")]
		public string VersionMarker { 
			get { 
				try {
					return obj.BF();
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
			set { 
				try {
					obj.Ta(value);
				} catch(BlobStorage.MailException obje) {
					throw new CloudStorageS3Exception(obje);
				}
			}
		}
	#endregion

  #region Methods
	/// <summary>
	/// The overload without a token returns the cancellable overload's task without awaiting it.
	/// Exceptions therefore surface when the caller awaits, and they are already translated.
	/// </summary>
	public Task AbortMultipartUpload(string objectName, string uploadId) {
		return AbortMultipartUpload(objectName, uploadId, CancellationToken.None);
	}
	/// <summary>
	/// The await must stay inside the try block. If obj's task were returned directly, a
	/// MailException raised when it completes would reach the caller untranslated.
	/// </summary>
	public async Task AbortMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken) {
		try {
			await obj.Ad(objectName, uploadId, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task AddMetadata(string name, string value) {
		return AddMetadata(name, value, CancellationToken.None);
	}
	/// <summary>
	/// Name and value go to obj.Ae as given; this wrapper checks neither for duplicates nor for
	/// null.
	/// </summary>
	public async Task AddMetadata(string name, string value, CancellationToken cancellationToken) {
		try {
			await obj.Ae(name, value, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	/// <summary>
	/// Adds one parameter through obj. This is the method route to the same data that the read-only
	/// QueryParams list exposes.
	/// </summary>
	public Task AddQueryParam(string name, string value) {
		return AddQueryParam(name, value, CancellationToken.None);
	}
	public async Task AddQueryParam(string name, string value, CancellationToken cancellationToken) {
		try {
			await obj.Af(name, value, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task AppendObject(string objectName) {
		return AppendObject(objectName, CancellationToken.None);
	}
	public async Task AppendObject(string objectName, CancellationToken cancellationToken) {
		try {
			await obj.Al(objectName, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	/// <summary>
	/// The Boolean comes straight from obj.Ao. A request error raises CloudStorageS3Exception
	/// rather than returning false.
	/// </summary>
	public Task<bool> BucketExists() {
		return BucketExists(CancellationToken.None);
	}
	public async Task<bool> BucketExists(CancellationToken cancellationToken) {
		try {
			return await obj.Ao(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task<bool> CheckVersioningEnabled() {
		return CheckVersioningEnabled(CancellationToken.None);
	}
	/// <summary>
	/// As with BucketExists, a MailException becomes an exception instead of a false result.
	/// </summary>
	public async Task<bool> CheckVersioningEnabled(CancellationToken cancellationToken) {
		try {
			return await obj.Ar(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task CompleteMultipartUpload(string objectName, string uploadId) {
		return CompleteMultipartUpload(objectName, uploadId, CancellationToken.None);
	}
	public async Task CompleteMultipartUpload(string objectName, string uploadId, CancellationToken cancellationToken) {
		try {
			await obj.Au(objectName, uploadId, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	/// <summary>
	/// Config is the only setting method here that returns a string, and it is the result of obj.Ax
	/// after awaiting.
	/// </summary>
	public Task<string> Config(string configurationString) {
		return Config(configurationString, CancellationToken.None);
	}
	public async Task<string> Config(string configurationString, CancellationToken cancellationToken) {
		try {
			return await obj.Ax(configurationString, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task CopyObject(string srcObjectName, string destBucket, string destObjectName) {
		return CopyObject(srcObjectName, destBucket, destObjectName, CancellationToken.None);
	}
	/// <summary>
	/// Both the destination bucket and the object name are explicit arguments, and they are passed
	/// on unchanged.
	/// </summary>
	public async Task CopyObject(string srcObjectName, string destBucket, string destObjectName, CancellationToken cancellationToken) {
		try {
			await obj.Bc(srcObjectName, destBucket, destObjectName, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
		return CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, CancellationToken.None);
	}
	/// <summary>
	/// destPartNumber is forwarded as an int without a range check in this wrapper.
	/// </summary>
	public async Task CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId, CancellationToken cancellationToken) {
		try {
			await obj.Be(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task CreateBucket() {
		return CreateBucket(CancellationToken.None);
	}
	/// <summary>
	/// No bucket name is passed, so the target depends entirely on state already held by obj.
	/// </summary>
	public async Task CreateBucket(CancellationToken cancellationToken) {
		try {
			await obj.Bg(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task CreateObject(string objectName) {
		return CreateObject(objectName, CancellationToken.None);
	}
	public async Task CreateObject(string objectName, CancellationToken cancellationToken) {
		try {
			await obj.Bi(objectName, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task DeleteBucket() {
		return DeleteBucket(CancellationToken.None);
	}
	/// <summary>
	/// Like CreateBucket, DeleteBucket takes no name and relies on obj's current state.
	/// </summary>
	public async Task DeleteBucket(CancellationToken cancellationToken) {
		try {
			await obj.Bk(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task DeleteObject(string objectName) {
		return DeleteObject(objectName, CancellationToken.None);
	}
	/// <summary>
	/// Only the object name is passed. Any VersionId or other settings take effect only through
	/// obj.
	/// </summary>
	public async Task DeleteObject(string objectName, CancellationToken cancellationToken) {
		try {
			await obj.Bp(objectName, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task DisableVersioning() {
		return DisableVersioning(CancellationToken.None);
	}
	public async Task DisableVersioning(CancellationToken cancellationToken) {
		try {
			await obj.Bu(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task DoEvents() {
		return DoEvents(CancellationToken.None);
	}
	/// <summary>
	/// Even this event pump goes through the same await-and-translate pattern and accepts a
	/// cancellation token.
	/// </summary>
	public async Task DoEvents(CancellationToken cancellationToken) {
		try {
			await obj.Bv(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task EnableVersioning() {
		return EnableVersioning(CancellationToken.None);
	}
	public async Task EnableVersioning(CancellationToken cancellationToken) {
		try {
			await obj.Bx(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task<string> GetBucketLocation() {
		return GetBucketLocation(CancellationToken.None);
	}
	/// <summary>
	/// Returns the awaited string from obj.Cb, translated on error like the other methods.
	/// </summary>
	public async Task<string> GetBucketLocation(CancellationToken cancellationToken) {
		try {
			return await obj.Cb(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task<string> GetLink(string objectName, int expires) {
		return GetLink(objectName, expires, CancellationToken.None);
	}
	/// <summary>
	/// expires is handed to obj.Cg as a raw int; this method applies no unit conversion or lower
	/// bound.
	/// </summary>
	public async Task<string> GetLink(string objectName, int expires, CancellationToken cancellationToken) {
		try {
			return await obj.Cg(objectName, expires, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task GetObject(string objectName) {
		return GetObject(objectName, CancellationToken.None);
	}
	/// <summary>
	/// Completes when obj.Cc's task completes. The downloaded data is not returned by this method,
	/// so it must be read through obj's other members.
	/// </summary>
	public async Task GetObject(string objectName, CancellationToken cancellationToken) {
		try {
			await obj.Cc(objectName, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task GetObjectInfo(string objectName) {
		return GetObjectInfo(objectName, CancellationToken.None);
	}
	/// <summary>
	/// Returns no value; any information obtained stays with obj and is read through its other
	/// members.
	/// </summary>
	public async Task GetObjectInfo(string objectName, CancellationToken cancellationToken) {
		try {
			await obj.Cd(objectName, cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task Interrupt() {
		return Interrupt(CancellationToken.None);
	}
	/// <summary>
	/// Interrupt is awaited like any other call, so a MailException raised while interrupting is
	/// translated too.
	/// </summary>
	public async Task Interrupt(CancellationToken cancellationToken) {
		try {
			await obj.Ch(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	public Task ListBuckets() {
		return ListBuckets(CancellationToken.None);
	}
	/// <summary>
	/// The task has no result, so the listing is not returned here and must be read through obj's
	/// other members.
	/// </summary>
	public async Task ListBuckets(CancellationToken cancellationToken) {
		try {
			await obj.Cm(cancellationToken);
		} catch(BlobStorage.MailException obje) {
			throw new CloudStorageS3Exception(obje);
		}
	}

	/// <summary>
	/// Forwards CancellationToken.None to the ListMultipartUploads overload that takes a token,
	/// like the other token-less overloads.
	/// </summary>
	public Task ListMultipartUploads() {
		return ListMultipartUploads(CancellationToken.None);
	}
	#endregion
  }
}
