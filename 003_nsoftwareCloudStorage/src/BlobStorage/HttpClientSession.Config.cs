// HttpClientSession's settings as its option handler (src/BlobStorage/HttpClientSession.Options.cs) reads and writes them: each
// get/set pair over the session field the request and response code uses. Names that the base classes
// also hold (with their own meaning there) are hidden with `new`; the session's pieces reach the base
// ones through ((ProxyConnection)this).
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BlobStorage
{
	internal partial class HttpClientSession : TransferClient
	{
		// settings no other piece reads: EncodeURL, EncodeQueryString, EncodeRedirectLocation, GetOn302Redirect,
		// Append, PostDataAfterNegotiate, DontClearCookiesOnUrlChange, ProxyAuthenticateAfterHeader (as
		// pre-authenticate), AllowIdenticalRedirectURL, UseIDNs, PreserveConnection,
		// FireTransferForProxyAuthErrors, FallBackToHttpProxy, UseProxyAutoConfigURL; KY: SecureHeaderFields
		internal bool encodeUrl, fuq, d, fur, fvk, fvq, J, fvr, w, fui, fuj, fwi, Tw;
		internal bool E;
		internal string KY = "";

		// UsePlatformHTTPClient
		internal new bool GetCertificate() { return fvh; }
		internal void cY(bool value) { fvh = value; }

		// HttpVersion (read back by GetServerCertificate); the version negotiated is known again after a request
		internal void ck(string version) { fve = version; fvg = ""; }

		// UseChunkedEncoding
		internal new bool IsVerified() { return n; }
		internal void cE(bool value) { n = value; }

		// AllowHTTPCompression
		internal new bool IsSessionAllowed() { return fuh; }
		internal void cc(bool value) { fuh = value; }

		// UserAgent
		internal new string ShutdownAsync() { return fvf; }
		internal void cw(string value) { fvf = value; }

		// Authorization and AuthorizationString: the Authorization header sent
		internal string Cp() { return fuv; }
		internal void bE(string value) { fuv = value; }
		internal new string ClearOwner() { return fuv; }
		internal void B(string value) { fuv = value; }

		// ResetTransferredData: the body kept of the last response is dropped
		internal new void GetAllowedHosts() { fwf.B(); }

		// TransferredHeaders and StatusLine of the last response
		internal new string GetLocalCertificate() { return ByteSlicer.GetDefaultString(fwe.o()); }
		internal new string GetClientCertificate() { return fvd; }

		// TransferredRequest: the request's headers and body kept while it is On (fwc collects the body sent)
		internal new string GetServiceName() { return fwc == null ? null : ByteSlicer.GetDefaultString(fwb ?? Defaults.EmptyBytes) + ByteSlicer.GetDefaultString(fwc.o()); }
		internal void cB(bool on) { fwc = on ? (fwc ?? new ByteCollector()) : null; }

		// SentHeaders: the header lines with the values of the fields named in SecureHeaderFields hidden
		internal string P(string headers, string fields)
		{
			foreach (string field in fields.Split(',')) if (field.Trim().Length > 0) headers = Regex.Replace(headers, "(?im)^(" + Regex.Escape(field.Trim()) + ":)[^\\r\\n]*", "$1 ****");
			return headers;
		}

		// ReturnedContentType
		internal new string IsSuspended()
		{
			NameValueEntry contentType = HeaderParser2.I(Headers, "Content-Type");
			return contentType == null ? "" : contentType.GetValue();
		}

		// KeepAlive
		internal bool Od() { return fug; }
		internal void OK(bool value) { fug = value; }

		// IfModifiedSince
		internal string FlushAsync() { return fuz; }
		internal void ct(string value) { fuz = value; }

		// EncodeURL
		internal new bool IsVersionSet() { return encodeUrl; }
		internal void cV(bool value) { encodeUrl = value; }

		// FollowRedirects (0 never, 1 always, 2 same scheme)
		internal new int GetSslProvider() { return fus; }
		internal void cH(int value) { fus = value; }

		// SpnegoSecurityData: the first Negotiate token for the user, from Kerberos or from the internal NTLM/SPNEGO
		internal new async Task<string> GetProtocolFlags()
		{
			string spn = ((ProxyConnection)this).GetServiceName();
			fws.T(StringUtil.IsNullOrEmpty(spn) ? "HTTP/" + fum : spn);
			fws.P(X);
			fws.o(fum);
			await fws.pp();
			return ByteSlicer.GetDefaultString(fws.qs());
		}

		internal new Task<string> GetMinVersion()
		{
			string spn = ((ProxyConnection)this).GetServiceName();
			return Task.FromResult(R("Negotiate", X, fuu, StringUtil.IsNullOrEmpty(spn) ? "HTTP/" + fum : spn, j));
		}

		// OtherHeaders
		internal new string CloseAsync() { return fvc; }
		internal void cD(string value) { fvc = value; }

		// AuthScheme (KerberosToken sets it to 2, the Authorization given)
		internal void cG(int scheme) { SetRetryCount(scheme); }
	}
}
