using System.Threading;
using System.Threading.Tasks;

namespace nsoftware.@async.CloudStorage {
	// The Googledrive component's methods its public shortcut methods call (each checks the licence, waits for its
	// method's turn and runs the engine's request).
	internal interface IGoogledriveActions {
		Task AddParentsAsync(string resourceId, string parentIds, CancellationToken cancellationToken);
		Task AddQueryParamAsync(string name, string value, CancellationToken cancellationToken);
		Task<string> AddSharedDriveMemberAsync(string sharedDriveId, int role, int permissionType, string email, CancellationToken cancellationToken);
		Task AuthorizeAsync(CancellationToken cancellationToken);
		Task CalcAuthorizationAsync(CancellationToken cancellationToken);
		Task<string> ConfigAsync(string configurationString, CancellationToken cancellationToken);
		Task<string> CopyResourceAsync(string resourceId, string newName, string parentIds, CancellationToken cancellationToken);
		Task<string> CreateFolderAsync(string name, string parentIds, CancellationToken cancellationToken);
		Task<string> CreateSharedDriveAsync(string name, string requestId, CancellationToken cancellationToken);
		Task DeleteResourceAsync(string resourceId, CancellationToken cancellationToken);
		Task DeleteSharedDriveAsync(string sharedDriveId, CancellationToken cancellationToken);
		Task DownloadFileAsync(string resourceId, string mimeType, CancellationToken cancellationToken);
		Task EmptyTrashAsync(CancellationToken cancellationToken);
		Task GetAccountInfoAsync(CancellationToken cancellationToken);
		Task GetCurrentChangeMarkerAsync(CancellationToken cancellationToken);
		Task GetPermissionInfoAsync(string resourceId, string permissionId, CancellationToken cancellationToken);
		Task GetResourceInfoAsync(string resourceIds, CancellationToken cancellationToken);
		Task GetSharedDriveInfoAsync(string sharedDriveId, CancellationToken cancellationToken);
		Task GetUploadStatusAsync(CancellationToken cancellationToken);
		Task InterruptAsync(CancellationToken cancellationToken);
		Task ListChangesAsync(CancellationToken cancellationToken);
		Task ListChildrenAsync(string folderIds, CancellationToken cancellationToken);
		Task ListParentsAsync(string resourceId, CancellationToken cancellationToken);
		Task ListPermissionsAsync(string resourceId, CancellationToken cancellationToken);
		Task ListResourcesAsync(CancellationToken cancellationToken);
	}
}
