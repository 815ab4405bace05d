/*
 * A single resource listing callback on top of the transfer and SSL events; created and modified
 * times are long values.
 */
namespace BlobStorage
{
	internal interface IResourceCountEvents : IBaseTransferEvents, ISslEvents
	{
		void FireResourceList(string id, string name, int resourceType, long size, long created, long modified, string owner, string parentId, string path, int flags);
	}
}
