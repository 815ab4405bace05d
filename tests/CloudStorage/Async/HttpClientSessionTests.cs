using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Async
{
	// A request through HttpClientSession (over TransferClient, ProxyConnection and the socket channel) to a
	// small HTTP/1.1 server on 127.0.0.1: the status line, headers and body come back through its events.
	public class HttpClientSessionTests
	{
		// answers each request read with the response the test gives for it, on one kept-alive connection
		private sealed class ScriptedHttpServer : IDisposable
		{
			private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			public readonly List<string> Requests = new List<string>();
			public readonly Task Served;

			public ScriptedHttpServer(params string[] responses)
			{
				listener.Start();
				Served = Task.Run(() =>
				{
					using (TcpClient client = listener.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						foreach (string response in responses)
						{
							StringBuilder request = new StringBuilder();
							byte[] one = new byte[1];
							while (!request.ToString().EndsWith("\r\n\r\n") && stream.Read(one, 0, 1) > 0) request.Append((char)one[0]);
							lock (Requests) Requests.Add(request.ToString());
							byte[] bytes = Encoding.ASCII.GetBytes(response);
							stream.Write(bytes, 0, bytes.Length);
						}
						stream.Flush();
						System.Threading.Thread.Sleep(200);
					}
				});
			}

			public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

			public void Dispose()
			{
				listener.Stop();
			}
		}

		private sealed class Session : HttpClientSession
		{
			public readonly List<string> Events;
			public readonly StringBuilder Body = new StringBuilder();

			public Session(SessionEvents events) : base(events, new object())
			{
				Events = events.Log;
			}

			public override void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
			{
				if (direction == 1) Body.Append(Encoding.ASCII.GetString(text));
			}
		}

		private sealed class SessionEvents : IHttpSessionEvents
		{
			public readonly List<string> Log = new List<string>();
			public void S(string name, string value) { Log.Add("header " + name + ": " + value); }
			public void c(string httpVersion, int statusCode, string description) { Log.Add("status " + statusCode + " " + description); }
			public void B(int logLevel, string message, string logType) { }
			public void a(string name, string value, string expires, string domain, string path, bool secure) { Log.Add("cookie " + name + "=" + value); }
			public void i(string location, bool[] accept) { Log.Add("redirect " + location); }
		}

		private static Session Get(string url, string user = "", string password = "")
		{
			Session session = new Session(new SessionEvents());
			session.tj(url, false);
			session.X = user;
			session.fuu = password;
			session.SetTimeout(10);
			Task.Run(() => session.SendRequestAsync(1)).GetAwaiter().GetResult();
			return session;
		}

		[Fact]
		public void GetReturnsStatusHeadersAndBodyThroughTheEvents()
		{
			string body = "hello from the server";
			using (ScriptedHttpServer server = new ScriptedHttpServer("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nSet-Cookie: id=42; Path=/\r\n\r\n" + body))
			{
				Session session = Get("http://127.0.0.1:" + server.Port + "/files/a.txt?x=1");
				Assert.StartsWith("GET /files/a.txt?x=1 HTTP/1.1\r\nHost: 127.0.0.1:" + server.Port + "\r\n", server.Requests[0]);
				Assert.Equal("status 200 OK", session.Events[0]);
				Assert.Contains("header Content-Type: text/plain", session.Events);
				Assert.Contains("cookie id=42", session.Events);
				Assert.Equal(body, session.Body.ToString());
			}
		}

		private static string Md5(string text)
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
			}
		}

		// a 401 with a Digest challenge is answered on the same connection with the Digest response RFC 2617
		// gives for the credentials, and the chunked body of the answer comes back whole
		[Fact]
		public void DigestChallengeIsAnsweredAndAChunkedBodyIsJoined()
		{
			using (ScriptedHttpServer server = new ScriptedHttpServer(
				"HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"backup\", nonce=\"n0nce\", qop=\"auth\"\r\nContent-Length: 0\r\n\r\n",
				"HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n5\r\nhello\r\n6;x=y\r\n world\r\n0\r\n\r\n"))
			{
				Session session = Get("http://127.0.0.1:" + server.Port + "/secret", "user", "pa:ss");
				Assert.Equal(2, server.Requests.Count);
				System.Text.RegularExpressions.Match answer = System.Text.RegularExpressions.Regex.Match(server.Requests[1], "Authorization: Digest username=\"user\", realm=\"backup\", nonce=\"n0nce\", uri=\"/secret\", qop=auth, nc=(\\w+), cnonce=\"(\\w+)\", response=\"(\\w+)\"");
				Assert.True(answer.Success, server.Requests[1]);
				string expected = Md5(Md5("user:backup:pa:ss") + ":n0nce:" + answer.Groups[1].Value + ":" + answer.Groups[2].Value + ":auth:" + Md5("GET:/secret"));
				Assert.Equal(expected, answer.Groups[3].Value);
				Assert.Equal(new[] { "status 401 Unauthorized", "status 200 OK" }, session.Events.FindAll(e => e.StartsWith("status")));
				Assert.Equal("hello world", session.Body.ToString());
			}
		}

		// a redirect on the same server keeps the user's credentials; one to another host sends none of them
		[Fact]
		public void RedirectToAnotherHostSendsNoCredentials()
		{
			using (ScriptedHttpServer other = new ScriptedHttpServer("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nok"))
			using (ScriptedHttpServer server = new ScriptedHttpServer(
				"HTTP/1.1 302 Found\r\nLocation: /moved\r\nContent-Length: 0\r\n\r\n",
				"HTTP/1.1 302 Found\r\nLocation: http://localhost:" + other.Port + "/elsewhere\r\nConnection: close\r\nContent-Length: 0\r\n\r\n"))
			{
				Session session = Get("http://127.0.0.1:" + server.Port + "/secret", "user", "pass");
				Assert.StartsWith("GET /moved HTTP/1.1\r\n", server.Requests[1]);
				Assert.Contains("Authorization: Basic dXNlcjpwYXNz\r\n", server.Requests[1]);
				Assert.StartsWith("GET /elsewhere HTTP/1.1\r\n", other.Requests[0]);
				Assert.DoesNotContain("Authorization", other.Requests[0]);
				Assert.Equal("ok", session.Body.ToString());
			}
		}

		// through the platform's HttpWebRequest, a TransferredDataLimit inside the body keeps its first bytes
		[Fact]
		public void PlatformClientKeepsTheBodyUpToTheTransferredDataLimit()
		{
			using (ScriptedHttpServer server = new ScriptedHttpServer("HTTP/1.1 200 OK\r\nContent-Length: 10\r\nConnection: close\r\n\r\n0123456789"))
			{
				Session session = new Session(new SessionEvents());
				session.tj("http://127.0.0.1:" + server.Port + "/limited", false);
				session.cY(true);
				session.cu(4);
				session.SetTimeout(10);
				Task.Run(() => session.SendRequestAsync(1)).GetAwaiter().GetResult();
				Assert.Equal("0123", session.Body.ToString());
			}
		}

		// a request body sent gzip-compressed (RequestCompression) reads as one whole gzip stream of the source
		[Fact]
		public void CompressedRequestBodyIsOneWholeGzipStream()
		{
			byte[] source = new byte[300000];
			new Random(7).NextBytes(source);
			System.IO.MemoryStream sent = new System.IO.MemoryStream();
			using (CompressingReadStream body = new CompressingReadStream(null, new ByteArrayContent(source)))
			{
				byte[] piece = new byte[1000];
				for (int read; (read = body.Read(piece, 0, piece.Length)) > 0; ) sent.Write(piece, 0, read);
			}
			System.IO.MemoryStream unpacked = new System.IO.MemoryStream();
			using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(sent.ToArray()), System.IO.Compression.CompressionMode.Decompress)) gzip.CopyTo(unpacked);
			Assert.Equal(source, unpacked.ToArray());
		}
	}
}
