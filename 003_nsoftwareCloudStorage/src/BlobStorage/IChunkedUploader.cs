/*
 * Per-stream callbacks keyed by a long stream id (incoming data, end, abort and close), plus
 * connection status, errors, logging, and closing the connection with a code and reason.
 */
namespace BlobStorage
{
	using System.Threading.Tasks;

	internal interface IChunkedUploader : ISslEvents
	{
		Task CloseConnectionAsync(int code, string reason);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		Task CloseWithErrorAsync(int code, string reason);
		void RaiseError(int code, string description);
		void LogQuic(int level, string message, string logType);
		void OnStreamAborted(long streamId);
		void OnStreamEnded(long streamId);
		Task ReceiveStreamDataAsync(long streamId, byte[] buffer, int offset, int count);
		void OnStreamClosed(long streamId);
	}
}
