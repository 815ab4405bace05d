/*
 * Declares callbacks that report metadata fields by scope and template key, and resources with
 * owner, checksum, shared link, trashed flag and eTag. It also reports fragment completion.
 */
namespace BlobStorage
{
	internal interface IMetadataListEvents : IBaseTransferEvents, ISslEvents
	{
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireMetadataList(string scope, string templateKey, int fieldType, string fieldName, string fieldValue, string parentId);
		void FireResourceList(string id, string name, string parentId, int resourceType, string createdTime, string modifiedTime, long size, string ownerId, string checksum, string sharedLinkUrl, bool trashed, string eTag);
	}
}
