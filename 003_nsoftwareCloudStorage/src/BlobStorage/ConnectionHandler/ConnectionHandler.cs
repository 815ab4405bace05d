/*
 * Connection that stores the connection id it is created with, so one endpoint can hold many of
 * them by key.
 */
namespace BlobStorage
{
	internal sealed class ConnectionHandler : QuicConnection
	{
		public ConnectionHandler(object owner, object syncRoot, QuicEndpoint endpoint, string connectionId) :
			base(owner, syncRoot, endpoint)
		{
			this.ConnectionId = "";
			ConnectionId = connectionId;
		}
	}
}
