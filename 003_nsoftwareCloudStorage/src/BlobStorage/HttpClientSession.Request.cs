namespace BlobStorage
{
	// The request settings the async engines (DriveFileService) set and read on the session and that none of its
	// pieces holds: the OAuth access token, the request body's content type and the request body.
	internal partial class HttpClientSession
	{
		// AccessToken: the engines' OAuth token, sent as the Authorization header's value (e.g. "Bearer <token>"):
		// the auth scheme is then 2 (the Authorization given), which the request's Authorization is not rebuilt for
		public virtual void SetAccessToken(string value)
		{
			B(value ?? "");
			if (!StringUtil.PU(value)) retryCount2 = 2;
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
	}
}
