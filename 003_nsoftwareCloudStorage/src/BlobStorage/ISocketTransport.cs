namespace BlobStorage
{
	/// <summary>
	/// The socket side of an async connection, as the streams that read from it see it.
	/// </summary>
	internal interface ISocketTransport
	{
		// read what the socket has into the connection's buffers
		void bK();
	}
}
