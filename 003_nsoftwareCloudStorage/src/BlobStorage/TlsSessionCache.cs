using System.Collections;

namespace BlobStorage
{
	/// <summary>
	/// The sessions a TLS server of the async engine keeps for resumption (ClientHandshake's recordCache), by session id.
	/// </summary>
	internal sealed class TlsSessionCache
	{
		private Hashtable sessions = new Hashtable();

		// keep a session
		public void a(HttpProxySettings session)
		{
			lock (sessions)
			{
				sessions[StringUtil.BytesToHex(session.J())] = session;
			}
		}

		// the session of an id, or null
		public HttpProxySettings H(byte[] id)
		{
			lock (sessions)
			{
				return (HttpProxySettings)sessions[StringUtil.BytesToHex(id)];
			}
		}
	}
}
