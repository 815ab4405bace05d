namespace BlobStorage
{
	/// <summary>
	/// The socket side of an async connection, as the streams that read from it see it.
	/// </summary>
	internal interface ISocketTransport
	{
		// read what the socket has into the connection's buffers
		void bK();

		// --- what ProxyConnection asks of its connection (TcpClientConnection over BufferedSocketChannel)
		System.Threading.Tasks.Task SetRemoteHostAsync(string host);
		void SetRemotePort(int port);
		string GetRemoteAddress();
		string GetLocalAddress();
		void SetLocalHost(string host);
		int GetLocalPort();
		void SetLocalPort(int port);
		void SetIPv6Enabled(bool value);
		bool IsIPv6Enabled();
		void SetIPVersion(int value);
		int GetIPVersion();
		int CheckReady();
		void ResizeBuffers(int size);
		void SetBlocking(bool value);
		bool IsBlocking();
		bool IsSuspended();
		void SetSuspended(bool value);
		bool IsReconnectOnFail();
		void SetReconnectOnFail(bool value);
		bool IsAutoRead();
		void SetAutoRead(bool value);
		bool IsFlagged();
		void SetFlagged(bool value);
		bool IsPreserveState();
		void SetPreserveState(bool value);
		void SetNeedsFlush(bool value);
		long GetMaxTransferRate();
		void SetMaxTransferRate(long value);
		void ReplaceSocket(System.Net.Sockets.Socket socket);
		object gO();
		byte[] bt();
		void gv(byte[] eol);
		void Oz(int recordLength);
		bool gu();
		void Od(bool singleLine);
		void gM(bool responsePending);
		System.Threading.Tasks.Task gw(bool receive);
		System.Threading.Tasks.Task RunSessionAsync(bool connect, bool wait);
		System.Threading.Tasks.Task p(byte[] buffer, int offset, int length);
		System.Threading.Tasks.Task q(byte[] buffer, int offset, int length, int timeout);
		System.Threading.Tasks.Task gR(IAsyncStreamReader session);
		System.Threading.Tasks.Task ReleaseTransformAsync();
		System.Threading.Tasks.Task FlushAsync();
	}
}
