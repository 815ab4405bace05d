// TransferEngine's members that its own lines call and no file holds: whether the request and response
// are kept (TransferredRequest on), and the state of the response being read as the progress reads it.
namespace BlobStorage {
	internal abstract partial class TransferEngine {
		// whether TransferredRequest is on: the request sent is kept (HttpClientSession keeps it while fwc is set)
		internal new bool GetUserAgent() {
			return fwc != null;
		}

		// the part of the response being read (HttpClientSession.O: 0 status line, 1 headers, 2 body, 3 done)
		internal new int HasPendingData() {
			return O;
		}

		// the framing of the response body (HttpClientSession.g: 1 Content-Length, 2 chunked, 0 to the close)
		internal new int ConnectAsync() {
			return g;
		}
	}
}
