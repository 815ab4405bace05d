/*
 * Share and resource listing callbacks with fragment completion, on top of the transfer and SSL
 * events; quota arrives as an int.
 */
namespace BlobStorage
{
	internal interface IShareEvents : IBaseTransferEvents, ISslEvents
	{
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireResourceList(string name, string path, string parentPath, int resourceType, string lastModified, long size, string eTag);
		void FireShareList(string name, string eTag, string lastModified, int quota);
	}
}
