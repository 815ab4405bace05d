// STAND-IN (not the product's code): the Kerberos client HttpClientSession's Negotiate authentication
// drives (its fws). A Kerberos exchange needs a KDC, a sign-in service that is not rebuilt here; this
// stand-in keeps the settings it is given and refuses to produce a ticket.
using System.Threading.Tasks;

namespace BlobStorage
{
	internal sealed class CredentialPair
	{
		private string keytabFile = "", cacheFile = "", password = "", servicePrincipal = "", userName = "", host = "";
		private bool mutual = false;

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
	}
}
