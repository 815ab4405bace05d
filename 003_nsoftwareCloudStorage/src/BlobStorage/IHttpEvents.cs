/*
 * Callbacks for a client connection: connected and disconnected, connection status, status line,
 * headers, cookies, redirects, transfer start, data and end, logging and errors, plus callbacks
 * carrying a return URL and a browser launch.
 */
namespace BlobStorage
{
	internal interface IHttpEvents : ISslEvents
	{
		void FireReturnURL(string url, string queryString, string[] responseHeaders, string[] responseBody);
		void FireLaunchBrowser(string[] url, string[] command);
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireHeader(string field, string value);
		/// <summary>
		/// accept is an array, so a handler can write its decision into an element for the caller
		/// to read afterwards.
		/// </summary>
		void FireRedirect(string location, bool[] accept);
		void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void FireStatus(string httpVersion, int statusCode, string description);
		void FireLog(int logLevel, string message, string logType);
		void FireStartTransfer(int direction);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}
}
