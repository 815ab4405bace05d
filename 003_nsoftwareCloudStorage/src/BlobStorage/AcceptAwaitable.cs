using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace BlobStorage
{
	/// <summary>
	/// A socket operation of a SocketAsyncEventArgs as something to await (AcceptOperation starts it):
	/// the connect of TcpClientConnection, the accept of ServerSocketBase, the send of DatagramSocket.
	/// </summary>
	internal sealed class AcceptAwaitable : INotifyCompletion
	{
		private static readonly Action Done = () => { };

		internal readonly SocketAsyncEventArgs EventArgs;
		private bool completed;
		private Action continuation;

		public AcceptAwaitable(SocketAsyncEventArgs eventArgs)
		{
			if (eventArgs == null) throw new ArgumentNullException("eventArgs");
			EventArgs = eventArgs;
			eventArgs.Completed += delegate
			{
				Action next = continuation ?? Interlocked.CompareExchange(ref continuation, Done, null);
				if (next != null) next();
			};
		}

		// before each operation
		internal void Reset()
		{
			completed = false;
			continuation = null;
		}

		// the operation ended at once (no Completed event follows)
		internal void SetCompleted()
		{
			completed = true;
		}

		public AcceptAwaitable GetAwaiter()
		{
			return this;
		}

		public bool IsCompleted
		{
			get { return completed; }
		}

		public void OnCompleted(Action next)
		{
			if (continuation == Done || Interlocked.CompareExchange(ref continuation, next, null) == Done)
			{
				System.Threading.Tasks.Task.Run(next);
			}
		}

		// the outcome: a socket error is thrown
		public void GetResult()
		{
			if (EventArgs.SocketError != SocketError.Success)
			{
				throw new SocketException((int)EventArgs.SocketError);
			}
		}
	}
}
