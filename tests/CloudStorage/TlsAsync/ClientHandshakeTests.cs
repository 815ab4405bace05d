using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.TlsAsync
{
	// The async TLS engine (BlobStorage.ClientHandshake) set up as ProxyConnection.SetupSslAsync sets it up,
	// against a local `openssl s_server` that the test starts on 127.0.0.1 with a certificate it makes, and stops.
	public class ClientHandshakeTests : OpensslServerTest
	{
		public ClientHandshakeTests() : base("tlsasync-test-")
		{
		}

		// the socket below the engine, as the transport (BufferedSocketChannel) gives it, and the owner's SSL events
		private sealed class Transport : IUploadSession, ISslEvents
		{
			public readonly NetworkStream Stream;
			public readonly StringBuilder Received = new StringBuilder();
			public readonly List<string> Status = new List<string>();
			public readonly List<string> ServerAuthentication = new List<string>();
			public bool Finished;
			public MailException Error;

			public Transport(NetworkStream stream) { this.Stream = stream; }

			public Task<int> WriteAndFlushAsync(byte[] buffer, int offset, int count) { this.Received.Append(Encoding.ASCII.GetString(buffer, offset, count)); return Task.FromResult(count); }
			public Task WriteFrameAsync(byte[] buffer, int offset, int count, int frameType, int flags) { this.Stream.Write(buffer, offset, count); return Task.CompletedTask; }
			public void ForwardBytes(byte[] data) { }
			public void HandleError(MailException error) { this.Error = error; }
			public Task FinishAsync() { this.Finished = true; return Task.CompletedTask; }
			public void Shutdown(bool graceful) { }
			public Task WaitOwnerQueueAsync() { return Task.CompletedTask; }
			public void FireSSLStatus(string message) { this.Status.Add(message); }
			public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
			{
				this.ServerAuthentication.Add(certSubject + " | " + status + " | " + accept[0]);
			}
		}

		// the engine as ProxyConnection.SetupSslAsync makes it for TLS 1.2 (the component's defaults), trusting the given CA certificates
		private static ClientHandshake Create(Transport transport, string trustedCertificates)
		{
			ClientHandshake engine = new ClientHandshake(true, 0);
			engine.SetVerifyPeers(true);
			engine.SetSignatureHashList("sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa");
			engine.SetCipherSuiteList("ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1");
			engine.SetSignatureAlgorithms("rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448");
			engine.SetSupportedGroups("ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192");
			engine.SetOfferedGroupNames("ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072");
			engine.SetAlpnProtocols("");
			engine.SetEmptyKey(new byte[0]);
			engine.SetAllowWeakDh(false);
			engine.SetDhKeySize(2048);
			engine.Z("");
			engine.SetRecordLogging(false);
			engine.G(trustedCertificates ?? "");
			engine.SetSecureRenegotiation(new RenegotiationInfo());
			engine.a(false);
			engine.SetCaCertificatePath("");
			engine.SetKeyLogFile("");
			engine.SetStatusListener(transport);
			engine.SetClientCertificate(null);
			engine.SetVerifyCertificate(true);
			engine.SetCredentials(null);
			engine.SetLogSink(null);
			engine.SetProtocols(3072);
			engine.SetTargetHost("localhost");
			engine.SetResumeSession(false);
			engine.SetReturnChainInfo(true);
			engine.SetCertificateName("");
			engine.SetAllowRenegotiation(false);
			engine.SetCaCertificatePath("");
			return engine;
		}

		private static void Pump(ClientHandshake engine, Transport transport, Func<bool> done)
		{
			byte[] buffer = new byte[16384];
			while (!done())
			{
				int read = transport.Stream.Read(buffer, 0, buffer.Length);
				if (read <= 0) throw new IOException("server closed the connection");
				engine.SendPlainAsync(buffer, 0, read).GetAwaiter().GetResult();
			}
		}

		[Theory]
		[InlineData("", "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256")]
		[InlineData(" -cipher AES128-SHA256", "TLS_RSA_WITH_AES_128_CBC_SHA256")]
		[InlineData(" -cipher DHE-RSA-AES128-GCM-SHA256 -sigalgs RSA+SHA384", "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256")]
		public void Tls12HandshakeAndALineEachWay(string serverOptions, string suite)
		{
			this.StartServer(serverOptions);
			using (TcpClient client = new TcpClient("127.0.0.1", this.port))
			{
				client.ReceiveTimeout = 10000;
				Transport transport = new Transport(client.GetStream());
				ClientHandshake engine = Create(transport, File.ReadAllText(Path.Combine(this.folder, "cert.pem")));
				engine.OpenAsync(transport).GetAwaiter().GetResult();
				Pump(engine, transport, () => transport.Finished);
				Assert.Null(transport.Error);
				Assert.Null(engine.cdk);
				Assert.Equal("TLS1.2", engine.GetConnectionInfo()["SSLNegotiatedVersion"]);
				Assert.Equal(suite, engine.GetConnectionInfo()["SSLNegotiatedCipherSuite"]);
				Assert.Contains(transport.Status, s => s.StartsWith("Negotiated SSL parameters:"));
				Assert.Equal(new[] { "CN=localhost | OK | True" }, transport.ServerAuthentication);

				byte[] line = Encoding.ASCII.GetBytes("hello from the client\n");
				engine.EncryptAndSendAsync(line, 0, line.Length, 0).GetAwaiter().GetResult();
				this.server.StandardInput.Write("hello from the server\n");
				this.server.StandardInput.Flush();
				Pump(engine, transport, () => transport.Received.ToString().Contains("\n"));
				Assert.Equal("hello from the server\n", transport.Received.ToString());
				DateTime deadline = DateTime.Now.AddSeconds(10);
				while (!this.ServerSaw("hello from the client") && DateTime.Now < deadline) Thread.Sleep(50);
				Assert.True(this.ServerSaw("hello from the client"));
				engine.ShutdownAsync().GetAwaiter().GetResult();
			}
		}

		// TLS 1.3 (the key share groups limited to the ones the key exchange makes)
		[Fact]
		public void Tls13HandshakeAndALineEachWay()
		{
			this.StartServer(" -tls1_3");
			using (TcpClient client = new TcpClient("127.0.0.1", this.port))
			{
				client.ReceiveTimeout = 10000;
				Transport transport = new Transport(client.GetStream());
				ClientHandshake engine = Create(transport, File.ReadAllText(Path.Combine(this.folder, "cert.pem")));
				engine.SetProtocols(0x3000);
				engine.SetOfferedGroupNames("ecdhe_x25519,ecdhe_secp256r1");
				engine.OpenAsync(transport).GetAwaiter().GetResult();
				Pump(engine, transport, () => transport.Finished);
				Assert.Null(transport.Error);
				Assert.Equal("TLS1.3", engine.GetConnectionInfo()["SSLNegotiatedVersion"]);
				Assert.Equal(new[] { "CN=localhost | OK | True" }, transport.ServerAuthentication);
				byte[] line = Encoding.ASCII.GetBytes("hello from the client\n");
				engine.EncryptAndSendAsync(line, 0, line.Length, 0).GetAwaiter().GetResult();
				this.server.StandardInput.Write("hello from the server\n");
				this.server.StandardInput.Flush();
				Pump(engine, transport, () => transport.Received.ToString().Contains("\n"));
				Assert.Equal("hello from the server\n", transport.Received.ToString());
				engine.ShutdownAsync().GetAwaiter().GetResult();
			}
		}

		// a connection (ProxyConnection, as the async components make it) over implicit TLS: after the connect it
		// gives the certificate the server presented (the components' SSLServerCert)
		[Fact]
		public void ConnectionKeepsTheServerCertificate()
		{
			this.StartServer("");
			Async.AsyncTransportTests.TransferEvents events = new Async.AsyncTransportTests.TransferEvents();
			TransferClient client = new TransferClient(events, new object());
			client.HandleOptionAsync(new ConfigEntry2("SSLCACerts=" + File.ReadAllText(Path.Combine(this.folder, "cert.pem")))).GetAwaiter().GetResult();
			client.SetTlsVersion(1);
			client.ConnectAsync("localhost", this.port).GetAwaiter().GetResult();
			CertificateHandle server = client.GetLocalCertificate();
			Assert.NotNull(server);
			Assert.Equal("CN=localhost", server.ag());
			client.DisconnectAsync().GetAwaiter().GetResult();
		}

		[Fact]
		public void UntrustedServerCertificateIsRefused()
		{
			this.StartServer("");
			using (TcpClient client = new TcpClient("127.0.0.1", this.port))
			{
				client.ReceiveTimeout = 10000;
				Transport transport = new Transport(client.GetStream());
				ClientHandshake engine = Create(transport, null);
				engine.OpenAsync(transport).GetAwaiter().GetResult();
				MailException refused = Assert.ThrowsAny<MailException>(() => Pump(engine, transport, () => transport.Finished));
				Assert.Single(transport.ServerAuthentication);
				Assert.EndsWith("| False", transport.ServerAuthentication[0]);
				Assert.NotNull(engine.cdk);
				Assert.Contains("certificate", refused.Message);
			}
		}
	}
}
