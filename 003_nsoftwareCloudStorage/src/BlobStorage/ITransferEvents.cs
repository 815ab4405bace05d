/*
 * Connection callbacks for connected, status, incoming data with an end-of-message flag,
 * disconnected, error and ready-to-send, on top of ISslEvents.
 */
namespace BlobStorage
{
	internal interface ITransferEvents : ISslEvents
	{
		void OnConnected(int statusCode, string description);
		void OnConnectionStatus(string connectionEvent, int statusCode, string description);
		void OnDataIn(byte[] data, bool endOfMessage);
		void OnDisconnected(int statusCode, string description);
		void OnError(int errorCode, string description);
		void OnReadyToSend();
	}
}
