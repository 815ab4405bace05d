// STAND-IN (not the product's code): the Kerberos client HttpClientSession's Negotiate authentication
// drives (its fws). A Kerberos exchange needs a KDC, a sign-in service that is not rebuilt here; this
// stand-in keeps the settings it is given and refuses to produce a ticket.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class CredentialPair
	{
		private string keytabFile = "", cacheFile = "", password = "", servicePrincipal = "", userName = "", host = "";
		private bool mutual = false;
		// the settings the session's Kerberos options set (realm, KDC, TCP, refresh, retries, and the others by name)
		// (unnamedText, unnamedNumber: the two settings the session's handler names "", their names lost)
		private string realm = "", unnamedText = "";
		private int kdcPort = 88, maxAuthRetries = 0, unnamedNumber = 0;
		private bool useTcp = false, autoRefresh = false;
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public CredentialPair(object events, object syncRoot)
		{
		}

		public string qd() { return keytabFile; }
		public string pt() { return cacheFile; }
		public void n(string value) { password = value ?? ""; }
		public void T(string value) { servicePrincipal = value ?? ""; }
		public void P(string value) { userName = value ?? ""; }
		public void o(string value) { host = value ?? ""; }
		public void L(bool value) { mutual = value; }

		// the first token of the exchange: refused, no KDC is reachable
		public Task pp()
		{
			throw new MailException(160, "Kerberos authentication of " + userName + " for " + servicePrincipal + " is not available: no KDC.");
		}

		public byte[] qs() { return new byte[0]; }

		public bool qz() { return useTcp; }
		public void e(bool value) { useTcp = value; }
		public void y(string value) { cacheFile = value ?? ""; }
		public string pO() { return unnamedText; }
		public void k(string value) { unnamedText = value ?? ""; }
		public int pg() { return unnamedNumber; }
		public void Q(int value) { unnamedNumber = value; }
		public string pb() { return realm; }
		public void H(string value) { realm = value ?? ""; }
		public int qi() { return kdcPort; }
		public void c(int value) { kdcPort = value; }
		public bool pC() { return autoRefresh; }
		public void U(bool value) { autoRefresh = value; }
		public int pq() { return maxAuthRetries; }
		public void B(int value) { maxAuthRetries = value; }

		// a setting by name ("Name" reads it, "Name=value" sets it; the keytab file is the one qd reads)
		public Task<string> h(string text) { return h(new ConfigEntry2(text)); }
		public Task<string> h(ConfigEntry2 entry)
		{
			string name = entry.Key().StartsWith("Kerberos", StringComparison.OrdinalIgnoreCase) ? entry.Key().Substring(8) : entry.Key();
			if (name.Equals("KeytabFile", StringComparison.OrdinalIgnoreCase) && !entry.IsKeyOnly()) keytabFile = entry.Value();
			else if (!entry.IsKeyOnly()) settings[name] = entry.Value();
			string value;
			return Task.FromResult(!entry.IsKeyOnly() ? "" : name.Equals("KeytabFile", StringComparison.OrdinalIgnoreCase) ? keytabFile : settings.TryGetValue(name, out value) ? value : "");
		}
	}
}
