/*
 * Extends IObjectListEvents with part listing and fragment completion.
 */
namespace BlobStorage
{
	internal interface IPartListEvents : IObjectListEvents, IBaseTransferEvents, ISslEvents
	{
		void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt);
		/// <summary>
		/// A part is reported by number, together with its upload id, object name and bucket name.
		/// </summary>
		void FirePartList(int partNumber, string eTag, string lastModified, long size, string uploadId, string objectName, string bucketName);
	}
}
