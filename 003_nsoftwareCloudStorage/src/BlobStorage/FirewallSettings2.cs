using System;

namespace BlobStorage
{
	/// <summary>
	/// The firewall the synchronous engines connect through: type 0 none, 1 tunnel (HTTP CONNECT),
	/// 2 SOCKS4, 3 SOCKS5, 10 SOCKS4A; its host, port and credentials.
	/// </summary>
	internal sealed class FirewallSettings2
	{
		private bool autoDetect = false;
		private int firewallType = 0;
		private string host = "";
		private string password = "";
		private int port = 0;
		private string user = "";

		public FirewallSettings2()
		{
		}

		public bool GetAutoDetect() { return autoDetect; }
		public void SetAutoDetect(bool value) { autoDetect = value; }
		public int GetFirewallType() { return firewallType; }
		public void SetFirewallType(int value)
		{
			if (value != 0 && value != 1 && value != 2 && value != 3 && value != 10) throw new MailProtocolException(202, "Invalid FirewallType.");
			firewallType = value;
			if (port == 0) port = value == 1 ? 80 : value == 0 ? 0 : 1080;
		}
		public string GetHost() { return host; }
		public void SetHost(string value) { host = value ?? ""; }
		public string GetPassword() { return password; }
		public void SetPassword(string value) { password = value ?? ""; }
		public int GetPort() { return port; }
		public void SetPort(int value)
		{
			if (value < 0 || value > 65535) throw new MailProtocolException(202, "Invalid port number.");
			port = value;
		}
		public string GetUser() { return user; }
		public void SetUser(string value) { user = value ?? ""; }

		public override bool Equals(object obj)
		{
			FirewallSettings2 other = obj as FirewallSettings2;
			return other != null && autoDetect == other.autoDetect && firewallType == other.firewallType && host == other.host &&
				password == other.password && port == other.port && user == other.user;
		}

		public override int GetHashCode()
		{
			return firewallType ^ port ^ host.GetHashCode() ^ user.GetHashCode();
		}

		// Cloudfiles: CloudFileClient copies AutoDetect by these short names before comparing the settings
		public bool J() { return GetAutoDetect(); }
		public void G(bool value) { SetAutoDetect(value); }
	}
}
