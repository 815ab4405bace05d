// STAND-IN (not the product's code): the HTTP/3 connection HttpClientSession sends through for
// HttpVersion 3.0 (its fvv). HTTP/3 runs over QUIC, whose stack is not in the build; this stand-in
// refuses to connect, so a request for HTTP/3 ends in an error.
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class Http3Stream
	{
		private bool quicLogs = false;

		public Task Q(bool secure) { throw new MailException(166, "HTTP/3 (QUIC) is not available in this build."); }
		public Task r() { throw new MailException(166, "HTTP/3 (QUIC) is not available in this build."); }
		public string e() { return ""; }
		public Task<ObjectList> a(string scheme, string verb, string path) { throw new MailException(166, "HTTP/3 (QUIC) is not available in this build."); }
		public long S() { return -1; }
		public Task P(long streamId, ObjectList headers, bool endStream) { throw new MailException(166, "HTTP/3 (QUIC) is not available in this build."); }
		public Task k(long streamId, BodyStream body, bool close) { throw new MailException(166, "HTTP/3 (QUIC) is not available in this build."); }
		public Task e(long streamId) { return Task.FromResult(0); }
		public Task U() { return Task.FromResult(0); }
		public void V() { }
		public bool T() { return quicLogs; }
		public void T(bool value) { quicLogs = value; }
		// the negotiated TLS values of the QUIC connection: none, it never connects
		public Task<string> n(ConfigEntry2 entry) { return Task.FromResult(""); }
	}
}
