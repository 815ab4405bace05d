using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BlobStorage
{
	/// <summary>
	/// The small web server an OAuth authorization runs on the local host to receive the browser's
	/// redirect: each request's path and query go to the OAuth component, which answers on the connection.
	/// </summary>
	internal sealed class WebServer : TcpListenerBase
	{
		private OAuthAuthorizer owner;
		private Dictionary<string, Socket> connections = new Dictionary<string, Socket>();
		private int nextId = 0;
		private bool waiting = false;
		private bool useHttps = false;
		private List<KeyValuePair<string, string>> pending = new List<KeyValuePair<string, string>>();

		public WebServer(OAuthAuthorizer owner, object syncRoot) : base(owner, syncRoot)
		{
			this.owner = owner;
		}

		// whether the server waits for the browser's redirect
		public void I(bool value)
		{
			waiting = value;
		}

		public bool T()
		{
			return waiting;
		}

		// while waiting: handle the browser requests received so far on this (the waiting) thread
		public void Kl()
		{
			KeyValuePair<string, string>[] received;
			lock (pending)
			{
				received = pending.ToArray();
				pending.Clear();
			}
			foreach (KeyValuePair<string, string> request in received) owner.HandleRedirect(request.Key, request.Value);
			if (received.Length == 0) Thread.Sleep(10);
		}

		public bool aY()
		{
			return useHttps;
		}

		public void ax(bool value)
		{
			useHttps = value;
		}

		// listen on host and port (0: any free port)
		public void gz(string host, int port)
		{
			SetLocalHost(host);
			SetLocalPort(port);
			SetListening(true);
		}

		// stop listening
		public void a()
		{
			waiting = false;
			SetListening(false);
		}

		// send data on a connection
		public void n(string connection, byte[] data)
		{
			Socket socket;
			lock (connections)
			{
				if (!connections.TryGetValue(connection, out socket)) throw new MailProtocolException(0, "No such connection: " + connection);
			}
			socket.Send(data);
		}

		// close a connection
		public void B(string connection)
		{
			Socket socket;
			lock (connections)
			{
				if (!connections.TryGetValue(connection, out socket)) return;
				connections.Remove(connection);
			}
			try
			{
				socket.Shutdown(SocketShutdown.Both);
			}
			catch (Exception)
			{
			}
			socket.Close();
		}

		protected internal override bool HasConnectionSlot()
		{
			return true;
		}

		protected internal override bool HandleConnection(Socket connection)
		{
			string id;
			lock (connections)
			{
				id = (++nextId).ToString();
				connections[id] = connection;
			}
			Thread reader = new Thread(() => ReadRequest(id, connection));
			reader.IsBackground = true;
			reader.Start();
			return true;
		}

		private void ReadRequest(string id, Socket connection)
		{
			try
			{
				connection.ReceiveTimeout = GetTimeout() > 0 ? GetTimeout() * 1000 : 0;
				StringBuilder head = new StringBuilder();
				byte[] buffer = new byte[4096];
				while (head.ToString().IndexOf("\r\n\r\n", StringComparison.Ordinal) < 0)
				{
					int read = connection.Receive(buffer);
					if (read <= 0) break;
					head.Append(Encoding.ASCII.GetString(buffer, 0, read));
				}
				string[] requestLine = head.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
				if (requestLine.Length < 2)
				{
					B(id);
					return;
				}
				if (waiting)
				{
					lock (pending) pending.Add(new KeyValuePair<string, string>(id, requestLine[1]));
				}
				else
				{
					owner.HandleRedirect(id, requestLine[1]);
				}
			}
			catch (Exception ex)
			{
				FireError(0, MailProtocolException.DescribeError(ex));
				B(id);
			}
		}
	}
}
