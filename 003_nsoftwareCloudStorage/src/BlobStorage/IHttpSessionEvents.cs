namespace BlobStorage
{
	// The events of an HTTP session (HttpClientSession's listener, the object its constructor is given):
	// a header (S), the status line (c), a log line (B), a cookie (a) and a redirect to allow (i).
	internal interface IHttpSessionEvents
	{
		void S(string name, string value);
		void c(string httpVersion, int statusCode, string description);
		void B(int logLevel, string message, string logType);
		void a(string name, string value, string expires, string domain, string path, bool secure);
		void i(string location, bool[] accept);
	}
}
