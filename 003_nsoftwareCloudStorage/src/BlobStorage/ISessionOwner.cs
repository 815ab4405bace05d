using System.Collections;

namespace BlobStorage
{
	/// <summary>
	/// A cache of resumable TLS sessions by session id.
	/// </summary>
	internal class ISessionOwner
	{
		private readonly Hashtable sessions = new Hashtable();

		public ISessionOwner()
		{
		}

		public void B(TlsResumableSession session)
		{
			lock (this.sessions)
			{
				this.sessions[ByteSlicer.ToLowerHexBytes(session.GetSessionId())] = session;
			}
		}

		public TlsResumableSession c(byte[] sessionId)
		{
			lock (this.sessions)
			{
				return (TlsResumableSession)this.sessions[ByteSlicer.ToLowerHexBytes(sessionId)];
			}
		}
	}
}
