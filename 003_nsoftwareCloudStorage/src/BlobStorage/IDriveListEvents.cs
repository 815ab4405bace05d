/*
 * Drive and resource listing callbacks, with fragment completion, layered on the transfer and SSL
 * events.
 */
namespace BlobStorage
{
	internal interface IDriveListEvents : IBaseTransferEvents, ISslEvents
	{
		void FireDriveList(string id, string name, string description, int driveType, string owner, string webUrl);
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireResourceList(string id, string name, string parentId, string path, int resourceType, string createdTime, string modifiedTime, long size, string webUrl, bool deleted);
	}
}
