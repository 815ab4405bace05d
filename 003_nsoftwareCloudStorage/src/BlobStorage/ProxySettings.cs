using System;

namespace BlobStorage
{
	/// <summary>
	/// The HTTP proxy of the synchronous engines: its server, port and credentials (auth scheme 0 basic,
	/// 3 none), and how TLS goes through it (SSL 0 automatic, 1 always, 2 never, 3 tunnel).
	/// </summary>
	internal sealed class ProxySettings
	{
		private int authScheme = 0;
		private bool autoDetect = false;
		private string password = "";
		private int port = 80;
		private string server = "";
		private int ssl = 0;
		private string user = "";

		public ProxySettings()
		{
		}

		public int GetAuthScheme() { return authScheme; }
		public void SetAuthScheme(int value) { authScheme = value; }
		public bool GetAutoDetect() { return autoDetect; }
		public void SetAutoDetect(bool value) { autoDetect = value; }
		public string GetPassword() { return password; }
		public void SetPassword(string value) { password = value ?? ""; }
		public int GetPort() { return port; }
		public void SetPort(int value)
		{
			if (value < 0 || value > 65535) throw new MailProtocolException(202, "Invalid port number.");
			port = value;
		}
		public string GetServer() { return server; }
		public void SetServer(string value) { server = value ?? ""; }
		public int GetSSL() { return ssl; }
		public void SetSSL(int value) { ssl = value; }
		public string GetUser() { return user; }
		public void SetUser(string value) { user = value ?? ""; }
	}
}
