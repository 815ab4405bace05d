using System;
using System.Security;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

using BlobStorage;
using nsoftware.CloudStorage;

namespace nsoftware.@async.CloudStorage {
	public partial class Googledrive : Component, IResourceListEvents, IBaseTransferEvents, ISslEvents {
		public async Task<string> ConfigAsync(string configurationString, CancellationToken cancellationToken = default(CancellationToken)) {
			if (configurationString == "NodeID")
				return NodeIdentity.GetNodeId();
			else if (configurationString == "BuildInfo")
				return "22.0.8669";
			else if (configurationString == "MajorVersion")
				return "22";
			else if (configurationString == "LicenseInfo")
				return LicenseHelper.a(42, typeof(Googledrive), rtk, "");
			else if (configurationString != null && configurationString.TrimStart(new char[0]).StartsWith("UseFIPSCompliantAPI", StringComparison.CurrentCultureIgnoreCase) && configurationString.IndexOf('=') > 0)
				LicenseHelper.R(rtk);

			RTKCheck();

			if (!disposed) await ConfigGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				var configurationStringValue = await obj.ConfigureAsync(configurationString);
				var configValue = configurationStringValue;

				return configValue;
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) ConfigGuard.Release();
			}
		}

		/// <summary>Copies the resource.
		/// </summary>
		/// <param name="resourceId">The ID of the resource to copy.</param>
		/// <param name="newName">The name for the new resource.</param>
		/// <param name="parentIds">The new destination folder(s) for the resource.</param>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		/// <returns>An ID representing the resource that was copied.</returns>
		public async Task<string> CopyResourceAsync(string resourceId, string newName, string parentIds, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await CopyResourceGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				var copyResourceId = await obj.CopyResource(resourceId, newName, parentIds);
				var resultId = copyResourceId;

				return resultId;
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) CopyResourceGuard.Release();
			}
		}

		/// <summary>Creates a folder on Google Drive.
		/// </summary>
		/// <param name="name">The name of the folder to be created.</param>
		/// <param name="parentIds">The parent folder id(s) of the folder to be created. If not specified, the Drive root is used.</param>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		/// <returns>The ID of the resource created on the Drive.</returns>
		public async Task<string> CreateFolderAsync(string name, string parentIds, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await CreateFolderGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				var resourceId = await obj.CreateFolder(name, parentIds);
				var folderId = resourceId;

				return folderId;
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) CreateFolderGuard.Release();
			}
		}

		/// <summary>Creates a shared drive with the given name and returns its ID.
		/// </summary>
		/// <param name="name">The name of the shared drive.</param>
		/// <param name="requestId">Used to ensure idempotence of shared-drive creation. The caller must supply the same requestId so retries with the same requestId return the same resource.</param>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		/// <returns>A string that specifies the ID of the created shared drive, if the function succeeded.</returns>
		public async Task<string> CreateSharedDriveAsync(string name, string requestId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await CreateSharedDriveGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				var createSharedDriveId = await obj.CreateSharedDrive(name, requestId);
				var driveId = createSharedDriveId;

				return driveId;
			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) CreateSharedDriveGuard.Release();
			}
		}

		/// <summary>Deletes the specified resource. If the resource points to a folder, it will be recursively deleted.
		/// </summary>
		/// <param name="resourceId">The ID of the resource to delete.</param>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		public async Task DeleteResourceAsync(string resourceId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await DeleteResourceGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.DeleteResource(resourceId);

			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) DeleteResourceGuard.Release();
			}
		}

		/// <summary>Deletes the specified shared drive.
		/// </summary>
		/// <param name="sharedDriveId">The ID of the shared drive to delete.</param>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		public async Task DeleteSharedDriveAsync(string sharedDriveId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await DeleteSharedDriveGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.DeleteSharedDrive(sharedDriveId);

			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) DeleteSharedDriveGuard.Release();
			}
		}

		/// <summary>Downloads a Drive resource to a local file.
		/// </summary>
		/// <param name="resourceId">The ID of the resource to download.</param>
		/// <param name="mimeType">The MIME type to use when exporting/converting Google Workspace documents. If an empty string is provided, the default MIME type will be used.</param>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		public async Task DownloadFileAsync(string resourceId, string mimeType, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await DownloadFileGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.DownloadResource(resourceId, mimeType);

			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) DownloadFileGuard.Release();
			}
		}

		/// <summary>Permanently deletes all files and folders in the trash. This operation is not undoable.
		/// </summary>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		public async Task EmptyTrashAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await EmptyTrashGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.EmptyTrash();

			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) EmptyTrashGuard.Release();
			}
		}

		/// <summary>Get account information.
		/// </summary>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		public async Task GetAccountInfoAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await GetAccountInfoGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.AboutFetchStateMachine();

			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) GetAccountInfoGuard.Release();
			}
		}

		/// <summary>Get the current change marker.
		/// </summary>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		public async Task GetCurrentChangeMarkerAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await GetCurrentChangeMarkerGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.StartPageTokenStateMachine();

			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) GetCurrentChangeMarkerGuard.Release();
			}
		}

		/// <summary>Removes the specified permission, or all permissions if no ID is provided.
		/// </summary>
		/// <param name="resourceId">The ID of the resource from which the permission(s) will be removed.</param>
		/// <param name="permissionId">The ID of the permission to delete. If not specified, all permissions on the resource will be removed.</param>
		/// <param name="cancellationToken">A CancellationToken to observe.</param>
		public async Task RemovePermissionAsync(string resourceId, string permissionId, CancellationToken cancellationToken = default(CancellationToken)) {
			RTKCheck();

			if (!disposed) await RemovePermissionGuard.WaitAsync(cancellationToken);
			try {
				obj.I(cancellationToken);

				await obj.RemoveSharedDriveMember(resourceId, permissionId);

			}
			catch (MailException e) {
				CheckCancelException(e);
				throw new CloudStorageGoogledriveException(e);
			}
			finally {
				obj.I(CancellationToken.None);
				if (!disposed) RemovePermissionGuard.Release();
			}
		}
	} 
	
}
