/*
 * Resource and shared link listing callbacks with fragment completion, on top of the transfer and
 * SSL events.
 */
namespace BlobStorage
{
	internal interface ISharedLinkEvents : IBaseTransferEvents, ISslEvents
	{
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireResourceList(string id, string name, string path, int resourceType, string modifiedTime, long size, int flags, string revision, string contentHash, bool deleted);
		/// <summary>
		/// visibility and accessLevel arrive as raw ints, and expires as a string.
		/// </summary>
		void FireSharedLinkList(string id, string url, string name, string path, int visibility, int accessLevel, string expires);
	}
}
