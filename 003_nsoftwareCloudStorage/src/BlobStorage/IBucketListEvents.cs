/*
 * Declares callbacks that report listed buckets, metadata name and value pairs, objects with their
 * owner, upload and version details, and prefixes tied to a bucket name.
 */
namespace BlobStorage
{
	internal interface IBucketListEvents : IBaseTransferEvents, ISslEvents
	{
		void FireBucketList(string bucketName, string creationDate, string ownerId, string ownerName);
		void FireMetadataList(string name, string value);
		void FireObjectList(string bucketName, string objectName, string lastModified, long size, string eTag, string ownerId, string ownerName, string uploadId, string versionId, bool latestVersion, bool deleted);
		void FirePrefixList(string prefix, string bucketName);
	}
}
