using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Threading;
using BlobStorage;
using nsoftware.async.CloudStorage;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {

	/// <summary>
	/// GoogleDrive Cloud API Component
	/// </summary>
	public partial class Googledrive : Component, IResourceListEvents, IBaseTransferEvents, ISslEvents {

		/* PROPERTIES */

		/// <summary>
		/// The data that was downloaded, or that should be uploaded.
		/// </summary>
		///
		/// <remarks>
		/// If there is a problem communicating with the server or otherwise, an exception 
		/// will be thrown. 
		/// </remarks>
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public byte[] ResourceDataB {
			get { try {return obj.GetFileBytes();} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
			set { try {obj.SetFileBytes((value != null ? (byte[])value.Clone() : null));} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		[Description("The data that was downloaded, or that should be uploaded.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string ResourceData {
			get { try {return TextConverter.Decode(obj.GetFileBytes(), obj.GetCodecCharset());} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
			set { try {obj.SetFileBytes(TextConverter.Encode(value, obj.GetCodecCharset()));} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		public void SetResourceData(byte[] value, int offset, int length) { try { obj.SetFileBytes(StringUtil.CopyRange(value, offset, length)); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		/// <summary>
		/// A marker indicating what page of resources to return next.
		/// </summary>
		///
		/// <remarks>
		/// When returning multiple pages of resources, setting the ResourceMarker will tell 
		/// the server what page of results is being requested. After making a call to a method that returns multiple pages of 
		/// resources (ListResources, for example) check this property to see if more resources may be returned. 
		/// Pass its value to ResourceMarker and call the method again to retrieve the next page of results. Each page of results that 
		/// is downloaded will be populated in the Resources property.
		/// </remarks>
		[Description("A marker indicating what page of resources to return next.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string ResourceMarker {
			get { try {return obj.GetFileTitle();} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
			set { try {obj.SetFileTitle(value);} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		/// <summary>
		/// A collection of resources.
		/// </summary>
		///
		/// <remarks>
		/// After retrieving a list of resources using a method like ListResources, the Resources collection will be 
		/// populated. This property is read-only. 
		/// </remarks>
		[Description("A collection of resources.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GDriveResourceList Resources {
			get { try {return new GDriveResourceList(obj.GetPermissionEntries(), false);} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		/// <summary>
		/// The resumable upload URL.
		/// </summary>
		///
		/// <remarks>
		/// Set this to the URL that was returned to perform a resumable upload.
		/// </remarks>
		[Description("The resumable upload URL.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string ResumeURL {
			get { try {return obj.GetFileId();} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
			set { try {obj.SetFileId(value);} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		/// <summary>
		/// The shared drive to list file and folder resources for.
		/// </summary>
		///
		/// <remarks>
		/// When empty, the user's personal drive will be listed.
		/// </remarks>
		[Description("The shared drive to list file and folder resources for.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string SharedDrive {
			get { try {return obj.GetMimeType();} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
			set { try {obj.SetMimeType(value);} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		/// <summary>
		/// A marker when shared drives are paged.
		/// </summary>
		///
		/// <remarks>
		/// Set this to the sharedDriveMarker value returned in the last call for shared drives in order to page results. If set to 
		/// the default (empty), the first page is returned. Use the SharedDrives property to obtain the result set.
		/// </remarks>
		[Description("A marker when shared drives are paged.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string SharedDriveMarker {
			get { try {return obj.GetFileName();} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
			set { try {obj.SetFileName(value);} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		/// <summary>
		/// A collection of shared drives.
		/// </summary>
		///
		/// <remarks>
		/// After retrieving shared drive information, the collection will be populated. This 
		/// property is read-only. Use SharedDriveMarker to page the results.
		/// </remarks>
		[Description("A collection of shared drives.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public GDriveSharedDriveList SharedDrives {
			get { try {return new GDriveSharedDriveList(obj.GetDrives(), true);} catch (MailException ex) {throw new CloudStorageGoogledriveException(ex);} }
		}
		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		///
		/// <remarks>
		/// The <i>SSLAcceptServerCert</i> property is a configuration option that can be used to bypass the validation of the server certificate.
		///
		/// The <i>SSLAcceptServerCert</i> property contains a certificate that will be unconditionally accepted, if encountered during SSL/TLS
		/// negotiation. Because the provided certificate will be accepted regardless of its validity or scope, setting the <i>SSLAcceptServerCert</i> property
		/// substantially weakens the secure nature of the SSL/TLS connection.
		///
		/// Please note that it is rare that a <i>SSLAcceptServerCert</i> parameter is necessary to obtain a secure SSL/TLS connection, and in most cases
		/// we strongly recommend that you use a valid, unexpired server certificate hosted by a trusted Certificate Authority.
		/// </remarks>
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Category("GoogleDrive")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public Certificate SSLAcceptServerCert {
			get { try { CertificateHandle2 r = ((ProxyConnection)obj).GetClientCertificate(); return r == null ? null : new Certificate(r); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
			set { try { obj.SetClientCertificate(value == null ? null : value.Unwrap()); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		///
		/// <remarks>
		/// Including a certificate can be useful if SSL client authentication or specialized public key 
		/// infrastructure techniques are required.
		///
		/// This property can be used to both access and set the component's SSL certificate. 
		///
		/// Please note that in most cases (e.g. if your application is purely a client) you will not need 
		/// to set SSLCert.
		/// </remarks>
		[Description("The certificate to be used during SSL negotiation.")]
		[Category("GoogleDrive")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("nsoftware.async.CloudStorage.CertificateUITypeEditor, nsoftware.CloudStorage.Design, Version=22.0.0.0, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public Certificate SSLCert {
			get { try { CertificateHandle2 r = ((ProxyConnection)obj).GetServerCertificate(); return r == null ? null : new Certificate(r); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
			set { try { obj.SetSslCertificate(value == null ? null : value.Unwrap()); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return SSLCert != null; }
		/// <summary>
		/// This specifies the SSL/TLS implementation to use.
		///
		/// This specifies whether to rely on the implementation included with the .NET framework or use the native (internal) SSL/TLS implementation. 
		/// </summary>
		[Description("This specifies the SSL/TLS implementation to use.")]
		[Category("GoogleDrive")]
		[Browsable(true)]
		[DefaultValue(GoogledriveSSLProviders.sslpAutomatic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public GoogledriveSSLProviders SSLProvider {
			get { try { return (GoogledriveSSLProviders) ((ProxyConnection)obj).GetSslProvider(); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
			set { try { obj.SetSslProvider((int)value); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		}
		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		///
		/// <remarks>
		/// After a connection has been established. The certificate relevant to that connection can be inspected.
		///
		/// The server certificate provided in this property is what was used during the SSL/TLS negotiation to encrypt the connection.
		/// </remarks>
		[Description("The server certificate for the last established connection.")]
		[Category("GoogleDrive")]
		[ReadOnly(true)]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SSLServerCert {
			get { try { CertificateHandle2 r = ((ProxyConnection)obj).GetLocalCertificate(); return r == null ? null : new Certificate(r); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }
		/// <summary>
		/// The byte offset from which to start the upload or download.
		/// </summary>
		///
		/// <remarks>
		/// Use this property to start an upload or download operation from a specific byte offset.
		/// </remarks>
		[Description("The byte offset from which to start the upload or download.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(0L)]
		public long StartByte {
			get { try { return obj.GetStartByte(); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
			set { try { obj.SetStartByte(value); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		}
		/// <summary>
		/// A timeout for the component.
		/// </summary>
		///
		/// <remarks>
		/// This timeout applies to all methods. If the timeout expires, and the method has not yet completed 
		/// execution, an exception will be thrown.
		/// </remarks>
		[Description("A timeout for the component.")]
		[Category("GoogleDrive")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[DefaultValue(60)]
		public int Timeout {
			get { try { return ((ExpectClient)obj).GetTimeout(); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
			set { try { obj.SetTimeout(value); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		}
		/// <summary>
		/// Whether to use resumable uploads.
		/// </summary>
		///
		/// <remarks>
		/// Set this to True to enable resumable uploads. When this value is set to True 
		/// the component will perform resumable uploads.
		///
		/// Set this to false to disable resumable uploads. In that case the component will perform a 
		/// simple (multipart) upload.
		///
		/// If ResumeURL is set the component will always perform a resumable upload.
		/// </remarks>
		[Description("Whether to use resumable uploads.")]
		[Category("GoogleDrive")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		public bool UseResumableUpload {
			get { try { return obj.IsTransferActive(); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
			set { try { obj.SetTransferActive(value); } catch (MailException ex) { throw new CloudStorageGoogledriveException(ex); } }
		}
		/* END PROPERTIES */


		/* METHODS */

		/// <summary>
		/// Adds file or folder resources as children of another file or folder.
		/// </summary>
		///
		/// <remarks>
		/// Adds the file(s) or folder(s) specified by ParentIds as a parent for the folder specified by resourceId. 
		/// </remarks>
		/// 
		/// <param name="resourceId">ResourceId identifying the file or folder to move to the new parent.</param>
		/// <param name="parentIds">A comma seperated list of IDs of the destination folder(s), or the root ('root').</param>
		///
		public Task AddParents(string resourceId, string parentIds) {
		  return AddParents(resourceId, parentIds, CancellationToken.None);
		}
		
		public async Task AddParents(string resourceId, string parentIds, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).AddParentsAsync(resourceId, parentIds, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Adds a custom query string parameter.
		/// </summary>
		///
		/// <remarks>
		/// Use this method to add a custom parameter to a string.
		/// </remarks>
		/// 
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		///
		public Task AddQueryParam(string name, string value) {
		  return AddQueryParam(name, value, CancellationToken.None);
		}
		
		public async Task AddQueryParam(string name, string value, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).AddQueryParamAsync(name, value, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Adds a permission to a shared drive.
		/// </summary>
		///
		/// <remarks>
		/// Permissions may be added to the shared drive identified by sharedDriveId.
		///
		/// The method returns the id of the new permission.
		/// </remarks>
		/// 
		/// <param name="sharedDriveId">The shared drive identifier.</param>
		/// <param name="role">The permission role.</param>
		/// <param name="permissionType">The permission type.</param>
		/// <param name="email">The user's email address.</param>
		///
		public Task<string> AddSharedDriveMember(string sharedDriveId, int role, int permissionType, string email) {
		  return AddSharedDriveMember(sharedDriveId, role, permissionType, email, CancellationToken.None);
		}
		
		public async Task<string> AddSharedDriveMember(string sharedDriveId, int role, int permissionType, string email, CancellationToken cancellationToken) {
			try {
				return await (this as IGoogledriveActions).AddSharedDriveMemberAsync(sharedDriveId, role, permissionType, email, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Performs the OAuth authorization process.
		/// </summary>
		///
		public Task Authorize() {
		  return Authorize(CancellationToken.None);
		}
		
		public async Task Authorize(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).AuthorizeAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Calculates an authorization token that can be used to inturn authorize requests.
		/// </summary>
		///
		public Task CalcAuthorization() {
		  return CalcAuthorization(CancellationToken.None);
		}
		
		public async Task CalcAuthorization(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).CalcAuthorizationAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		/// 
		/// <param name="configurationString">A configuration name, and optionally =, and a value. (Name or Name=Value)</param>
		///
		/// <returns>The value of the configuration setting.</returns>
		///
		public Task<string> Config(string configurationString) {
		  return Config(configurationString, CancellationToken.None);
		}
		
		public async Task<string> Config(string configurationString, CancellationToken cancellationToken) {
			try {
				return await (this as IGoogledriveActions).ConfigAsync(configurationString, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Copies an existing file or folder.
		/// </summary>
		///
		/// <remarks>
		/// Copies the file or folder specified in ResourceId to the location identified by ParentIds. Optionally, a new name to give the 
		/// new resource may be supplied.
		///
		/// The method returns the ID of the new file or folder.
		/// </remarks>
		/// 
		/// <param name="resourceId">ResourceId identifying the file or folder to copy.</param>
		/// <param name="newName">The updated name of the file or folder.</param>
		/// <param name="parentIds">A comma seperated list of IDs of the destination folders.</param>
		///
		public Task<string> CopyResource(string resourceId, string newName, string parentIds) {
		  return CopyResource(resourceId, newName, parentIds, CancellationToken.None);
		}
		
		public async Task<string> CopyResource(string resourceId, string newName, string parentIds, CancellationToken cancellationToken) {
			try {
				return await (this as IGoogledriveActions).CopyResourceAsync(resourceId, newName, parentIds, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Creates new folder.
		/// </summary>
		///
		/// <remarks>
		/// Creates a new folder in the location identified by ParentIds.
		///
		/// The method returns the ID of the new folder.
		/// </remarks>
		/// 
		/// <param name="name">The name for the new folder.</param>
		/// <param name="parentIds">A comma seperated list of IDs of the destination folder(s), or the root ('root').</param>
		///
		public Task<string> CreateFolder(string name, string parentIds) {
		  return CreateFolder(name, parentIds, CancellationToken.None);
		}
		
		public async Task<string> CreateFolder(string name, string parentIds, CancellationToken cancellationToken) {
			try {
				return await (this as IGoogledriveActions).CreateFolderAsync(name, parentIds, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Creates a new shared drive.
		/// </summary>
		///
		/// <remarks>
		/// A shared drive resource will be created with the specified Name. RequestId is an 
		/// identifier that is used to make the call idempotent.
		///
		/// The method returns the ID of the newly created shared drive.
		/// </remarks>
		/// 
		/// <param name="name">The name of the new shared drive.</param>
		/// <param name="requestId">A unique ID to make the call idempotent.</param>
		///
		public Task<string> CreateSharedDrive(string name, string requestId) {
		  return CreateSharedDrive(name, requestId, CancellationToken.None);
		}
		
		public async Task<string> CreateSharedDrive(string name, string requestId, CancellationToken cancellationToken) {
			try {
				return await (this as IGoogledriveActions).CreateSharedDriveAsync(name, requestId, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Deletes an existing file or folder.
		/// </summary>
		///
		/// <remarks>
		/// Deletes the file or folder identified in ResourceId.
		/// </remarks>
		/// 
		/// <param name="resourceId">ResourceId identifying the file or folder to delete.</param>
		///
		public Task DeleteResource(string resourceId) {
		  return DeleteResource(resourceId, CancellationToken.None);
		}
		
		public async Task DeleteResource(string resourceId, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).DeleteResourceAsync(resourceId, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Deletes an existing shared drive.
		/// </summary>
		///
		/// <remarks>
		/// Deletes the shared drive associated with the identifier SharedDriveId.
		/// </remarks>
		/// 
		/// <param name="sharedDriveId">The shared drive identifier.</param>
		///
		public Task DeleteSharedDrive(string sharedDriveId) {
		  return DeleteSharedDrive(sharedDriveId, CancellationToken.None);
		}
		
		public async Task DeleteSharedDrive(string sharedDriveId, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).DeleteSharedDriveAsync(sharedDriveId, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Downloads a file.
		/// </summary>
		///
		/// <remarks>
		/// Downloads the file specified by ResourceId. The mimeType may be specified if the file is a type that 
		/// supports multiple download formats, for example a google document, presentation, or spreadsheet.
		/// </remarks>
		/// 
		/// <param name="resourceId">ResourceId identifying the file to download.</param>
		/// <param name="mimeType">The MIME type for the download.</param>
		///
		public Task DownloadFile(string resourceId, string mimeType) {
		  return DownloadFile(resourceId, mimeType, CancellationToken.None);
		}
		
		public async Task DownloadFile(string resourceId, string mimeType, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).DownloadFileAsync(resourceId, mimeType, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Empties the trash.
		/// </summary>
		///
		/// <remarks>
		/// Empties the trash.
		/// </remarks>
		///
		public Task EmptyTrash() {
		  return EmptyTrash(CancellationToken.None);
		}
		
		public async Task EmptyTrash(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).EmptyTrashAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Returns information about the current account.
		/// </summary>
		///
		public Task GetAccountInfo() {
		  return GetAccountInfo(CancellationToken.None);
		}
		
		public async Task GetAccountInfo(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).GetAccountInfoAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Returns the current change marker.
		/// </summary>
		///
		/// <remarks>
		/// This method returns the current change marker, if any. Use this marker with ListChanges to 
		/// perform incremental synchronization.
		/// </remarks>
		///
		public Task GetCurrentChangeMarker() {
		  return GetCurrentChangeMarker(CancellationToken.None);
		}
		
		public async Task GetCurrentChangeMarker(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).GetCurrentChangeMarkerAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Returns information about a permission on a file or folder.
		/// </summary>
		///
		/// <remarks>
		/// Returns permission information for the permission in PermissionId, bound to the file or folder identified in ResourceId. 
		/// </remarks>
		/// 
		/// <param name="resourceId">The ID of the file or folder for which to retrieve information.</param>
		/// <param name="permissionId">The ID of the permission to retrieve information for.</param>
		///
		public Task GetPermissionInfo(string resourceId, string permissionId) {
		  return GetPermissionInfo(resourceId, permissionId, CancellationToken.None);
		}
		
		public async Task GetPermissionInfo(string resourceId, string permissionId, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).GetPermissionInfoAsync(resourceId, permissionId, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Returns information about a file or folder resource.
		/// </summary>
		///
		/// <remarks>
		/// Returns information about the file or folder resource(s) associated with the identifiers listed in resource ids.	
		///
		/// The results may be viewed using the ResourceData and Resources properties.
		/// </remarks>
		/// 
		/// <param name="resourceIds">A comma seperated list of identifiers for the resources for which information is being requested.</param>
		///
		public Task GetResourceInfo(string resourceIds) {
		  return GetResourceInfo(resourceIds, CancellationToken.None);
		}
		
		public async Task GetResourceInfo(string resourceIds, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).GetResourceInfoAsync(resourceIds, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Returns information about a shared drive.
		/// </summary>
		///
		/// <remarks>
		/// This method returns information about the shared drive identified in sharedDriveId.
		/// </remarks>
		/// 
		/// <param name="sharedDriveId">The share drive identifier.</param>
		///
		public Task GetSharedDriveInfo(string sharedDriveId) {
		  return GetSharedDriveInfo(sharedDriveId, CancellationToken.None);
		}
		
		public async Task GetSharedDriveInfo(string sharedDriveId, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).GetSharedDriveInfoAsync(sharedDriveId, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Retrieves the status of a resumable upload.
		/// </summary>
		///
		/// <remarks>
		/// Use this method to request the status of an interrupted, resumable upload.
		/// </remarks>
		///
		public Task GetUploadStatus() {
		  return GetUploadStatus(CancellationToken.None);
		}
		
		public async Task GetUploadStatus(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).GetUploadStatusAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Interrupts the current method.
		/// </summary>
		///
		/// <remarks>
		/// Use this method to interrupt the processing of an HTTP method being invoked.
		/// </remarks>
		public Task Interrupt() {
		  return Interrupt(CancellationToken.None);
		}
		
		public async Task Interrupt(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).InterruptAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Returns a collection of changes.
		/// </summary>
		///
		/// <remarks>
		/// This method returns a collection of changes. They are populated into the Resources collection.
		/// </remarks>
		///
		public Task ListChanges() {
		  return ListChanges(CancellationToken.None);
		}
		
		public async Task ListChanges(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).ListChangesAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Returns a list of children in a folder.
		/// </summary>
		///
		/// <remarks>
		/// Lists the children of the folder(s) defined in FolderIds. To list children for
		/// the root folder "root" may be used.
		///
		/// Be sure to check the ResourceMarker property to see if the results have been paginated.
		/// </remarks>
		/// 
		/// <param name="folderIds">A comma seperated list of folder identifiers or "root".</param>
		///
		public Task ListChildren(string folderIds) {
		  return ListChildren(folderIds, CancellationToken.None);
		}
		
		public async Task ListChildren(string folderIds, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).ListChildrenAsync(folderIds, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Lists the parent folder(s) of a file or folder.
		/// </summary>
		///
		/// <remarks>
		/// This method returns the parent folder(s) of the file or folder 
		/// resource identified in ResourceId.
		/// </remarks>
		/// 
		/// <param name="resourceId">The ID of the file or folder for which to list parents.</param>
		///
		public Task ListParents(string resourceId) {
		  return ListParents(resourceId, CancellationToken.None);
		}
		
		public async Task ListParents(string resourceId, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).ListParentsAsync(resourceId, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// List the permissions for a file or folder.
		/// </summary>
		///
		/// <remarks>
		/// Lists the permissions for the file(s) or folder(s) identified in ResourceId.
		/// </remarks>
		/// 
		/// <param name="resourceId">The identifier of the file or folder resource to list permissions for.</param>
		///
		public Task ListPermissions(string resourceId) {
		  return ListPermissions(resourceId, CancellationToken.None);
		}
		
		public async Task ListPermissions(string resourceId, CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).ListPermissionsAsync(resourceId, cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Lists files, folders, and/or shared drives.
		/// </summary>
		///
		/// <remarks>
		/// Lists the file and folder resources, shared drives, or both that currently exist for the current account. If SharedDrive is specified, only the
		/// specified shared drives file and folder resources are returned.
		///
		/// Resources returned may be filtered by setting the query filter using the 'q' query parameter with AddQueryParam. 
		/// 
		/// For example, to list .jpeg files only, use the value "mimeType = 'image/jpeg'" with the filter parameter
		/// 
		/// AddQueryParam('q', "mimeType = 'image/jpeg'");
		/// </remarks>
		///
		public Task ListResources() {
		  return ListResources(CancellationToken.None);
		}
		
		public async Task ListResources(CancellationToken cancellationToken) {
			try {
				await (this as IGoogledriveActions).ListResourcesAsync(cancellationToken);
			} catch (MailException ex) {
				throw new CloudStorageGoogledriveException(ex);
			}
		}
		/// <summary>
		/// Lists the revisions for a file resource.
		/// </summary>
		///
		/// <remarks>
		/// This method returns a list of revisions for the file resource identified in fileId.
		/// </remarks>
		/// 
		/// <param name="fileId">The ID of the file for which to list the revisions.</param>
		///
		public Task ListRevisions(string fileId) {
		  return ListRevisions(fileId, CancellationToken.None);
		}
		
		/* END METHODS */

	}
}
