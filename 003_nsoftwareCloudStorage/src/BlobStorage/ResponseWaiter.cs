using System;

namespace BlobStorage
{
	/// <summary>
	/// Hands a browser request received on the web server's thread over to the thread that owns the
	/// OAuth component (its UI thread): T queues it, B handles it there, n tells it was handled.
	/// </summary>
	internal sealed class ResponseWaiter
	{
		private OAuthAuthorizer owner;
		private object syncRoot;
		private string connection = null;
		private string request = null;

		public ResponseWaiter(OAuthAuthorizer owner, object syncRoot)
		{
			this.owner = owner;
			this.syncRoot = syncRoot;
		}

		// queue a request of connection
		public void T(string connection, string request)
		{
			lock (syncRoot)
			{
				this.connection = connection;
				this.request = request;
			}
		}

		// whether nothing is left to handle
		public bool n()
		{
			lock (syncRoot)
			{
				return request == null;
			}
		}

		// handle the queued request on this thread
		public void B()
		{
			string pendingConnection, pendingRequest;
			lock (syncRoot)
			{
				pendingConnection = connection;
				pendingRequest = request;
			}
			if (pendingRequest == null) return;
			try
			{
				owner.HandleRedirect(pendingConnection, pendingRequest);
			}
			finally
			{
				lock (syncRoot)
				{
					connection = null;
					request = null;
					PlatformUtil.PulseAllWaiters(syncRoot);
				}
			}
		}
	}
}
