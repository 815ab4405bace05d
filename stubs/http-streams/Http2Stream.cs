// STAND-IN (not the product's code): the HTTP/2 connection HttpClientSession sends through when the
// server chose "h2" (its fvu). HTTP/2 framing and HPACK are not rebuilt here; this stand-in refuses the
// connection preface, so a request for HTTP/2 ends in an error unless the server does not offer h2 and
// the session falls back to HTTP/1.1 (AllowHTTPFallback), which is what it does with every server that
// answers without ALPN.
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class Http2Stream
	{
		private bool open = false;
		// the settings the session's options set: chunk size, headers sent without indexing, local window size, keepalive interval
		private int chunkSize = 0, localWindowSize = 65535, keepaliveInterval = 0;
		private string headersWithoutIndexing = "";

		public int T() { return 16384; }
		public bool L() { return open; }
		public Task KE() { throw new MailException(161, "HTTP/2 is not available in this build."); }
		public Task T(ObjectList headers, bool endStream) { throw new MailException(161, "HTTP/2 is not available in this build."); }
		public Task I(byte[] data, int offset, int count, bool endStream) { throw new MailException(161, "HTTP/2 is not available in this build."); }
		public Task Ko() { throw new MailException(161, "HTTP/2 is not available in this build."); }
		public void KM() { open = false; }
		public void KK() { open = false; }
		public void y(int size) { chunkSize = size; }
		public string r() { return headersWithoutIndexing; }
		public void r(string names) { headersWithoutIndexing = names ?? ""; }
		public int Q() { return localWindowSize; }
		public void c(int size) { localWindowSize = size; }
		public int D() { return keepaliveInterval; }
		public void S(int seconds) { keepaliveInterval = seconds; }
	}
}
