/*
 * Listing callbacks for jobs, vaults, archive parts and multipart uploads, layered on the transfer
 * and SSL events.
 */
namespace BlobStorage
{
	internal interface IJobEvents : IBaseTransferEvents, ISslEvents
	{
		/// <summary>
		/// Job status arrives both as an int code and as a message string.
		/// </summary>
		void FireJobList(int action, string archiveId, long archiveSize, string archiveChecksum, bool completed, string completionDate, string creationDate, string description, string id, string retrievalByteRange, string tier, int statusCode, string statusMessage, string topic, long inventorySize);
		/// <summary>
		/// Part ranges arrive as separate rangeStart and rangeEnd long values.
		/// </summary>
		void FirePartList(string uploadId, string vaultName, string checksum, long rangeStart, long rangeEnd, string archiveId, string description);
		void FireVaultList(string vaultName, string creationDate, string lastInventoryDate, string resourceName, int archiveCount, long size);
		void FireMultipartUploadList(string uploadId, string vaultName, string archiveDescription, string creationDate, int partSize);
	}
}
