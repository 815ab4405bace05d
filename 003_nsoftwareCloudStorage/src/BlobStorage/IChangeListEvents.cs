/*
 * Declares callbacks for a change feed. They report changes, resources with their parent ids,
 * checksum and size, permissions and shared drives, with roles, types and restriction sets as int
 * codes.
 */
namespace BlobStorage
{
	internal interface IChangeListEvents : IBaseTransferEvents, ISslEvents
	{
		void FireChangeList(string changeId, string resourceId, bool removed, string time, int changeType);
		/// <summary>
		/// The interrupt array lets a handler pass a flag back to the caller through its element.
		/// </summary>
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FirePermissionList(string id, int role, int permissionType, string email, string domain, bool allowDiscovery);
		void FireResourceList(string id, string name, string parentIds, string mimeType, int resourceType, string createdTime, string modifiedTime, string checksum, long size, bool starred);
		void FireSharedDriveList(string id, string name, string createdTime, bool hidden, int restrictions, int capabilities);
	}
}
