// Built once ProxyConnection, TcpClientConnection and TransferClient are in the build (async.items.props): they
// wait for HandshakeState, HandshakeContext, ClientHandshake, SslConnection and ProxyCredential.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Async
{
	// The async transport chain (TransferClient over ProxyConnection, TcpClientConnection and its
	// BufferedSocketChannel) against a small HTTP server on 127.0.0.1 that the test starts.
	public class AsyncTransportTests
	{
		// a one-request HTTP/1.0 server: it answers what it read with a fixed status, two headers and a body
		// that echoes the request line
		internal sealed class OneShotHttpServer : IDisposable
		{
			private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			public readonly Task Served;
			public string RequestText = "";
			public string TunnelRequest = "";
			private readonly bool asProxy;

			public OneShotHttpServer(bool asProxy = false)
			{
				this.asProxy = asProxy;
				listener.Start();
				Served = Task.Run(() => Serve());
			}

			public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

			private void Serve()
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					byte[] buffer = new byte[4096];
					if (asProxy)
					{
						TunnelRequest = ReadHead(stream, buffer);
						byte[] established = Encoding.ASCII.GetBytes("HTTP/1.0 200 Connection established\r\nProxy-Agent: test\r\n\r\n");
						stream.Write(established, 0, established.Length);
					}
					StringBuilder request = new StringBuilder();
					while (!request.ToString().Contains("\r\n\r\n"))
					{
						int read = stream.Read(buffer, 0, buffer.Length);
						if (read <= 0) break;
						request.Append(Encoding.ASCII.GetString(buffer, 0, read));
					}
					RequestText = request.ToString();
					string requestLine = RequestText.Split(new[] { "\r\n" }, StringSplitOptions.None)[0];
					string body = "you asked: " + requestLine + "\r\n";
					string response = "HTTP/1.0 203 Served Here\r\nX-Test: chain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body;
					byte[] bytes = Encoding.ASCII.GetBytes(response);
					stream.Write(bytes, 0, bytes.Length);
					stream.Flush();
				}
			}

			private static string ReadHead(NetworkStream stream, byte[] buffer)
			{
				StringBuilder head = new StringBuilder();
				while (!head.ToString().Contains("\r\n\r\n"))
				{
					int read = stream.Read(buffer, 0, 1);
					if (read <= 0) break;
					head.Append((char)buffer[0]);
				}
				return head.ToString();
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}

		// the owner's events of a connection
		internal sealed class TransferEvents : ITransferEvents
		{
			public readonly List<string> Log = new List<string>();
			public void OnConnected(int statusCode, string description) { lock (Log) Log.Add("connected " + statusCode); }
			public void OnConnectionStatus(string connectionEvent, int statusCode, string description) { lock (Log) Log.Add("status " + connectionEvent); }
			public void OnDataIn(byte[] data, bool endOfMessage) { lock (Log) Log.Add("data " + Encoding.ASCII.GetString(data) + (endOfMessage ? "|eol" : "")); }
			public void OnDisconnected(int statusCode, string description) { lock (Log) Log.Add("disconnected " + statusCode); }
			public void OnError(int errorCode, string description) { lock (Log) Log.Add("error " + errorCode); }
			public void OnReadyToSend() { }
			public void FireSSLStatus(string message) { }
			public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
		}

		[Fact]
		public void TransferClientSendsACommandAndReadsTheReplyLinesOverTheSocketChannel()
		{
			using (OneShotHttpServer server = new OneShotHttpServer())
			{
				TransferEvents events = new TransferEvents();
				TransferClient client = new TransferClient(events, new object());
				Task.Run(async () =>
				{
					await client.ConnectAsync("127.0.0.1", server.Port);
					client.RT(Defaults.CrLfBytes);
					await client.Rs(false);
					await client.SendHeadersAsync("GET /chain HTTP/1.0", "\r\n\r\n");
					Assert.Equal("HTTP/1.0 203 Served Here", client.receivedLine);
					await client.ResetState3();
					Assert.Equal("X-Test: chain", client.receivedLine);
					await client.ResetState3();
					Assert.StartsWith("Content-Length: ", client.receivedLine);
					await client.ResetState3();
					Assert.Equal("", client.receivedLine);
					await client.ResetState3();
					Assert.Equal("you asked: GET /chain HTTP/1.0", client.receivedLine);
				}).ContinueWith(t => { if (t.Exception != null) lock (events.Log) throw new Exception(string.Join(";", events.Log) + " :: " + t.Exception.InnerException.Message); }).GetAwaiter().GetResult();
				Assert.True(server.Served.Wait(5000));
				Assert.StartsWith("GET /chain HTTP/1.0\r\n\r\n", server.RequestText);
				// the close is reported on the channel's thread, after the lines: the log is read under its lock
				lock (events.Log) Assert.Contains("connected 0", events.Log);
			}
		}

		// a server that answers with its lines and closes at once: every line that came is read before the
		// close is reported (a hundred connections of a thousand lines, so the close comes at different points
		// of the reading, also while the client has just asked for its next line)
		[Fact]
		public void LinesThatCameBeforeTheRemoteCloseAreReadBeforeTheClose()
		{
			for (int round = 0; round < 100; round++)
			{
				TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				Task served = Task.Run(() =>
				{
					using (TcpClient peer = listener.AcceptTcpClient())
					{
						NetworkStream stream = peer.GetStream();
						int got;
						while ((got = stream.ReadByte()) >= 0 && got != '\n') { }
						StringBuilder text = new StringBuilder();
						for (int i = 0; i < 1000; i++) text.Append("line " + i + "\r\n");
						byte[] lines = Encoding.ASCII.GetBytes(text.ToString());
						stream.Write(lines, 0, lines.Length);
					}
				});
				try
				{
					TransferEvents events = new TransferEvents();
					TransferClient client = new TransferClient(events, new object());
					List<string> read = new List<string>();
					Task<MailException> reading = Task.Run(async () =>
					{
						await client.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
						client.RT(Defaults.CrLfBytes);
						await client.Rs(false);
						try
						{
							await client.SendHeadersAsync("GO", "\r\n");
							while (true)
							{
								read.Add(client.receivedLine);
								await client.ResetState3();
							}
						}
						catch (MailException error)
						{
							return error;
						}
					});
					Assert.True(reading.Wait(20000));
					MailException end = reading.Result;
					Assert.Equal(1000, read.Count);
					Assert.Equal("line 999", read[999]);
					Assert.Equal(32000, end.GetCode());
					Assert.True(served.Wait(5000));
				}
				finally
				{
					listener.Stop();
				}
			}
		}

		// the connection reaches the server through an HTTP proxy (Firewall type 1): the CONNECT request
		// names the remote host, and the reply lines come through the tunnel
		[Fact]
		public void ConnectionGoesThroughAnHttpTunnelFirewall()
		{
			using (OneShotHttpServer proxy = new OneShotHttpServer(true))
			{
				TransferEvents events = new TransferEvents();
				TransferClient client = new TransferClient(events, new object());
				FirewallSettings firewall = new FirewallSettings();
				firewall.SetFirewallType(1);
				firewall.SetHost("127.0.0.1");
				firewall.SetPort(proxy.Port);
				firewall.SetUser("user");
				firewall.SetPassword("secret");
				client.SetProxySettings(firewall);
				Task.Run(async () =>
				{
					await client.ConnectAsync("backend.test", 8080);
					client.RT(Defaults.CrLfBytes);
					await client.Rs(false);
					await client.SendHeadersAsync("GET /tunnel HTTP/1.0", "\r\n\r\n");
					Assert.Equal("HTTP/1.0 203 Served Here", client.receivedLine);
				}).GetAwaiter().GetResult();
				Assert.True(proxy.Served.Wait(5000));
				Assert.StartsWith("CONNECT backend.test:8080 HTTP/1.0\r\n", proxy.TunnelRequest);
				Assert.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret")) + "\r\n", proxy.TunnelRequest);
				Assert.Contains("Host: backend.test:8080\r\n", proxy.TunnelRequest);
				Assert.StartsWith("GET /tunnel HTTP/1.0", proxy.RequestText);
				lock (events.Log) Assert.Contains("status Firewall connection complete.", events.Log);
			}
		}

		// a refusing proxy ends the connect with the firewall error
		[Fact]
		public void FirewallRefusalFailsTheConnect()
		{
			TcpListener refusing = new TcpListener(IPAddress.Loopback, 0);
			refusing.Start();
			int port = ((IPEndPoint)refusing.LocalEndpoint).Port;
			Task served = Task.Run(() =>
			{
				using (TcpClient peer = refusing.AcceptTcpClient())
				{
					NetworkStream stream = peer.GetStream();
					byte[] one = new byte[1];
					StringBuilder head = new StringBuilder();
					while (!head.ToString().Contains("\r\n\r\n") && stream.Read(one, 0, 1) > 0) head.Append((char)one[0]);
					byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 407 Proxy Authentication Required\r\n\r\n");
					stream.Write(reply, 0, reply.Length);
					Thread.Sleep(200);
				}
			});
			try
			{
				TransferClient client = new TransferClient(new TransferEvents(), new object());
				FirewallSettings firewall = new FirewallSettings();
				firewall.SetFirewallType(1);
				firewall.SetHost("127.0.0.1");
				firewall.SetPort(port);
				client.SetProxySettings(firewall);
				MailException error = Assert.ThrowsAny<MailException>(() => client.ConnectAsync("backend.test", 80).GetAwaiter().GetResult());
				Assert.Equal(118, error.GetCode());
				Assert.Contains("407", error.GetMessage());
				Assert.False(client.IsConnected());
			}
			finally
			{
				served.Wait(5000);
				refusing.Stop();
			}
		}

		// SOCKS5 (Firewall type 3) and SOCKS4a (type 10): the proxy reads the request, answers it, and the
		// reply lines come through the tunnel
		[Theory]
		[InlineData(3)]
		[InlineData(10)]
		public void ConnectionGoesThroughASocksFirewall(int firewallType)
		{
			TcpListener socks = new TcpListener(IPAddress.Loopback, 0);
			socks.Start();
			int port = ((IPEndPoint)socks.LocalEndpoint).Port;
			string target = null;
			Task served = Task.Run(() =>
			{
				using (TcpClient peer = socks.AcceptTcpClient())
				{
					NetworkStream stream = peer.GetStream();
					Func<int, byte[]> read = count =>
					{
						byte[] data = new byte[count];
						int done = 0;
						while (done < count) done += stream.Read(data, done, count - done);
						return data;
					};
					if (firewallType == 3)
					{
						byte[] greeting = read(2);
						read(greeting[1]);
						stream.Write(new byte[] { 5, 0 }, 0, 2);
						byte[] head = read(5);
						byte[] name = read(head[4]);
						byte[] targetPort = read(2);
						target = Encoding.ASCII.GetString(name) + ":" + ((targetPort[0] << 8) | targetPort[1]);
						stream.Write(new byte[] { 5, 0, 0, 1, 127, 0, 0, 1, 0x1f, 0x90 }, 0, 10);
					}
					else
					{
						byte[] head = read(8);
						StringBuilder text = new StringBuilder();
						int zeros = 0;
						while (zeros < 2)
						{
							byte value = read(1)[0];
							if (value == 0) { zeros++; text.Append('|'); } else text.Append((char)value);
						}
						target = text.ToString() + ((head[2] << 8) | head[3]);
						stream.Write(new byte[] { 0, 90, 0, 0, 0, 0, 0, 0 }, 0, 8);
					}
					byte[] line = Encoding.ASCII.GetBytes("220 through the firewall\r\n");
					stream.Write(line, 0, line.Length);
					Thread.Sleep(200);
				}
			});
			try
			{
				TransferClient client = new TransferClient(new TransferEvents(), new object());
				FirewallSettings firewall = new FirewallSettings();
				firewall.SetFirewallType(firewallType);
				firewall.SetHost("127.0.0.1");
				firewall.SetPort(port);
				firewall.SetUser("ident");
				client.SetProxySettings(firewall);
				Task.Run(async () =>
				{
					await client.ConnectAsync("backend.test", 2121);
					client.RT(Defaults.CrLfBytes);
					await client.Rs(false);
					await client.ResetState3();
					Assert.Equal("220 through the firewall", client.receivedLine);
				}).GetAwaiter().GetResult();
				Assert.True(served.Wait(5000));
				Assert.Equal(firewallType == 3 ? "backend.test:2121" : "ident|backend.test|2121", target);
			}
			finally
			{
				socks.Stop();
			}
		}

		// the connection's settings by name (Config): its own, ExpectClient's below it, and an unknown name refused
		[Fact]
		public void ConfigSettingsAreKeptAndUnknownNamesRefused()
		{
			TransferClient client = new TransferClient(new TransferEvents(), new object());
			Func<string, string> config = text => client.HandleOptionAsync(new ConfigEntry2(text)).GetAwaiter().GetResult();
			config("MaxLineLength=4096");
			Assert.Equal("4096", config("MaxLineLength"));
			config("TcpNoDelay=true");
			Assert.Equal("True", config("TcpNoDelay"));
			config("LogLevel=3");
			Assert.Equal("3", config("LogLevel"));
			MailException error = Assert.ThrowsAny<MailException>(() => config("NoSuchSetting=1"));
			Assert.Equal(202, error.GetCode());
		}

		// nothing listens on the port: the connect fails with the socket's error and the Connected event
		// reports it
		[Fact]
		public void RefusedConnectFailsWithTheConnectedEventsError()
		{
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			int port = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			TransferEvents events = new TransferEvents();
			TransferClient client = new TransferClient(events, new object());
			MailException error = Assert.ThrowsAny<MailException>(() => client.ConnectAsync("127.0.0.1", port).GetAwaiter().GetResult());
			Assert.Equal(700, error.GetCode());
			// the error is pending (and thrown) before the channel's thread raises the Connected event
			Assert.True(SpinWait.SpinUntil(() => { lock (events.Log) return events.Log.Contains("connected 700"); }, 10000));
			Assert.False(client.IsConnected());
		}
	}
}
