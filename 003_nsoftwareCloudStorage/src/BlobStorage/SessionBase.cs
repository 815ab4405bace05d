using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BlobStorage {
// The base of AuthClient's redirect web server (HttpSession): listens on ServerSocketBase, keeps each accepted
// connection under an id and hands what it receives to ReceiveAsync, a line of the request head at a time.
internal abstract class SessionBase : ServerSocketBase {
	private Dictionary<string, Socket> connections = new Dictionary<string, Socket>();
	private int nextId = 0;
	private bool accepting = false;
	private bool connectPending = false;
	private int bufferSize = 4096;

	public SessionBase(AuthClient owner, object context) : base(owner, context) {
	}

	// whether a connection is kept until its request is answered
	protected internal void SetConnectPending(bool value) { connectPending = value; }

	// the receive buffer's size
	protected internal void SetBufferSize(int size) { bufferSize = size; }

	// whether the local host falls back to any address
	protected internal void SetUseAnyAddressFallback(bool value) { UseAnyAddressFallback = value; }

	// whether new connections are accepted
	protected internal async Task SetAcceptingAsync(bool value) {
		accepting = value;
		await Task.Yield();
	}

	protected internal void ResetSession() {
		lock (connections) {
			connections.Clear();
			nextId = 0;
		}
	}

	// close every connection
	protected internal async Task ConnectInternalAsync(bool graceful, bool wait) {
		string[] ids;
		lock (connections) {
			ids = new string[connections.Count];
			connections.Keys.CopyTo(ids, 0);
		}
		foreach (string id in ids) await CloseConnectionAsync(id);
	}

	private bool IsClosed(string connection) {
		lock (connections) return !connections.ContainsKey(connection);
	}

	protected internal bool IsClosed() {
		lock (connections) return connections.Count == 0;
	}

	// send data on a connection
	public async Task SendToConnectionAsync(string connection, byte[] data) {
		Socket socket;
		lock (connections) {
			if (!connections.TryGetValue(connection, out socket)) throw new MailException(0, "No such connection: " + connection);
		}
		await Task.Factory.FromAsync(socket.BeginSend(data, 0, data.Length, SocketFlags.None, null, null), socket.EndSend);
	}

	// close a connection
	public async Task CloseConnectionAsync(string connection) {
		Socket socket;
		lock (connections) {
			if (!connections.TryGetValue(connection, out socket)) return;
			connections.Remove(connection);
		}
		try {
			socket.Shutdown(SocketShutdown.Both);
		} catch (Exception) {
		}
		socket.Close();
		await Task.Yield();
	}

	protected internal virtual bool CanReceive() { return accepting; }

	protected internal virtual void AllowAll(string host, int port, bool[] accept) { accept[0] = accepting; }

	protected internal abstract Task ReceiveAsync(string connection, byte[] data, bool whole);

	protected internal override bool CanAcceptConnection() { return CanReceive(); }

	protected internal override async Task<bool> IsConnectionAllowedAsync(Socket socket) {
		bool[] accept = new bool[] { true };
		AllowAll(ThreadUtil.GetPeerAddress(socket), ThreadUtil.GetPeerPort(socket), accept);
		if (!accept[0]) return false;
		string id;
		lock (connections) {
			id = (++nextId).ToString();
			connections[id] = socket;
		}
		Task reader = Task.Run(() => ReadAsync(id, socket));
		await Task.Yield();
		return true;
	}

	private async Task ReadAsync(string id, Socket socket) {
		try {
			byte[] buffer = new byte[bufferSize];
			ByteBuffer2 head = new ByteBuffer2();
			while (true) {
				int read = await Task.Factory.FromAsync(socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, null, null), socket.EndReceive);
				if (read <= 0) break;
				head.AppendRange(buffer, 0, read);
				if (ByteSlicer.GetDefaultString(head.ToArray()).IndexOf("\r\n\r\n", StringComparison.Ordinal) >= 0) break;
			}
			string[] lines = ByteSlicer.GetDefaultString(head.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None);
			foreach (string line in lines) {
				if (IsClosed(id)) break;
				await ReceiveAsync(id, ByteSlicer.GetDefaultBytes(line), true);
			}
			if (!connectPending) await CloseConnectionAsync(id);
		} catch (Exception ex) {
			FireError(0, MailException.DescribeError(ex));
			await CloseConnectionAsync(id);
		}
	}
}
}
