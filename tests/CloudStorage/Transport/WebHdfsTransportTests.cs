using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Transport
{
	// The Hadoop engine (WebHdfsClient, as the Hadoopdfs component makes it behind its licence check) sends
	// its WebHDFS requests through HttpComponent to a small WebHDFS server on 127.0.0.1 and relays what
	// comes back through its events.
	public class WebHdfsTransportTests
	{
		// A small WebHDFS namenode: LISTSTATUS of the folders it holds; a RemoteException for others.
		private sealed class WebHdfsServer : IDisposable
		{
			private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly Dictionary<string, string[]> folders = new Dictionary<string, string[]>();
			private readonly Thread thread;
			public readonly List<string> Requests = new List<string>();
			public string LastBody = "";

			public WebHdfsServer()
			{
				folders["/data"] = new[] { "a.txt:FILE:12", "logs:DIRECTORY:0" };
				listener.Start();
				thread = new Thread(Serve) { IsBackground = true };
				thread.Start();
			}

			public string BaseUrl { get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/webhdfs/v1"; } }

			private void Serve()
			{
				try
				{
					while (true)
					{
						using (TcpClient client = listener.AcceptTcpClient())
						{
							NetworkStream stream = client.GetStream();
							StreamReader reader = new StreamReader(stream, Encoding.ASCII);
							string requestLine = reader.ReadLine();
							while (!string.IsNullOrEmpty(reader.ReadLine())) { }
							lock (Requests) Requests.Add(requestLine);
							string target = requestLine.Split(' ')[1];
							string path = Uri.UnescapeDataString(target.Split('?')[0].Substring("/webhdfs/v1".Length));
							string[] children;
							string status, body;
							if (target.Contains("op=LISTSTATUS") && folders.TryGetValue(path, out children))
							{
								status = "200 OK";
								body = "{\"FileStatuses\":{\"FileStatus\":[" + string.Join(",", children.Select(c =>
								{
									string[] f = c.Split(':');
									return "{\"pathSuffix\":\"" + f[0] + "\",\"type\":\"" + f[1] + "\",\"length\":" + f[2] + ",\"owner\":\"hdfs\",\"group\":\"supergroup\",\"permission\":\"644\",\"replication\":1,\"modificationTime\":1700000000000,\"accessTime\":0,\"blockSize\":0,\"childrenNum\":0}";
								})) + "]}}";
							}
							else
							{
								status = "404 Not Found";
								body = "{\"RemoteException\":{\"exception\":\"FileNotFoundException\",\"javaClassName\":\"java.io.FileNotFoundException\",\"message\":\"File " + path + " does not exist.\"}}";
							}
							LastBody = body;
							byte[] bytes = Encoding.UTF8.GetBytes(body);
							if (status.StartsWith("200"))
							{
								byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
								stream.Write(head, 0, head.Length);
								stream.Write(bytes, 0, bytes.Length);
							}
							else
							{
								// errors go chunked, in two chunks
								int half = bytes.Length / 2;
								byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n" + half.ToString("x") + "\r\n");
								stream.Write(head, 0, head.Length);
								stream.Write(bytes, 0, half);
								byte[] middle = Encoding.ASCII.GetBytes("\r\n" + (bytes.Length - half).ToString("x") + ";part=2\r\n");
								stream.Write(middle, 0, middle.Length);
								stream.Write(bytes, half, bytes.Length - half);
								byte[] end = Encoding.ASCII.GetBytes("\r\n0\r\n\r\n");
								stream.Write(end, 0, end.Length);
							}
						}
					}
				}
				catch (Exception)
				{
					// the listener was stopped
				}
			}

			public void Dispose()
			{
				listener.Stop();
				thread.Join(2000);
			}
		}

		// The component side of the engine: what its events bring.
		private sealed class Owner : IResourceCountEventsV2
		{
			public readonly List<string> Headers = new List<string>();
			public readonly List<string> Log = new List<string>();
			public readonly List<string> Resources = new List<string>();
			public readonly MemoryStream Body = new MemoryStream();
			public int Starts, Ends;

			public void FireResourceList(string id, string name, int resourceType, long size, long created, long modified, string owner, string parentId, string path, int flags)
			{
				Resources.Add(id + "|" + resourceType + "|" + modified);
			}
			public void FireEndTransfer(int direction) { if (direction == 1) Ends++; }
			public void FireError(int errorCode, string description) { }
			public void FireHeader(string field, string value) { Headers.Add(field + ": " + value); }
			public void FireLog(int logLevel, string message, string logType) { Log.Add(logType + ": " + message); }
			public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone) { }
			public void FireStartTransfer(int direction) { if (direction == 1) Starts++; }
			public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { if (direction == 1) Body.Write(text, 0, text.Length); }
			public readonly List<string> SslStatus = new List<string>();
			public readonly List<string> ServerAuthentication = new List<string>();
			public void FireSSLStatus(string message) { SslStatus.Add(message); }
			public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { ServerAuthentication.Add(certSubject + " | " + accept[0]); }
		}

		[Fact]
		public void ListStatus_SendsTheRequestAndRelaysStatusHeadersAndBody()
		{
			using (WebHdfsServer server = new WebHdfsServer())
			{
				Owner owner = new Owner();
				WebHdfsClient engine = new WebHdfsClient(owner, new object());
				engine.SetBasePath(server.BaseUrl);

				engine.ListStatus("/data");

				Assert.Equal("GET /webhdfs/v1/data?op=LISTSTATUS HTTP/1.1", server.Requests.Single());
				Assert.Contains("Response: HTTP/1.1 200 OK", owner.Log);
				Assert.Contains("Content-Type: application/json", owner.Headers);
				Assert.Equal(1, owner.Starts);
				Assert.Equal(1, owner.Ends);
				Assert.Equal(server.LastBody, Encoding.UTF8.GetString(owner.Body.ToArray()));
				// the engine passes name, type and length in the first, third and sixth places
				Assert.Equal(new[] { "a.txt|0|12", "logs|1|0" }, owner.Resources);
				Assert.Equal(2, engine.GetFileStatuses().Count);
			}
		}

		// the server's error body comes chunked
		[Fact]
		public void ListStatus_OfAMissingFolder_ThrowsTheServersRemoteException()
		{
			using (WebHdfsServer server = new WebHdfsServer())
			{
				WebHdfsClient engine = new WebHdfsClient(new Owner(), new object());
				engine.SetBasePath(server.BaseUrl);

				MailProtocolException error = Assert.Throws<MailProtocolException>(() => engine.ListStatus("/nowhere"));

				Assert.Equal(600, error.GetErrorCode());
				Assert.Equal("Server Error [FileNotFoundException]: File /nowhere does not exist.", error.Message);
			}
		}

		// https through the project's own TLS client (SSLProvider internal) to `openssl s_server -WWW` on
		// 127.0.0.1, which answers from files (HTTP/1.0, the body ends with the connection); the server's
		// self-made certificate is accepted as SSLAcceptServerCert.
		[Fact]
		public void ListStatus_OverHttpsWithTheInternalTlsProvider()
		{
			string folder = Path.Combine(Path.GetTempPath(), "webhdfs-tls-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "webhdfs", "v1"));
			File.WriteAllText(Path.Combine(folder, "webhdfs", "v1", "data?op=LISTSTATUS"), "{\"FileStatuses\":{\"FileStatus\":[{\"pathSuffix\":\"b.bin\",\"type\":\"FILE\",\"length\":7}]}}");
			Process server = null;
			try
			{
				RunOpenssl(folder, "req -x509 -newkey rsa:2048 -nodes -sha256 -days 2 -subj /CN=localhost -keyout key.pem -out cert.pem");
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				ProcessStartInfo start = new ProcessStartInfo("openssl", "s_server -quiet -tls1_2 -WWW -accept 127.0.0.1:" + port + " -cert cert.pem -key key.pem")
				{ WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
				server = Process.Start(start);
				server.BeginOutputReadLine();
				server.BeginErrorReadLine();
				WaitForPort(port);

				Owner owner = new Owner();
				WebHdfsClient engine = new WebHdfsClient(owner, new object());
				engine.SetBasePath("https://127.0.0.1:" + port + "/webhdfs/v1");
				engine.SetSSLProvider(2);
				engine.SetSSLAcceptServerCert(new CertificateHandle(new X509Certificate2(Path.Combine(folder, "cert.pem")).RawData));

				engine.ListStatus("/data");

				Assert.Equal(new[] { "CN=localhost | True" }, owner.ServerAuthentication);
				Assert.Contains(owner.SslStatus, m => m.StartsWith("Negotiated SSL parameters:"));
				Assert.Contains("Content-type: text/plain", owner.Headers);
				Assert.Equal(new[] { "b.bin|0|7" }, owner.Resources);
			}
			finally
			{
				if (server != null)
				{
					try { if (!server.HasExited) server.Kill(); } catch (InvalidOperationException) { }
					server.WaitForExit(5000);
					server.Dispose();
				}
				try { Directory.Delete(folder, true); } catch (IOException) { }
			}
		}

		private static void RunOpenssl(string folder, string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process process = Process.Start(start))
			{
				process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		private static void WaitForPort(int port)
		{
			DateTime deadline = DateTime.Now.AddSeconds(10);
			while (true)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port)) { }
					return;
				}
				catch (SocketException)
				{
					if (DateTime.Now > deadline) throw;
					Thread.Sleep(100);
				}
			}
		}
	}
}
