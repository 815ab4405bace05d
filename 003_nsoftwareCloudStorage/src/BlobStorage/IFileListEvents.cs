/*
 * Declares callbacks for listing application keys, buckets, files, metadata and upload parts. They
 * include fragment completion, where the interrupt array lets a handler hand a flag back to the
 * caller.
 */
namespace BlobStorage
{
	internal interface IFileListEvents : IBaseTransferEvents, ISslEvents
	{
		void FireAppKeyList(string id, string name, string capabilities, string bucketId, string namePrefix, long expiration);
		void FireBucketList(string id, string name, string bucketType, long revision);
		/// <summary>
		/// In this interface times arrive as long values (uploadTimestamp, expiration), not as
		/// strings.
		/// </summary>
		void FireFileList(string id, string name, string bucketId, long size, string contentType, long uploadTimestamp, long partCount, string checksum, string action);
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		void FireMetadataList(string name, string value, string resourceId, string resourceName);
		void FirePartList(int partNumber, string fileId, long size, long uploadTimestamp, string checksum);
	}
}
