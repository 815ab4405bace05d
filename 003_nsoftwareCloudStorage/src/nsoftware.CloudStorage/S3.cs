/*
 * Exposes an S3-compatible storage client as a System.ComponentModel.Component by forwarding
 * nearly every property and operation to the ListEventForwarder held in obj. The constructor
 * builds that forwarder around this instance and the shared syncObj, and seeds its default
 * settings. Property accessors and operation methods turn BlobStorage.MailProtocolException into
 * CloudStorageS3Exception, and the operation methods run RTKCheck before touching obj, so the
 * license step is settled before the first request. The public Fire methods build event-argument
 * objects and raise each event either directly or through the SynchronizationContext in
 * InvokeThrough. A handler exception is recorded on obj with SetError and, for every event except
 * Error itself, reported through OnError; Dispose releases lob and obj before the base component.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using encoding = System.Text.Encoding;
using System.Threading;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using BlobStorage;

namespace nsoftware.CloudStorage {
		#pragma warning disable CS1591
		#pragma warning disable CS3021
	#pragma warning restore CS1591
	#pragma warning restore CS3021
	#pragma warning disable CS1591
	#pragma warning disable CS3021

	/// <summary>
	///   The S3 component can be used to connect to Amazon S3 compatible services.
	/// </summary>
	/// <remarks>
	/// <para>
	///   The S3 component can be used to send requests to Amazon S3 as well as any S3 compatible service. This manual will assume
	///   that basic knowledge of the S3 API is known. For details regarding the S3 API, please see the Amazon
	///   documentation on <a href="http://aws.amazon.com/documentation/" target="_blank">Amazon Web Services</a> or the documentation
	///   provided for your S3 service provider.
	/// </para>
	/// </remarks>
	#pragma warning restore CS1591
	#pragma warning restore CS3021
	[System.ComponentModel.LicenseProvider(typeof(S3ExtraValues))]
	[System.ComponentModel.DefaultEvent("OnTransfer")]
	public partial class S3 : System.ComponentModel.Component, BlobStorage.IPartTransferEvents, BlobStorage.IBucketListEvents, BlobStorage.IBaseTransferEvents, ISslEvents  {
		#region Shared
		/// <summary>
		/// Per-instance lock object created in the constructor and handed to the
		/// ListEventForwarder. InvokeEvent also locks on it while waiting for a posted handler, so
		/// the forwarder and event marshaling coordinate on the same monitor.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Static key passed to LicenseManager.LockContext and UnlockContext. The unlock must
		/// present the same object that locked, so this one instance is shared by every S3 object
		/// in the process.
		/// </summary>
		private static readonly object licenseManagerLock = new object();

		/// <summary>
		/// Static, starts null and is not assigned anywhere in this class body. While it stays
		/// null, GetHttpContext falls through to GetHttpContextBase.
		/// </summary>
		private static object httpCtx = null;

		/// <summary>
		/// Returns httpCtx when set, otherwise the result of GetHttpContextBase. The constructor's
		/// license branch depends on whether this is non-null.
		/// </summary>
		private static object GetHttpContext() {
			try {
				// The ?? operator means GetHttpContextBase is only consulted when httpCtx is null.
				return httpCtx ?? GetHttpContextBase();
			} catch {
				// Any exception while resolving a context is treated the same as having no
				// context, which sends the constructor to its plain LicenseManager.Validate branch
				// instead of the runtime-context branch.
				return null;
			}
		}
		/// <summary>
		/// Returns null unconditionally. With httpCtx also null, GetHttpContext yields null and the
		/// constructor skips the runtime-license-context branch.
		/// </summary>
		private static object GetHttpContextBase() {
			return null;
		}
		#endregion

		#region Constructors

		/// <summary>Constructs a new component with the available properties set as specified. Use null as a value for the argument(s) without values specified.</summary>
		public S3() : this(null, null) { }
		/// <summary>Constructs a new component with the available properties set as specified. Use null as a value for the argument(s) without values specified.</summary>
		public S3(string rtk) : this(null, rtk) { }
		/// <summary>Constructs a new component with the available properties set as specified. Use null as a value for the argument(s) without values specified.</summary>
		public S3(System.ComponentModel.IContainer container) : this(container, null) { }
		/// <summary>Constructs a new component with the available properties set as specified. Use null as a value for the argument(s) without values specified.</summary>
		public S3(System.ComponentModel.IContainer container, string rtk) {
			// Cleared before anything else so that RTKCheck, whether called below for an explicit
			// key or later by the first operation method, actually runs LicenseKeyHelper.H once.
			rtk_pass = false;
			// Registering with a designer or container lets the container dispose this component,
			// which reaches Dispose(bool) and then MyDispose.
			if (container != null)
				container.Add(this);
			try {
				// syncObj must exist before the forwarder is built, because the forwarder receives
				// it and InvokeEvent later locks on the same object.
				this.syncObj = new object();
				// The forwarder is given this instance as well as the lock, and every property and
				// method below reads or writes state through obj.
				obj = new ListEventForwarder(this, syncObj);
				obj.SetText("CloudStorage");
				((BlobStorage.ProviderBase)obj).SetTag("8669");
				// Seeds the forwarder's initial settings: empty keys, bucket and local file, the
				// enum-backed settings as raw int 0, Overwrite false, Region "us-east-1" and
				// Timeout 60. Region, Timeout and Overwrite match their DefaultValue attributes,
				// which only tell the designer when a value differs from the default.
				obj.SetAccessKey("");
				obj.SetAccessPolicy(0);
				obj.SetBucket("");
				obj.SetEncryptionAlgorithm(0);
				obj.SetFollowRedirects(0);
				obj.SetLocalFile("");
				obj.SetOverwrite(false);
				obj.SetRegion("us-east-1");
				obj.SetSecretKey("");
				obj.SetSslProvider(0);
				obj.SetTimeout(60);
			} catch (BlobStorage.MailProtocolException e) {
			}
			// An explicit runtime key is stored and checked at once, so LicenseKeyHelper.H runs
			// during construction and not on the first operation. Without a key and without an
			// HTTP context, the final else assigns lob from LicenseManager.Validate, which throws
			// LicenseException when no valid license is found.
			if (rtk != null) {
				this.rtk = rtk;
				RTKCheck();
			} else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				// Locking on the LicenseManager type serializes this context swap with any other
				// code in the process that locks the same type, so two instances cannot interleave
				// their save, replace and restore steps.
				lock (typeof(System.ComponentModel.LicenseManager)) {
					// The caller's context is saved so the finally block can put it back no matter
					// how validation ends.
					System.ComponentModel.LicenseContext ctx = System.ComponentModel.LicenseManager.CurrentContext;
					try {
						// Validation in this branch runs against BlobStorage.RuntimeLicenseContext
						// in place of whatever context the host had installed.
						System.ComponentModel.LicenseManager.CurrentContext = new BlobStorage.RuntimeLicenseContext();
						// LockContext stops other code from replacing CurrentContext until
						// UnlockContext is called with the same licenseManagerLock key.
						System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
						// Exceptions from validation in this branch are caught and discarded, so
						// construction continues.
						System.ComponentModel.LicenseManager.Validate(typeof(S3), this); 

					} catch (System.Exception ex) {
					} finally {
						// The context has to be unlocked before CurrentContext is assigned again,
						// because LicenseManager refuses to change a locked context and throws
						// InvalidOperationException.
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						// Restores the context saved before the swap, leaving LicenseManager as
						// the caller left it.
						System.ComponentModel.LicenseManager.CurrentContext = ctx;
					}
				}			
			} else 
				lob = System.ComponentModel.LicenseManager.Validate(typeof(S3), this);

		}
		#endregion

		#region Properties
		/// <summary>Information about the component.</summary>
		[System.ComponentModel.DefaultValue("Cloud Storage 2022 - www.nsoftware.com")]
		[System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
		[System.ComponentModel.ParenthesizePropertyName(true)]
		[System.ComponentModel.Editor("nsoftware.CloudStorage.AboutS3TypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public string About {
			// Constant text shown in the designer's About entry; it does not read obj.
			get { return "Cloud Storage 2022 [Build 8669]"; }
			// Assignments are ignored, so designer-serialized values for About have no effect at
			// runtime.
			set { }
		}

		/// <summary>Runtime license key (derived automatically from the development license).</summary>
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		public string RuntimeLicense {
			// A non-empty cached rtk is returned as is, so LicenseKeyHelper.f runs at most once
			// per instance while it keeps returning a non-empty value.
			get { 
				if (rtk != null && rtk.Length > 0)
					return rtk;

				// Any exception from LicenseKeyHelper.f is swallowed, and rtk keeps whatever value
				// it had before.
				try {
					int ctx = 0;
					// ctx is passed by reference and its value afterwards is not used.
					rtk = LicenseKeyHelper.f(96, typeof(S3), ref ctx);
				} catch (System.Exception ex) {
				}
				// Callers never get null here; a missing key reads as "".
				return rtk == null ? "" : rtk;

			}
			// null or "" leaves rtk unchanged, and any other string replaces it. For example,
			// setting "-" first stores "-" in the branch below, then the equality test resets rtk
			// to null, so the next read of the getter recomputes the key.
			set { 
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				// The non-empty test above has already stored "-" by this point, so this line is
				// what turns "-" into a cleared key.
				if (value == "-") // -:serialize
					rtk = null;
			}
		}

		/// <summary>
		/// Runs LicenseKeyHelper.H with the current rtk at most once successfully per instance. The
		/// operation methods call it before touching obj.
		/// </summary>
		private void RTKCheck() {
			if (!rtk_pass) {
				// rtk_pass is set only after H returns. If H throws, the flag stays false, the
				// exception reaches the caller, and the next call tries H again.
				LicenseKeyHelper.H(96, typeof(S3), rtk);
				rtk_pass = true;
			}
		}

		/// <summary>
		/// Releases what this instance owns. Dispose(bool) calls it before the base disposal.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				// lob holds the License returned by LicenseManager.Validate in the constructor's
				// last branch, and it is null on the other two paths.
				lob.Dispose();
				// Nulling lob makes a second MyDispose call skip it, so it is disposed at most
				// once.
				lob = null;
			}

			// obj is disposed but the field keeps its reference, so property or method calls made
			// after Dispose still reach the disposed forwarder.
			if (obj != null)
				obj.Dispose();
		}

		/// <summary>This property includes the access key to use for authentication.</summary>
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the access key to use for authentication.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string AccessKey {
			// Same shape as most properties below: read the setting from obj and rethrow a
			// MailProtocolException as CloudStorageS3Exception, which wraps the original. Other
			// exception types propagate unchanged.
			get {
				try {
					return obj.GetAccessKey();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// The value goes to obj as is; null or empty handling, if any, belongs to
			// obj.SetAccessKey.
			set {
				try {
					obj.SetAccessKey(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the canned access policy to apply to a bucket or object.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the canned access policy to apply to a bucket or object.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(S3AccessPolicies.ptPrivate)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3AccessPolicies AccessPolicy {
			// The stored value is an int from obj cast to the enum, so an int with no named
			// S3AccessPolicies member still comes back as that raw number.
			get {
				try {
					return (S3AccessPolicies) obj.GetAccessPolicy();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// Cast to int for storage. The constructor seeds this setting with 0 directly, not
			// through this setter.
			set {
				try {
					obj.SetAccessPolicy((int) value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property selects a bucket.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property selects a bucket.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string Bucket {
			// Starts as "" because the constructor calls SetBucket("").
			get {
				try {
					return (string) obj.GetBucket();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetBucket(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the collection of buckets.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the collection of buckets.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3BucketList Buckets {
			// Each read builds a new S3BucketList over obj.GetBuckets(), so two reads return
			// different wrapper objects. Like Objects, Parts and ParsedHeaders, it passes true as
			// the second argument, while Metadata and QueryParams pass false.
			get {
				try {
					return (S3BucketList) (new S3BucketList(obj.GetBuckets(), true));
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes content disposition to send for an object.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes content disposition to send for an object.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ContentDisposition {
			// Hidden from designer serialization, so any value is set in code at runtime. The
			// constructor does not seed it; the "" DefaultValue only tells the designer what
			// counts as the default.
			get {
				try {
					return (string) obj.GetContentDisposition();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetContentDisposition(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the content type to send for an object.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the content type to send for an object.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ContentType {
			// Handled like ContentDisposition: hidden from designer serialization and not seeded
			// by the constructor.
			get {
				try {
					return (string) obj.GetContentType();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetContentType(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the encryption algorithm.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the encryption algorithm.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(S3EncryptionAlgorithms.eaAES)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3EncryptionAlgorithms EncryptionAlgorithm {
			// Read from obj as an int and cast. The constructor seeds this with 0, while the
			// DefaultValue attribute names eaAES for the designer.
			get {
				try {
					return (S3EncryptionAlgorithms) obj.GetEncryptionAlgorithm();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetEncryptionAlgorithm((int) value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the encryption password.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the encryption password.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string EncryptionPassword {
			// Browsable false and Hidden serialization keep this value out of the property grid
			// and out of designer-generated code.
			get {
				try {
					return (string) obj.GetEncryptionPassword();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetEncryptionPassword(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>A set of properties related to firewall access.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("A set of properties related to firewall access.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Firewall Firewall {
			// A null setting from obj stays null. Otherwise a new Firewall is wrapped around the
			// FirewallSettings2 on every read.
			get {
				try {
					FirewallSettings2 val = obj.GetFirewall();
					return (val != null ? new Firewall(val) : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// Unwrap hands obj the underlying settings object, and assigning null passes null
			// through without calling Unwrap.
			set {
				try {
					obj.SetFirewall(value != null ? value.Unwrap() : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}
		/// <summary>
		/// Found by the designer's ShouldSerialize naming convention. It asks for Firewall content
		/// only when the getter yields a non-null object, and that getter builds a new wrapper on
		/// each check.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		/// <summary>This property determines what happens when the server issues a redirect.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property determines what happens when the server issues a redirect.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(S3FollowRedirects.frNever)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3FollowRedirects FollowRedirects {
			// The enum travels as an int. The constructor seeds 0, while the DefaultValue
			// attribute names frNever.
			get {
				try {
					return (S3FollowRedirects) obj.GetFollowRedirects();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetFollowRedirects((int) value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>The current status of the component.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("The current status of the component.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.ReadOnly(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Idle {
			// Read-only and not serialized. It reports obj.IsIdle(), which can change while an
			// operation runs on another thread.
			get {
				try {
					return (bool) obj.IsIdle();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the location of the local file.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the location of the local file.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string LocalFile {
			// Seeded with "" by the constructor and visible to designer serialization.
			get {
				try {
					return (string) obj.GetLocalFile();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetLocalFile(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string LocalHost {
			// Hidden from serialization and not seeded by the constructor, so its initial value
			// comes from obj.
			get {
				try {
					return (string) obj.GetLocalHost();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a collection of metadata items.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a collection of metadata items.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public S3MetadataList Metadata {
			// Builds a new S3MetadataList over obj.GetMetadata() on each read, passing false as
			// the second argument. Entries can also be added through AddMetadata, which goes to
			// the same obj.
			get {
				try {
					return (S3MetadataList) (new S3MetadataList(obj.GetMetadata(), false));
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the data that were downloaded or that should be uploaded.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the data that were downloaded or that should be uploaded.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public byte[] ObjectDataB {
			// Returns whatever array obj.GetObjectData() yields. The string-based ObjectData reads
			// the same underlying data, so the two properties are two views of one buffer.
			get {
				try {
					return (byte[]) obj.GetObjectData();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// The incoming array is cloned before storage, so changing the caller's array
			// afterwards does not change the stored data. For example, setting {1,2,3} and then
			// writing 9 into the caller's first element leaves the stored first byte as 1.
			set {
				try {
					obj.SetObjectData(value != null ? (byte[]) value.Clone() : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the data that were downloaded or that should be uploaded.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the data that were downloaded or that should be uploaded.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectData {
			// Reads the same bytes as ObjectDataB and passes them to BlobStorage.TextEncoding.T
			// together with the charset from obj.GetCharset(), so a charset change affects how the
			// same bytes read back.
			get {
				try {
					return (string) BlobStorage.TextEncoding.T(obj.GetObjectData(), obj.GetCharset());
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// Passes the string and obj's current charset to BlobStorage.TextEncoding.a and stores
			// the result as the object data, replacing anything set through ObjectDataB or
			// SetObjectData.
			set {
				try {
					obj.SetObjectData((byte[]) BlobStorage.TextEncoding.a(value, obj.GetCharset()));
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

    /// <summary>
    /// Stores the result of BlobStorage.ByteSlicer.T on the array, offset and length as the object
    /// data. Unlike the operation methods, it does not call RTKCheck first.
    /// </summary>
    public void SetObjectData(byte[] value, int offset, int length) { 
      try {
        obj.SetObjectData((byte[])BlobStorage.ByteSlicer.T(value, offset, length));
      } catch (BlobStorage.MailProtocolException e) {
        throw new CloudStorageS3Exception(e);
      }
    }

		/// <summary>This property includes the delimiter string to use when listing objects.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the delimiter string to use when listing objects.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectDelimiter {
			// Hidden, plain pass-through string setting with no constructor default.
			get {
				try {
					return (string) obj.GetObjectDelimiter();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetObjectDelimiter(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a marker indicating what page of objects to return next.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a marker indicating what page of objects to return next.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectMarker {
			// Hidden pass-through string; the constructor leaves it at obj's own initial value.
			get {
				try {
					return (string) obj.GetObjectMarker();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetObjectMarker(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a prefix used to restrict the results returned when listing objects.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a prefix used to restrict the results returned when listing objects.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ObjectPrefix {
			// Hidden pass-through string with the same pattern as ObjectDelimiter and
			// ObjectMarker.
			get {
				try {
					return (string) obj.GetObjectPrefix();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetObjectPrefix(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a collection of objects.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a collection of objects.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3ObjectList Objects {
			// A new S3ObjectList wrapper over obj.GetObjects() on each read, with true as the
			// second argument, matching Buckets and Parts.
			get {
				try {
					return (S3ObjectList) (new S3ObjectList(obj.GetObjects(), true));
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes other headers as determined by the user (optional).</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes other headers as determined by the user (optional).")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string OtherHeaders {
			// Plain pass-through string, hidden from the designer; the format it expects is up to
			// obj.SetOtherHeaders.
			get {
				try {
					return (string) obj.GetOtherHeaders();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetOtherHeaders(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property determines if local files are overwritten.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property determines if local files are overwritten.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool Overwrite {
			// Seeded false in the constructor, which matches the DefaultValue attribute.
			get {
				try {
					return (bool) obj.GetOverwrite();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetOverwrite(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a collection of headers returned from the last request.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a collection of headers returned from the last request.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public HeaderList ParsedHeaders {
			// Wraps obj.GetParsedHeaders() in a new HeaderList on each read, with true as the
			// second argument.
			get {
				try {
					return (HeaderList) (new HeaderList(obj.GetParsedHeaders(), true));
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a marker indicating what page of parts to return next.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a marker indicating what page of parts to return next.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string PartMarker {
			// Hidden pass-through string, like the object and version markers.
			get {
				try {
					return (string) obj.GetPartMarker();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetPartMarker(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a collection of multipart upload parts.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a collection of multipart upload parts.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3PartList Parts {
			// A new S3PartList wrapper over obj.GetParts() on each read, with true as the second
			// argument.
			get {
				try {
					return (S3PartList) (new S3PartList(obj.GetParts(), true));
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a set of properties related to proxy access.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a set of properties related to proxy access.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Proxy Proxy {
			// A null ProxySettings stays null; otherwise a new Proxy wrapper is created on each
			// read.
			get {
				try {
					ProxySettings val = obj.GetProxy();
					return (val != null ? new Proxy(val) : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// Writes through obj.SetProxySettings even though the read side uses obj.GetProxy;
			// null passes through without Unwrap.
			set {
				try {
					obj.SetProxySettings(value != null ? value.Unwrap() : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}
		/// <summary>
		/// The designer includes Proxy content only when the getter returns a non-null wrapper.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeProxy() { return this.Proxy != null; }

		/// <summary>This property includes the additional query parameters to be included in the request.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the additional query parameters to be included in the request.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public S3QueryParamList QueryParams {
			// Builds a new S3QueryParamList over obj.GetQueryParams() with false as the second
			// argument. AddQueryParam adds entries through obj as well.
			get {
				try {
					return (S3QueryParamList) (new S3QueryParamList(obj.GetQueryParams(), false));
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the range of bytes to request.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the range of bytes to request.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Range {
			// Hidden pass-through string; its syntax is left to obj.SetRange to accept or reject.
			get {
				try {
					return (string) obj.GetRange();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetRange(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the region the component will make requests against.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the region the component will make requests against.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("us-east-1")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string Region {
			// The constructor seeds "us-east-1", the same value as the DefaultValue attribute, so
			// designer code only writes a Region that differs from it.
			get {
				try {
					return (string) obj.GetRegion();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetRegion(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the secret key to use for authentication.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the secret key to use for authentication.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string SecretKey {
			// Seeded with "" by the constructor. Unlike EncryptionPassword, it is Browsable and
			// Visible to designer serialization.
			get {
				try {
					return (string) obj.GetSecretKey();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetSecretKey(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the S3 service provider to use.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the S3 service provider to use.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue(S3ServiceProviders.spAmazonS3)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public S3ServiceProviders ServiceProvider {
			// Enum stored as an int. The constructor does not set it, so its starting value comes
			// from obj.
			get {
				try {
					return (S3ServiceProviders) obj.GetServiceProvider();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetServiceProvider((int) value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLAcceptServerCert {
			// Returns null when no certificate is configured; otherwise it wraps the
			// CertificateHandle in a new Certificate on each read.
			get {
				try {
					CertificateHandle val = obj.GetSslAcceptServerCert();
					return (val != null ? new Certificate(val) : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// Unwrap hands obj the underlying CertificateHandle; null clears it without calling
			// Unwrap.
			set {
				try {
					obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}
		/// <summary>
		/// The designer serializes the accepted server certificate only when one is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }

		/// <summary>The certificate to be used during SSL negotiation.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("The certificate to be used during SSL negotiation.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Editor("nsoftware.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLCert {
			// Same null-preserving wrap as SSLAcceptServerCert, built over obj.GetSslCert().
			get {
				try {
					CertificateHandle val = obj.GetSslCert();
					return (val != null ? new Certificate(val) : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				// The write goes through the BlobStorage.ISslCertificateSettings view of obj, so
				// obj must implement that interface or the cast throws InvalidCastException, which
				// the catch below does not handle.
				try {
					((BlobStorage.ISslCertificateSettings)obj).SetSslCert(value != null ? value.Unwrap() : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}
		/// <summary>
		/// SSLCert is serialized by the designer only when it is non-null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }

		/// <summary>This specifies the SSL/TLS implementation to use.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This specifies the SSL/TLS implementation to use.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(S3SSLProviders.sslpAutomatic)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public S3SSLProviders SSLProvider {
			// Enum travels as an int; the constructor seeds 0 through SetSslProvider.
			get {
				try {
					return (S3SSLProviders) obj.GetSslProvider();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetSslProvider((int) value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>The server certificate for the last established connection.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("The server certificate for the last established connection.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[System.ComponentModel.ReadOnly(true)]
		public Certificate SSLServerCert {
			// Read-only and null until obj holds a server certificate. Each non-null read builds a
			// new Certificate wrapper.
			get {
				try {
					CertificateHandle val = obj.GetSslServerCert();
					return (val != null ? new Certificate(val) : null);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}
		/// <summary>
		/// Always false, so the designer never writes the read-only server certificate into
		/// generated code.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>This property includes the byte offset from which to resume the upload or download.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the byte offset from which to resume the upload or download.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue(0L)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public long StartByte {
			// A 64-bit offset, so values beyond int range are kept; it is stored in obj as given.
			get {
				try {
					return (long) obj.GetStartByte();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetStartByte(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>A timeout for the component.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("A timeout for the component.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DefaultValue(60)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int Timeout {
			// The read goes through the BlobStorage.ITimeoutSettings view of obj and casts the
			// result to int. The write below calls obj.SetTimeout directly. The constructor seeds
			// 60, matching the DefaultValue attribute.
			get {
				try {
					return (int) ((BlobStorage.ITimeoutSettings)obj).J();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			// Stored as given, and this wrapper applies no range check.
			set {
				try {
					obj.SetTimeout(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This method includes whether to use SSL/TLS when connecting.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This method includes whether to use SSL/TLS when connecting.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool UseSSL {
			// Hidden pass-through flag; the constructor does not set it, so the initial value is
			// obj's.
			get {
				try {
					return (bool) obj.GetUseSsl();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetUseSsl(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property determines which URL style to use when making requests.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property determines which URL style to use when making requests.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool UseVirtualHosting {
			// Hidden pass-through flag whose initial value also comes from obj.
			get {
				try {
					return (bool) obj.GetUseVirtualHosting();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetUseVirtualHosting(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes the object version to make requests against.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes the object version to make requests against.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string VersionId {
			// Hidden pass-through string with no constructor default.
			get {
				try {
					return (string) obj.GetVersionId();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetVersionId(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes controls whether versioning is enabled for the currently selected bucket.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[Obsolete("Please use the CheckVersioningEnabled method or the EnableVersioning method or the DisableVersioning method instead.")]
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes controls whether versioning is enabled for the currently selected bucket.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue(false)]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool VersioningEnabled {
			// Marked Obsolete in favor of the CheckVersioningEnabled, EnableVersioning and
			// DisableVersioning methods, but both accessors still read and write the setting on
			// obj.
			get {
				try {
					return (bool) obj.GetVersioningEnabled();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetVersioningEnabled(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}

		/// <summary>This property includes a marker indicating what page of object versions to return next.</summary>
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		[System.ComponentModel.Category("S3")]
		[System.ComponentModel.Description("This property includes a marker indicating what page of object versions to return next.")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string VersionMarker {
			// Hidden pass-through string for the version listing page marker.
			get {
				try {
					return (string) obj.GetVersionMarker();
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
			set {
				try {
					obj.SetVersionMarker(value);
				}
				catch(BlobStorage.MailProtocolException e) {
					throw new CloudStorageS3Exception(e);
				}
			}
		}
		#endregion
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

		#region Methods

		/// <summary>
		/// Each operation method from here through UploadPart follows this order: RTKCheck first,
		/// then the call on obj, with MailProtocolException rethrown as CloudStorageS3Exception. An
		/// exception from RTKCheck reaches the caller before obj is touched. Config answers four
		/// fixed queries before its RTKCheck.
		/// </summary>
		public void AbortMultipartUpload(string objectName, string uploadId) {
			RTKCheck();
			try {
				obj.AbortMultipartUpload(objectName, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Adds through obj; the Metadata property later reads the same collection back.
		/// </summary>
		public void AddMetadata(string name, string value) { 
			RTKCheck();
			try {
				obj.AddMetadata(name, value);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Adds through obj; the QueryParams property reads the same collection back.
		/// </summary>
		public void AddQueryParam(string name, string value) {
			RTKCheck();
			try {
				obj.AddQueryParam(name, value);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Forwards only the object name; all other inputs come from settings already stored on
		/// obj.
		/// </summary>
		public void AppendObject(string objectName) {
			RTKCheck();
			try {
				obj.AppendObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Returns obj's answer as a bool, and failures surface as CloudStorageS3Exception, not as
		/// false.
		/// </summary>
		public bool BucketExists() {
			RTKCheck();
			try {
				return (bool) obj.BucketExists();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// The method form of the versioning query, named in the Obsolete message on
		/// VersioningEnabled.
		/// </summary>
		public bool CheckVersioningEnabled() {
			RTKCheck();
			try {
				return (bool) obj.CheckVersioningEnabled();
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new CloudStorageS3Exception(ex);
			}
		}
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

		/// <summary>
		/// Takes the same objectName and uploadId pair as AbortMultipartUpload, ListParts and
		/// UploadPart, and forwards both unchanged.
		/// </summary>
		public void CompleteMultipartUpload(string objectName, string uploadId) { 
			RTKCheck();
			try {
				obj.CompleteMultipartUpload(objectName, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Four exact, case-sensitive keys are answered locally and return before RTKCheck, so they
		/// work even before licensing has run. Any other string goes to obj.ApplyConfig after
		/// RTKCheck.
		/// </summary>
		public string Config(string configurationString) { 
			// Chained equality tests mean "nodeid" in lower case does not match here and falls
			// through to obj.ApplyConfig.
			if(configurationString == "NodeID") return BlobStorage.NodeIdentity.B();
			else if(configurationString == "BuildInfo") return "22.0.8669";
			else if(configurationString == "MajorVersion") return "22";
			else if(configurationString == "LicenseInfo") return LicenseKeyHelper.x(96, typeof(S3), rtk, "");

			// TrimStart with an empty array strips leading whitespace, and the prefix test ignores
			// case. For example, "  usefipscompliantapi=true" matches and has '=' at index 21, so
			// LicenseKeyHelper.r receives rtk; "UseFIPSCompliantAPI" with no '=' gives IndexOf -1
			// and skips it. A null string skips the test.
			if(configurationString != null && configurationString.TrimStart(new char[]{}).StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0) {
				LicenseKeyHelper.r(this.rtk);
			}

			// Reached for every string except the four fixed keys, including the
			// UseFIPSCompliantAPI case, which still goes on to obj.ApplyConfig.
			RTKCheck();
			try {
				// Whatever obj.ApplyConfig returns becomes the method's result.
				return obj.ApplyConfig(configurationString);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// The source is given only by object name, and the destination bucket and object name are
		/// passed explicitly.
		/// </summary>
		public void CopyObject(string srcObjectName, string destBucket, string destObjectName) { 
			RTKCheck();
			try {
				obj.CopyObject(srcObjectName, destBucket, destObjectName);
			}
			catch (BlobStorage.MailProtocolException ex) {
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Adds a destination part number and upload id to the CopyObject arguments, tying the copy
		/// to a multipart upload.
		/// </summary>
		public void CopyPart(string srcObjectName, string destBucket, string destObjectName, int destPartNumber, string destUploadId) {
			RTKCheck();
			try {
				obj.CopyPart(srcObjectName, destBucket, destObjectName, destPartNumber, destUploadId);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// No parameters: the target is whatever bucket setting obj currently holds.
		/// </summary>
		public void CreateBucket() {
			RTKCheck();
			try {
				obj.CreateBucket();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Forwards the name only; content and headers come from settings already stored on obj.
		/// </summary>
		public void CreateObject(string objectName) {
			RTKCheck();
			try {
				obj.CreateObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Parameterless like CreateBucket, so it acts on obj's current bucket setting.
		/// </summary>
		public void DeleteBucket() {
			RTKCheck();
			try {
				obj.DeleteBucket();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Forwards the object name; a VersionId stored on obj is not read by this wrapper.
		/// </summary>
		public void DeleteObject(string objectName) {
			RTKCheck();
			try {
				obj.DeleteObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// The disabling counterpart to EnableVersioning, with the same RTKCheck-then-forward
		/// order.
		/// </summary>
		public void DisableVersioning() {
			RTKCheck();
			try {
				obj.DisableVersioning();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Even this event pump runs RTKCheck first, so it can throw before obj.DoEvents runs when
		/// licensing fails.
		/// </summary>
		public void DoEvents() {
			RTKCheck();
			try {
				obj.DoEvents();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// The enabling counterpart; CheckVersioningEnabled reads the result back.
		/// </summary>
		public void EnableVersioning() {
			RTKCheck();
			try {
				obj.EnableVersioning();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Returns obj's string as is, with no conversion in this wrapper.
		/// </summary>
		public string GetBucketLocation() {
			RTKCheck();
			try {
				return obj.GetBucketLocation();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// expires is an int passed through unchanged; units and limits are enforced by obj, not
		/// here.
		/// </summary>
		public string GetLink(string objectName, int expires) {
			RTKCheck();
			try {
				return obj.GetLink(objectName, expires);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Where the downloaded data lands, whether LocalFile, a download stream or ObjectData,
		/// depends on settings already stored on obj.
		/// </summary>
		public void GetObject(string objectName) {
			RTKCheck();
			try {
				obj.GetObject(objectName);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Forwards the name only; results appear through obj's state and events such as
		/// MetadataList, not as a return value.
		/// </summary>
		public void GetObjectInfo(string objectName) {
			RTKCheck();
			try {
				obj.GetObjectInfo(objectName);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Runs RTKCheck before forwarding, like the other operations, so an interrupt request is
		/// subject to the same license step.
		/// </summary>
		public void Interrupt() {
			RTKCheck();
			try {
				obj.Interrupt();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Results are delivered through the BucketList event and the Buckets collection; nothing
		/// is returned.
		/// </summary>
		public void ListBuckets() {
			RTKCheck();
			try {
				obj.ListBuckets();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Listing results arrive through events such as ObjectList, not as a return value.
		/// </summary>
		public void ListMultipartUploads() {
			RTKCheck();
			try {
				obj.ListMultipartUploads();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// ObjectPrefix, ObjectDelimiter and ObjectMarker are stored on obj before this call; this
		/// method forwards no arguments.
		/// </summary>
		public void ListObjects() {
			RTKCheck();
			try {
				obj.ListObjects();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Takes the same objectName and uploadId pair as the other multipart methods; the parts
		/// come back through PartList and Parts.
		/// </summary>
		public void ListParts(string objectName, string uploadId) {
			RTKCheck();
			try {
				obj.ListParts(objectName, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Forwards with no arguments; VersionMarker is a setting on obj.
		/// </summary>
		public void ListVersions() {
			RTKCheck();
			try {
				obj.ListVersions();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Resets through obj; the license flags rtk and rtk_pass in this class are left untouched.
		/// </summary>
		public void Reset() {
			RTKCheck();
			try {
				obj.Reset();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// A narrower reset than Reset, forwarded to obj.ResetHeaders.
		/// </summary>
		public void ResetHeaders() {
			RTKCheck();
			try {
				obj.ResetHeaders();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// All three strings go to obj unchanged, and this wrapper does no validation of the HTTP
		/// method.
		/// </summary>
		public void SendCustomRequest(string httpMethod, string objectName, string requestBody) {
			RTKCheck();
			try {
				obj.SendCustomRequest(httpMethod, objectName, requestBody);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// The cast requires the stream to implement BlobStorage.IStreamAdapter. A plain Stream
		/// throws InvalidCastException from the cast, which the MailProtocolException handler below
		/// does not catch.
		/// </summary>
		public void SetDownloadStream(System.IO.Stream downloadStream) {
			RTKCheck();
			try {
				obj.SetDownloadStream((BlobStorage.IStreamAdapter)downloadStream);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Same cast requirement as SetDownloadStream: the argument must implement
		/// BlobStorage.IStreamAdapter.
		/// </summary>
		public void SetUploadStream(System.IO.Stream uploadStream) {
			RTKCheck();
			try {
				obj.SetUploadStream((BlobStorage.IStreamAdapter)uploadStream);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Returns obj's string result without change.
		/// </summary>
		public string StartMultipartUpload(string objectName) {
			RTKCheck();
			try {
				return obj.StartMultipartUpload(objectName);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// Acts on obj's current bucket; the policy applied is whatever AccessPolicy holds on obj.
		/// </summary>
		public void UpdateBucketACL() {
			RTKCheck();
			try {
				obj.UpdateBucketACL();
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// The object-level counterpart of UpdateBucketACL, taking the object name.
		/// </summary>
		public void UpdateObjectACL(string objectName) {
			RTKCheck();
			try {
				obj.UpdateObjectACL(objectName);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}

		/// <summary>
		/// partNumber and uploadId are forwarded unchanged; ordering and uniqueness of part numbers
		/// are left to obj.
		/// </summary>
		public void UploadPart(string objectName, int partNumber, string uploadId) {
			RTKCheck();
			try {
				obj.UploadPart(objectName, partNumber, uploadId);
			}
			catch (BlobStorage.MailProtocolException ex){
				throw new CloudStorageS3Exception(ex);
			}
		}
		#endregion

		#region Events
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the BucketList event.
		public delegate void OnBucketListHandler(object sender, S3BucketListEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the EndTransfer event.
		public delegate void OnEndTransferHandler(object sender, S3EndTransferEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the Error event.
		public delegate void OnErrorHandler(object sender, S3ErrorEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the FragmentComplete event.
		public delegate void OnFragmentCompleteHandler(object sender, S3FragmentCompleteEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		/// <summary>This event is fired every time a header line comes in.</summary>
		public delegate void OnHeaderHandler(object sender, S3HeaderEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the Log event.
		public delegate void OnLogHandler(object sender, S3LogEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the MetadataList event.
		public delegate void OnMetadataListHandler(object sender, S3MetadataListEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the ObjectList event.
		public delegate void OnObjectListHandler(object sender, S3ObjectListEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the PartList event.
		public delegate void OnPartListHandler(object sender, S3PartListEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

			// Represents a method that handles the PrefixList event.
		public delegate void OnPrefixListHandler(object sender, S3PrefixListEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
	/// <summary>This event fires during an upload or download to indicate transfer progress.</summary>
	public delegate void OnProgressHandler(object sender, S3ProgressEventArgs e);
	
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		/// <summary>Fired after the server presents its certificate to the client.</summary>
		public delegate void OnSSLServerAuthenticationHandler(object sender, S3SSLServerAuthenticationEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

		/// <summary>Shows the progress of the secure connection.</summary>
		public delegate void OnSSLStatusHandler(object sender, S3SSLStatusEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
			// Represents a method that handles the StartTransfer event.
		public delegate void OnStartTransferHandler(object sender, S3StartTransferEventArgs e);
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
	/// <summary>This event is fired while a document transfers (delivers document).</summary>
	public delegate void OnTransferHandler(object sender, S3TransferEventArgs e);
	

		/// <summary>This event fires once for each bucket returned when listing buckets.</summary>
		[System.ComponentModel.Description("This event fires once for each bucket returned when listing buckets.")]
		public event OnBucketListHandler OnBucketList;
		/// <summary>
		/// Each Fire method follows this pattern: with no subscriber nothing is built, otherwise
		/// the arguments are copied into a new event-args object along with obj's charset and the
		/// event is raised. An exception from a handler is wrapped as MailProtocolException code
		/// -1, reported through OnError, and recorded on obj with SetError.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName) {
			// Checking for subscribers first means no args object is allocated and GetCharset is
			// not called when nobody listens.
			if (OnBucketList != null) {
				S3BucketListEventArgs e = new S3BucketListEventArgs();
				// Charset is taken from obj at the moment the event fires, so args built before
				// and after a charset change carry different charsets.
				e.Charset = obj.GetCharset();
				e._BucketName = bucketName;
				e._CreationDate = creationDate;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try { 
					// Marshals only when InvokeThrough is set and the firing thread is not already
					// running in that context. For a single-threaded context such as a UI thread,
					// posting from the context's own thread and then waiting would block the
					// thread that has to run the handler.
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnBucketList, e); else
					OnBucketList(this, e);
				}catch(Exception ex) {
					// A handler exception, including one rethrown by InvokeEvent from the other
					// thread, does not escape to the caller. It becomes a MailProtocolException
					// with code -1 and the original as inner exception.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the BucketList event handler: " + ex.Message);
					// Raises OnError with the wrapped code and text before the error is stored on
					// obj through SetError on the line below.
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires when a document finishes transferring.</summary>
		[System.ComponentModel.Description("This event fires when a document finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <summary>
		/// direction is copied into the args as an int, with no mapping in this class.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			// Same shape as FireBucketList: no subscriber, no work.
			if (OnEndTransfer != null) {
				S3EndTransferEventArgs e = new S3EndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnEndTransfer, e); else
					OnEndTransfer(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>Information about errors during data delivery.</summary>
		[System.ComponentModel.Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Raises OnError with the code and description it receives.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// With no Error subscriber, the error is not raised anywhere, and ReportEventError is
			// a no-op for the same reason.
			if (OnError != null) {
				S3ErrorEventArgs e = new S3ErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnError, e); else
					OnError(this, e);
				}catch(Exception ex) {
					// The failure is recorded on obj only. ReportEventError is not called here,
					// since it would raise the same Error event whose handler just threw.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires after each part in an automatic multipart upload is complete.</summary>
		[System.ComponentModel.Description("This event fires after each part in an automatic multipart upload is complete.")]
		public event OnFragmentCompleteHandler OnFragmentComplete;
		/// <summary>
		/// The caller passes the interrupt flag in a one-element array, so a handler can set it and
		/// the caller reads it back after the call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			// With no subscriber, interrupt[0] is left exactly as the caller set it.
			if (OnFragmentComplete != null) {
				S3FragmentCompleteEventArgs e = new S3FragmentCompleteEventArgs();
				e.Charset = obj.GetCharset();
				e._FragmentNumber = fragmentNumber;
				e._FragmentCount = fragmentCount;
				// The handler sees the caller's current flag; the method reads only element 0.
				e._Interrupt = interrupt[0];
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnFragmentComplete, e); else
					OnFragmentComplete(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the FragmentComplete event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
				// The write-back sits after the try/catch, so it runs even when the handler threw.
				// For example, a handler that sets Interrupt to true and then throws still leaves
				// interrupt[0] true.
				interrupt[0] = e._Interrupt;
			}
		}

		/// <summary>This event is fired every time a header line comes in.</summary>
		[System.ComponentModel.Description("This event is fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader;
		/// <summary>
		/// One call per header field and value pair; the strings are passed through unmodified.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			// No subscriber means no args object is built.
			if (OnHeader != null) {
				S3HeaderEventArgs e = new S3HeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnHeader, e); else
					OnHeader(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Header event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires once for each log message.</summary>
		[System.ComponentModel.Description("This event fires once for each log message.")]
		public event OnLogHandler OnLog;
		/// <summary>
		/// logLevel, message and logType go into the args unchanged, and this method applies no
		/// level filtering.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireLog(int logLevel, string message, string logType) {
			// No subscriber means no args object is built.
			if (OnLog != null) {
				S3LogEventArgs e = new S3LogEventArgs();
				e.Charset = obj.GetCharset();
				e._LogLevel = logLevel;
				e._Message = message;
				e._LogType = logType;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnLog, e); else
					OnLog(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires once for each metadata item returned when object information and metadata are retrieved.</summary>
		[System.ComponentModel.Description("This event fires once for each metadata item returned when object information and metadata are retrieved.")]
		public event OnMetadataListHandler OnMetadataList;
		/// <summary>
		/// One name and value pair per call, copied into the args as given.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMetadataList(string name, string value) {
			// No subscriber means no args object is built.
			if (OnMetadataList != null) {
				S3MetadataListEventArgs e = new S3MetadataListEventArgs();
				e.Charset = obj.GetCharset();
				e._Name = name;
				e._Value = value;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnMetadataList, e); else
					OnMetadataList(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the MetadataList event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires once for each object, object version, or multipart upload returned when listing such items.</summary>
		[System.ComponentModel.Description("This event fires once for each object, object version, or multipart upload returned when listing such items.")]
		public event OnObjectListHandler OnObjectList;
		/// <summary>
		/// Carries eleven fields so one event shape serves object, version and upload listings.
		/// Fields a given listing does not use arrive as whatever the caller passed.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireObjectList(string bucketName, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted) {
			// No subscriber means no args object is built.
			if (OnObjectList != null) {
				S3ObjectListEventArgs e = new S3ObjectListEventArgs();
				e.Charset = obj.GetCharset();
				e._BucketName = bucketName;
				e._ObjectName = objectName;
				e._LastModified = lastModified;
				e._Size = size;
				e._ETag = ETag;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				e._UploadId = uploadId;
				e._VersionId = versionId;
				e._LatestVersion = latestVersion;
				e._Deleted = deleted;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnObjectList, e); else
					OnObjectList(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the ObjectList event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires once for every part returned when listing a multipart upload's parts.</summary>
		[System.ComponentModel.Description("This event fires once for every part returned when listing a multipart upload's parts.")]
		public event OnPartListHandler OnPartList;
		/// <summary>
		/// Part listing entries carry a part number and size alongside the object fields; all
		/// values are copied without checks.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePartList(int partNumber, string objectName, string lastModified, long size, string ETag, string ownerId, string ownerName) {
			// No subscriber means no args object is built.
			if (OnPartList != null) {
				S3PartListEventArgs e = new S3PartListEventArgs();
				e.Charset = obj.GetCharset();
				e._PartNumber = partNumber;
				e._ObjectName = objectName;
				e._LastModified = lastModified;
				e._Size = size;
				e._ETag = ETag;
				e._OwnerId = ownerId;
				e._OwnerName = ownerName;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnPartList, e); else
					OnPartList(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PartList event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires once for each common prefix returned when listing objects.</summary>
		[System.ComponentModel.Description("This event fires once for each common prefix returned when listing objects.")]
		public event OnPrefixListHandler OnPrefixList;
		/// <summary>
		/// Receives the bucket and one common prefix per call.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePrefixList(string bucketName, string prefix) {
			// No subscriber means no args object is built.
			if (OnPrefixList != null) {
				S3PrefixListEventArgs e = new S3PrefixListEventArgs();
				e.Charset = obj.GetCharset();
				e._BucketName = bucketName;
				e._Prefix = prefix;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnPrefixList, e); else
					OnPrefixList(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the PrefixList event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

	/// <summary>This event fires during an upload or download to indicate transfer progress.</summary>
	[System.ComponentModel.Description("This event fires during an upload or download to indicate transfer progress.")]
	public event OnProgressHandler OnProgress;
	/// <summary>
	/// The four progress values are copied as given. percentDone is not recomputed from
	/// bytesTransferred and totalBytes here, so a caller passing 50 of 200 bytes with 30 percent
	/// reports 30.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) {
		// No subscriber means no args object is built.
		if (OnProgress != null) {
			S3ProgressEventArgs e = new S3ProgressEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._TotalBytes = totalBytes;
			e._PercentDone = percentDone;
			try { 
				if (invoker != null && invoker != SynchronizationContext.Current)
					InvokeEvent(OnProgress, e); else
				OnProgress(this, e);
			}catch(Exception ex) {
				// Same wrap-report-record sequence as the other Fire methods.
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Progress event handler: " + ex.Message);
				ReportEventError(ce);
				((BlobStorage.ProviderBase)obj).SetError(ce);
			}
		}
	}

		/// <summary>Fired after the server presents its certificate to the client.</summary>
		[System.ComponentModel.Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>
		/// accept is a one-element in/out array. The handler sees the caller's current decision in
		/// Accept, and whatever it leaves there is written back to accept[0].
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// With no subscriber, accept[0] keeps the caller's value, so the decision stays with
			// the caller's default.
			if (OnSSLServerAuthentication != null) {
				S3SSLServerAuthenticationEventArgs e = new S3SSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// Only element 0 is read. The certificate bytes and text fields are passed
				// alongside for the handler to inspect.
				e._Accept = accept[0];
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnSSLServerAuthentication, e); else
					OnSSLServerAuthentication(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
				// Runs after the try/catch, so a handler that sets Accept and then throws still
				// changes accept[0].
				accept[0] = e._Accept;
			}
		}

		/// <summary>Shows the progress of the secure connection.</summary>
		[System.ComponentModel.Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		/// <summary>
		/// One status message per call, passed through as given.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			// No subscriber means no args object is built.
			if (OnSSLStatus != null) {
				S3SSLStatusEventArgs e = new S3SSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnSSLStatus, e); else
					OnSSLStatus(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

		/// <summary>This event fires when a document starts transferring (after the headers).</summary>
		[System.ComponentModel.Description("This event fires when a document starts transferring (after the headers).")]
		public event OnStartTransferHandler OnStartTransfer;
		/// <summary>
		/// Takes the same int direction as FireEndTransfer.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			// No subscriber means no args object is built.
			if (OnStartTransfer != null) {
				S3StartTransferEventArgs e = new S3StartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try { 
					if (invoker != null && invoker != SynchronizationContext.Current)
						InvokeEvent(OnStartTransfer, e); else
					OnStartTransfer(this, e);
				}catch(Exception ex) {
					// Same wrap-report-record sequence as the other Fire methods.
					BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
					ReportEventError(ce);
					((BlobStorage.ProviderBase)obj).SetError(ce);
				}
			}
		}

	/// <summary>This event is fired while a document transfers (delivers document).</summary>
	[System.ComponentModel.Description("This event is fired while a document transfers (delivers document).")]
	public event OnTransferHandler OnTransfer;
	#pragma warning restore CS1591
	#pragma warning restore CS3021
	#pragma warning disable CS1591
	#pragma warning disable CS3021
	/// <summary>
	/// Along with the counters, the received or sent bytes are handed to the args as text.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
		// No subscriber means no args object is built.
		if (OnTransfer != null) {
			S3TransferEventArgs e = new S3TransferEventArgs();
			e.Charset = obj.GetCharset();
			e._Direction = direction;
			e._BytesTransferred = bytesTransferred;
			e._PercentDone = percentDone;
			e._TextB = text;
			try { 
				if (invoker != null && invoker != SynchronizationContext.Current)
					InvokeEvent(OnTransfer, e); else
				OnTransfer(this, e);
			}catch(Exception ex) {
				// Same wrap-report-record sequence as the other Fire methods.
				BlobStorage.MailProtocolException ce = new BlobStorage.MailProtocolException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
				ReportEventError(ce);
				((BlobStorage.ProviderBase)obj).SetError(ce);
			}
		}
	}

		/// <summary>
		/// Turns a wrapped handler failure into an Error event so subscribers learn that one of
		/// their other handlers threw. FireError does not call it, so a failing Error handler does
		/// not start a loop.
		/// </summary>
		private void ReportEventError(BlobStorage.MailProtocolException ce) {
			// Without an Error subscriber there is nobody to tell, and the caller still records
			// the failure on obj.
			if (this.OnError == null) return;
			S3ErrorEventArgs e = new S3ErrorEventArgs();
			// Code and text come from the wrapped exception, so for handler failures the code is
			// the -1 given by the Fire method. Unlike the Fire methods, Charset is not set on
			// these args.
			e._ErrorCode = ce.GetErrorCode();
			e._Description = ce.GetErrorText();
			// Invoked directly on the current thread, without the InvokeThrough marshaling the
			// Fire methods use. An exception from this handler reaches the Fire method's catch
			// block and propagates before obj.SetError runs.
			OnError(this, e);
		}

		#endregion

		#region Fields
		/// <summary>
		/// The runtime license key, either passed to the constructor, assigned through
		/// RuntimeLicense, or filled by the RuntimeLicense getter. LicenseKeyHelper.H, x and r
		/// receive it.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Becomes true once LicenseKeyHelper.H has returned without throwing; the constructor
		/// resets it to false.
		/// </summary>
		private bool rtk_pass;
		/// <summary>
		/// The License from LicenseManager.Validate in the constructor's last branch, and null
		/// after the other two. MyDispose disposes it and clears it.
		/// </summary>
		private System.ComponentModel.License lob;

		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021
		#endregion
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021

		#region Properties (additional)
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021 
		/// <summary>
		/// A null value, the default, makes every Fire method call handlers on the firing thread. A
		/// non-null context makes them marshal through InvokeEvent whenever the firing thread is
		/// not already in that context.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("If set to a valid Control, all event calls are synchronized through it.")]
		[System.ComponentModel.DefaultValue(null)]
		public SynchronizationContext InvokeThrough {
			get { return invoker; }
			set { invoker = value; }
		}

		/// <summary>
		/// Backing field for InvokeThrough, read by every Fire method on each dispatch.
		/// </summary>
		SynchronizationContext invoker;

		/// <summary>
		/// Runs one handler on the invoker context and blocks the firing thread until it finishes,
		/// so the Fire method can read back args such as Accept or Interrupt after the handler has
		/// set them.
		/// </summary>
		private void InvokeEvent(Delegate onEventDelegate, object onEventArgs) {
			// Holds syncObj for the whole round trip, so only one marshaled event per instance is
			// in flight at a time.
			lock (syncObj) {
				// Written by the posted delegate on the context's thread and polled below; error
				// carries a handler exception across threads.
				bool finished = false;
				System.Exception error = null;
				// Post queues the delegate and returns at once, which is why the loop below must
				// wait. Inside the delegate, obj names the posted state (null here), not the
				// forwarder field.
				invoker.Post(
						delegate(object obj) {
							try {
								// DynamicInvoke wraps handler exceptions in
								// TargetInvocationException. The catch keeps the inner exception,
								// so the Fire method sees the handler's own exception type.
								onEventDelegate.DynamicInvoke(new object[] { this, onEventArgs });
							} catch (System.Exception ex) { error = ex.InnerException ?? ex; } finally {
								// Set in finally so the waiting loop ends whether the handler
								// returned or threw.
								finished = true;
							}
						}, null);
				// Polls by calling BlobStorage.PlatformUtil.WaitOnMonitor on syncObj with 10 until
				// finished flips. If the context never runs the posted delegate, this loop does
				// not end.
				while (!finished)
					BlobStorage.PlatformUtil.WaitOnMonitor(syncObj, 10);
				// Rethrows on the firing thread, where the calling Fire method's catch wraps and
				// reports it.
				if (error != null) throw error;
			}
		}

		/// <summary>
		/// Forwards straight to obj's sync root. Unlike most properties, neither accessor catches
		/// MailProtocolException, so such an exception reaches the caller unwrapped.
		/// </summary>
		[System.ComponentModel.Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			set {
				// Whatever object is assigned replaces obj's current sync root; null is passed
				// through as is.
				obj.SetSyncRoot(value);
			}
			get {
				return obj.GetSyncRoot();
			}
		}
		#endregion
		#pragma warning restore CS1591
		#pragma warning restore CS3021
		#pragma warning disable CS1591
		#pragma warning disable CS3021 

		#region Destructors
		/// <summary>
		/// MyDispose runs inside try, so base.Dispose(disposing) still runs, and the container
		/// removal it performs still happens, if releasing lob or obj throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try { MyDispose(); }
			finally { base.Dispose(disposing); }
		}
		#endregion
	}
}
