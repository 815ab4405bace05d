using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using BlobStorage;
using Xunit;

namespace BackEnd.Tests.CloudStorage.Http2Async
{
	// HttpClientSession's HTTP/2 path (Http2Connection with its HPACK table and stream) against
	// Node.js's http2 server (h2c, prior knowledge) on 127.0.0.1, and the HPACK decoder on RFC 7541's examples.
	public class Http2AsyncTests
	{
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
			public void c(string httpVersion, int statusCode, string description) { Log.Add("status " + httpVersion + " " + statusCode); }
			public void B(int logLevel, string message, string logType) { }
			public void a(string name, string value, string expires, string domain, string path, bool secure) { }
			public void i(string location, bool[] accept) { }
		}

		[Fact]
		public void GetOverH2cReturnsStatusHeadersAndBodyThroughTheEvents()
		{
			WithH2Server(port =>
			{
				Session session = new Session(new SessionEvents());
				session.tj("http://127.0.0.1:" + port + "/files/a.txt?x=1", false);
				session.ck("2.0");
				session.Tp = true;
				session.SetTimeout(10);
				Task.Run(() => session.SendRequestAsync(1)).GetAwaiter().GetResult();
				Assert.Equal("status 2.0 200", session.Events[0]);
				Assert.Contains("header x-served-by: h2server", session.Events);
				Assert.Contains("header content-type: text/plain", session.Events);
				Assert.Equal("h2 GET /files/a.txt?x=1", session.Body.ToString());
				// a second request goes on the same connection (the next stream, the header tables kept)
				session.Body.Clear();
				session.tj("http://127.0.0.1:" + port + "/files/b.txt", false);
				Task.Run(() => session.SendRequestAsync(1)).GetAwaiter().GetResult();
				Assert.Equal("h2 GET /files/b.txt", session.Body.ToString());
			});
		}

		// a chunked PUT from an upload stream: the headers leave the stream open for the body that follows
		[Fact]
		public void ChunkedPutFromAStreamOverH2cSendsTheBody()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "upload body");
			try
			{
				WithH2Server(port =>
				{
					Session session = new Session(new SessionEvents());
					session.tj("http://127.0.0.1:" + port + "/files/up.txt", false);
					session.ck("2.0");
					session.Tp = true;
					session.SetTimeout(10);
					session.cE(true);
					session.SetSourceStreamAsync(new StreamWrapper(new FileReadStream(file))).GetAwaiter().GetResult();
					Task.Run(() => session.SendRequestAsync(5)).GetAwaiter().GetResult();
					Assert.Equal("status 2.0 200", session.Events[0]);
					Assert.Equal("h2 PUT /files/up.txt upload body", session.Body.ToString());
				});
			}
			finally
			{
				File.Delete(file);
			}
		}

		// the same PUT with CompressHTTPRequest: the body goes gzip-compressed, as its content-encoding header says
		[Fact]
		public void CompressedChunkedPutOverH2cSendsTheBodyGzipped()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "upload body");
			try
			{
				WithH2Server(port =>
				{
					Session session = new Session(new SessionEvents());
					session.tj("http://127.0.0.1:" + port + "/files/up.txt", false);
					session.ck("2.0");
					session.Tp = true;
					session.SetTimeout(10);
					session.cE(true);
					session.fwn.G(true);
					session.SetSourceStreamAsync(new StreamWrapper(new FileReadStream(file))).GetAwaiter().GetResult();
					Task.Run(() => session.SendRequestAsync(5)).GetAwaiter().GetResult();
					Assert.Equal("h2 PUT /files/up.txt upload body", session.Body.ToString());
				});
			}
			finally
			{
				File.Delete(file);
			}
		}

		// a POST of PostData alone with CompressHTTPRequest: the gzip body and its Content-Length agree
		[Fact]
		public void CompressedPostOfPostDataOverH2cSendsTheBodyGzipped()
		{
			WithH2Server(port =>
			{
				Session session = new Session(new SessionEvents());
				session.tj("http://127.0.0.1:" + port + "/files/post", false);
				session.ck("2.0");
				session.Tp = true;
				session.SetTimeout(10);
				session.fwn.G(true);
				session.SetPostData(Encoding.ASCII.GetBytes("post body"), 0, 9);
				Task.Run(() => session.SendRequestAsync(2)).GetAwaiter().GetResult();
				Assert.Equal("h2 POST /files/post post body", session.Body.ToString());
			});
		}

		// starts h2server.js on a free port (printed on its first line), runs the test against it and stops it
		private static void WithH2Server(Action<int> test)
		{
			string script = Path.Combine(Path.GetDirectoryName(typeof(Http2AsyncTests).Assembly.Location), "..", "..", "CloudStorage", "Http2Async", "h2server.js");
			ProcessStartInfo start = new ProcessStartInfo("node", "\"" + Path.GetFullPath(script) + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
			using (Process server = Process.Start(start))
			{
				try
				{
					test(int.Parse(server.StandardOutput.ReadLine().Trim()));
				}
				finally
				{
					server.StandardInput.Close();
					if (!server.WaitForExit(5000)) server.Kill();
				}
			}
		}

		private static byte[] Hex(string text)
		{
			text = text.Replace(" ", "");
			byte[] data = new byte[text.Length / 2];
			for (int index = 0; index < data.Length; index++) data[index] = Convert.ToByte(text.Substring(index * 2, 2), 16);
			return data;
		}

		private static string Decode(string hex, Http2Stream stream)
		{
			byte[] block = Hex(hex);
			StringBuilder text = new StringBuilder();
			foreach (HeaderEntry header in Http2HeadersFrame.DecodeHeaders(block, 0, block.Length, stream)) text.Append(header.a() + ": " + header.T() + "\n");
			return text.ToString();
		}

		// RFC 7541 Appendix C.4: three requests on one connection, Huffman-coded, with the dynamic table
		[Fact]
		public void HpackDecoderReadsTheRfc7541HuffmanRequestExamples()
		{
			Http2Stream stream = new Http2Stream(new Http2Connection(null));
			Assert.Equal(":method: GET\n:scheme: http\n:path: /\n:authority: www.example.com\n",
				Decode("8286 8441 8cf1 e3c2 e5f2 3a6b a0ab 90f4 ff", stream));
			Assert.Equal(":method: GET\n:scheme: http\n:path: /\n:authority: www.example.com\ncache-control: no-cache\n",
				Decode("8286 84be 5886 a8eb 1064 9cbf", stream));
			Assert.Equal(":method: GET\n:scheme: https\n:path: /index.html\n:authority: www.example.com\ncustom-key: custom-value\n",
				Decode("8287 85bf 4088 25a8 49e9 5ba9 7d7f 8925 a849 e95b b8e8 b4bf", stream));
			HpackTable table = stream.G().GetOutboundTable();
			Assert.Equal("custom-key", table.a(62).a());
			Assert.Equal("no-cache", table.a(63).T());
			Assert.Equal("www.example.com", table.a(64).T());
			Assert.Throws<MailProtocolException>(() => table.a(65));
		}

		// a dynamic table size update (here to 4096, RFC 7541 6.3) ahead of an indexed field is taken as such
		[Fact]
		public void HpackDecoderTakesADynamicTableSizeUpdate()
		{
			Http2Stream stream = new Http2Stream(new Http2Connection(new Session(new SessionEvents())));
			Assert.Equal(":method: GET\n", Decode("3fe1 1f82", stream));
			Assert.Equal(4096, stream.G().GetHeaderTableSize());
		}
	}
}
