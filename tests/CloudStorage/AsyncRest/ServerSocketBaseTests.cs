using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.AsyncRest
{
	// The async listening socket (ServerSocketBase over ProxyConnection): it binds on 127.0.0.1, accepts a
	// connection and hands its socket to the subclass, and refuses one when the subclass has no slot left.
	public class ServerSocketBaseTests
	{
		private sealed class Listener : ServerSocketBase
		{
			public bool HasSlot = true;
			public readonly List<string> Errors = new List<string>();
			public readonly TaskCompletionSource<string> Accepted = new TaskCompletionSource<string>();

			public Listener() : base(null, new object())
			{
			}

			protected internal override bool CanAcceptConnection()
			{
				return HasSlot;
			}

			protected internal override Task<bool> IsConnectionAllowedAsync(Socket socket)
			{
				socket.Send(Encoding.ASCII.GetBytes("hello\r\n"));
				Accepted.TrySetResult(((IPEndPoint)socket.RemoteEndPoint).Address.ToString());
				return Task.FromResult(true);
			}

			public override void FireError(int errorCode, string description)
			{
				lock (Errors) Errors.Add(description);
			}
		}

		private static async Task<Listener> StartAsync(bool hasSlot)
		{
			Listener listener = new Listener();
			listener.HasSlot = hasSlot;
			listener.SetLocalHost("127.0.0.1");
			listener.SetLocalPort(0);
			await listener.StartListeningAsync(true);
			return listener;
		}

		private static string ReadAll(int port)
		{
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, port);
				client.ReceiveTimeout = 5000;
				NetworkStream stream = client.GetStream();
				StringBuilder text = new StringBuilder();
				byte[] buffer = new byte[64];
				int read;
				while (!text.ToString().EndsWith("\n") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
					text.Append(Encoding.ASCII.GetString(buffer, 0, read));
				return text.ToString();
			}
		}

		[Fact]
		public async Task AcceptsAConnectionFrom127001AndHandsItsSocketOn()
		{
			Listener listener = await StartAsync(true);
			try
			{
				Assert.True(listener.GetTimeout());
				int port = listener.GetLocalPort();
				Assert.NotEqual(0, port);
				Assert.Equal("127.0.0.1", listener.GetLocalHost());
				string greeting = await Task.Run(() => ReadAll(port));
				Assert.Equal("hello\r\n", greeting);
				Assert.Equal("127.0.0.1", await listener.Accepted.Task);
			}
			finally
			{
				await listener.GetThreadCulture();
			}
			Assert.False(listener.GetTimeout());
		}

		[Fact]
		public async Task WithNoSlotLeftTheConnectionIsClosedAndTheErrorFired()
		{
			Listener listener = await StartAsync(false);
			try
			{
				int port = listener.GetLocalPort();
				string received = await Task.Run(() => ReadAll(port));
				Assert.Equal("", received);
				Assert.False(listener.Accepted.Task.IsCompleted);
				lock (listener.Errors) Assert.Contains("Out of connection slots.", listener.Errors);
			}
			finally
			{
				await listener.GetThreadCulture();
			}
		}
	}
}
