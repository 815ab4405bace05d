/*
 * Declares callbacks that report items with drive and parent ids, shared links with scope, expiry,
 * password and access settings, user records, and per-user permissions on a resource.
 */
namespace BlobStorage
{
	internal interface IItemListEventsV2 : IBaseTransferEvents, ISslEvents
	{
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireItemList(string id, string name, string path, string parentId, string driveId, int itemType, string createdTime, string modifiedTime, string mimeType, string eTag, long size);
		void FireLinkList(string id, string url, string resourceId, int scope, int linkType, string expiration, string password, bool preventDownload, int accessLevel, int permissions, bool allowEdit);
		/// <summary>
		/// A user's rights on one resource come as separate boolean flags, one for each action:
		/// download, preview, upload, comment, rename, delete, share and changing share access.
		/// </summary>
		void FirePermissionList(string userId, string resourceId, bool canDownload, bool canPreview, bool canUpload, bool canComment, bool canRename, bool canDelete, bool canShare, bool canSetShareAccess);
		void FireUserList(string id, string name, string email, string login, string role, string status);
	}
}
