namespace BlobStorage
{
	/// <summary>
	/// The socket side of an async connection, as the streams that read from it see it.
	/// </summary>
	internal interface ISocketTransport
	{
		// read what the socket has into the connection's buffers
		void ReadAvailable();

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
		object GetSocket();
		byte[] GetEol();
		void SetEol(byte[] eol);
		void SetRecordLength(int recordLength);
		bool IsSingleLine();
		void SetSingleLine(bool singleLine);
		void SetResponsePending(bool responsePending);
		System.Threading.Tasks.Task SetReceivingAsync(bool receive);
		System.Threading.Tasks.Task RunSessionAsync(bool connect, bool wait);
		System.Threading.Tasks.Task SendAllAsync(byte[] buffer, int offset, int length);
		System.Threading.Tasks.Task SendAllAsync(byte[] buffer, int offset, int length, int timeout);
		System.Threading.Tasks.Task AttachTransformAsync(IAsyncStreamReader session);
		System.Threading.Tasks.Task ReleaseTransformAsync();
		System.Threading.Tasks.Task FlushAsync();
	}
}
