using System.Net.Sockets;

namespace BlobStorage
{
	/// <summary>
	/// Starts a socket operation on an AcceptAwaitable: P connects (to the args' RemoteEndPoint), h accepts
	/// (into the args' AcceptSocket), q sends (the args' buffer).
	/// </summary>
	internal static class AcceptOperation
	{
		public static AcceptAwaitable P(Socket socket, AcceptAwaitable awaitable)
		{
			awaitable.Reset();
			if (!socket.ConnectAsync(awaitable.EventArgs)) awaitable.SetCompleted();
			return awaitable;
		}

		public static AcceptAwaitable h(Socket socket, AcceptAwaitable awaitable)
		{
			awaitable.Reset();
			if (!socket.AcceptAsync(awaitable.EventArgs)) awaitable.SetCompleted();
			return awaitable;
		}

		public static AcceptAwaitable q(Socket socket, AcceptAwaitable awaitable)
		{
			awaitable.Reset();
			bool pending = socket.RemoteEndPoint == null && awaitable.EventArgs.RemoteEndPoint != null ? socket.SendToAsync(awaitable.EventArgs) : socket.SendAsync(awaitable.EventArgs);
			if (!pending) awaitable.SetCompleted();
			return awaitable;
		}
	}
}
