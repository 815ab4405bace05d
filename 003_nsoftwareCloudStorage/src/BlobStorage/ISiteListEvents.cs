/*
 * Site, document library and resource listing callbacks with fragment completion, on top of the
 * transfer and SSL events.
 */
namespace BlobStorage
{
	internal interface ISiteListEvents : IBaseTransferEvents, ISslEvents
	{
		void FireDocumentLibraryList(string id, string name, string description, string webUrl, string createdTime);
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireResourceList(string id, string name, string parentId, int resourceType, string createdTime, string modifiedTime, long size, string webUrl, bool deleted);
		void FireSiteList(string id, string name, string webUrl);
	}
}
