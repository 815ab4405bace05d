/*
 * Declares the callbacks a blob listing uses to report blobs, block lists, containers, metadata
 * entries and prefixes. It adds these to the members it inherits from IBaseTransferEvents and
 * ISslEvents.
 */
namespace BlobStorage
{
	internal interface IBlobListEvents : IBaseTransferEvents, ISslEvents
	{
		void FireBlobList(string name, string snapshot, int blobType, string contentType, long size, string eTag, string lastModified, string leaseState, string leaseStatus, bool isDeleted, bool isCurrent, int accessTier);
		/// <summary>
		/// Because interrupt is an array, a handler can set its element and the caller sees that
		/// value once the call returns.
		/// </summary>
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireBlockList(string blockId, int blockType, int size);
		void FireContainerList(string name, string eTag, string lastModified, bool hasPolicy, int leaseState);
		void FireMetadataList(string name, string value, string containerName, string blobName, string snapshot);
		void FirePrefixList(string prefix);
	}
}
