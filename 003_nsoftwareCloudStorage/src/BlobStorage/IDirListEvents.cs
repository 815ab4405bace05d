/*
 * Declares callbacks for a directory listing: an entry's name, directory flag, size and
 * last-modified text. Since it inherits only ISslEvents, it declares its own transfer, progress,
 * error and log events.
 */
namespace BlobStorage
{
	internal interface IDirListEvents : ISslEvents
	{
		void FireDirList(string name, bool isDir, long size, string lastModified);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireLog(int logLevel, string message, string logType);
		void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
