namespace BlobStorage
{
	// The request settings the async engines (DriveFileService) and their components set and read on the session
	// and that none of its pieces holds: the OAuth access token, the request body's content type and body, the
	// idle state, the proxy and the last response's headers.
	internal partial class HttpClientSession
	{
		// AccessToken: the engines' OAuth token, sent as the Authorization header's value (e.g. "Bearer <token>"):
		// the auth scheme is then 2 (the Authorization given), which the request's Authorization is not rebuilt for
		public virtual void SetAccessToken(string value)
		{
			B(value ?? "");
			if (!StringUtil.IsNullOrEmpty(value)) retryCount2 = 2;
		}
		public virtual string GetAccessToken() { return Cp(); }

		// ContentType: the Content-Type of the request body
		internal new string IsConnectPending() { return z; }
		internal void cN(string value) { z = value ?? ""; }

		// the request body: count bytes of data from offset
		internal void SetPostData(byte[] data, int offset, int count)
		{
			byte[] body = new byte[count];
			if (count > 0) System.Array.Copy(data, offset, body, 0, count);
			fvz = body;
		}

		// Idle: no request running
		internal bool IsIdle() { return fuc == 0; }

		// Proxy: the proxy the requests go through and its credentials
		internal ProxyCredential GetProxy() { return fwh; }
		internal void SetProxy(ProxyCredential value) { fwh = value ?? new ProxyCredential(); }

		// ParsedHeaders: the headers of the last response
		internal ObjectList GetParsedHeaders()
		{
			ObjectList list = new ObjectList();
			for (int i = 0; i < Headers.Count; i++)
			{
				NameValueEntry header = (NameValueEntry)Headers[i];
				list.Add(new HeaderEntry(header.GetName(), header.GetValue()));
			}
			return list;
		}
	}
}
