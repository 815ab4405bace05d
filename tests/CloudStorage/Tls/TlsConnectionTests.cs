using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Tls
{
	// The project's own TLS client (BlobStorage.TlsConnection) against a local `openssl s_server`
	// that the test starts on 127.0.0.1 with a certificate it makes, and stops.
	public class TlsConnectionTests : OpensslServerTest
	{
		public TlsConnectionTests() : base("tls-test-")
		{
		}

		// the socket below the TLS connection, as a transport pumps it
		private sealed class SocketSink : IDataSink, ISslEvents
		{
			public readonly NetworkStream Stream;
			public readonly StringBuilder Received = new StringBuilder();
			public readonly List<string> Status = new List<string>();
			public readonly List<string> ServerAuthentication = new List<string>();
			public bool HandshakeEnded;
			public MailProtocolException Error;

			public SocketSink(NetworkStream stream) { this.Stream = stream; }

			public override void NE() { this.HandshakeEnded = true; }
			public override void NF(MailProtocolException error) { this.Error = error; }
			public override void NK(byte[] sent) { }
			public override void NN(bool closed) { }
			public override void Ni() { }
			public override int OE(byte[] data, int offset, int count) { this.Received.Append(Encoding.ASCII.GetString(data, offset, count)); return count; }
			public override void Ol(byte[] data, int offset, int count, int mode, int total) { this.Stream.Write(data, offset, count); }
			public void FireSSLStatus(string message) { this.Status.Add(message); }
			public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
			{
				this.ServerAuthentication.Add(certSubject + " | " + status + " | " + accept[0]);
			}
		}

		private static void Pump(TlsConnection connection, SocketSink sink, Func<bool> done)
		{
			byte[] buffer = new byte[16384];
			while (!done())
			{
				int read = sink.Stream.Read(buffer, 0, buffer.Length);
				if (read <= 0) throw new IOException("server closed the connection");
				connection.ProcessIncoming(buffer, 0, read);
			}
		}

		private TlsConnection Connect(TcpClient client, SocketSink sink, string trustedCertificates)
		{
			TlsConnection connection = new TlsConnection(true, 0);
			connection.SetServerName("localhost");
			connection.SetProtocolMask(3072);
			if (trustedCertificates != null) connection.SetRevocationUrl(trustedCertificates);
			connection.SetEventSinks(sink);
			connection.StartHandshake(sink);
			return connection;
		}

		// ECDHE_RSA with AES-GCM (the server's choice), and RSA key exchange with AES-CBC and HMAC-SHA256
		[Theory]
		[InlineData("", "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256")]
		[InlineData(" -cipher AES128-SHA256", "TLS_RSA_WITH_AES_128_CBC_SHA256")]
		public void Tls12HandshakeAndALineEachWay(string serverOptions, string suite)
		{
			this.StartServer(serverOptions);
			using (TcpClient client = new TcpClient("127.0.0.1", this.port))
			{
				client.ReceiveTimeout = 10000;
				SocketSink sink = new SocketSink(client.GetStream());
				TlsConnection connection = Connect(client, sink, File.ReadAllText(Path.Combine(this.folder, "cert.pem")));
				Pump(connection, sink, () => sink.HandshakeEnded);
				Assert.Null(sink.Error);
				Assert.False(connection.IsHandshakeInProgress());
				Assert.Equal("TLS1.2", connection.GetConnectionInfo()["SSLNegotiatedVersion"]);
				Assert.Equal(suite, connection.GetConnectionInfo()["SSLNegotiatedCipherSuite"]);
				Assert.Contains(sink.Status, s => s.StartsWith("Negotiated SSL parameters:"));
				Assert.Equal(new[] { "CN=localhost | OK | True" }, sink.ServerAuthentication);

				byte[] line = Encoding.ASCII.GetBytes("hello from the client\n");
				connection.WriteAppData(line, 0, line.Length, 0);
				this.server.StandardInput.Write("hello from the server\n");
				this.server.StandardInput.Flush();
				Pump(connection, sink, () => sink.Received.ToString().Contains("\n"));
				Assert.Equal("hello from the server\n", sink.Received.ToString());
				DateTime deadline = DateTime.Now.AddSeconds(10);
				while (!this.ServerSaw("hello from the client") && DateTime.Now < deadline) Thread.Sleep(50);
				Assert.True(this.ServerSaw("hello from the client"));
				connection.CloseConnection();
			}
		}

		[Fact]
		public void UntrustedServerCertificateIsRefused()
		{
			this.StartServer("");
			using (TcpClient client = new TcpClient("127.0.0.1", this.port))
			{
				client.ReceiveTimeout = 10000;
				SocketSink sink = new SocketSink(client.GetStream());
				TlsConnection connection = Connect(client, sink, null);
				MailProtocolException refused = Assert.Throws<MailProtocolException>(() => Pump(connection, sink, () => sink.HandshakeEnded));
				Assert.Contains("Server certificate validation failed", refused.Message);
				Assert.Single(sink.ServerAuthentication);
				Assert.EndsWith("| False", sink.ServerAuthentication[0]);
				Assert.Contains("not trusted", sink.ServerAuthentication[0]);
				Assert.True(connection.IsHandshakeInProgress());
			}
		}
	}
}
