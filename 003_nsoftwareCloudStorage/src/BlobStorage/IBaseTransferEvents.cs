/*
 * Transfer callbacks for start, progress, data, end, headers, logging and errors, added to the SSL
 * events of ISslEvents; several list-event interfaces in this namespace extend it.
 */
namespace BlobStorage
{
	internal interface IBaseTransferEvents : ISslEvents
	{
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		void FireLog(int logLevel, string message, string logType);
		void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
