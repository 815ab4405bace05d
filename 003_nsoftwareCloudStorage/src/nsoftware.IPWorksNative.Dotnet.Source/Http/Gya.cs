/*
 * Sends HTTP GET, POST, PUT, HEAD and DELETE requests over HTTP/1.0, 1.1, 2.0 or 3.0, or through
 * the platform HttpWebRequest, and turns the reply into a status line, headers, cookies and body
 * data. A public verb method stores the URL through SetUrl and calls Uo, whose loop in Ul computes
 * authorization, calls W to pick j, o or D by httpVersion, and then inspects paf to decide whether
 * to follow a redirect or answer an authentication challenge with another pass. For HTTP/1.x,
 * ReadResponse pumps ic while the receive callback cR(byte[], bool) advances pws (status, headers,
 * body, done) and bodyState (length-delimited or chunked framing). For HTTP/2 and HTTP/3, r
 * handles header, end-of-headers, data and end events, and only its end event sets pws to 4, which
 * ends the wait loops in o and D. Most request and response state lives in fields that wF and
 * ResetRequestState restore, and events are forwarded to owner only when the constructor received
 * a Gsa.
 */
namespace cs220U
{
	using cs4cU;
	using n6oN;
	using nsoftware.async;
	using nsoftware.IPWorks;
	using nsoftware.IPWorksNative;
	using System;
	using System.Globalization;
	internal class Gya : Gst
	{
		/// <summary>
		/// Kind of request now running: 1 GET, 2 POST, 3 HEAD, 5 PUT, 6 DELETE and 4 a reset; 0
		/// means idle, which Ul requires before it starts and restores in its finally block.
		/// </summary>
		private int currentMethod = 0;
		/// <summary>
		/// Response parse phase: 0 waits for the status line, 1 reads header lines, 2 reads the
		/// body, 3 marks an HTTP/1.x response as complete, and 4 is set only by r when an HTTP/2 or
		/// HTTP/3 stream ends.
		/// </summary>
		protected internal int pws = 0;
		/// <summary>
		/// Body framing: 0 length not known, 1 Content-Length, 2 a chunk size line is expected
		/// next, 3 inside chunk data, 4 trailer lines after the zero-size chunk, 5 the two bytes
		/// that follow each chunk's data.
		/// </summary>
		private int bodyState = 0;
		/// <summary>
		/// Destination of received body bytes: 1 appends them to transferredData, 2 hands them to
		/// C(...), and 0 is set after C(...) failed so later bytes go to neither.
		/// </summary>
		protected internal int k = 0;
		/// <summary>
		/// Bytes still expected for the current Content-Length body, chunk or chunk terminator; l
		/// and AdvanceBodyState never ask the connection for more than this.
		/// </summary>
		private long bytesRemaining = 0L;
		/// <summary>
		/// Raw body bytes received in the current pass, before any decompression on the HTTP/1.x
		/// path; XF clears it and the transfer events report it.
		/// </summary>
		private long bytesTransferred = 0L;
		/// <summary>
		/// Body bytes counted after decompression where that applies, plus counts passed to cd; Ac
		/// exposes it.
		/// </summary>
		private long totalBytes = 0L;
		private bool keepAlive = false;
		/// <summary>
		/// Set by ParseAuthChallenge or when the scheme value c is 4 or 5; while true, a leaves out
		/// Connection: close so a multi-leg handshake can stay on one connection.
		/// </summary>
		private bool persistentAuth = false;
		private bool allowCompression = true;
		private bool useChunkedEncoding = false;
		private bool useIdns = false;
		private bool preserveConnection = false;
		private bool alwaysFireStartTransfer = false;
		private bool fireTransferForProxyAuthErrors = false;
		/// <summary>
		/// When false, ComputeAuthorization and ComputeProxyAuthorization return at once, so an
		/// Authorization or proxy value set by hand is sent as it stands.
		/// </summary>
		private bool calculateAuthorization = true;
		private string url = "";
		private string urlScheme = "";
		private string urlServer = "";
		private string urlPath = "";
		private GCj urlEncoder = null;
		private bool encodeUrl = false;
		private bool encodeQueryString = true;
		private bool encodeRedirectLocation = false;
		private bool getOn302Redirect = false;
		/// <summary>
		/// 0 ignores Location headers, 1 follows every redirect, 2 follows only when the new URL
		/// keeps the current scheme (see HandleRedirect).
		/// </summary>
		private int followRedirects = 0;
		private string redirectLocation = "";
		private string user = "";
		private string password = "";
		private string authorization = "";
		private string accept = "";
		private string acceptEncoding = "gzip, deflate";
		private string from = "";
		private string ifModifiedSince = "";
		private string referer = "";
		private string pragma = "";
		private string otherHeaders = "";
		/// <summary>
		/// Status line of the latest response; Uk reads the code from it, UH the reason text, and
		/// CheckStatus and the retry logic in Ul decide on that code.
		/// </summary>
		protected internal string X = "";
		private string httpVersion = "1.1";
		private string userAgent = "IPWorks HTTP Component - www.vendor.example";
		/// <summary>
		/// Version used on the wire: W seeds it from httpVersion and o lowers it to 1.1 on
		/// fallback, which both the request line and the HTTP/2 branch in cR check.
		/// </summary>
		private string negotiatedVersion = "";
		private bool usePlatformClient = false;
		private bool abortRequested = false;
		private bool isAuthChallenge = false;
		private bool appendToFile = false;
		/// <summary>
		/// Authentication retries in the current operation; Digest is retried only while it is 0,
		/// and Uo resets it after every operation.
		/// </summary>
		private int authAttempts = 0;
		private string wwwAuthenticate = "";
		private string proxyAuthenticate = "";
		/// <summary>
		/// Scheme word from the last NTLM or Negotiate challenge; it starts the Authorization
		/// value, so a Negotiate challenge under scheme 4 is answered as Negotiate.
		/// </summary>
		private string authChallengeScheme = "NTLM";
		/// <summary>
		/// Token from that challenge; a non-empty token marks the second leg of the handshake in
		/// ShouldSendBody, HandleAuthRetry and the NTLM branches.
		/// </summary>
		private string authChallengeData = "";
		private bool preAuthenticate = false;
		/// <summary>
		/// When true, ShouldSendBody holds back the body on the first leg of Digest, NTLM or
		/// Negotiate, so a sends Content-Length: 0 instead.
		/// </summary>
		private bool postDataAfterNegotiate = true;
		private bool keepCookiesOnUrlChange = false;
		private bool proxyPreAuthenticate = false;
		private bool reuseDigest = false;
		private GCe digestAuth = new GCe();
		private GCe proxyDigestAuth = new GCe();
		private Gyk http2Client = null;
		private GsN http3Client = null;
		private int port = 80;
		private int defaultPort = 80;
		protected internal string pyf = "http";
		/// <summary>
		/// Request body bytes, sent before any upload stream or attached file; a 303, or a 302 with
		/// getOn302Redirect, and ResetRequestState set it back to GFe.X.
		/// </summary>
		private byte[] postData = GFe.X;
		private string range = "";
		private string contentType = "";
		private string returnedContentType = "";
		private string lastProxyScheme = "";
		private string customMethod = "";
		private string lastMethod = "";
		/// <summary>
		/// Cap on bytes kept in transferredData, 0 for no cap; with a cap of 100, 80 bytes kept and
		/// a 50-byte read, only 20 more are stored.
		/// </summary>
		private long transferredDataLimit = 0L;
		/// <summary>
		/// Bytes of the request headers last sent; the SentHeaders setting returns them, with
		/// secureHeaderFields masked.
		/// </summary>
		protected internal byte[] pyk = null;
		/// <summary>
		/// When non-null, collects request bytes passed to cd and those written by the
		/// platform-client path, for the TransferredRequest setting.
		/// </summary>
		protected internal GFd pyl = null;
		private aet cookies = new aet();
		/// <summary>
		/// Cookie header text that, when set, is sent once instead of the cookie list and then
		/// cleared by a.
		/// </summary>
		private string rawCookies = "";
		private GFd transferredHeaders = new GFd();
		private GFd transferredData = new GFd();
		/// <summary>
		/// The two bytes read after a chunk's data; AdvanceBodyState compares them with ozy before
		/// the next size line.
		/// </summary>
		private byte[] chunkTerminator = new byte[2];
		/// <summary>
		/// Proxy settings: server, port, credentials and scheme feed PrepareConnection, the request
		/// line in a, and ComputeProxyAuthorization, which writes its U field.
		/// </summary>
		protected internal GCR pyq = new GCR();
		private bool fallBackToHttpProxy = false;
		private Gsa owner = null;
		/// <summary>
		/// -1 means no limit; otherwise Jw drops new cookies past this count but still replaces an
		/// existing matching cookie.
		/// </summary>
		private int maxCookies = -1;
		private int maxHeaders = -1;
		/// <summary>
		/// Headers of the current response, filled by Sa and capped by maxHeaders; Ul and
		/// HandleAuthRetry read Connection and Proxy-Connection from it.
		/// </summary>
		protected internal aet pyv = new aet();
		private GyN compression = new GyN();
		/// <summary>
		/// When true, the full URL is sent as the request target and a skips its own Host header.
		/// </summary>
		private bool absoluteUri = false;
		/// <summary>
		/// Redirects allowed per operation; Ul counts them down and HandleRedirect raises error 310
		/// once they run out.
		/// </summary>
		private int maxRedirectAttempts = 20;
		/// <summary>
		/// Buffer size for chunked uploads in SendBody; the ChunkSize setting also passes it to
		/// http2Client.j.
		/// </summary>
		private int chunkSize = 16384;
		protected internal string Ns = "HTTP";
		protected internal string NY = "HTTPS";
		private bool allowIdenticalRedirectUrl = false;
		/// <summary>
		/// Set by ComputeAuthorization from GCF.E on a Negotiate token; when true, ShouldSendBody
		/// sends the body although no challenge token is present.
		/// </summary>
		private bool negotiateDone = false;
		/// <summary>
		/// Comma-separated header names whose values MaskSecureHeaders replaces with asterisks when
		/// SentHeaders is read.
		/// </summary>
		private string secureHeaderFields = "";
		private bool allowNtlmFallback = false;
		private bool allowHttpFallback = true;
		private bool priorKnowledgeHttp2 = false;
		private bool useInternalKerberos = false;
		private GyG kerberos = null;
		/// <summary>
		/// Status codes that, under scheme value 5 and allowHttpFallback, make Ul switch the next
		/// pass to NTLM; matched with a plain substring test.
		/// </summary>
		private string retryErrorCodes = "";
		/// <summary>
		/// Log messages with a level above this are dropped by x; Jn logs at 1, SX at 2 and SS at
		/// 3, so header and body dumps need level 3.
		/// </summary>
		private int logLevel = 1;
		private int lastReceivedLength = 0;
		private bool useProxyAutoConfigUrl = true;
		/// <summary>
		/// Reflection lookup of HttpWebRequest.ServerCertificateValidationCallback, done once per
		/// instance and cached in certificateCallbackProperty.
		/// </summary>
		private bool certificateCallbackChecked = false;
		private System.Reflection.PropertyInfo certificateCallbackProperty = null;

		/// <summary>
		/// Keeps aa as owner only when it is a Gsa; every event forwarder checks owner for null, so
		/// any other caller gets no events, then wF applies the defaults.
		/// </summary>
		public Gya(object aa, object ac) : base(aa, ac)
		{
			if (aa is Gsa)
			{
				owner = (Gsa) aa;
			}
			wF();
		}

		/// <summary>
		/// Restores every setting and counter to its default and rebuilds the helper objects;
		/// http2Client is created once and kept, while kerberos is replaced on every call.
		/// </summary>
		public void wF()
		{
			currentMethod = 0;
			pws = 0;
			bodyState = 0;
			k = 0;
			bytesRemaining = 0L;
			bytesTransferred = 0L;
			totalBytes = 0L;
			keepAlive = false;
			persistentAuth = false;
			allowCompression = true;
			useChunkedEncoding = false;
			useIdns = false;
			preserveConnection = false;
			fireTransferForProxyAuthErrors = false;
			url = "";
			urlScheme = "";
			urlServer = "";
			urlPath = "";
			urlEncoder = null;
			encodeUrl = false;
			encodeQueryString = true;
			encodeRedirectLocation = false;
			getOn302Redirect = false;
			followRedirects = 0;
			redirectLocation = "";
			user = "";
			password = "";
			authorization = "";
			accept = "";
			acceptEncoding = "gzip, deflate";
			from = "";
			ifModifiedSince = "";
			referer = "";
			pragma = "";
			otherHeaders = "";
			X = "";
			httpVersion = "1.1";
			userAgent = "IPWorks HTTP Component - www.vendor.example";
			usePlatformClient = false;
			abortRequested = false;
			isAuthChallenge = false;
			appendToFile = false;
			authAttempts = 0;
			wwwAuthenticate = "";
			proxyAuthenticate = "";
			authChallengeScheme = "NTLM";
			authChallengeData = "";
			preAuthenticate = false;
			postDataAfterNegotiate = true;
			keepCookiesOnUrlChange = false;
			proxyPreAuthenticate = false;
			reuseDigest = false;
			digestAuth = new GCe();
			proxyDigestAuth = new GCe();
			port = 80;
			defaultPort = 80;
			pyf = "http";
			postData = GFe.X;
			range = "";
			contentType = "";
			returnedContentType = "";
			lastProxyScheme = "";
			customMethod = "";
			lastMethod = "";
			transferredDataLimit = 0L;
			pyk = null;
			pyl = null;
			cookies = new aet();
			rawCookies = "";
			transferredHeaders = new GFd();
			transferredData = new GFd();
			pyq = new GCR();
			maxCookies = -1;
			maxHeaders = -1;
			pyv = new aet();
			compression.C();
			absoluteUri = false;
			maxRedirectAttempts = 20;
			chunkSize = 16384;
			JD(16384);
			Ns = "HTTP";
			NY = "HTTPS";
			allowIdenticalRedirectUrl = false;
			negotiateDone = false;
			secureHeaderFields = "";
			urlEncoder = new GCj(null, pai);
			urlEncoder.b(3);
			urlEncoder.Y('&', true);
			// The HTTP/2 client survives repeated resets because it is only created when missing;
			// ResetRequestState and Xy rely on it being non-null.
			if (http2Client == null) http2Client = new Gyk(this);
			Je(false);
			base.O = 80;
			// Runs after the defaults above because ResetRequestState reads preserveConnection,
			// defaultPort and pyf to choose the endpoint it restores.
			ResetRequestState();
			kerberos = new GyG(owner, pai, this);
			logLevel = 1;
			lastReceivedLength = 0;
		}

		public override void iO()
		{
			wF();
		}

		/// <summary>
		/// Pumps pending work once; callers loop on it until pws or the connection state changes,
		/// and HTTP/3 is driven through its own client instead of the base.
		/// </summary>
		public override void ic()
		{
			// An active HTTP/2 client gets its bf call first on every pump, whatever httpVersion
			// says.
			if (http2Client.x()) http2Client.bf();
			if (httpVersion.Equals("3.0"))
			{
				http3Client.G();
			}
			else
			{
				base.ic();
			}
		}

		/// <summary>
		/// Releases the URL encoder, the Kerberos helper and both protocol clients before the base
		/// disposal; the null checks cover an HTTP/3 client that wo never created.
		/// </summary>
		public override void Xy(bool disposing)
		{
			if (urlEncoder != null)
			{
				urlEncoder.Dispose();
			}
			if (kerberos != null)
			{
				kerberos.f();
				kerberos.Dispose();
			}
			if (http2Client != null) http2Client.Q();
			if (http3Client != null) http3Client.t();
			base.Xy(disposing);
		}

		/// <summary>
		/// KeepAlive may only change while disconnected; a change while ii() is true raises error
		/// 143.
		/// </summary>
		public override void iV(bool value)
		{
			if (ii())
			{
				throw new GFF(143, "KeepAlive cannot be set while connected.");
			}
			keepAlive = value;
		}

		public override bool iP()
		{
			return keepAlive;
		}

		public virtual void ws(string value)
		{
			range = value ?? "";
		}

		public virtual string wd()
		{
			return range;
		}

		public string AT()
		{
			return authorization;
		}

		public void b(string value)
		{
			authorization = value;
		}

		public void p(bool value)
		{
			appendToFile = value;
		}

		public long Ac()
		{
			return totalBytes;
		}

		/// <summary>
		/// Recomputes authorization from the current credentials and challenge without writing log
		/// messages.
		/// </summary>
		public void AO()
		{
			ComputeAuthorization(false);
		}

		/// <summary>
		/// Stores the URL and runs a DELETE (method 6) through Uo.
		/// </summary>
		public virtual void S(string address)
		{
			Ut(address);
			Uo(6);
		}

		/// <summary>
		/// Stores the URL and runs a GET (method 1) through Uo.
		/// </summary>
		public virtual void H(string address)
		{
			Ut(address);
			Uo(1);
		}

		/// <summary>
		/// Stores the URL and runs a HEAD (method 3) through Uo; ReadResponse accepts pws 2 as
		/// finished for HEAD because no body follows.
		/// </summary>
		public virtual void M(string address)
		{
			Ut(address);
			Uo(3);
		}

		/// <summary>
		/// The flag is read only by CheckAbort on the platform-client path, which aborts the
		/// HttpWebRequest at its next polling step.
		/// </summary>
		public override void Xz()
		{
			abortRequested = true;
			base.Xz();
		}

		/// <summary>
		/// Stores the URL and runs a POST (method 2) through Uo, sending postData and any upload
		/// stream or file.
		/// </summary>
		public virtual void I(string address)
		{
			Ut(address);
			Uo(2);
		}

		/// <summary>
		/// Stores the URL and runs a PUT (method 5) through Uo.
		/// </summary>
		public virtual void G(string address)
		{
			Ut(address);
			Uo(5);
		}

		/// <summary>
		/// Method 4 makes Ul call Ae and return without sending anything, so this resets the
		/// request state.
		/// </summary>
		public virtual void wU()
		{
			Uo(4);
		}

		/// <summary>
		/// Linear search by Gyj.Equals that returns -1 when no cookie matches; S(name, value) and
		/// Jw both use it to replace instead of adding a duplicate.
		/// </summary>
		public int o(Gyj cookie)
		{
			for (int index = 0; index < cookies.Count; index++)
			{
				if (cookie.Equals(cookies[index]))
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Keeps only cookies whose AV() is true, unless keepCookiesOnUrlChange is set; SetUrl
		/// calls it when a new non-redirect URL changes server or port.
		/// </summary>
		public void AB()
		{
			if (keepCookiesOnUrlChange || cookies.Count == 0)
			{
				return;
			}
			aet kept = new aet();
			for (int index = 0; index < cookies.Count; index++)
			{
				Gyj cookie = (Gyj) cookies[index];
				if (cookie.AV())
				{
					kept.M(cookie);
				}
			}
			cookies = kept;
		}

		/// <summary>
		/// Adds a cookie built from name and value, or overwrites the matching cookie in place so
		/// the list keeps its order.
		/// </summary>
		public void S(string name, string value)
		{
			Gyj cookie = new Gyj(name, value, "", "", "", false, true);
			int index = o(cookie);
			if (index == -1)
			{
				cookies.M(cookie);
			}
			else
			{
				cookies.a(cookie, index);
			}
		}

		/// <summary>
		/// Passes the stream to p; when a stream is given, base.d is cleared so the upload paths,
		/// which prefer pzz, do not also open a file.
		/// </summary>
		public virtual void l(aed stream)
		{
			p(stream);
			if (stream != null)
			{
				base.d = "";
			}
		}

		public virtual void t(aed stream)
		{
			a(stream);
			if (stream != null)
			{
				base.X = "";
			}
		}

		/// <summary>
		/// Builds the pcd tunnel settings for a scheme from the configured proxy list, optionally
		/// falling back from an https entry to an http one and overriding with GCN's result when
		/// GFe.N() and GCN.eg() allow it.
		/// </summary>
		private void ConfigureFirewall(string scheme)
		{
			// Moving from a proxied scheme to none calls Ae, which resets the request state.
			if (lastProxyScheme.Length != 0 && scheme.Length == 0)
			{
				Ae();
			}
			lastProxyScheme = scheme;
			if (pcd == null)
			{
				pcd = new GCG();
			}
			string host = GetProxyHost(scheme);
			// With fallBackToHttpProxy on and no https entry found, the http entry is used for
			// https traffic.
			if (fallBackToHttpProxy && GFh.Cz(host) && scheme.Equals("https"))
			{
				scheme = "http";
				host = GetProxyHost(scheme);
			}
			pcd.K(host);
			pcd.b(GetProxyPort(scheme));
			if (GFe.N())
			{
				if (GCN.eg())
				{
					string autoHost = "";
					int autoPort = -1;
					GCN.b(url, ref autoHost, ref autoPort);
					if (autoHost.Length > 0 && autoPort > -1)
					{
						pcd.K(autoHost);
						pcd.b(autoPort);
					}
				}
			}
			string firewallHost = pcd.l();
			int firewallPort = pcd.v();
			// A missing host or a zero port turns the tunnel off (type 0); otherwise the scheme
			// picks type 7 for http, 1 for https or 3 for socks.
			if (firewallHost.Length == 0 || firewallPort == 0)
			{
				pcd.D(0);
			}
			else if (scheme.Equals("http"))
			{
				pcd.D(7);
			}
			else if (scheme.Equals("https"))
			{
				pcd.D(1);
			}
			else if (scheme.Equals("socks"))
			{
				pcd.D(3);
			}
			else
			{
				pcd.D(0);
			}
		}

		private string GetProxyHost(string scheme)
		{
			if (!GCR.NN(cc))
			{
				return "";
			}
			aek entries = new aek(GCR.NP(cc), ";");
			while (entries.v())
			{
				string entry = entries.S();
				int hostStart = entry.IndexOf("=", System.StringComparison.Ordinal);
				if (hostStart < 0)
				{
					// Without '=', a "://" entry is accepted; adding 2 points hostStart at the
					// second slash so hostStart + 1 is the first host character.
					hostStart = entry.IndexOf("://", System.StringComparison.Ordinal);
					if (!(hostStart < 0))
					{
						hostStart += 2;
					}
				}
				int portSeparator = entry.LastIndexOf(":", System.StringComparison.Ordinal);
				if (hostStart < 0 && portSeparator > -1 && !scheme.Equals("socks"))
				{
					return GFh.t(entry, 0, portSeparator);
				}
				if (portSeparator > -1 && entry.StartsWith(scheme + "=", System.StringComparison.Ordinal))
				{
					return GFh.t(entry, hostStart + 1, portSeparator);
				}
				if (portSeparator > 0 && entry.StartsWith(scheme + "://", System.StringComparison.Ordinal))
				{
					return GFh.t(entry, hostStart + 1, portSeparator);
				}
			}
			return "";
		}

		/// <summary>
		/// Returns the number after the last ':' of the first entry that is bare or starts with
		/// scheme=; for the entry https=proxy:8080 and scheme https this is 8080, and 0 when
		/// nothing matches.
		/// </summary>
		private int GetProxyPort(string scheme)
		{
			if (!GCR.NN(cc))
			{
				return 0;
			}
			aek entries = new aek(GCR.NP(cc), ";");
			int result = 0;
			while (entries.v())
			{
				string entry = entries.S();
				int equalsIndex = entry.IndexOf("=", System.StringComparison.Ordinal);
				int portSeparator = entry.LastIndexOf(":", System.StringComparison.Ordinal);
				if (portSeparator > -1 && (!(equalsIndex >= 0 || scheme.Equals("socks")) || entry.StartsWith(scheme + "=", System.StringComparison.Ordinal)))
				{
					return int.Parse(GFh.Nv(entry, portSeparator + 1).Trim());
				}
			}
			return result;
		}

		/// <summary>
		/// Configures the tunnel for scheme and retries with socks entries when nothing was found;
		/// for http or https the result moves into pyq and the tunnel is switched off, so pyq
		/// carries the proxy.
		/// </summary>
		public void Un(string scheme)
		{
			ConfigureFirewall(scheme);
			if (pcd.o() == 0)
			{
				ConfigureFirewall("socks");
			}
			else if (scheme.Equals("http") || scheme.Equals("https"))
			{
				pyq.C(pcd.l());
				pyq.o(pcd.v());
				pcd.D(0);
			}
		}

		/// <summary>
		/// Validates the URL scheme and server, resolves proxy settings (auto-config, system proxy,
		/// bypass list), chooses the host and port to connect to and logs the request with masked
		/// secrets; j, o and D call it only while disconnected.
		/// </summary>
		private void PrepareConnection(string method)
		{
			if (urlServer.Length == 0)
			{
				throw new GFF(152, "No server specified in URL.");
			}
			// When l() matches a fixed name or the scheme is not Ns, only NY is accepted; any
			// other scheme raises error 153.
			if (GFh.Ne(((GFe) this).l(), "IPWorksSSL") || !GFh.Ne(urlScheme, Ns))
			{
				if (!GFh.Ne(urlScheme, NY))
				{
					throw new GFF(153, "Specified URLScheme (" + urlScheme + ") is invalid.");
				}
			}
			string message = "Sending Request: " + method + " (HTTP " + httpVersion + ") to " + sV();
			string proxyInfo = "";
			string autoProxy = "";
			// With a system or default proxy requested and useProxyAutoConfigUrl set, GCR.N
			// resolves the URL; its log lines are echoed at level 2 and the first returned entry
			// configures pcd.
			if ((pyq.f() || pcd.I()) && useProxyAutoConfigUrl)
			{
				GFk autoLog = new GFk();
				autoProxy = GCR.N(url, autoLog);
				string[] logLines = GFh.Nh(autoLog.M(), "\r\n");
				for (int index = 0; index < logLines.Length; index++)
				{
					SX(logLines[index], "Info");
				}
				if (autoProxy.Length > 0)
				{
					string[] proxies = GFh.Nh(autoProxy, ";");
					int portSeparator = proxies[0].LastIndexOf(":", System.StringComparison.Ordinal);
					pcd.b(int.Parse(proxies[0].Substring(portSeparator + 1)));
					if (proxies[0].StartsWith("https://", System.StringComparison.Ordinal))
					{
						int prefixLength = "https://".Length;
						pcd.K(proxies[0].Substring(prefixLength, portSeparator - prefixLength));
						pcd.D(1);
					}
					else
					{
						pcd.K(proxies[0].Substring(0, portSeparator));
						pcd.D(3);
					}
					pcd.f(true);
				}
			}
			// Without an auto-config result, the system proxy applies unless GCR.cs reports the
			// target as exempt, in which case the tunnel and pyq's server are cleared.
			if (autoProxy.Length == 0 && pyq.f())
			{
				if (!GCR.cs(urlServer, port, urlScheme))
				{
					Un(urlScheme);
				}
				else
				{
					if (pcd != null)
					{
						pcd.D(0);
					}
					if (pyq.G().Length > 0)
					{
						pyq.C("");
					}
				}
			}
			// The bypass decision is pushed into both pcd and pyq so neither proxies a target on
			// the bypass list.
			bool bypassProxy = GCR.C(Pe(), urlServer, port, urlScheme);
			if (pcd != null)
			{
				pcd.N(!bypassProxy);
			}
			if (pyq != null)
			{
				pyq.f(!bypassProxy);
			}
			// A pyq proxy whose N(...) value is not 3 is reached directly: the connection goes to
			// the proxy's host and port, and a writes the absolute URL in the request line under
			// this same condition.
			if (pyq.G().Length > 0 && pyq.N(GFh.Ne(urlScheme, NY)) != 3 && !bypassProxy)
			{
				pcd.D(0);
				Js(pyq.G());
				JA(pyq.a());
				proxyInfo = " via proxy server '" + pyq.G() + ":" + pyq.a() + "' with credentials '" + pyq.b() + "\\" + MaskSecret(pyq.l()) + "' (" + pyq.C() + ")";
			}
			else
			{
				Js(urlServer);
				JA(port);
			}
			// A non-empty user agent is also handed to the tunnel via pcd.p.
			if (!GFh.Cz(userAgent))
			{
				pcd.p(userAgent);
			}
			// Te receives 3 for the Ns scheme and 1 for the NY scheme; the proxy switch below may
			// override that choice.
			if (GFh.Ne(urlScheme, Ns))
			{
				Te(3);
			}
			else if (GFh.Ne(urlScheme, NY))
			{
				Te(1);
			}
			else
			{
				throw new GFF(153, "Specified URLScheme is invalid.");
			}
			// A pyq proxy may change the Te value (cases 1 and 2) or, in case 3, set up a pcd
			// tunnel whose type follows pyq.M() and whose host, port and credentials come from
			// pyq.
			if (pyq.G().Length > 0 && !bypassProxy)
			{
				switch (pyq.N(GFh.Ne(urlScheme, NY)))
				{
					case 1:
					{
						Te(1);
						break;
					}

					case 2:
					{
						Te(3);
						break;
					}

					// Tunnel type 8 also receives the URL path through pcd.E.
					case 3:
					{
						switch (pyq.M())
						{
							case 3:
							case 0:
							{
								pcd.D(1);
								break;
							}

							case 1:
							{
								pcd.D(8);
								pcd.E(si());
								break;
							}

							case 4:
							{
								pcd.D(4);
								break;
							}

							case 5:
							{
								pcd.D(5);
								break;
							}
						}
						pcd.K(pyq.G());
						pcd.b(pyq.a());
						pcd.I(pyq.b());
						pcd.Y(pyq.l());
						break;
					}
				}
			}
			// When a tunnel stays active, the log line names its host and port with the password
			// replaced by x characters.
			if (pcd.o() != 0 && !bypassProxy)
			{
				proxyInfo = " via proxy server '" + pcd.l() + ":" + pcd.v() + "' with credentials '" + pcd.C() + "\\" + MaskSecret(pcd.Y()) + "' (" + pyq.C() + ")";
			}
			Jn(message + proxyInfo);
		}

		/// <summary>
		/// Full HTTP/1.x header block including the request line.
		/// </summary>
		public virtual string Uw(string method)
		{
			return a(method, true);
		}

		/// <summary>
		/// Builds the request header text in a fixed order: request line, Host, authorization,
		/// standard headers, connection control, cookies, Uq additions, body headers, otherHeaders
		/// and the closing blank line; BuildHttp2Headers and the platform client reuse it without
		/// the request line.
		/// </summary>
		public virtual string a(string method, bool includeRequestLine)
		{
			lastMethod = method;
			// Port 80 counts as the default when PJ() is 3 and port 443 otherwise; the default
			// port is left out of the Host header and of the absolute request target.
			bool defaultPortUsed = port == 80;
			if (!(PJ() == 3))
			{
				defaultPortUsed = port == 443;
			}
			aeR headers = new aeR();
			if (includeRequestLine)
			{
				headers.Aw(method + " ");
				bool bypassProxy = GCR.C(Pe(), urlServer, port, urlScheme);
				if (pyq.G().Length > 0 && pyq.N(GFh.Ne(urlScheme, NY)) != 3 && !bypassProxy)
				{
					headers.Aw(urlScheme + "://" + urlServer);
					if (!defaultPortUsed)
					{
						headers.Aw(":" + port);
					}
				}
				if (absoluteUri)
				{
					headers.Aw(url);
				}
				else
				{
					headers.Aw(urlPath);
				}
				// negotiatedVersion wins when set, so after an HTTP/2 fallback the request line
				// reads HTTP/1.1.
				headers.Aw(" HTTP/" + (GFh.Cz(negotiatedVersion) ? httpVersion : negotiatedVersion) + "\r\n");
			}
			// Host is skipped when otherHeaders begins with its own host: line, as compared by
			// GFh.Ne on the first five characters, or when absoluteUri is on.
			string headerStart = otherHeaders.Length > 4 ? GFh.t(otherHeaders, 0, 5) : "";
			if (!GFh.Ne(headerStart, "host:") && !absoluteUri)
			{
				headers.Aw("Host: " + urlServer);
				if (!defaultPortUsed)
				{
					headers.Aw(":" + port);
				}
				headers.Aw("\r\n");
			}
			if (authorization.Length > 0)
			{
				headers.Aw("Authorization: " + authorization + "\r\n");
			}
			if (pyq.W().Length > 0)
			{
				headers.Aw("Proxy-Authorization: " + pyq.W() + "\r\n");
			}
			if (accept.Length > 0)
			{
				headers.Aw("Accept: " + accept + "\r\n");
			}
			if (allowCompression && acceptEncoding.Length > 0)
			{
				headers.Aw("Accept-Encoding: " + acceptEncoding + "\r\n");
			}
			if (from.Length > 0)
			{
				headers.Aw("From: " + from + "\r\n");
			}
			if (userAgent.Length > 0)
			{
				headers.Aw("User-Agent: " + userAgent + "\r\n");
			}
			if (ifModifiedSince.Length > 0)
			{
				headers.Aw("If-Modified-Since: " + ifModifiedSince + "\r\n");
			}
			if (referer.Length > 0)
			{
				headers.Aw("Referer: " + referer + "\r\n");
			}
			if (pragma.Length > 0)
			{
				headers.Aw("Pragma: " + pragma + "\r\n");
			}
			// Range is only written for versions 1.1 and 2.0; under 1.0 only an explicit
			// Keep-Alive is sent.
			if (httpVersion.Equals("1.1") || httpVersion.Equals("2.0"))
			{
				if (range.Length > 0)
				{
					headers.Aw("Range: bytes=" + range + "\r\n");
				}
				// Connection: close is omitted while persistent authentication or a proxy server
				// is in use, even with keepAlive off.
				if (!keepAlive && !persistentAuth && pyq.G().Length == 0)
				{
					headers.Aw("Connection: close\r\n");
				}
			}
			else if (httpVersion.Equals("1.0"))
			{
				if (keepAlive)
				{
					headers.Aw("Connection: Keep-Alive\r\n");
				}
			}
			// rawCookies replaces the cookie list for exactly one request and is cleared here, so
			// any later call of a in the same pass sends the list instead.
			if (rawCookies.Length > 0)
			{
				headers.Aw("Cookie: ").Aw(rawCookies).Aw("\r\n");
				rawCookies = "";
			}
			else if (cookies.Count > 0)
			{
				// Cookies are joined in list order using each Gyj's ToString, separated by "; ".
				headers.Aw("Cookie: ").Aw(wy(0).ToString());
				int count = cookies.Count;
				for (int index = 1; index < count; index++)
				{
					headers.Aw("; ").Aw(wy(index).ToString());
				}
				headers.Aw("\r\n");
			}
			// Lets a subclass add header lines after the cookies and before the body headers.
			Uq(headers);
			bool hasBody;
			// A body exists when postData, the upload stream pzz or a file name in base.d is set;
			// POST and PUT count as having one even when all are empty.
			if ((postData != null && postData.Length != 0) || pzz != null || (base.d != null && base.d.Length > 0))
			{
				hasBody = true;
			}
			else
			{
				hasBody = currentMethod == 2 || currentMethod == 5;
			}
			// GET, HEAD and DELETE never receive body headers, even with postData set.
			if (hasBody && currentMethod != 1 && currentMethod != 3 && currentMethod != 6)
			{
				// On a first authentication leg the body is withheld, so Content-Length: 0 is
				// announced and j does not send the data.
				if (!ShouldSendBody())
				{
					headers.Aw("Content-Length: 0\r\n");
				}
				else
				{
					if (contentType.Length > 0)
					{
						headers.Aw("Content-Type: " + contentType + "\r\n");
					}
					// Chunked uploads announce Transfer-Encoding and no Content-Length;
					// compression only adds the gzip content-encoding header.
					if (useChunkedEncoding)
					{
						if (compression.b())
						{
							headers.Aw("Content-encoding: gzip\r\n");
						}
						headers.Aw("Transfer-Encoding: chunked\r\n");
					}
					else
					{
						if (compression.b())
						{
							headers.Aw("Content-encoding: gzip\r\n");
							// The compressed length requires compressing the whole body now;
							// GetCompressedBody caches the result so the send step reuses it.
							headers.Aw("Content-Length: " + GetCompressedLength() + "\r\n");
						}
						else
						{
							headers.Aw("Content-Length: " + (postData.Length + u()) + "\r\n");
						}
					}
				}
			}
			// otherHeaders go last, so a caller-supplied line comes after the computed headers.
			if (otherHeaders.Length > 0)
			{
				headers.Aw(otherHeaders);
			}
			headers.Aw("\r\n");
			return headers.Y();
		}

		/// <summary>
		/// Decides whether the body goes with this pass: always when postDataAfterNegotiate is off
		/// or the platform client is used; otherwise by the scheme value c and the progress of the
		/// handshake.
		/// </summary>
		private bool ShouldSendBody()
		{
			if (!postDataAfterNegotiate)
			{
				return true;
			}
			if (usePlatformClient)
			{
				return true;
			}
			// Values of c not listed here always send the body.
			switch (c)
			{
				// Digest sends the body only after one retry has happened, or with reuseDigest and
				// an authorization already present.
				case 1:
				{
					return authAttempts > 0 || (reuseDigest && authorization.Length > 0);
				}

				// NTLM and Negotiate send it once a challenge token has arrived, or for Negotiate
				// when the first token already completed the exchange.
				case 4:
				case 5:
				{
					if (c == 5 && negotiateDone)
					{
						return true;
					}
					return authChallengeData != null && authChallengeData.Length > 0;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns headerText with the values of the listed header names replaced by ******; on any
		/// parse failure, or when nothing matched, the input comes back unchanged.
		/// </summary>
		private string MaskSecureHeaders(string headerText, string fieldList)
		{
			if (GFh.Cz(fieldList))
			{
				return headerText;
			}
			try
			{
				string[] fields = GFh.W(fieldList, ",", true);
				if (fields.Length == 0)
				{
					return headerText;
				}
				// The first line is treated as a request or status line only when its CRLF comes
				// before the first colon, so a bare header block is parsed whole.
				int lineEnd = headerText.IndexOf("\r\n", System.StringComparison.Ordinal);
				int colon = headerText.IndexOf(":", System.StringComparison.Ordinal);
				string requestLine = "";
				string headerPart = headerText;
				if (lineEnd < colon)
				{
					requestLine = GFh.t(headerText, 0, lineEnd + "\r\n".Length);
					headerPart = GFh.Nv(headerText, lineEnd + "\r\n".Length);
				}
				aet headerList = new aet();
				GCM.C(headerList, headerPart);
				bool masked = false;
				for (int index = 0; index < headerList.Count; index++)
				{
					GCa header = (GCa) headerList[index];
					for (int fieldIndex = 0; fieldIndex < fields.Length; fieldIndex++)
					{
						// header.iB decides the name match; the first matching field name stops
						// the inner search.
						if (header.iB(fields[fieldIndex]))
						{
							header.ic("******");
							masked = true;
							break;
						}
					}
				}
				// An unchanged block is returned as it was, without being rebuilt.
				if (!masked)
				{
					return headerText;
				}
				aeR result = new aeR();
				result.Aw(requestLine);
				for (int index = 0; index < headerList.Count; index++)
				{
					GCa header = (GCa) headerList[index];
					result.Aw(header.b());
					result.Aw(": ");
					result.Aw(header.p());
					result.Aw("\r\n");
				}
				result.Aw("\r\n");
				return result.Y();
			}
			catch (System.Exception)
			{
				return headerText;
			}
		}

		/// <summary>
		/// Returns a flat list alternating name and value, starting with the :method, :scheme,
		/// :path and :authority pseudo-headers, followed by every header a would send except Host.
		/// </summary>
		private aet BuildHttp2Headers(string method)
		{
			aet headers = new aet();
			headers.Add(":method");
			headers.Add(method.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
			headers.Add(":scheme");
			headers.Add(urlScheme);
			headers.Add(":path");
			if (absoluteUri)
			{
				headers.Add(url);
			}
			else
			{
				headers.Add(urlPath);
			}
			headers.Add(":authority");
			// Only port 80 is left out of :authority; any other port, 443 included, is appended.
			if (port == 80)
			{
				headers.Add(urlServer);
			}
			else
			{
				headers.Add(urlServer + ":" + port);
			}
			// pyk is first set from the full HTTP/1.x block and then replaced below by the name:
			// value text of the list actually sent.
			pyk = Ub(method);
			// Header lines from a without the request line are split at the first colon and
			// trimmed on both sides.
			string[] lines = GFh.Nh(a(method, false), "\r\n");
			int index = 0;
			while (index < lines.Length)
			{
				string line = lines[index];
				int colon = line.IndexOf(":", System.StringComparison.Ordinal);
				if (colon >= 0)
				{
					string name = GFh.t(line, 0, colon).Trim();
					string value = GFh.Nv(line, colon + 1).Trim();
					// Host is dropped because :authority already carries it.
					if (!GFh.Ne(name, "Host"))
					{
						headers.Add(name);
						headers.Add(value);
					}
				}
				index++;
			}
			// The pairs are flattened into "name: value" lines so SentHeaders shows what went out
			// over HTTP/2.
			string sentHeaders = "";
			for (int pair = 0; pair < headers.Count; pair += 2)
			{
				sentHeaders = sentHeaders + (string) headers[pair] + ": " + (string) headers[pair + 1] + "\r\n";
			}
			pyk = pae.ig(sentHeaders);
			return headers;
		}

		/// <summary>
		/// Encodes the full HTTP/1.x header block, request line included, to bytes through pae.ig.
		/// </summary>
		protected internal byte[] Ub(string method)
		{
			return pae.ig(Uw(method));
		}

		/// <summary>
		/// Empty hook; a calls it with its builder so a subclass can append extra header lines.
		/// </summary>
		protected internal virtual void Uq(aeR headers)
		{
		}

		/// <summary>
		/// Sends the request through System.Net.HttpWebRequest instead of the component's own
		/// socket code, copying headers, credentials, proxy and timeouts, polling the asynchronous
		/// calls so aborts are honoured, and feeding the response back through ProcessHeader,
		/// transferredData and CheckStatus.
		/// </summary>
		private void SendWithPlatformClient(string method, bool sendBody)
		{
			// A computed timeout of 0 is mapped below to -1, which HttpWebRequest treats as
			// infinite.
			int timeout = (l() * pbf);
			int protocols = 0;
			int allowed = eB();
			// Each protocol bit mask is copied only when all its bits are allowed by eB(), and the
			// two larger ones only when the runtime's SecurityProtocolType defines them.
			if ((48 & allowed) == 48)
			{
				protocols |= 48;
			}
			if ((192 & allowed) == 192)
			{
				protocols |= 192;
			}
			if (System.Enum.IsDefined(typeof(System.Net.SecurityProtocolType), 768))
			{
				if ((768 & allowed) == 768)
				{
					protocols |= 768;
				}
			}
			if (System.Enum.IsDefined(typeof(System.Net.SecurityProtocolType), 3072))
			{
				if ((3072 & allowed) == 3072)
				{
					protocols |= 3072;
				}
			}
			if (protocols != 0)
			{
				// ServicePointManager.SecurityProtocol is process-wide, so this affects every
				// HttpWebRequest in the process, not just this one.
				System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType) protocols;
			}
			// The port is always written explicitly, so the Uri never depends on scheme defaults.
			string address = urlScheme + "://" + urlServer + ":" + port + urlPath;
			System.Net.HttpWebRequest request = (System.Net.HttpWebRequest) System.Net.WebRequest.Create(new System.Uri(address));
			request.Method = method;
			bool sendAuthorizationHeader = false;
			// With c equal to 2 the stored authorization text is sent verbatim as the
			// Authorization header.
			if (c == 2)
			{
				request.Headers["Authorization"] = authorization;
			}
			// Scheme values 4 and 5 without a user fall back to the process's default credentials;
			// a user gives NetworkCredential with domain pbz; otherwise, except for 2, the
			// computed Authorization header is copied through.
			if ((user == null || user.Length == 0) && (c == 4 || c == 5))
			{
				request.Credentials = System.Net.CredentialCache.DefaultCredentials;
			}
			else if (user != null && user.Length != 0)
			{
				request.Credentials = new System.Net.NetworkCredential(user, password, pbz);
			}
			else if (c != 2)
			{
				sendAuthorizationHeader = true;
			}
			// Redirects are left to HttpWebRequest whenever followRedirects is non-zero, so
			// HandleRedirect sees no Location on this path.
			request.AllowAutoRedirect = followRedirects != 0;
			request.SendChunked = useChunkedEncoding;
			request.KeepAlive = keepAlive;
			request.PreAuthenticate = preAuthenticate;
			if (allowCompression)
			{
				request.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
			}
			request.Timeout = timeout == 0 ? -1 : timeout;
			request.ReadWriteTimeout = timeout == 0 ? -1 : timeout;
			// Must run before the request starts so the validation callback is in place for the
			// TLS handshake.
			HookCertificateValidation(request);
			if (contentType != null && contentType.Length > 0)
			{
				request.ContentType = contentType;
			}
			// With write buffering off, HttpWebRequest needs ContentLength or SendChunked before
			// the body is written; the Content-Length case below supplies the first.
			request.AllowWriteStreamBuffering = false;
			pyk = Ub(method);
			aet headerList = new aet();
			// The header text from a, without request line, is parsed back into name/value pairs
			// to be copied onto the request.
			GCM.C(headerList, a(method, false));
			foreach (GCa header in headerList)
			{
				// In this switch, break falls through to the generic header assignment below,
				// while continue skips it; restricted headers go to their dedicated properties and
				// headers HttpWebRequest manages itself are dropped.
				switch (header.b())
				{
					case "Authorization":
					{
						if (sendAuthorizationHeader)
						{
							break;
						}
						continue;
					}

					case "Connection":
					case "Host":
					case "Proxy-Authorization":
					case "Transfer-Encoding":
					{
						continue;
					}

					case "Accept":
					{
						request.Accept = header.p();
						continue;
					}

					case "Content-Type":
					{
						request.ContentType = header.p();
						continue;
					}

					case "Content-Length":
					{
						request.ContentLength = long.Parse(header.p());
						continue;
					}

					case "If-Modified-Since":
					{
						request.IfModifiedSince = System.DateTime.Parse(header.p());
						continue;
					}

					case "Referer":
					{
						request.Referer = header.p();
						continue;
					}

					case "User-Agent":
					{
						request.UserAgent = header.p();
						continue;
					}
				}
				request.Headers[header.b()] = header.p();
			}
			bool proxySet = false;
			// pcd.I() selects the system proxy; tunnel types 1, 4 and 5 map to a WebProxy with
			// explicit or default credentials, type 0 means none, and any other type raises error
			// 118.
			if (pcd.I())
			{
				request.Proxy = System.Net.WebProxy.GetDefaultProxy();
				proxySet = true;
			}
			else
			{
				switch (pcd.o())
				{
					case 1:
					case 4:
					case 5:
					{
						request.Proxy = new System.Net.WebProxy(pcd.l(), pcd.v());
						proxySet = true;
						if (pcd.C() != null && pcd.C().Length > 0)
						{
							request.Proxy.Credentials = new System.Net.NetworkCredential(pcd.C(), pcd.Y());
						}
						else
						{
							request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
						}
						break;
					}

					case 0:
					{
						break;
					}

					default:
					{
						throw new GFF(118, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
					}
				}
			}
			// Without a tunnel, pyq supplies either the system proxy or an explicit server, with
			// default credentials when no proxy user is set.
			if (!proxySet)
			{
				if (pyq.f())
				{
					request.Proxy = System.Net.WebProxy.GetDefaultProxy();
				}
				else if (!GFh.Cz(pyq.G()))
				{
					request.Proxy = new System.Net.WebProxy(pyq.G(), pyq.a());
					if (!GFh.Cz(pyq.b()))
					{
						request.Proxy.Credentials = new System.Net.NetworkCredential(pyq.b(), pyq.l());
					}
					else
					{
						request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
					}
				}
			}
			// Both asynchronous steps poll state.j, set by OnAsyncComplete, while calling
			// CheckAbort and ic, so an abort and queued events are handled during the wait.
			System.IAsyncResult asyncResult = null;
			GyB state = new GyB();
			if (sendBody)
			{
				System.IO.Stream requestStream = null;
				try
				{
					// A WebException while opening the request stream is wrapped as error 151,
					// reported through Bl and rethrown.
					asyncResult = request.BeginGetRequestStream(new System.AsyncCallback(OnAsyncComplete), state);
					while (!state.j)
					{
						CheckAbort(request);
						ic();
					}
					requestStream = request.EndGetRequestStream(asyncResult);
					Bl(null);
				}
				catch (System.Net.WebException webError)
				{
					GFF error = new GFF(webError, 151, "Cannot get HTTP request stream: " + GFF.j(webError));
					Bl(error);
					throw error;
				}
				using (requestStream)
				{
					System.IO.Stream source = null;
					bool closeSource = false;
					string sourceName = "";
					// The compressed stream already contains postData and the upload, so postData
					// is not written separately on this branch.
					if (compression.b())
					{
						source = GetCompressedBody();
						closeSource = true;
						sourceName = "DeflateStream";
					}
					else
					{
						source = pzz;
						closeSource = pcm;
						sourceName = "UploadStream";
						if (source == null && (base.d != null && base.d.Length > 0))
						{
							try
							{
								source = new System.IO.FileStream(base.d, System.IO.FileMode.Open, System.IO.FileAccess.Read);
								sourceName = "AttachedFile";
								closeSource = true;
							}
							catch (System.IO.IOException fileError)
							{
								throw new GFF(fileError, 151, "Cannot open AttachedFile: " + GFF.j(fileError));
							}
						}
						// Upload totals are reset and sized from postData plus the source stream
						// so the transfer events can report progress.
						base.h = 0L;
						qac[0].k = 0L;
						if (postData != null)
						{
							qac[0].k += postData.Length;
						}
						if (source != null)
						{
							qac[0].k += source.Length;
						}
						// StartTransfer for the upload fires only when there is something to send,
						// unless alwaysFireStartTransfer forces it.
						if (qac[0].k > 0L || alwaysFireStartTransfer)
						{
							FireStartTransfer(0);
						}
						if (postData != null)
						{
							try
							{
								// postData goes out in 4096-byte slices so aborts and progress
								// events happen between writes; 10000 bytes are written as 4096,
								// 4096 and 1808.
								int remaining = postData.Length;
								int offset = 0;
								int count = System.Math.Min(remaining, 4096);
								while (count > 0)
								{
									CheckAbort(request);
									requestStream.Write(postData, offset, count);
									if (pyl != null)
									{
										pyl.t(postData, offset, count);
									}
									base.h = base.h + count;
									cL(0, base.h, postData);
									remaining -= count;
									offset += count;
									count = System.Math.Min(remaining, 4096);
								}
							}
							catch (System.IO.IOException writeError)
							{
								throw new GFF(writeError, 151, "Cannot upload data: " + GFF.j(writeError));
							}
						}
					}
					// The stream source is copied in 4096-byte blocks and closed afterwards only
					// when this method opened it or the caller asked for that through pcm.
					if (source != null)
					{
						try
						{
							int read = 0;
							byte[] buffer = new byte[4096];
							while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
							{
								CheckAbort(request);
								requestStream.Write(buffer, 0, read);
								if (pyl != null)
								{
									pyl.t(buffer, 0, read);
								}
								base.h = base.h + read;
								cw(0, base.h, buffer, 0, read);
							}
						}
						catch (System.IO.IOException uploadError)
						{
							throw new GFF(uploadError, 151, "Cannot upload " + sourceName + ": " + GFF.j(uploadError));
						}
						finally
						{
							if (closeSource)
							{
								source.Close();
							}
						}
					}
					// EndTransfer mirrors the StartTransfer condition above.
					if (qac[0].k > 0L || alwaysFireStartTransfer)
					{
						FireEndTransfer(0);
					}
				}
			}
			else
			{
				// Without a body the upload events fire only as an empty pair, and only when
				// alwaysFireStartTransfer is set.
				if (alwaysFireStartTransfer)
				{
					FireStartTransfer(0);
					FireEndTransfer(0);
				}
			}
			int statusCode = 0;
			string statusDescription = "";
			// The completion flag is reused for the response wait, so it must be cleared first.
			state.j = false;
			System.Net.HttpWebResponse response = null;
			GFF responseError = null;
			try
			{
				asyncResult = request.BeginGetResponse(new System.AsyncCallback(OnAsyncComplete), state);
				while (!state.j)
				{
					CheckAbort(request);
					ic();
				}
				response = (System.Net.HttpWebResponse) request.EndGetResponse(asyncResult);
			}
			catch (System.Net.WebException webError)
			{
				// An HTTP error status arrives as a WebException carrying a Response; that
				// response is processed normally so CheckStatus can raise the matching error,
				// while no response at all becomes error 151.
				if (webError.Response != null)
				{
					response = (System.Net.HttpWebResponse) webError.Response;
				}
				else
				{
					responseError = new GFF(webError, 151, "Cannot retrieve HTTP response: " + GFF.j(webError));
				}
			}
			catch (GFF error)
			{
				responseError = error;
			}
			catch (System.Exception error)
			{
				responseError = new GFF(error, 151, "Cannot retrieve HTTP response: " + GFF.j(error));
			}
			// Without a body, Bl was not called earlier, so the outcome of the response step is
			// reported here.
			if (!sendBody)
			{
				Bl(responseError);
			}
			if (responseError != null)
			{
				throw responseError;
			}
			using (response)
			{
				// A status line is rebuilt from the response so Uk, UH and CheckStatus work as on
				// the socket path.
				statusCode = (int) response.StatusCode;
				statusDescription = response.StatusDescription;
				cR(Jc(), statusCode, statusDescription);
				X = "HTTP/" + Jc() + " " + statusCode + " " + statusDescription;
				headerList.Clear();
				transferredHeaders.v();
				// Each header value is recorded and then handled by ProcessHeader, which sets
				// redirect, challenge, content type and cookie state.
				foreach (string name in response.Headers.Keys)
				{
					foreach (string value in response.Headers.GetValues(name))
					{
						transferredHeaders.Q(GFh.Nm(name + ": " + value + "\r\n", pae.S()));
						ProcessHeader(name, value);
					}
				}
				try
				{
					try
					{
						using (System.IO.Stream responseStream = response.GetResponseStream())
						{
							Q();
							transferredData.C();
							// Whether I() holds picks destination 2, with an append offset from
							// GetAppendOffset when base.X is non-empty, or destination 1,
							// transferredData.
							if (I())
							{
								k = 2;
								if (base.X != null && base.X.Length > 0)
								{
									u(GetAppendOffset());
								}
							}
							else
							{
								k = 1;
							}
							int read = 0;
							byte[] buffer = new byte[4096];
							FireStartTransfer(1);
							while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
							{
								CheckAbort(request);
								bytesTransferred += read;
								totalBytes += read;
								if (k == 1)
								{
									if (transferredDataLimit > 0L)
									{
										// The cap applies to bytes kept, not bytes counted: with a
										// limit of 100, bytesTransferred 130 after a 50-byte read
										// means 80 were seen before, so 20 are kept.
										read = (int) System.Math.Max(0L, System.Math.Min((long) read, transferredDataLimit - (bytesTransferred - read)));
									}
									if (read > 0)
									{
										transferredData.t(buffer, 0, read);
									}
									cL(1, bytesTransferred, GFh.C(buffer, 0, read));
								}
								else if (k == 2)
								{
									try
									{
										C(buffer, 0, read, GFe.X);
										cL(1, bytesTransferred, GFe.X);
									}
									catch (GFF decodeError)
									{
										// A failure in C(...) switches to destination 0, so the
										// rest of the response is read but no longer stored.
										k = 0;
										f(decodeError);
										XU(decodeError);
									}
								}
							}
							FireEndTransfer(1);
						}
						Bf(null);
					}
					catch (System.Exception readError)
					{
						GFF error = new GFF(readError, 163, "HTTP protocol error. Cannot read reply: " + GFF.j(readError));
						Bf(error);
						throw error;
					}
				}
				finally
				{
					// CheckStatus runs even when reading fails, so a non-success status is raised
					// from here.
					CheckStatus();
				}
			}
		}

		/// <summary>
		/// The callback property is looked up by reflection because runtimes without it must still
		/// work; when absent, no SSLServerAuthentication event can fire on this path.
		/// </summary>
		private void HookCertificateValidation(System.Net.HttpWebRequest request)
		{
			if (!certificateCallbackChecked)
			{
				certificateCallbackChecked = true;
				certificateCallbackProperty = typeof(System.Net.HttpWebRequest).GetProperty("ServerCertificateValidationCallback");
			}
			if (certificateCallbackProperty != null)
			{
				certificateCallbackProperty.SetValue(request, new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate), null);
				FireSSLStatus(".NET 4.5 or higher is present on this system. The SSLServerAuthentication event will be fired.");
			}
			else
			{
				FireSSLStatus(".NET 4.5 or higher is not present on this system. The SSLServerAuthentication event will not be fired.");
			}
		}

		/// <summary>
		/// Starts from the platform's verdict, accepting only when there are no policy errors, and
		/// lets the event handler change it through the shared array.
		/// </summary>
		private bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
		{
			bool[] accept = new bool[]{errors == System.Net.Security.SslPolicyErrors.None};
			// The event fires on a thread-pool callback, so it is serialized under the pai lock.
			lock (pai)
			{
				FireSSLServerAuthentication(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer, "SslPolicyErrors." + errors.ToString(), accept);
			}
			return accept[0];
		}

		/// <summary>
		/// Called between each read, write and polling step; once abortRequested is set, the
		/// request is aborted and GFe.f runs.
		/// </summary>
		private void CheckAbort(System.Net.HttpWebRequest request)
		{
			if (abortRequested)
			{
				request.Abort();
				((GFe) this).f();
			}
		}

		/// <summary>
		/// Completion callback for both Begin calls; it only raises the flag the polling loops wait
		/// for.
		/// </summary>
		private void OnAsyncComplete(System.IAsyncResult result)
		{
			GyB state = result.AsyncState as GyB;
			state.j = true;
		}

		/// <summary>
		/// Validates httpVersion, logs it, seeds negotiatedVersion and hands the request to o for
		/// 2.0, D for 3.0 or j for 1.0 and 1.1.
		/// </summary>
		protected internal void W(string method, bool sendBody)
		{
			wG(httpVersion);
			SX("HTTP Method: " + method, "Info");
			SX("HTTP Version: " + httpVersion, "Info");
			// o may lower negotiatedVersion to 1.1 later; every pass starts again from the
			// configured version.
			negotiatedVersion = httpVersion;
			if (!ii())
			{
				base.H("");
			}
			SS("UsePlatformHTTPClient: " + usePlatformClient, "Info");
			SS("UseInternalSecurityAPI: " + (httpVersion.Equals("3.0") || x()), "Info");
			if (httpVersion.Equals("2.0"))
			{
				o(method, sendBody);
			}
			else if (httpVersion.Equals("3.0"))
			{
				D(method, sendBody);
			}
			else
			{
				j(method, sendBody);
			}
		}

		/// <summary>
		/// Sends one HTTP/1.x request: prepares the connection when needed, writes headers and body
		/// (plain, chunked or compressed), and always reads the response in the finally block
		/// before rethrowing any send failure.
		/// </summary>
		protected internal void j(string method, bool sendBody)
		{
			qac[1].k = 0L;
			X = "";
			wwwAuthenticate = "";
			proxyAuthenticate = "";
			pyv.Clear();
			transferredHeaders.v();
			if (!ii())
			{
				PrepareConnection(method);
			}
			else
			{
				Jn("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + sV());
			}
			// customMethod replaces the verb only after PrepareConnection, so the connection log
			// shows the standard verb.
			if (customMethod.Length > 0)
			{
				method = customMethod;
			}
			// The platform client handles connect, send and receive on its own, so the socket
			// steps below are skipped.
			if (usePlatformClient)
			{
				abortRequested = false;
				SendWithPlatformClient(method, sendBody);
			}
			else
			{
				if (!ii())
				{
					E();
					SS("Remote Host IP: " + eA(), "Info");
				}
				// pyk is taken before wJ runs, so SentHeaders keeps the real text while the
				// level-3 log may show the masked version.
				string headers = Uw(method);
				pyk = pae.ig(headers);
				SS("Sending Headers", "Info");
				if (logLevel >= 3)
				{
					headers = wJ(headers);
					SS(headers, "RequestHeaders");
				}
				System.Exception failure = null;
				try
				{
					cy(pyk, 1);
					if (useChunkedEncoding)
					{
						JC(true);
					}
					long uploadSize = 0L;
					// The body size comes from compression, postData and u() only when sendBody is
					// requested and ShouldSendBody allows it; compressed chunked uploads stay at 0
					// because their length is not known ahead.
					if (sendBody && ShouldSendBody())
					{
						if (compression.b())
						{
							if (!useChunkedEncoding)
							{
								uploadSize = GetCompressedLength();
							}
						}
						else
						{
							uploadSize = u() + postData.Length;
						}
					}
					// A chunked upload is sent even with size 0 as long as a announced
					// Transfer-Encoding: chunked.
					if (uploadSize > 0L || (useChunkedEncoding && headers.Contains("Transfer-Encoding: chunked")))
					{
						SX("Upload Size: " + uploadSize, "Info");
						qac[0].k = uploadSize;
						base.h = 0L;
						if (redirectLocation.Length == 0 || alwaysFireStartTransfer)
						{
							FireStartTransfer(0);
						}
						if (compression.b())
						{
							aed compressed = GetCompressedBody();
							// The compressed stream is closed, and pzz forgotten, when there was
							// no caller stream or the caller asked for it to be closed.
							bool closeUpload = (null == pzz || pcm);
							SendBody(compressed, "DeflateStream", closeUpload);
							if (closeUpload)
							{
								pzz = null;
							}
						}
						else
						{
							if (postData.Length != 0)
							{
								SX("Preparing PostData", "Info");
								SendBody(new aew(postData), "PostData", true);
							}
							if (pzz != null)
							{
								SendBody(pzz, "UploadStream", pcm);
								if (pcm)
								{
									pzz = null;
								}
							}
							else if (base.d != null && base.d.Length > 0)
							{
								try
								{
									SendBody(new aeB(new aex(base.d)), "AttachedFile", true);
								}
								catch (System.IO.IOException fileError)
								{
									throw new GFF(fileError, 151, "Cannot open AttachedFile: " + GFF.j(fileError));
								}
							}
						}
						if (useChunkedEncoding)
						{
							// The zero-size chunk and blank line end a chunked body.
							base.b("0\r\n\r\n", 1);
							SX("Sending Chunk: 0\r\n\r\n", "Info");
						}
						if (redirectLocation.Length == 0 || alwaysFireStartTransfer)
						{
							FireEndTransfer(0);
						}
					}
					else
					{
						if (alwaysFireStartTransfer)
						{
							FireStartTransfer(0);
							FireEndTransfer(0);
						}
					}
					SX("Request Sent", "Info");
				}
				catch (System.Exception error)
				{
					failure = error;
				}
				finally
				{
					// The response is read even after a send error so a reply the server already
					// sent, such as an early rejection, is still processed; ReadResponse decides
					// which error surfaces.
					ReadResponse(failure);
					JC(false);
				}
				// Reached only when ReadResponse did not throw; the send failure is then rethrown
				// wrapped.
				if (failure != null)
				{
					throw new GFF(failure);
				}
			}
		}

		/// <summary>
		/// Sends one request over HTTP/2: connects when needed, checks that h2 is usable through
		/// ALPN or prior knowledge, otherwise falls back to j, then sends headers and body through
		/// http2Client and pumps ic until r reports the stream ended.
		/// </summary>
		protected internal void o(string method, bool sendBody)
		{
			pyv.Clear();
			transferredHeaders.v();
			if (!ii())
			{
				PrepareConnection(method);
			}
			else
			{
				Jn("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + sV());
			}
			if (customMethod.Length > 0)
			{
				method = customMethod;
			}
			// Bit 4 of paj is set around a new connection unless Gqw.pup holds, and cleared in
			// finally whatever happens.
			if (!ii())
			{
				if (!Gqw.pup)
				{
					paj |= 4;
				}
				try
				{
					E();
					SS("Remote Host IP: " + eA(), "Info");
					if (keepAlive)
					{
						http2Client.bg();
					}
				}
				finally
				{
					paj &= -5;
				}
			}
			// h2 counts as supported when it appears in the comma-separated ALPN list, or, on a
			// plaintext connection, when priorKnowledgeHttp2 is set.
			bool http2Supported = false;
			if (iJ().Length > 0)
			{
				SX("Received ALPN: " + iJ(), "Info");
				string[] protocols = GFh.Nh(iJ(), ",");
				for (int index = 0; index < protocols.Length; index++)
				{
					if (protocols[index].Equals("h2"))
					{
						http2Supported = true;
						break;
					}
				}
			}
			else if (priorKnowledgeHttp2 && (!Pq()))
			{
				http2Supported = true;
			}
			// Fallback to HTTP/1.1 is allowed only on a secure connection with allowHttpFallback
			// on; plaintext without h2 raises error 161.
			if (!http2Supported)
			{
				if (!allowHttpFallback)
				{
					throw new GFF(161, "Server does not support HTTP/2 and AllowHTTPFallback is False.");
				}
				if (Pq())
				{
					FireSSLStatus("Server does not support ALPN protocol h2. Falling back to HTTP/1.1");
				}
				else
				{
					throw new GFF(161, "Plaintext URLs are not supported over HTTP/2.");
				}
				// Lowering negotiatedVersion first makes cR and the request line follow the
				// HTTP/1.1 path for this pass.
				negotiatedVersion = "1.1";
				j(method, sendBody);
			}
			else
			{
				TH(false);
				JM(GFe.X);
				bool uploading = false;
				try
				{
					if (!http2Client.x())
					{
						http2Client.Z();
					}
					if (useChunkedEncoding)
					{
						JC(true);
					}
					long uploadSize = 0L;
					// The HTTP/2 upload size does not include a compressed length; compressed data
					// is still streamed below when compression is on.
					if (sendBody && ShouldSendBody())
					{
						uploadSize = u() + postData.Length;
					}
					aet headers = BuildHttp2Headers(method);
					// With nothing to upload, the header block itself carries end-of-stream, so no
					// empty data frame is needed.
					uploading = uploadSize > 0L || (useChunkedEncoding && pzz != null);
					http2Client.W(headers, !uploading);
					if (uploading)
					{
						SX("Upload Size: " + uploadSize, "Info");
						qac[0].k = uploadSize;
						base.h = 0L;
						if (redirectLocation.Length == 0 || alwaysFireStartTransfer)
						{
							FireStartTransfer(0);
						}
						if (compression.b())
						{
							aed compressed = GetCompressedBody();
							bool closeUpload = (null == pzz || pcm);
							SendHttp2Body(compressed, "DeflateStream", closeUpload);
							if (closeUpload)
							{
								pzz = null;
							}
						}
						else
						{
							if (postData.Length != 0)
							{
								SX("Preparing PostData", "Info");
								SendHttp2Body(new aew(postData), "PostData", true);
							}
							if (pzz != null)
							{
								SendHttp2Body(pzz, "UploadStream", pcm);
								if (pcm)
								{
									pzz = null;
								}
							}
							else if (base.d != null && base.d.Length > 0)
							{
								try
								{
									SendHttp2Body(new aeB(new aex(base.d)), "AttachedFile", true);
								}
								catch (System.IO.IOException fileError)
								{
									throw new GFF(fileError, 151, "Cannot open AttachedFile: " + GFF.j(fileError));
								}
							}
						}
						// An empty final data frame with the end flag closes the request stream
						// after the body.
						http2Client.C(null, 0, 0, true);
					}
					else
					{
						if (alwaysFireStartTransfer)
						{
							FireStartTransfer(0);
						}
					}
					SX("Request Sent", "Info");
					// Response events now arrive through r; only its end event sets pws to 4, and
					// a lost connection also ends the loop.
					Je(true);
					while (ii() && pws != 4)
					{
						ic();
					}
				}
				catch (System.Exception error)
				{
					http2Client.W();
					throw new GFF(error);
				}
				// The response is finished before CheckStatus runs, so a non-success status is
				// raised after the stream has closed.
				try
				{
					http2Client.bb();
					if (!keepAlive)
					{
						http2Client.bg();
					}
					CheckStatus();
				}
				finally
				{
					// The upload EndTransfer fires only when an upload took place with no redirect
					// pending, or when alwaysFireStartTransfer forces it.
					if ((uploading && redirectLocation.Length == 0) || alwaysFireStartTransfer)
					{
						FireEndTransfer(0);
					}
				}
			}
		}

		/// <summary>
		/// With HTTP/3 the connection state belongs to http3Client, which wo creates when the
		/// version is set.
		/// </summary>
		public override bool ii()
		{
			if (httpVersion.Equals("3.0"))
			{
				return http3Client.H();
			}
			else
			{
				return base.ii();
			}
		}

		/// <summary>
		/// HTTP/3 disconnects through its own client; other versions use the base.
		/// </summary>
		public override void iB(bool graceful)
		{
			if (httpVersion.Equals("3.0"))
			{
				http3Client.M(graceful);
			}
			else
			{
				base.iB(graceful);
			}
		}

		/// <summary>
		/// Forwards an SSL status message to the owner when one exists.
		/// </summary>
		public void US(string message)
		{
			if (owner != null)
			{
				owner.FireSSLStatus(message);
			}
		}

		/// <summary>
		/// Forwards a server certificate check to the owner, which may change accept[0].
		/// </summary>
		public void C(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			if (owner != null)
			{
				owner.FireSSLServerAuthentication(certificate, subject, issuer, status, accept);
			}
		}

		/// <summary>
		/// Sends one request over HTTP/3: requires a secure URL, opens the client connection when
		/// needed, sends headers and body on a new stream, and pumps ic until r sets pws to 4.
		/// </summary>
		protected internal void D(string method, bool sendBody)
		{
			pyv.Clear();
			transferredHeaders.v();
			if (!ii())
			{
				PrepareConnection(method);
			}
			else
			{
				Jn("Already Connected. Sending Request: " + method + " (HTTP " + httpVersion + ") to " + sV());
			}
			if (customMethod.Length > 0)
			{
				method = customMethod;
			}
			// HTTP/3 has no plaintext fallback; an insecure URL raises error 166 before any
			// connection is made.
			if (!Pq())
			{
				throw new GFF(166, "Plaintext URLs are not supported over HTTP/3.");
			}
			if (!ii())
			{
				http3Client.M();
				SS("Remote Host IP: " + http3Client.S(), "Info");
			}
			bool uploading = false;
			long streamId = -1L;
			try
			{
				long uploadSize = 0L;
				if (sendBody && ShouldSendBody())
				{
					uploadSize = u() + postData.Length;
				}
				// The header list comes from http3Client.ch, and pyk is then replaced by the name:
				// value text of that list so SentHeaders shows what was sent.
				aet headers = http3Client.ch(urlScheme, method, (absoluteUri ? url : urlPath));
				streamId = http3Client.o();
				pyk = Ub(method);
				string sentHeaders = "";
				for (int pair = 0; pair < headers.Count; pair += 2)
				{
					sentHeaders = sentHeaders + (string) headers[pair] + ": " + (string) headers[pair + 1] + "\r\n";
				}
				pyk = pae.ig(sentHeaders);
				SS("Sending Headers", "Info");
				if (logLevel >= 3)
				{
					sentHeaders = wJ(sentHeaders);
					SS(sentHeaders, "RequestHeaders");
				}
				// Without a body, the header frame ends the stream.
				uploading = (uploadSize > 0L || (useChunkedEncoding && pzz != null));
				// Unlike o, this path sends postData, the upload stream or the attached file as
				// given, with no compression step.
				http3Client.cF(streamId, headers, !uploading);
				if (uploading)
				{
					SX("Upload Size: " + uploadSize, "Info");
					qac[0].k = uploadSize;
					base.h = 0L;
					if (redirectLocation.Length == 0 || alwaysFireStartTransfer)
					{
						FireStartTransfer(0);
					}
					if (postData.Length != 0)
					{
						SX("Preparing PostData", "Info");
						http3Client.cz(streamId, new aew(postData), true);
					}
					if (pzz != null)
					{
						http3Client.cz(streamId, pzz, pcm);
						if (pcm)
						{
							pzz = null;
						}
					}
					else if (base.d != null && base.d.Length > 0)
					{
						try
						{
							http3Client.cz(streamId, new aeB(new aex(base.d)), true);
						}
						catch (System.IO.IOException fileError)
						{
							throw new GFF(fileError, 151, "Cannot open AttachedFile: " + GFF.j(fileError));
						}
					}
				}
				else
				{
					if (alwaysFireStartTransfer)
					{
						FireStartTransfer(0);
					}
				}
				SX("Request Sent", "Info");
				Je(true);
				// Same wait as on HTTP/2: only r's end event or a dropped connection stops it.
				while (ii() && pws != 4)
				{
					ic();
				}
			}
			catch (System.Exception error)
			{
				http3Client.l();
				throw new GFF(error);
			}
			try
			{
				// A stream id below 0 means ch or o failed before a stream existed, so there is
				// nothing to release.
				if (streamId >= 0L)
				{
					http3Client.r(streamId);
				}
				if (!keepAlive)
				{
					http3Client.I();
				}
				CheckStatus();
			}
			finally
			{
				if ((uploading && redirectLocation.Length == 0) || alwaysFireStartTransfer)
				{
					FireEndTransfer(0);
				}
			}
		}

		/// <summary>
		/// Copies an upload source to the connection, framing each read as a chunk when
		/// useChunkedEncoding is on; any failure becomes error 151 naming sourceName, and the
		/// source is closed afterwards when closeSource is true.
		/// </summary>
		private void SendBody(aed source, string sourceName, bool closeSource)
		{
			try
			{
				int read = 0;
				byte[] buffer = null;
				// Chunked reads use chunkSize as buffer size, or 8192 bytes when chunkSize is not
				// positive, so each read becomes one chunk.
				if (useChunkedEncoding && chunkSize > 0)
				{
					buffer = new byte[chunkSize];
				}
				else
				{
					buffer = new byte[8192];
				}
				SX("Sending Body", "Info");
				while ((read = source.cA(buffer, 0, buffer.Length)) > 0)
				{
					// Each chunk is its size line from GFh.Cq(read) plus CRLF, the data, and the
					// ozy terminator sent by cy.
					if (useChunkedEncoding)
					{
						if (logLevel >= 3)
						{
							SS(GFh.Cq(read) + "\r\n", "RequestBody");
						}
						base.b(GFh.Cq(read) + "\r\n", 1);
					}
					if (logLevel >= 3)
					{
						SS(GFh.CC(buffer, 0, read), "RequestBody");
					}
					D(buffer, 0, read, 2);
					if (useChunkedEncoding)
					{
						if (logLevel >= 3)
						{
							SS("\r\n", "RequestBody");
						}
						cy(GFe.ozy, 1);
					}
				}
			}
			catch (System.Exception error)
			{
				string message = "Cannot upload " + sourceName + ": " + GFF.j(error);
				throw new GFF(error, 151, message);
			}
			finally
			{
				// A failing close is ignored so it cannot hide the outcome of the upload.
				if (closeSource)
				{
					try
					{
						source.@is();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Streams an upload source as HTTP/2 data frames without the end flag; o sends the
		/// end-of-stream frame afterwards, and errors and closing follow SendBody.
		/// </summary>
		private void SendHttp2Body(aed source, string sourceName, bool closeSource)
		{
			try
			{
				SX("Sending Body", "Info");
				int read = 0;
				byte[] buffer = null;
				// Reads are sized by http2Client.S() so one read fits one frame.
				buffer = new byte[http2Client.S()];
				while ((read = source.cA(buffer, 0, buffer.Length)) > 0)
				{
					if (logLevel >= 3)
					{
						SS(GFh.Cd(GFh.v(8, buffer, 0, read, true)), "RequestBody");
					}
					http2Client.C(buffer, 0, read, false);
				}
			}
			catch (System.Exception error)
			{
				string message = "Cannot upload " + sourceName + ": " + GFF.j(error);
				throw new GFF(error, 151, message);
			}
			finally
			{
				if (closeSource)
				{
					try
					{
						source.@is();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Returns the second token of a status line, the code; with space-separated tokens,
		/// "HTTP/1.1 404 Not Found" gives "404", and any parse failure becomes error 163 quoting
		/// the line.
		/// </summary>
		protected internal string Uk(string statusLine)
		{
			try
			{
				aek tokens = new aek(statusLine);
				tokens.S();
				return tokens.S();
			}
			catch (System.Exception)
			{
				string message = "Http protocol error. Cannot parse status line";
				if (statusLine != null)
				{
					message = message + " \"" + statusLine + "\"";
				}
				message += ".";
				throw new GFF(163, message);
			}
		}

		/// <summary>
		/// Returns everything after the code and one following character; "HTTP/1.1 404 Not Found"
		/// gives "Not Found", and failures return "" instead of throwing.
		/// </summary>
		protected internal string UH(string statusLine)
		{
			try
			{
				aek tokens = new aek(statusLine);
				tokens.S();
				string code = tokens.S();
				// IndexOf finds the first occurrence of the code text, and the reason starts one
				// character after it.
				return GFh.Nv(statusLine, statusLine.IndexOf(code, System.StringComparison.Ordinal) + code.Length + 1);
			}
			catch (System.Exception)
			{
				return "";
			}
		}

		protected internal int Ag()
		{
			return pws;
		}

		protected internal int AX()
		{
			return bodyState;
		}

		/// <summary>
		/// Hook for subclasses to mask text before it is logged; used for the request headers and
		/// the Authorization log line.
		/// </summary>
		protected internal virtual string wJ(string text)
		{
			return text;
		}

		/// <summary>
		/// Drives the HTTP/1.x receive side: reads status lines and headers until a final response
		/// arrives, waits for the body to complete, detects truncated bodies and raises the status
		/// outcome; sendError is rethrown only when no status line arrived at all.
		/// </summary>
		private void ReadResponse(System.Exception sendError)
		{
			try
			{
				// Line mode with no byte target makes the connection deliver the status line and
				// headers line by line to cR.
				pby.Pw(true);
				pws = 0;
				l(true, 0L);
				// The loop repeats for interim replies: cR sets pws back to 0 for 1xx codes other
				// than 101, so the next status line is read.
				while (ii() && pws == 0)
				{
					SX("Response Received", "Info");
					// The text from u(0, PO()) is parsed as the status line; if no numeric code
					// can be read, the rest is collected as raw body until pws leaves 2 and error
					// 163 is raised.
					X = u(0, PO());
					try
					{
						string code = Uk(X);
						string description = UH(X);
						cR(Jc(), int.Parse(code.Trim()), description);
						SX("Status Line: " + X, "Info");
					}
					catch (System.Exception)
					{
						pws = 2;
						k = 1;
						TH(false);
						cR(GFh.Nm(X + "\r\n", PO()), false);
						JM(GFe.X);
						Je(true);
						while (ii() && pws == 2)
						{
							ic();
						}
						throw new GFF(163, "Http protocol error. Cannot parse response code in \"" + ped + "\".");
					}
					X = ped;
					transferredHeaders.v();
					pyv.Clear();
					// pws 1 makes cR treat incoming lines as headers until the blank line that
					// ends them.
					pws = 1;
					Je(true);
					while (ii() && pws == 1)
					{
						ic();
					}
				}
				// An error recorded in paf during headers takes precedence here, unless the send
				// itself had already failed.
				if (sendError == null && paf != null)
				{
					throw paf;
				}
				// A HEAD response is finished after its headers (pws 2), since no body follows.
				while (ii())
				{
					if (pws == 3 || (currentMethod == 3 && pws == 2))
					{
						break;
					}
					ic();
				}
				// Leaving the loop without completion means the connection dropped: mid-chunk
				// gives error 164, a Content-Length body with bytes still missing gives error 165.
				if (pws != 3 && (currentMethod != 3 || pws != 2))
				{
					if (bodyState == 3 || bodyState == 2)
					{
						throw new GFF(164, "Connection was closed before all chunked data was received. Chunked data is incomplete.");
					}
					if (bodyState == 1 && bytesRemaining > 0L)
					{
						throw new GFF(165, "Connection was closed before all data was received. Http response data is incomplete.");
					}
				}
				SX("Transfer Complete", "Info");
				Jn("Response: " + X + ", " + bytesTransferred + " Bytes Transferred");
				// A send error matters only when the server never answered; otherwise the status
				// line decides the result.
				if (sendError != null && GFh.Cz(X))
				{
					throw new GFF(sendError);
				}
				CheckStatus();
			}
			finally
			{
				Je(false);
				pby.Pw(false);
				// The final status is read again in finally so a 401 or 407 reply without a
				// redirect still gets its download EndTransfer even when an exception is
				// unwinding.
				int status = -1;
				try
				{
					status = int.Parse(Uk(X).Trim());
				}
				catch (System.Exception)
				{
				}
				if ((status == 401 || status == 407) && redirectLocation.Length == 0)
				{
					FireEndTransfer(1);
				}
			}
			// On the normal path the download EndTransfer fires unless a redirect is pending.
			if (redirectLocation.Length == 0)
			{
				FireEndTransfer(1);
			}
		}

		/// <summary>
		/// Turns the status line into errors: missing challenge support raises 160, a Range request
		/// needs 206, and any code outside 2xx and 101 raises 151, or 157 for 407; Ul catches these
		/// errors and its retry switch reacts to codes 151, 157 and 32000.
		/// </summary>
		private void CheckStatus()
		{
			string code = Uk(X);
			// A challenge under scheme value 3, or proxy scheme 3, fails at once because no
			// credentials can be computed.
			if (wwwAuthenticate.Length > 0 && 3 == c)
			{
				throw new GFF(160, "Server requires authentication and AuthScheme was set to authNone.");
			}
			if (proxyAuthenticate.Length > 0 && 3 == pyq.M())
			{
				throw new GFF(160, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
			}
			// A ranged request must come back as 206; a full 200 body is treated as an error.
			if (range.Length > 0 && (!code.Equals("206")))
			{
				string message = "HTTP protocol error. " + code + " " + UH(X);
				throw new GFF(151, message);
			}
			if (!code.StartsWith("2", System.StringComparison.Ordinal) && !code.Equals("101"))
			{
				// For GET and HEAD, 304 and 305 are not treated as redirects, so any Location they
				// carried is dropped.
				if (currentMethod == 1 || currentMethod == 3)
				{
					if (code.Equals("304") || code.Equals("305"))
					{
						redirectLocation = "";
					}
				}
				// 303, and 302 with getOn302Redirect, turn the next pass into a GET: postData is
				// emptied and an upload stream owned by the component is closed and forgotten.
				if (code.Equals("303") || (code.Equals("302") && getOn302Redirect))
				{
					currentMethod = 1;
					postData = GFe.X;
					if (pcm && pzz != null)
					{
						try
						{
							pzz.@is();
						}
						catch (System.IO.IOException)
						{
						}
					}
					pzz = null;
				}
				// The message carries everything after the first space of the status line, so
				// "HTTP/1.1 404 Not Found" gives "404 Not Found.".
				string message = "HTTP protocol error. " + GFh.Nv(X, X.IndexOf(' ') + 1) + ".";
				if (code.Equals("407"))
				{
					throw new GFF(157, "Proxy error: " + message);
				}
				throw new GFF(151, message);
			}
		}

		/// <summary>
		/// Parses a non-negative length in base 10 or through Convert.ToInt64 in another radix;
		/// "1a" in base 16 gives 26, while negative or malformed text raises error 151.
		/// </summary>
		private long ParseLength(string text, int radix)
		{
			try
			{
				long value = (radix == 10 ? long.Parse(text) : System.Convert.ToInt64(text, radix));
				if (!(value < 0L))
				{
					return value;
				}
			}
			catch (System.Exception)
			{
			}
			string message = "HTTP protocol error. Value " + text + " not valid.";
			throw new GFF(151, message);
		}

		/// <summary>
		/// Any non-empty challenge switches on persistentAuth; NTLM and Negotiate challenges are
		/// also split into scheme word and token, so "Negotiate abc" gives scheme Negotiate and
		/// token abc, and a bare "NTLM" gives an empty token.
		/// </summary>
		private void ParseAuthChallenge(string challenge)
		{
			if (challenge.Length == 0)
			{
				return;
			}
			persistentAuth = true;
			string lower = challenge.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (lower.StartsWith("ntlm", System.StringComparison.Ordinal) || lower.StartsWith("negotiate", System.StringComparison.Ordinal))
			{
				aek tokens = new aek(challenge);
				authChallengeScheme = tokens.S();
				if (tokens.v())
				{
					authChallengeData = tokens.S();
				}
				else
				{
					authChallengeData = "";
				}
			}
		}

		/// <summary>
		/// Interprets one response header after recording it through Sa; names are lower-cased and
		/// matched by prefix, so the order of headers can matter as described below.
		/// </summary>
		private void ProcessHeader(string name, string value)
		{
			Sa(name, value);
			name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			// HTTP/2 and HTTP/3 deliver the status as a :status header, so a status line is
			// synthesized with the reason text from GyV.t.
			if (name.Equals(":status"))
			{
				int status = int.Parse(value.Trim());
				string description = GyV.t(status);
				X = "HTTP/" + Jc() + " " + value + " " + description;
				cR(Jc(), status, description);
			}
			else if (name.StartsWith("location", System.StringComparison.Ordinal) && followRedirects != 0)
			{
				// A Location is kept only when following redirects is enabled and the current code
				// starts with 3; an unparseable status line is ignored here.
				try
				{
					if (Uk(X).StartsWith("3", System.StringComparison.Ordinal))
					{
						redirectLocation = value;
					}
				}
				catch (GFF)
				{
				}
			}
			else if (name.StartsWith("www-authenticate", System.StringComparison.Ordinal))
			{
				// The challenge is stored only when it names the chosen scheme: c 0 takes Basic, 1
				// Digest, 4 NTLM, 5 Negotiate, and 7 takes whichever of these comes; a later
				// matching header overwrites an earlier one.
				string lower = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if ((c == 7 || c == 0) && lower.IndexOf("basic", System.StringComparison.Ordinal) > -1)
				{
					wwwAuthenticate = value;
					ParseAuthChallenge(wwwAuthenticate);
				}
				else if ((c == 7 || c == 1) && lower.IndexOf("digest", System.StringComparison.Ordinal) > -1)
				{
					wwwAuthenticate = value;
					digestAuth.b(wwwAuthenticate);
				}
				else if ((c == 7 || c == 4) && lower.IndexOf("ntlm", System.StringComparison.Ordinal) > -1)
				{
					wwwAuthenticate = value;
					ParseAuthChallenge(wwwAuthenticate);
				}
				else if ((c == 7 || c == 5) && lower.IndexOf("negotiate", System.StringComparison.Ordinal) > -1)
				{
					wwwAuthenticate = value;
					ParseAuthChallenge(wwwAuthenticate);
				}
				else if (allowNtlmFallback && c == 5 && GFh.Cz(wwwAuthenticate) && lower.IndexOf("ntlm", System.StringComparison.Ordinal) > -1)
				{
					// The NTLM fallback for scheme 5 applies only when no challenge was stored
					// yet, so a Negotiate challenge in the same response wins.
					wwwAuthenticate = value;
					if (authorization.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("negotiate", System.StringComparison.Ordinal))
						authorization = ""; // Reset previous negotiate auth after failure
					ParseAuthChallenge(wwwAuthenticate);
				}
			}
			else if (name.StartsWith("proxy-authenticate", System.StringComparison.Ordinal))
			{
				// Proxy challenges follow pyq.M(): 0 Basic, 1 Digest, 4 NTLM or Negotiate, and 6
				// any of them.
				int proxyScheme = pyq.M();
				string lower = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if ((proxyScheme == 6 || proxyScheme == 0) && lower.IndexOf("basic", System.StringComparison.Ordinal) > -1)
				{
					proxyAuthenticate = value;
					ParseAuthChallenge(proxyAuthenticate);
				}
				else if ((proxyScheme == 6 || proxyScheme == 1) && lower.IndexOf("digest", System.StringComparison.Ordinal) > -1)
				{
					proxyAuthenticate = value;
					proxyDigestAuth.b(proxyAuthenticate);
				}
				else if ((proxyScheme == 6 || proxyScheme == 4) && (lower.IndexOf("ntlm", System.StringComparison.Ordinal) > -1 || lower.IndexOf("negotiate", System.StringComparison.Ordinal) > -1))
				{
					proxyAuthenticate = value;
					ParseAuthChallenge(proxyAuthenticate);
				}
			}
			else if (allowCompression && name.StartsWith("content-encoding", System.StringComparison.Ordinal))
			{
				// Only the response's encoding is recorded here; decoding happens in cR and r
				// through compression.
				string lower = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if (lower.IndexOf("gzip", System.StringComparison.Ordinal) > -1)
				{
					compression.wn("gzip");
				}
				else if (lower.IndexOf("deflate", System.StringComparison.Ordinal) > -1)
				{
					compression.wn("deflate");
				}
			}
			else if (name.StartsWith("content-length", System.StringComparison.Ordinal) && bodyState == 0)
			{
				// A Content-Length is used only while the framing is still unknown, and
				// Transfer-Encoding: chunked always sets 2, so chunked framing wins in either
				// header order.
				try
				{
					bytesRemaining = ParseLength(value.Trim(), 10);
					qac[1].k = bytesRemaining;
					bodyState = 1;
				}
				catch (GFF error)
				{
					// A malformed length is logged, the connection is closed and the error is
					// recorded, since the body cannot be framed.
					XU(error);
					try
					{
						iB(false);
					}
					catch (GFF)
					{
					}
					f(error);
				}
			}
			else if (name.StartsWith("transfer-encoding", System.StringComparison.Ordinal))
			{
				if (GFh.Ne(value.Trim(), "chunked"))
					bodyState = 2;
			}
			else if (name.StartsWith("content-type", System.StringComparison.Ordinal))
			{
				// Parameters are dropped: "text/html; charset=utf-8" is stored as "text/html".
				int separator = value.IndexOf(";", System.StringComparison.Ordinal);
				if (separator == -1)
				{
					separator = value.Length;
				}
				returnedContentType = GFh.t(value, 0, separator);
			}
			else if (name.StartsWith("set-cookie", System.StringComparison.Ordinal))
			{
				// Unparseable cookies (null from Gyj.E) are ignored.
				Gyj cookie = Gyj.E(value);
				if (cookie != null)
				{
					Jw(cookie);
				}
			}
		}

		/// <summary>
		/// Receive callback for the HTTP/1.x path: in phase 1 it handles header lines and, at the
		/// blank line, chooses how the body is read; in phase 2 it parses chunk sizes, trailers,
		/// chunk terminators and body data, asking the connection for the next line or byte count
		/// through l.
		/// </summary>
		public override void cR(byte[] data, bool isLine)
		{
			// When cV is set the valid length comes from peh rather than the array length.
			int length = cV ? peh : data.Length;
			// After a successful HTTP/2 negotiation all incoming bytes belong to http2Client's
			// framing.
			if (httpVersion.Equals("2.0") && negotiatedVersion.Equals("2.0"))
			{
				http2Client.D(data, length, isLine);
				return;
			}
			switch (pws)
			{
				case 1:
				{
					if (length > 0)
					{
						transferredHeaders.t(data, 0, length).u(ozy);
						string line = GFh.Ch(data, 0, length);
						string name = GCM.l(line);
						string value = GCM.Y(line);
						SS(line, "ResponseHeaders");
						ProcessHeader(name, value);
					}
					else
					{
						try
						{
							// An empty status line, or a 1xx code other than 101, restarts
							// status-line reading for the final response.
							if (X.Length == 0 || (Uk(X).StartsWith("1", System.StringComparison.Ordinal) && !Uk(X).StartsWith("101", System.StringComparison.Ordinal)))
							{
								bodyState = 0;
								pws = 0;
								Je(false);
								return;
							}
						}
						catch (GFF error)
						{
							XU(error);
						}
						int status = int.Parse(Uk(X).Trim());
						// 401 and 407 bodies do not fire Transfer events unless
						// fireTransferForProxyAuthErrors is set.
						isAuthChallenge = (status == 401 || status == 407) && !fireTransferForProxyAuthErrors;
						// No body follows for Content-Length 0, 204, 304 or 101, so the response
						// completes at once and line mode resumes.
						if ((bodyState == 1 && bytesRemaining == 0) || status == 204 || status == 304 || status == 101)
						{
							if (bodyState == 1 && bytesRemaining == 0)
							{
								if (alwaysFireStartTransfer)
									FireStartTransfer(1);
							}
							pws = 3;
							l(true, 0L);
						}
						else
						{
							// A body follows; with a redirect pending it is read and discarded, so
							// the destination and StartTransfer are skipped.
							pws = 2;
							if (redirectLocation.Length == 0)
							{
								bool decode = I();
								// Data goes to destination 2 only for 200, 201 or 206, or for any
								// status while a range is set; error bodies are kept in
								// transferredData.
								if (status != 200 && status != 201 && status != 206 && range.Length == 0)
								{
									decode = false;
								}
								if (decode)
								{
									k = 2;
									if (base.X.Length > 0)
									{
										try
										{
											u(GetAppendOffset());
										}
										catch (GFF error)
										{
											f(error);
											XU(error);
										}
									}
								}
								else
								{
									k = 1;
								}
								FireStartTransfer(1);
							}
							// Chunked bodies stay in line mode for the size line; otherwise the
							// read size is bytesRemaining when smaller than eU(), so a
							// Content-Length of 100 with eU() 16384 asks for 100 bytes.
							if (bodyState != 2)
							{
								if (bodyState == 1 && bytesRemaining < eU())
								{
									l(false, bytesRemaining);
								}
								else
								{
									l(false, eU());
								}
							}
						}
					}
					break;
				}

				case 2:
				{
					// A chunk size line: extensions after ';' are cut, so "1a;name=x" gives 26
					// bytes; size 0 moves on to trailers.
					if (bodyState == 2 && isLine)
					{
						if (length > 0)
						{
							try
							{
								string sizeLine = GFh.Ch(data, 0, length).Trim();
								if (logLevel >= 3)
								{
									SS(sizeLine, "ResponseBody");
								}
								int extension = sizeLine.IndexOf(";", System.StringComparison.Ordinal);
								if (extension > 0)
								{
									sizeLine = GFh.t(sizeLine, 0, extension);
								}
								bytesRemaining = ParseLength(sizeLine, 16);
								if (bytesRemaining == 0L)
								{
									bodyState = 4;
								}
								else
								{
									bodyState = 3;
									l(false, bytesRemaining);
								}
							}
							catch (GFF error)
							{
								try
								{
									v(false, false);
								}
								catch (GFF)
								{
								}
								f(error);
							}
						}
						else
						{
							// An empty line where a size was expected is a framing error 164,
							// reported through FireError and recorded.
							GFF error = new GFF(164, "Illegal or missing hexadecimal sequence in chunked-encoding.");
							FireError(error.C(), error.v());
							f(error);
						}
					}
					else if (bodyState == 4)
					{
						// Trailer lines are logged and recorded as headers unless a redirect is
						// pending; the blank line ends the response.
						if (length > 0)
						{
							transferredHeaders.t(data, 0, length).u(ozy);
							string line = GFh.Ch(data, 0, length);
							string name = GCM.l(line);
							string value = GCM.Y(line);
							SS("Header: " + line, "ResponseHeaders");
							if (redirectLocation.Length == 0)
							{
								Sa(name, value);
							}
						}
						else
						{
							pws = 3;
						}
					}
					else if (bodyState == 5)
					{
						// Collects the two bytes after a chunk, one or two at a time: a first
						// single byte takes bytesRemaining from 2 to 1 and lands in slot 0, a
						// second lands in slot 1.
						bytesRemaining -= (int) System.Math.Min(length, bytesRemaining);
						if (length == 1)
						{
							chunkTerminator[1 - (int) bytesRemaining] = data[0];
						}
						if (length > 1)
						{
							chunkTerminator[0] = data[0];
							chunkTerminator[1] = data[1];
						}
						AdvanceBodyState();
					}
					else
					{
						if (redirectLocation.Length == 0)
						{
							// Body data is capped at the bytes remaining in the current chunk or
							// Content-Length body before it is counted.
							int count = length;
							if (bodyState == 3 || bodyState == 1)
							{
								count = (int) System.Math.Min(count, bytesRemaining);
								bytesRemaining -= count;
							}
							int rawCount = count;
							// When compression.cd produces no output yet, only the framing state
							// advances and the bytes are not counted.
							if (compression.S() != null)
							{
								if (!compression.cd(data, 0, length))
								{
									AdvanceBodyState();
									return;
								}
								data = compression.a();
								length = compression.N();
								if (!cV && data.Length != length)
								{
									data = compression.f();
								}
							}
							// bytesTransferred counts wire bytes while totalBytes counts the
							// decoded bytes.
							bytesTransferred += rawCount;
							totalBytes += data.Length;
							if (logLevel >= 3)
							{
								SS(GFh.Nk(data, length), "ResponseBody");
							}
							// Bytes kept in memory are capped by transferredDataLimit; the running
							// transferredData.a() count decides how much of this block still fits.
							if (k == 1)
							{
								count = length;
								if (transferredDataLimit > 0L)
								{
									count = System.Math.Min(count, (int) (transferredDataLimit - transferredData.a()));
								}
								if (count > 0)
								{
									transferredData.t(data, 0, count);
								}
								if (cV)
									lastReceivedLength = length;
								if (!isAuthChallenge && length > 0)
									cL(1, bytesTransferred, data);
							}
							else if (k == 2)
							{
								try
								{
									C(data, 0, length, GFe.X);
									if (!isAuthChallenge && length > 0)
										cL(1, bytesTransferred, GFe.X);
								}
								catch (GFF error)
								{
									k = 0;
									f(error);
									XU(error);
								}
							}
						}
						else
						{
							// With a redirect pending the body is counted and logged but neither
							// stored nor reported.
							if (bodyState == 3 || bodyState == 1)
							{
								bytesRemaining -= (int) System.Math.Min(length, bytesRemaining);
							}
							bytesTransferred += length;
							totalBytes += length;
							if (logLevel >= 3)
							{
								SS(GFh.Nk(data, length), "ResponseBody");
							}
						}
						AdvanceBodyState();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Event sink for the HTTP/2 and HTTP/3 paths: 0 delivers one header as a [name, value]
		/// list, 1 marks the end of headers, 2 delivers body bytes and 3 marks the end of the
		/// stream, which sets pws to 4.
		/// </summary>
		public void r(int eventType, object data)
		{
			if (eventType == 0)
			{
				string name = (string) ((aet) data)[0];
				string value = (string) ((aet) data)[1];
				byte[] line = GFh.Ci(name + ":" + value);
				transferredHeaders.Q(line).u(ozy);
				if (logLevel >= 3)
				{
					SS(GFh.Cd(line), "ResponseHeaders");
				}
				ProcessHeader(name, value);
			}
			else if (eventType == 1)
			{
				SX("Response: " + X, "Info");
				// Same no-body and auth-challenge rules as cR, but pws 3 does not stop the
				// destination setup below.
				int status = int.Parse(Uk(X).Trim());
				isAuthChallenge = (status == 401 || status == 407) && !fireTransferForProxyAuthErrors;
				if ((bodyState == 1 && bytesRemaining == 0) || status == 204 || status == 304 || status == 101)
				{
					if (bodyState == 1 && bytesRemaining == 0)
					{
						if (alwaysFireStartTransfer)
							FireStartTransfer(1);
					}
					pws = 3;
				}
				if (redirectLocation.Length == 0)
				{
					bool decode = I();
					// Here only 200 and 206, or a set range, send data to destination 2; 201 is
					// kept in transferredData.
					if (status != 200 && status != 206 && range.Length == 0)
					{
						decode = false;
					}
					if (decode)
					{
						k = 2;
						if (base.X.Length > 0)
						{
							try
							{
								u(GetAppendOffset());
							}
							catch (GFF error)
							{
								f(error);
								XU(error);
							}
						}
					}
					else
					{
						k = 1;
					}
					FireStartTransfer(1);
				}
			}
			else if (eventType == 2)
			{
				byte[] body = (byte[]) data;
				if (redirectLocation.Length == 0)
				{
					int rawLength = body.Length;
					int length = body.Length;
					if (compression.S() != null)
					{
						compression.cd(body, 0, body.Length);
						body = compression.a();
						length = compression.N();
						if (!cV && body.Length != length)
						{
							body = compression.f();
						}
					}
					if (logLevel >= 3)
					{
						SS(GFh.Nk(body, length), "ResponseBody");
					}
					bytesTransferred += rawLength;
					// totalBytes takes the decoded length when decompression produced output,
					// otherwise the raw length.
					totalBytes += (compression.S() != null && length > 0) ? length : rawLength;
					if (k == 1)
					{
						int count = length;
						if (transferredDataLimit > 0L)
						{
							count = System.Math.Min(count, (int) (transferredDataLimit - transferredData.a()));
						}
						if (count > 0)
						{
							transferredData.t(body, 0, count);
						}
						if (cV)
							lastReceivedLength = length;
						if (!isAuthChallenge && length > 0)
							cL(1, bytesTransferred, body);
					}
					else if (k == 2)
					{
						try
						{
							C(body, 0, length, GFe.X);
							if (!isAuthChallenge && length > 0)
								cL(1, bytesTransferred, GFe.X);
						}
						catch (GFF error)
						{
							k = 0;
							f(error);
							XU(error);
						}
					}
				}
				else
				{
					bytesTransferred += body.Length;
					totalBytes += body.Length;
				}
			}
			else if (eventType == 3)
			{
				// pws 4 is the only value that ends the wait loops in o and D.
				pws = 4;
				SX("Response Received", "Info");
				Jn("Response:" + X + ", " + Jg().Length + " Bytes Transferred");
				FireEndTransfer(1);
			}
		}

		/// <summary>
		/// Moves the framing state after body bytes arrive: a finished chunk expects its two
		/// terminator bytes, a finished Content-Length body completes the response, and a checked
		/// terminator returns to size-line mode; otherwise the next read is shrunk to the bytes
		/// left.
		/// </summary>
		private void AdvanceBodyState()
		{
			switch (bodyState)
			{
				case 3:
				{
					// With eU() 4096 and a 5000-byte chunk, one 4096-byte read leaves 904, so the
					// next request is for 904 bytes; at 0 the two terminator bytes are requested.
					if (bytesRemaining == 0L)
					{
						bodyState = 5;
						bytesRemaining = 2L;
						chunkTerminator = new byte[2];
						l(false, 2L);
					}
					else if (bytesRemaining < eU())
					{
						l(false, bytesRemaining);
					}
					break;
				}

				case 1:
				{
					// The end of a Content-Length body completes the response and returns to line
					// mode for a following response.
					if (bytesRemaining == 0L)
					{
						pws = 3;
						l(true, 0L);
					}
					else if (bytesRemaining < eU())
					{
						l(false, bytesRemaining);
					}
					break;
				}

				case 5:
				{
					if (bytesRemaining == 0L)
					{
						// Terminator bytes that differ from ozy raise error 164, yet parsing still
						// continues with the next size line.
						if (!GFd.OT(chunkTerminator, ozy))
						{
							GFF error = new GFF(164, "Malformed encoding found in chunked-encoding.");
							FireError(error.C(), error.v());
							f(error);
						}
						bodyState = 2;
						l(true, 0L);
					}
					else if (bytesRemaining < eU())
					{
						l(false, bytesRemaining);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Switches the connection between line mode and a fixed byte count, saving ek(), calling
		/// Je(false) during the change and restoring the saved value afterwards.
		/// </summary>
		protected internal void l(bool lineMode, long count)
		{
			bool wasEnabled = ek();
			Je(false);
			TH(lineMode);
			JM(lineMode ? GFe.ozy : GFe.X);
			pby.Pe((int) count);
			Je(wasEnabled);
		}

		/// <summary>
		/// Reset hook used by method 4 and by ConfigureFirewall; subclasses may override it.
		/// </summary>
		protected internal virtual void Ae()
		{
			ResetRequestState();
		}

		/// <summary>
		/// Returns the append offset from an apL over base.X when appendToFile is set and apL.a()
		/// is true; any failure and every other case give 0.
		/// </summary>
		private long GetAppendOffset()
		{
			if (appendToFile)
			{
				try
				{
					apL file = new apL(base.X);
					return file.a() ? file.f() : 0L;
				}
				catch (System.Exception)
				{
				}
			}
			return 0L;
		}

		/// <summary>
		/// Clears per-request data, challenge state, cookies and proxy credentials; the endpoint
		/// and the protocol clients survive only with preserveConnection, and user and password
		/// survive only when kerberos.H() and preAuthenticate are both true.
		/// </summary>
		private void ResetRequestState()
		{
			if (!preserveConnection)
			{
				port = defaultPort;
				urlScheme = pyf;
				urlServer = "";
			}
			postData = GFe.X;
			lastMethod = "";
			range = "";
			redirectLocation = "";
			customMethod = "";
			base.X = "";
			base.d = "";
			X = "";
			otherHeaders = "";
			pragma = "";
			referer = "";
			ifModifiedSince = "";
			from = "";
			accept = "";
			returnedContentType = "";
			contentType = "";
			urlPath = "";
			url = "";
			digestAuth.K();
			proxyDigestAuth.K();
			// persistentAuth is recomputed from the scheme value so NTLM and Negotiate keep the
			// connection open from the first request.
			persistentAuth = c == 4 || c == 5;
			proxyAuthenticate = "";
			wwwAuthenticate = "";
			authChallengeData = "";
			authAttempts = 0;
			pyq.I("");
			pyq.v("");
			pyq.U = "";
			if (!(kerberos != null && kerberos.H()) || !preAuthenticate)
			{
				password = "";
				user = "";
			}
			authorization = "";
			cookies.Clear();
			pyv.Clear();
			// HTTP/2 and HTTP/3 state is reset only when the connection is not being kept.
			if (!preserveConnection)
			{
				http2Client.W();
				if (http3Client != null)
					http3Client.l();
			}
			compression.C();
		}

		/// <summary>
		/// Compresses postData plus the upload stream or attached file once and caches the result
		/// in compression until compression.C() clears it; a failure fires error 305 and returns
		/// null.
		/// </summary>
		private aed GetCompressedBody()
		{
			if (compression.l() == null)
			{
				try
				{
					aed upload = pzz;
					bool closeUpload = pcm;
					if (upload == null && !GFh.Cz(base.d))
					{
						upload = new aeB(new aex(base.d));
						closeUpload = true;
					}
					try
					{
						compression.cU(postData, upload, useChunkedEncoding);
					}
					finally
					{
						// The upload source is closed here only for non-chunked compression; with
						// chunking it is left open.
						if (closeUpload && !useChunkedEncoding)
						{
							try
							{
								upload.@is();
							}
							catch (System.Exception)
							{
							}
						}
					}
				}
				catch (System.Exception error)
				{
					FireError(305, "Faield to compress the post data: " + GFF.j(error));
					return null;
				}
			}
			return compression.l();
		}

		/// <summary>
		/// Length of the cached compressed body, or 0 when compression failed or threw.
		/// </summary>
		private int GetCompressedLength()
		{
			try
			{
				aed compressed = GetCompressedBody();
				return compressed == null ? 0 : compressed.iq();
			}
			catch (System.Exception)
			{
				return 0;
			}
		}

		public virtual int Ah()
		{
			return currentMethod;
		}

		/// <summary>
		/// Per-pass reset: counters, framing state and the request capture buffer start empty on
		/// every retry or redirect.
		/// </summary>
		internal override void XF()
		{
			base.XF();
			bytesRemaining = bytesTransferred = totalBytes = 0L;
			bodyState = k = 0;
			if (pyl != null)
			{
				pyl.C();
			}
		}

		public bool sB()
		{
			return currentMethod == 0;
		}

		/// <summary>
		/// Decides whether a recorded Location leads to another pass, consulting followRedirects
		/// and the owner's Redirect event and loading the new URL; returns true only when Ul should
		/// repeat, and records error 310 when the redirect budget is spent.
		/// </summary>
		private bool HandleRedirect(int redirectsLeft)
		{
			if (redirectLocation.Length != 0)
			{
				bool follow = false;
				switch (followRedirects)
				{
					case 1:
					{
						follow = true;
						break;
					}

					// Mode 2 parses the Location against the current URL parts and follows it only
					// when the scheme stays the same.
					case 2:
					{
						string[] scheme = new string[]{urlScheme};
						string[] server = new string[]{urlServer};
						int[] redirectPort = new int[]{port};
						string[] path = new string[]{urlPath};
						string[] redirectUser = new string[]{user};
						string[] redirectPassword = new string[]{password};
						ParseUrl(redirectLocation, scheme, server, path, redirectUser, redirectPassword, redirectPort, true);
						follow = GFh.Ne(urlScheme, scheme[0]);
						break;
					}

					default:
					{
						follow = false;
						break;
					}
				}
				if (follow)
				{
					// The owner can veto through accept[0]; on acceptance the URL is switched as a
					// redirect, which throws for an identical URL unless allowIdenticalRedirectUrl
					// is set.
					if (redirectsLeft > 0)
					{
						bool[] accept = new bool[]{true};
						Ow(redirectLocation, accept);
						if (accept[0])
						{
							f(null);
							SetUrl(redirectLocation, true);
							ic();
						}
						return accept[0];
					}
					f(null);
					f(new GFF(310, "There were too many redirects."));
					return false;
				}
			}
			else
			{
				string code = "";
				try
				{
					code = Uk(X);
				}
				catch (System.Exception)
				{
				}
				// A 3xx other than 304 or 305 on GET, HEAD or POST without a Location is recorded
				// as a protocol error when redirects are enabled.
				if (followRedirects != 0 && (currentMethod == 1 || currentMethod == 3 || currentMethod == 2) && code.StartsWith("3", System.StringComparison.Ordinal) && !code.Equals("304") && !code.Equals("305"))
				{
					f(null);
					f(new GFF(151, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
				}
			}
			return false;
		}

		/// <summary>
		/// Decides whether an authentication challenge deserves another pass; a server challenge is
		/// handled before a proxy one, and closeConnection[0] may be changed for the next pass.
		/// </summary>
		private bool HandleAuthRetry(bool[] closeConnection)
		{
			bool retry = false;
			if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0)
			{
				bool isProxy = wwwAuthenticate.Length == 0;
				string challenge = isProxy ? proxyAuthenticate.ToLower(System.Globalization.CultureInfo.InvariantCulture) : wwwAuthenticate.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				int scheme = isProxy ? pyq.M() : c;
				switch (scheme)
				{
					case 0:
					case 2:
					case 6:
					{
						break;
					}

					case 1:
					{
						// Digest is retried only once per operation, on the first challenge.
						if (challenge.StartsWith("digest", System.StringComparison.Ordinal))
						{
							if (authAttempts == 0)
							{
								f(null);
								retry = true;
							}
						}
						break;
					}

					case 4:
					case 5:
					{
						// NTLM and Negotiate retry while no header was sent yet or a challenge
						// token arrived, which is the next leg of the handshake.
						if (challenge.StartsWith("ntlm", System.StringComparison.Ordinal) || challenge.StartsWith("negotiate", System.StringComparison.Ordinal))
						{
							if (isProxy)
							{
								if (pyq.U.Length == 0 || authChallengeData.Length != 0)
								{
									f(null);
									retry = true;
								}
								GCa header = GCM.S(pyv, "Proxy-Connection");
								// For a proxy, the connection is closed only when the proxy sent
								// Proxy-Connection: close.
								closeConnection[0] = (header != null && GFh.Ne(header.p(), "close"));
							}
							else
							{
								// For the server, the connection is kept open so the next leg of
								// the handshake uses the same connection.
								if (authorization.Length == 0 || authChallengeData.Length != 0)
								{
									f(null);
									retry = true;
									closeConnection[0] = false;
								}
							}
						}
						break;
					}

					case 7:
					{
						break;
					}
				}
			}
			return retry;
		}

		/// <summary>
		/// Runs one operation and resets authAttempts afterwards, even on failure.
		/// </summary>
		public virtual void Uo(int method)
		{
			try
			{
				Ul(method);
			}
			finally
			{
				authAttempts = 0;
			}
		}

		/// <summary>
		/// Main request loop: method 0 calls iT, anything else requires the idle state, then each
		/// pass prepares authorization, sends through W, and repeats while a redirect or
		/// authentication retry is accepted, managing keep-alive and disconnects between passes.
		/// </summary>
		public void Ul(int method)
		{
			if (method == 0)
			{
				iT();
			}
			else
			{
				// A second operation while one is running raises error 143.
				if (currentMethod != 0)
				{
					throw new GFF(143, "Busy performing other action.");
				}
				SX("URL: " + sV(), "Info");
				SS("UseFIPSComplaintAPI: " + GFe.paa, "Info");
				currentMethod = method;
				// The budget is per operation, so each call of Ul starts again at
				// maxRedirectAttempts.
				int redirectsLeft = maxRedirectAttempts;
				bool disconnect = false;
				try
				{
					while (true)
					{
						// Per-pass reset: counters, headers, decompression, status line and
						// redirect target start empty.
						XF();
						pyv.Clear();
						compression.C();
						X = "";
						redirectLocation = "";
						returnedContentType = "";
						pws = 0;
						transferredHeaders.v();
						JP();
						bool reuseConnection;
						bool[] closeConnection;
						bool repeat, authRetry;
						try
						{
							// Reset requests (method 4) skip authorization; the others recompute
							// both server and proxy headers from the current challenge state.
							if (!(currentMethod == 4))
							{
								ComputeAuthorization(true);
								ComputeProxyAuthorization();
							}
							// A stored challenge with no computable answer records error 160
							// instead of sending a request that would fail the same way.
							if (currentMethod != 4 && wwwAuthenticate.Length > 0 && authorization.Length == 0)
							{
								string message = "Server requires authentication but valid authorization credentials could not be found.";
								f(new GFF(160, message));
							}
							else if (currentMethod != 4 && proxyAuthenticate.Length > 0 && pyq.U.Length == 0)
							{
								string message = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
								f(new GFF(160, message));
							}
							else
							{
								switch (currentMethod)
								{
									case 1:
									{
										W("GET", false);
										break;
									}

									case 2:
									{
										W("POST", true);
										break;
									}

									case 5:
									{
										W("PUT", true);
										break;
									}

									case 3:
									{
										W("HEAD", false);
										break;
									}

									case 6:
									{
										W("DELETE", false);
										break;
									}

									case 4:
									{
										Ae();
										return;
									}
								}
							}
						}
						catch (GFF error)
						{
							f(new GFF(error));
						}
						// With codes 500,503 configured, a 503 under scheme 5 clears a Negotiate
						// header and plants an NTLM challenge, so HandleAuthRetry then sees ntlm
						// with an empty authorization and retries.
						if (retryErrorCodes.Length > 0 && retryErrorCodes.Contains(Uk(X)) && allowHttpFallback && sR() == 5)
						{
							if (authorization.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("negotiate", System.StringComparison.Ordinal))
								authorization = ""; // Reset previous negotiate auth after failure
							wwwAuthenticate = "NTLM"; // If negotiate auth fails for a bad/unavailable server and fallback was enabled, fallback to NTLM.
						}
						// The connection is reused only with keepAlive on and no Connection: close
						// in the response.
						reuseConnection = keepAlive;
						if (reuseConnection)
						{
							GCa header = GCM.S(pyv, "Connection");
							reuseConnection = header == null || !GFh.Ne(header.p(), "close");
						}
						closeConnection = new bool[]{!reuseConnection};
						repeat = false;
						authRetry = false;
						// Only errors coded 151, 157 or 32000 are candidates for a redirect or
						// authentication retry; a redirect is tried first and resets authAttempts,
						// and 201 forces the connection closed.
						if (paf != null)
						{
							switch (paf.C())
							{
								case 151:
								case 157:
								case 32000:
								{
									if (HandleRedirect(redirectsLeft))
									{
										redirectsLeft--;
										authAttempts = 0;
										repeat = true;
									}
									else if (HandleAuthRetry(closeConnection))
									{
										authAttempts++;
										repeat = true;
										authRetry = true;
									}
									break;
								}

								case 201:
								{
									closeConnection[0] = true;
									break;
								}
							}
						}
						// The connection is dropped when it cannot be reused, when it must be
						// closed, or never during an authentication retry on a reused connection.
						disconnect = !(reuseConnection || closeConnection[0] || authRetry);
						if (closeConnection[0])
						{
							v(false, false);
							disconnect = true;
						}
						if (disconnect)
						{
							// Pumps until both the connection and the tunnel report closed so the
							// next pass starts on a fresh socket.
							while (ii() || (pcd != null && pcd.D()))
							{
								ic();
							}
						}
						if (!repeat)
						{
							break;
						}
					}
				}
				finally
				{
					// Cleanup runs on every exit, including the early return for method 4,
					// restoring the idle state and clearing redirect and challenge data.
					if (disconnect)
					{
						Pg();
					}
					currentMethod = 0;
					Xh();
					redirectLocation = "";
					wwwAuthenticate = "";
					proxyAuthenticate = "";
					compression.C();
					Q();
				}
				((GFe) this).f();
			}
		}

		public virtual string sV()
		{
			return url;
		}

		public virtual void Ut(string address)
		{
			SetUrl(address, false);
		}

		/// <summary>
		/// Parses a new URL into scheme, server, port and path; for redirects, relative parts
		/// resolve against the current URL; it also decides whether the connection, cookies,
		/// credentials and challenge state carry over.
		/// </summary>
		private void SetUrl(string address, bool isRedirect)
		{
			int[] newPort = new int[1];
			string[] scheme = new string[]{""};
			string[] server = new string[]{""};
			string[] path = new string[]{""};
			string[] newUser = new string[]{""};
			string[] newPassword = new string[]{""};
			string previousServer = urlServer;
			int previousPort = port;
			// An empty address resets the URL parts and the credentials to their defaults.
			if (address.Length == 0)
			{
				url = "";
				urlScheme = pyf;
				urlServer = "";
				port = defaultPort;
				urlPath = "";
				user = "";
				password = "";
			}
			else
			{
				if (isRedirect)
				{
					// Redirecting to the very same URL closes the connection and raises error 151
					// unless allowIdenticalRedirectUrl is set.
					if (!allowIdenticalRedirectUrl && address.Equals(url))
					{
						v(false, false);
						string message = "Attempting to redirect to identical URL.  Aborting connection.";
						throw new GFF(151, message);
					}
					scheme[0] = urlScheme;
					server[0] = urlServer;
					newPort[0] = port;
					path[0] = urlPath;
				}
				else
				{
					// A fresh URL sets the default port from its scheme prefix: Ns: gives 80 and
					// NY: gives 443, compared in upper case.
					string upper = address.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
					if (upper.StartsWith(Ns + ":", System.StringComparison.Ordinal))
					{
						defaultPort = 80;
					}
					else if (upper.StartsWith(NY + ":", System.StringComparison.Ordinal))
					{
						defaultPort = 443;
					}
					newPort[0] = defaultPort;
					scheme[0] = pyf;
				}
				url = address;
				ParseUrl(address, scheme, server, path, newUser, newPassword, newPort, isRedirect);
				urlPath = path[0];
				bool endpointChanged = false;
				// A change of scheme, server or port calls v(false, false) and marks the endpoint
				// as changed.
				if (!(GFh.Ne(urlScheme, scheme[0]) && GFh.Ne(urlServer, server[0])) || port != newPort[0])
				{
					v(false, false);
					endpointChanged = true;
				}
				if (scheme[0].Length > 0)
				{
					urlScheme = scheme[0];
				}
				if (server[0].Length > 0)
				{
					SetServer(server[0]);
				}
				if (newPort[0] != 0)
				{
					port = newPort[0];
				}
				// Digest state is kept only with reuseDigest on and the same endpoint; proxy
				// Digest state is always reset.
				if (endpointChanged || !reuseDigest)
					digestAuth.K();
				proxyDigestAuth.K();
				// The parsed scheme, server and port are then stored as they are.
				urlScheme = scheme[0];
				SetServer(server[0]);
				port = newPort[0];
				// A fresh URL without user info keeps the current credentials; a redirect keeps
				// them only when followRedirects is 1 and the server is unchanged; a user or
				// password inside the URL always replaces them.
				if (!((!isRedirect || (followRedirects == 1 && GFh.Ne(urlServer, previousServer))) && newUser[0].Length <= 0) || newPassword[0].Length > 0)
				{
					user = newUser[0];
					password = newPassword[0];
				}
				// Cookies are filtered through AB only for a new URL on another server or port,
				// not for redirects.
				if (!isRedirect)
				{
					if (port != previousPort || !GFh.Ne(urlServer, previousServer))
					{
						AB();
					}
				}
				// Challenges from the previous server or port no longer apply.
				if (port != previousPort || !GFh.Ne(urlServer, previousServer))
				{
					proxyAuthenticate = "";
					wwwAuthenticate = "";
					authChallengeData = "";
				}
				// Authorization is recomputed at once so it reflects the new server and
				// credentials.
				ComputeAuthorization(false);
				authAttempts = 0;
			}
		}

		/// <summary>
		/// Splits an address through GFh.k using this component's encoding options and default
		/// ports 80 and 443, calls TT(true) when GFh.k reports a secure URL, and appends any query
		/// to the path after '?'.
		/// </summary>
		private void ParseUrl(string address, string[] scheme, string[] server, string[] path, string[] urlUser, string[] urlPassword, int[] urlPort, bool isRedirect)
		{
			bool[] secure = new bool[1];
			string[] query = new string[]{""};
			GFh.k(address, scheme, server, path, query, urlUser, urlPassword, urlPort, secure, isRedirect, encodeQueryString, encodeRedirectLocation, encodeUrl, Ns, 80, NY, 443, ((GFe) this).t(), urlEncoder);
			if (secure[0])
			{
				TT(true);
			}
			if (query[0].Length > 0)
			{
				path[0] += "?" + query[0];
			}
		}

		public string sg()
		{
			return urlServer;
		}

		/// <summary>
		/// With useIdns on, a server name for which GFh.vC is false is converted through GFh.K.
		/// </summary>
		private void SetServer(string server)
		{
			if (useIdns && !GFh.vC(server))
			{
				urlServer = GFh.K(server);
			}
			else
			{
				urlServer = server;
			}
		}

		public int sX()
		{
			return port;
		}

		public string si()
		{
			return urlPath;
		}

		public GCR sP()
		{
			return pyq;
		}

		public void Uy(GCR proxy)
		{
			pyq = proxy;
		}

		public byte[] se()
		{
			return postData;
		}

		public void UC(byte[] data)
		{
			postData = GFh.a(data);
		}

		public void W(byte[] data, int offset, int count)
		{
			postData = GFh.C(data, offset, count);
		}

		public virtual string sw()
		{
			return contentType;
		}

		public virtual void Ux(string value)
		{
			contentType = value ?? "";
		}

		public string sA()
		{
			return returnedContentType;
		}

		public bool ss()
		{
			return pyl != null;
		}

		/// <summary>
		/// Turning capture on starts a new, empty buffer; turning it off discards what was
		/// captured.
		/// </summary>
		public void Ur(bool enabled)
		{
			if (enabled)
			{
				pyl = new GFd();
			}
			else
			{
				pyl = null;
			}
		}

		/// <summary>
		/// Returns the captured request bytes as text, or "" when capture is off.
		/// </summary>
		public string sJ()
		{
			if (pyl == null)
			{
				return "";
			}
			return GFh.Cg(pyl.S());
		}

		public bool sq()
		{
			return allowCompression;
		}

		public void Ue(bool value)
		{
			allowCompression = value;
		}

		public bool sm()
		{
			return useChunkedEncoding;
		}

		public void Uz(bool value)
		{
			useChunkedEncoding = value;
		}

		/// <summary>
		/// Recomputes before returning, so the value reflects the current credentials and
		/// challenge.
		/// </summary>
		public virtual string wh()
		{
			ComputeAuthorization(false);
			return authorization;
		}

		/// <summary>
		/// Returns a string of 'x' characters as long as the secret, so "secret" logs as "xxxxxx".
		/// </summary>
		private string MaskSecret(string secret)
		{
			GFk masked = new GFk();
			masked.S(secret.Length, 'x');
			return masked.M();
		}

		/// <summary>
		/// Builds pyq.U, the proxy authorization header value, from the proxy credentials and the
		/// last proxy challenge, choosing the scheme by pyq.M(); scheme values not listed leave U
		/// as it is.
		/// </summary>
		private void ComputeProxyAuthorization()
		{
			if (!calculateAuthorization)
			{
				return;
			}
			string scheme = "";
			switch (pyq.M())
			{
				// Scheme 0 sends Basic whenever a user or password is set, without waiting for a
				// challenge.
				case 0:
				{
					pyq.U = "";
					if (pyq.b().Length != 0 || pyq.l().Length != 0)
					{
						scheme = pyq.C();
						SX("Proxy AuthScheme: " + scheme, "Info");
						pyq.U = "Basic " + GFh.C(1, pyq.b() + ":" + pyq.l());
					}
					break;
				}

				// Scheme 1 needs a stored proxy challenge, since the Digest answer depends on it.
				case 1:
				{
					pyq.U = "";
					if ((pyq.b().Length != 0 || pyq.l().Length != 0) && proxyAuthenticate.Length > 0)
					{
						scheme = pyq.C();
						SX("Proxy AuthScheme: " + scheme, "Info");
						proxyDigestAuth.C(pyq.b(), pyq.l());
						proxyDigestAuth.E(lastMethod, si(), se());
						pyq.U = proxyDigestAuth.I();
					}
					break;
				}

				// Scheme 4 answers a challenge, or pre-authenticates when proxyPreAuthenticate is
				// set and no token has arrived yet.
				case 4:
				{
					pyq.U = "";
					if ((proxyPreAuthenticate && authChallengeData.Length == 0) || proxyAuthenticate.Length != 0)
					{
						scheme = pyq.C();
						SX("Proxy AuthScheme: " + scheme, "Info");
						pyq.U = authChallengeScheme + " " + l(authChallengeScheme, pyq.b(), pyq.l(), urlServer, authChallengeData);
						SX(im(), "ProxyRequest");
					}
					break;
				}

				// The SPN defaults to HTTP/ followed by the target server when pyq.Q() is empty.
				case 5:
				{
					pyq.U = "";
					if (proxyPreAuthenticate || proxyAuthenticate.Length != 0)
					{
						scheme = pyq.C();
						SX("Proxy AuthScheme: " + scheme, "Info");
						string spn = pyq.Q();
						if (GFh.Cz(spn))
						{
							spn = "HTTP/" + urlServer;
						}
						pyq.U = "Negotiate " + l("Negotiate", pyq.b(), pyq.l(), spn, authChallengeData);
						SX(im(), "ProxyRequest");
					}
					break;
				}
			}
			// Only when a header was built is the masked value and a summary of proxy server, user
			// and masked password logged.
			if (!GFh.Cz(scheme))
			{
				SX("Proxy Authorization: " + MaskSecret(pyq.U), "Info");
				string message = "Authenticating to Proxy: Server '" + pyq.G() + "' on port " + pyq.a() + " with AuthScheme " + scheme + ". User:'" + pyq.b() + "', Password:'" + MaskSecret(pyq.l()) + "'";
				SX(message, "Info");
			}
		}

		/// <summary>
		/// Builds authorization from user, password and the last challenge, choosing the scheme by
		/// c, with Negotiate using either the internal Kerberos helper or l(...); log controls
		/// whether the steps are logged.
		/// </summary>
		private void ComputeAuthorization(bool log)
		{
			if (!calculateAuthorization)
			{
				return;
			}
			negotiateDone = false;
			int scheme = c;
			// With allowNtlmFallback, a scheme 5 whose stored challenge mentions ntlm is answered
			// as NTLM.
			if (allowNtlmFallback && scheme == 5 && wwwAuthenticate.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("ntlm", System.StringComparison.Ordinal) > -1)
			{
				scheme = 4; // If the server does not support negotiate try with NTLM
			}
			switch (scheme)
			{
				case 0:
				{
					authorization = "";
					// Scheme 0 sends Basic whenever a user or password is set, without waiting for
					// a challenge.
					if (user.Length != 0 || password.Length != 0)
					{
						if (log)
							SX("AuthScheme: Basic", "Info");
						authorization = "Basic " + GFh.C(1, user + ":" + password);
					}
					break;
				}

				case 1:
				{
					authorization = "";
					// Digest needs a challenge, or reuseDigest to reuse the state of the previous
					// response.
					if ((user.Length != 0 || password.Length != 0)
					&& (wwwAuthenticate.Length > 0 || reuseDigest))
					{
						if (log)
							SX("AuthScheme: Digest", "Info");
						digestAuth.C(user, password);
						digestAuth.E(lastMethod, si(), se());
						authorization = digestAuth.I();
					}
					break;
				}

				case 4:
				{
					authorization = "";
					// NTLM pre-authenticates only before any token has arrived; afterwards it
					// needs a stored challenge.
					if ((preAuthenticate && authChallengeData.Length == 0)
					|| wwwAuthenticate.Length > 0)
					{
						if (log)
							SX("AuthScheme: NTLM", "Info");
						// authChallengeScheme defaults to NTLM and otherwise holds the word from
						// the last challenge.
						authorization = authChallengeScheme + " " + l(authChallengeScheme, user, password, urlServer, authChallengeData);
						if (log)
							SX(im(), "Info");
					}
					break;
				}

				case 5:
				{
					authorization = "";
					// Negotiate starts whenever preAuthenticate is set, even without a challenge.
					if (preAuthenticate || wwwAuthenticate.Length > 0)
					{
						if (log)
							SX("AuthScheme: Negotiate", "Info");
						// The SPN comes from Pw(), or HTTP/ followed by the server when that is
						// empty.
						string spn = Pw();
						if (spn == null || spn.Length == 0)
							spn = "HTTP/" + urlServer;
						// The internal Kerberos helper is used when requested or when kerberos.u()
						// is set; it receives the password only when kerberos.u() and kerberos.G()
						// are both empty.
						if (useInternalKerberos || !GFh.Cz(kerberos.u()))
						{
							if (GFh.Cz(kerberos.u()) && GFh.Cz(kerberos.G()))
							{
								kerberos.E(password);
							}
							kerberos.Q(spn);
							kerberos.t(user);
							// The realm comes from pei when set, otherwise from the server name.
							if (!GFh.Cz(pei))
							{
								kerberos.b(pei);
							}
							else
							{
								kerberos.b(urlServer);
							}
							kerberos.j(true);
							kerberos.PE();
							authorization = GFh.CO(kerberos.Q());
						}
						else
						{
							authorization = l("Negotiate", user, password, spn, authChallengeData);
							if (log)
								SX(im(), "Info");
						}
						// negotiateDone is evaluated on the bare token, before the "Negotiate "
						// prefix is added.
						negotiateDone = GCF.E(authorization);
						authorization = "Negotiate " + authorization;
					}
					break;
				}
			}
			if (log)
			{
				string logged = wJ(authorization);
				SX("Authorization: " + logged, "Info");
			}
		}

		public bool sk()
		{
			return encodeUrl;
		}

		public void wb(bool value)
		{
			encodeUrl = value;
		}

		public virtual string sy()
		{
			return user;
		}

		public virtual void wp(string value)
		{
			user = GFh.v(value);
		}

		public virtual string sL()
		{
			return password;
		}

		public virtual void wF(string value)
		{
			password = GFh.v(value);
		}

		/// <summary>
		/// Setting authorization by hand switches the scheme value to 2 unless it is 2 or 6, so
		/// ComputeAuthorization no longer overwrites the value.
		/// </summary>
		public virtual void wq(string value)
		{
			authorization = GFh.v(value);
			if (c != 2 && c != 6)
			{
				c = 2;
			}
		}

		public int sR()
		{
			return c;
		}

		/// <summary>
		/// Changing the scheme clears authorization, password and user; persistentAuth is
		/// recomputed in every case.
		/// </summary>
		public void wS(int scheme)
		{
			if (c != scheme)
			{
				c = scheme;
				authorization = password = user = "";
			}
			persistentAuth = c == 4 || c == 5;
		}

		public virtual string sd()
		{
			return from;
		}

		public virtual void wk(string value)
		{
			from = value ?? "";
		}

		public string sU()
		{
			return userAgent;
		}

		public void wH(string value)
		{
			userAgent = value ?? "";
		}

		public string sh()
		{
			return ifModifiedSince;
		}

		public void wd(string value)
		{
			ifModifiedSince = value ?? "";
		}

		public virtual string sF()
		{
			return otherHeaders;
		}

		public virtual void wM(string value)
		{
			otherHeaders = Gst.C(value);
		}

		public string sz()
		{
			return X;
		}

		public bool JT()
		{
			return usePlatformClient;
		}

		public void wI(bool value)
		{
			usePlatformClient = value;
		}

		public string Jc()
		{
			return httpVersion;
		}

		/// <summary>
		/// Accepts only 1.0, 1.1, 2.0 and 3.0; anything else, including empty text, raises error
		/// 202.
		/// </summary>
		public void wG(string version)
		{
			if (GFh.Cz(version) || !("1.0".Equals(version) || "1.1".Equals(version) || "2.0".Equals(version) || "3.0".Equals(version)))
			{
				throw new GFF(202, "Invalid HTTP version. Please use a supported HTTP version (1.0, 1.1, 2.0, 3.0).");
			}
		}

		/// <summary>
		/// Stores and then validates the version; 2.0 adds the h2 ALPN setting and 3.0 creates the
		/// HTTP/3 client once, which every 3.0 branch depends on.
		/// </summary>
		public void wo(string version)
		{
			httpVersion = version ?? "";
			wG(version);
			if (httpVersion.Equals("2.0"))
			{
				base.Xd("ALPNExtension=h2");
			}
			if (httpVersion.Equals("3.0"))
			{
				if (http3Client == null)
					http3Client = new GsN(this);
			}
		}

		public int JO()
		{
			return followRedirects;
		}

		public void wl(int value)
		{
			followRedirects = value;
		}

		/// <summary>
		/// Negative limits are stored as 0, meaning no limit.
		/// </summary>
		public void wt(long value)
		{
			transferredDataLimit = value >= 0L ? value : 0L;
		}

		public aet JB()
		{
			return cookies;
		}

		/// <summary>
		/// Validates the index first, so a null slot is replaced by an empty cookie before it is
		/// returned.
		/// </summary>
		public Gyj wy(int index)
		{
			wC(index);
			return (Gyj) cookies[index];
		}

		/// <summary>
		/// Indexes outside the list raise error 156.
		/// </summary>
		internal void wC(int index)
		{
			if (index < 0 || index >= cookies.Count)
			{
				throw new GFF(156, "Invalid cookie index.");
			}
			if (cookies[index] == null)
			{
				cookies.a(new Gyj(), index);
			}
		}

		public aet JV()
		{
			return pyv;
		}

		public void wx(string value)
		{
			customMethod = GFh.v(value);
		}

		public byte[] Jg()
		{
			return transferredData.S();
		}

		public string JX()
		{
			return transferredHeaders.f();
		}

		public long Ji()
		{
			return bytesTransferred;
		}

		public override int XU()
		{
			return logLevel;
		}

		/// <summary>
		/// Level 2 and above also turns on Kerberos packet logging.
		/// </summary>
		public override void Xh(int level)
		{
			logLevel = level;
			if (logLevel >= 2)
			{
				kerberos.Xd("LogKerberosPackets=true");
			}
			else
			{
				kerberos.Xd("LogKerberosPackets=false");
			}
		}

		protected internal void JP()
		{
			if (cV)
			{
				transferredData.v();
			}
			else
			{
				transferredData.C();
			}
		}

		/// <summary>
		/// Unpacks a reply built like the one WrapSpnegoToken produces: the first nested value must
		/// be 0 or error 202 is raised, and the token is taken from a fixed position inside the
		/// inner structure.
		/// </summary>
		private byte[] ParseSpnegoResponse(byte[] token)
		{
			GuF root = new GuF(token);
			root.NB();
			if (root.Au(0).Au(0).Au(0).Z() != 0)
				throw new GFF(202, "The target dosen't accept the preferred security mechanism.");
			// Fixed child positions are used, so a reply with a different layout throws from GuF
			// instead of being searched.
			GuF inner = root.Au(0).Au(2).Au(0).G();
			inner.NB();
			return inner.Au(2).v();
		}

		/// <summary>
		/// Wraps a ticket in a nested tagged structure through fixed GuF calls under two fixed
		/// object identifiers; ParseSpnegoResponse reads the matching reply layout.
		/// </summary>
		private byte[] WrapSpnegoToken(byte[] token)
		{
			GuF builder = new GuF();
			builder.AQ(0x60);
			builder.AB("1.3.6.1.5.5.2");
			builder.AQ(160);
			builder.NR();
			builder.AQ(160);
			builder.NR();
			builder.AB("1.2.840.113554.1.2.2");
			builder.NI();
			builder.Nq();
			builder.AQ(162);
			builder.Aw(token);
			builder.Nq();
			builder.NI();
			builder.Nq();
			builder.Nq();
			return builder.Nm();
		}

		/// <summary>
		/// Runs a full Kerberos token exchange as a SOAP POST through this same component and
		/// returns five ';'-joined values: the decrypted key result, the security context token
		/// XML, its identifier, its expiry and the whole response element.
		/// </summary>
		private string GetKerberosSecurityContext()
		{
			GxC xml = new GxC(null, pai);
			xml.JE(true);
			// This overwrites contentType, and the UC and Uo calls below replace postData and run
			// a POST, so it needs an idle component and leaves these settings changed.
			contentType = " application/soap+xml; charset=utf-8";
			GzN ticket = new GzN(null, new object());
			string spn = Pw();
			if (GFh.Cz(spn))
				spn = "HTTP/" + urlServer;
			ticket.Q(spn);
			if (!GFh.Cz(pei))
			{
				ticket.b(pei);
			}
			else
			{
				ticket.b(urlServer);
			}
			ticket.t(user);
			ticket.E(password);
			// Optional Kerberos settings are copied from the configured helper only when they are
			// set.
			if (!GFh.Cz(kerberos.u()))
				ticket.u(kerberos.u());
			if (!GFh.Cz(kerberos.G()))
				ticket.G(kerberos.G());
			if (!GFh.Cz(kerberos.K()))
				ticket.K(kerberos.K());
			if (0 != kerberos.N())
				ticket.N(kerberos.N());
			if (!GFh.Cz(kerberos.o()))
				ticket.o(kerberos.o());
			if (!GFh.Cz(kerberos.Xd("GSSChecksum")))
				ticket.Xd("GSSChecksum=" + kerberos.Xd("GSSChecksum")); // Custom GSSChecksum flags
			ticket.Xd("KerberosEncryptionTypes=" + kerberos.Xd("KerberosEncryptionTypes"));
			ticket.Y(kerberos.Y());
			ticket.W(kerberos.t());
			// The checksum is 24 bytes: the value 16 goes into bytes 0 to 3 and the flag mask
			// below into bytes 20 to 23.
			byte[] checksum = new byte[24];
			GFh.cA(16L, checksum, 0, 4);
			int flags = 2 | 4 | 8 | 16 | 32; // GSS_C_MUTUAL_FLAG | GSS_C_REPLAY_FLAG | GSS_C_SEQUENCE_FLAG | GSS_C_CONF_FLAG | GSS_C_INTEG_FLAG
			GFh.cA(flags, checksum, 20, 4);
			ticket.Xd("GSSChecksum=" + GFh.Cb(checksum));
			// Generate kerberos request packet
			ticket.PE();
			string token = GFh.Cg(GFh.N(WrapSpnegoToken(ticket.Q()), false));
			string messageId = GFh.Xd();
			string contextId = GFh.Xd();
			string envelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + sV() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>      <t:KeySize>256</t:KeySize>      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + token + "</t:BinaryExchange>    </t:RequestSecurityToken>  </s:Body></s:Envelope>";
			UC(pae.ig(envelope));
			// The POST runs through Uo, so its response body is read back from Jg().
			Uo(2);
			string response = pae.iV(Jg());
			xml.Jk(response);
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/BinaryExchange");
			byte[] reply = GFh.b(xml.wF());
			// The reply token is unpacked and handed to the ticket before the key can be
			// decrypted.
			ticket.Xd("ParseAPRep=" + GFh.Cg(GFh.N(ParseSpnegoResponse(reply), false)));
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
			string result = ticket.Xd("DecryptIssuedKey=" + xml.wF());
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
			result = result + ";" + ((Gxh) xml.wA()[0]).S();
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
			result = result + ";" + xml.wF();
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
			result = result + ";" + xml.wF();
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
			result = result + ";" + ((Gxh) xml.wA()[0]).S();
			return result;
		}

		/// <summary>
		/// Runs a two-round-trip NTLM exchange as SOAP POSTs, sending the first message, answering
		/// the server's challenge and decrypting the issued key; returns the same five ';'-joined
		/// values as the Kerberos variant.
		/// </summary>
		private string GetNtlmSecurityContext()
		{
			GCF ntlm = new GCF(false, false, false);
			ntlm.I(iz());
			ntlm.u(true);
			GxC xml = new GxC(null, pai);
			xml.JE(true);
			// The first message is built with an empty challenge; the second round uses the
			// challenge from the first reply.
			string negotiateToken = GFh.W(ntlm.M("NTLM", user, "", password, "", GFe.X, null));
			string messageId = GFh.Xd();
			string contextId = GFh.Xd();
			string envelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + sV() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>      <t:KeySize>256</t:KeySize>      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + negotiateToken + "</t:BinaryExchange>    </t:RequestSecurityToken>  </s:Body></s:Envelope>";
			UC(pae.ig(envelope));
			Uo(2);
			string challengeResponse = pae.iV(Jg());
			xml.Jk(challengeResponse);
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
			byte[] challenge = GFh.b(xml.wF());
			string authenticateToken = GFh.W(ntlm.M("NTLM", user, "", password, "", challenge, null));
			messageId = GFh.Xd();
			string secondEnvelope = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">  <s:Header>    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>    <a:ReplyTo>      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>    </a:ReplyTo>    <a:To s:mustUnderstand=\"1\">" + sV() + "</a:To>  </s:Header>  <s:Body>    <t:RequestSecurityTokenResponse Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"  xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + authenticateToken + "</t:BinaryExchange>    </t:RequestSecurityTokenResponse>  </s:Body></s:Envelope>";
			UC(pae.ig(secondEnvelope));
			// The second POST also runs through Uo, so the component must be idle and postData is
			// replaced again.
			Uo(2);
			string finalResponse = pae.iV(Jg());
			xml.wy();
			xml.Jk(finalResponse);
			bool[] secure = new bool[]{GFh.Ne(urlScheme, NY)};
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
			byte[] encryptedKey = GFh.b(xml.wF());
			// The secure flag passed to key decryption follows whether the URL uses the NY scheme.
			string result = GFh.W(ntlm.b(encryptedKey, 0, secure));
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
			result = result + ";" + ((Gxh) xml.wA()[0]).S();
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
			result = result + ";" + xml.wF();
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
			result = result + ";" + xml.wF();
			xml.Ji("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
			result = result + ";" + ((Gxh) xml.wA()[0]).S();
			return result;
		}

		/// <summary>
		/// Level 1 log entry, written whenever logging is on.
		/// </summary>
		public void Jn(string message)
		{
			Sg(message, "Info");
		}

		public virtual void Sg(string message, string logType)
		{
			x(1, message, logType);
		}

		public virtual void SS(string message, string logType)
		{
			x(3, message, logType);
		}

		public virtual void SX(string message, string logType)
		{
			x(2, message, logType);
		}

		/// <summary>
		/// Drops messages above logLevel before the owner's Log event sees them.
		/// </summary>
		public virtual void x(int level, string message, string logType)
		{
			if (level > logLevel)
			{
				return;
			}
			FireLog(level, message, logType);
		}

		/// <summary>
		/// Logs data the tunnel received at level 1; formatting errors are swallowed so logging
		/// cannot break the exchange.
		/// </summary>
		protected internal override void iX(byte[] data)
		{
			base.iX(data);
			try
			{
				if (logLevel >= 1)
				{
					Sg(FormatFirewallData(data), "FirewallResponse");
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Logs data sent to the tunnel at level 1, with the same error handling.
		/// </summary>
		protected internal override void ig(byte[] data)
		{
			base.ig(data);
			try
			{
				if (logLevel >= 1)
				{
					Sg(FormatFirewallData(data), "FirewallRequest");
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Renders bytes as text, writing control bytes other than CR and LF as "0x" plus
		/// GFh.Ns(value, 1); other bytes are cast straight to char.
		/// </summary>
		private string FormatFirewallData(byte[] data)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			for (int index = 0; index < data.Length; index++)
			{
				byte value = data[index];
				if (value < 32 && value != 13 && value != 10)
				{
					text.Append("0x" + GFh.Ns(value, 1));
				}
				else
				{
					text.Append((char) value);
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// Named configuration dispatcher: each branch matches a name with setting.E; when
		/// setting.S() is true it returns the current value, otherwise it applies the value carried
		/// by setting, and unmatched names go to the base.
		/// </summary>
		protected internal override string Xd(GFB setting)
		{
			if (setting.E("UsePlatformHTTPClient"))
			{
				if (setting.S())
				{
					return JT().ToString();
				}
				wI(setting.b());
			}
			else if (setting.E("HttpVersion"))
			{
				if (setting.S())
				{
					return Jc();
				}
				wo(setting.f());
			}
			else if (setting.E("UseChunkedEncoding"))
			{
				if (setting.S())
				{
					return sm().ToString();
				}
				Uz(setting.b());
			}
			else if (setting.E("IgnoreInvalidChunkHeaders"))
			{
			}
			else if (setting.E("AllowHTTPCompression"))
			{
				if (setting.S())
				{
					return sq().ToString();
				}
				Ue(setting.b());
			}
			else if (setting.E("UserAgent"))
			{
				if (setting.S())
				{
					return sU();
				}
				wH(setting.f());
			}
			else if (setting.E("Authorization"))
			{
				if (setting.S())
				{
					return wh();
				}
				wq(setting.f());
			}
			else if (setting.E("AuthorizationString"))
			{
				if (setting.S())
				{
					return AT();
				}
				b(setting.f());
			}
			else if (setting.E("TransferredDataLimit") || setting.E("MaxTransferredData"))
			{
				if (setting.S())
				{
					return transferredDataLimit.ToString();
				}
				transferredDataLimit = setting.W();
			}
			else if (setting.E("TransferredData") && setting.S())
			{
				return GFh.Cg(Jg());
			}
			else if (setting.E("ResetTransferredData") && setting.S())
			{
				JP();
			}
			else if (setting.E("TransferredHeaders") && setting.S())
			{
				return JX();
			}
			else if (setting.E("StatusLine") && setting.S())
			{
				return sz();
			}
			else if (setting.E("TransferredRequest"))
			{
				if (setting.S())
				{
					return sJ();
				}
				// TransferredRequest capture is switched on only by the value On, as compared by
				// GFh.Ne.
				Ur(GFh.Ne(setting.N(), "On"));
			}
			else if (setting.E("SentHeaders") && setting.S())
			{
				// Sent headers are returned with the fields listed in secureHeaderFields masked.
				return pyk == null ? "" : MaskSecureHeaders(GFh.Cg(pyk), secureHeaderFields);
			}
			else if (setting.E("SecureHeaderFields"))
			{
				if (setting.S())
					return secureHeaderFields;
				secureHeaderFields = setting.N();
			}
			else if (setting.E("ReturnedContentType") && setting.S())
			{
				return sA();
			}
			else if (setting.E("KeepAlive"))
			{
				if (setting.S())
				{
					return iP().ToString();
				}
				iV(setting.b());
			}
			else if (setting.E("ProxyAuthScheme"))
			{
				if (setting.S())
				{
					return pyq.M().ToString();
				}
				pyq.l(setting.l());
			}
			else if (setting.E("ProxyAuthorization"))
			{
				if (setting.S())
				{
					return pyq.W();
				}
				pyq.Y(setting.f());
			}
			else if (setting.E("ProxyPassword"))
			{
				if (setting.S())
				{
					return pyq.l();
				}
				pyq.v(setting.f());
			}
			else if (setting.E("ProxyUser"))
			{
				if (setting.S())
				{
					return pyq.b();
				}
				pyq.I(setting.f());
			}
			else if (setting.E("ProxyServer"))
			{
				if (setting.S())
				{
					return pyq.G();
				}
				pyq.C(setting.f());
			}
			else if (setting.E("ProxyPort"))
			{
				if (setting.S())
				{
					return pyq.a().ToString();
				}
				pyq.o(setting.l());
			}
			else if (setting.E("ProxySSL"))
			{
				if (setting.S())
				{
					return pyq.x().ToString();
				}
				pyq.D(setting.l());
			}
			else if (setting.E("ProxyKerberosSPN"))
			{
				if (setting.S())
				{
					return pyq.Q();
				}
				pyq.G(setting.f());
			}
			else if (setting.E("IfModifiedSince"))
			{
				if (setting.S())
				{
					return sh();
				}
				wd(setting.N());
			}
			else if (setting.E("LocalFile"))
			{
				if (setting.S())
				{
					return M();
				}
				((Gst) this).G(setting.N());
			}
			else if (setting.E("MaxHTTPCookies"))
			{
				if (setting.S())
				{
					return maxCookies.ToString();
				}
				maxCookies = setting.l();
			}
			else if (setting.E("MaxHeaders"))
			{
				if (setting.S())
				{
					return maxHeaders.ToString();
				}
				maxHeaders = setting.l();
			}
			else if (setting.E("AcceptEncoding"))
			{
				if (setting.S())
				{
					return acceptEncoding ?? "";
				}
				acceptEncoding = setting.f();
			}
			else if (setting.E("EncodeURL"))
			{
				if (setting.S())
				{
					return sk().ToString();
				}
				wb(setting.b());
			}
			else if (setting.E("EncodeQueryString"))
			{
				if (setting.S())
				{
					return encodeQueryString.ToString();
				}
				encodeQueryString = setting.b();
			}
			else if (setting.E("EncodeRedirectLocation"))
			{
				if (setting.S())
				{
					return encodeRedirectLocation.ToString();
				}
				encodeRedirectLocation = setting.b();
			}
			else if (setting.E("GetOn302Redirect"))
			{
				if (setting.S())
				{
					return getOn302Redirect.ToString();
				}
				getOn302Redirect = setting.b();
			}
			else if (setting.E("AbsoluteURI"))
			{
				if (setting.S())
				{
					return absoluteUri.ToString();
				}
				absoluteUri = setting.b();
			}
			else if (setting.E("AuthenticateAfterHeader"))
			{
				if (setting.S())
				{
					// AuthenticateAfterHeader is stored as the inverse of preAuthenticate.
					return (!preAuthenticate).ToString();
				}
				preAuthenticate = !setting.b();
			}
			else if (setting.E("PreAuthenticate"))
			{
				if (setting.S())
				{
					return preAuthenticate.ToString();
				}
				preAuthenticate = setting.b();
			}
			else if (setting.E("Append"))
			{
				if (setting.S())
				{
					return appendToFile.ToString();
				}
				appendToFile = setting.b();
			}
			else if (setting.E("PostDataAfterNegotiate"))
			{
				if (setting.S())
				{
					return postDataAfterNegotiate.ToString();
				}
				postDataAfterNegotiate = setting.b();
			}
			else if (setting.E("DontClearCookiesOnUrlChange"))
			{
				if (setting.S())
				{
					return keepCookiesOnUrlChange.ToString();
				}
				keepCookiesOnUrlChange = setting.b();
			}
			else if (setting.E("FollowRedirects"))
			{
				if (setting.S())
				{
					return JO().ToString();
				}
				wl(setting.l());
			}
			else if (setting.E("MaxRedirectAttempts"))
			{
				if (setting.S())
				{
					return maxRedirectAttempts.ToString();
				}
				maxRedirectAttempts = setting.l();
			}
			else if (setting.E("HttpCookies"))
			{
				if (setting.S())
				{
					return rawCookies ?? "";
				}
				rawCookies = setting.f();
			}
			else if (setting.E("BytesTransferred") && setting.S())
			{
				return bytesTransferred.ToString();
			}
			else if (setting.E("ChunkSize"))
			{
				if (setting.S())
				{
					return chunkSize.ToString();
				}
				// The chunk size also sets the HTTP/2 client's value through http2Client.j.
				chunkSize = setting.l();
				http2Client.j(chunkSize);
			}
			else if (setting.E("AllowIdenticalRedirectURL"))
			{
				if (setting.S())
				{
					return allowIdenticalRedirectUrl.ToString();
				}
				allowIdenticalRedirectUrl = setting.b();
			}
			else if (setting.E("ProxyAuthenticateAfterHeader"))
			{
				if (setting.S())
				{
					return (!proxyPreAuthenticate).ToString();
				}
				proxyPreAuthenticate = !setting.b();
			}
			else if (setting.E("SpnegoSecurityData"))
			{
				// Writing kerberos runs the Kerberos exchange; a read, or any other value, runs
				// the NTLM exchange, and both send live requests.
				if (!setting.S() && GFh.Ne(setting.f(), "kerberos"))
					return GetKerberosSecurityContext();
				return GetNtlmSecurityContext();
			}
			else if (setting.E("OtherHeaders"))
			{
				if (setting.S())
				{
					return sF() ?? "";
				}
				wM(setting.f());
			}
			else if (setting.E("KerberosToken") && !setting.S())
			{
				// The token becomes a Negotiate authorization under scheme value 2; wS clears the
				// credentials first when the scheme changes.
				wS(2);
				wq("Negotiate " + setting.N());
			}
			else if (setting.E("NegotiatedHTTPVersion") && setting.S())
			{
				return negotiatedVersion;
			}
			else if (setting.E("LogLevel"))
			{
				if (setting.S())
				{
					return XU().ToString();
				}
				Xh(setting.l());
			}
			else if (setting.E("AllowNTLMFallback"))
			{
				if (setting.S())
				{
					return allowNtlmFallback.ToString();
				}
				allowNtlmFallback = setting.b();
			}
			else if (setting.E("AllowHTTPFallback"))
			{
				if (setting.S())
				{
					return allowHttpFallback.ToString();
				}
				allowHttpFallback = setting.b();
			}
			else if (setting.E("HTTP2HeadersWithoutIndexing"))
			{
				if (setting.S())
				{
					return http2Client.l();
				}
				http2Client.D(setting.f());
			}
			else if (setting.E("UseInternalKerberos"))
			{
				if (setting.S())
				{
					return useInternalKerberos.ToString();
				}
				useInternalKerberos = setting.b();
			}
			else if (setting.E("KerberosKeytabFile"))
			{
				return kerberos.Xd(setting);
			}
			else if (setting.E("KerberosEncryptionTypes"))
			{
				return kerberos.Xd(setting);
			}
			else if (setting.E("KerberosUseTCP"))
			{
				if (setting.S())
					return kerberos.Y().ToString();
				kerberos.Y(setting.b());
			}
			else if (setting.E("KerberosCredentialsCacheFile"))
			{
				if (setting.S())
					return kerberos.G();
				kerberos.G(setting.f());
			}
			else if (setting.E(""))
			{
				if (setting.S())
					return kerberos.K();
				kerberos.K(setting.f());
			}
			else if (setting.E(""))
			{
				if (setting.S())
					return kerberos.N().ToString();
				kerberos.N(setting.l());
			}
			else if (setting.E("KerberosTGSRealm") || setting.E("KerberosServiceRealm"))
			{
				if (setting.S())
					return kerberos.o();
				kerberos.o(setting.f());
			}
			else if (setting.E("KerberosKDCPort"))
			{
				if (setting.S())
					return kerberos.t().ToString();
				kerberos.W(setting.l());
			}
			else if (setting.E("KerberosAutoRefreshToken"))
			{
				if (setting.S())
					return kerberos.H().ToString();
				kerberos.H(setting.b());
			}
			else if (setting.E("KerberosMaxAuthRetryCount"))
			{
				if (setting.S())
					return kerberos.Z().ToString();
				kerberos.Z(setting.l());
			}
			else if (setting.E("KerberosGSSChecksum"))
			{
				if (setting.S())
					return kerberos.Xd("GSSChecksum");
				kerberos.Xd("GSSChecksum=" + setting.f());
			}
			else if (setting.E("KerberosIncludePAC"))
			{
				if (setting.S())
					return kerberos.Xd("IncludePAC");
				// Setting the PAC option also turns on the internal Kerberos helper.
				useInternalKerberos = true;
				kerberos.Y(true); // Kerberos PAC validation requires TCP, so force the use of TCP.
				kerberos.Xd("IncludePAC=" + setting.b());
			}
			else if (setting.E("KerberosIntermediateTGSCount"))
			{
				if (setting.S())
					return kerberos.Xd("IntermediateTGSCount");
				kerberos.Xd("IntermediateTGSCount=" + setting.l());
			}
			else if (setting.E("KerberosIntermediateTGSKDCHosts"))
			{
				if (setting.S())
					return kerberos.Xd("IntermediateTGSKDCHosts");
				kerberos.Xd("IntermediateTGSKDCHosts=" + setting.f());
			}
			else if (setting.E("KerberosIntermediateTGSKDCPorts"))
			{
				if (setting.S())
					return kerberos.Xd("IntermediateTGSKDCPorts");
				kerberos.Xd("IntermediateTGSKDCPorts=" + setting.l());
			}
			else if (setting.E("KerberosIntermediateTGSRealms"))
			{
				if (setting.S())
					return kerberos.Xd("IntermediateTGSRealms");
				kerberos.Xd("IntermediateTGSRealms=" + setting.f());
			}
			else if (setting.E("RetryErrorCodes"))
			{
				if (setting.S())
				{
					return retryErrorCodes;
				}
				retryErrorCodes = setting.N();
			}
			else if (setting.E("UseIDNs"))
			{
				if (setting.S())
				{
					return useIdns.ToString();
				}
				useIdns = setting.b();
			}
			else if (setting.E("PreserveConnection"))
			{
				if (setting.S())
				{
					return preserveConnection.ToString();
				}
				preserveConnection = setting.b();
			}
			else if (setting.E("FireTransferForProxyAuthErrors"))
			{
				if (setting.S())
				{
					return fireTransferForProxyAuthErrors.ToString();
				}
				fireTransferForProxyAuthErrors = setting.b();
			}
			else if (setting.E("AlwaysFireStartTransfer"))
			{
				if (setting.S())
				{
					return alwaysFireStartTransfer.ToString();
				}
				alwaysFireStartTransfer = setting.b();
			}
			else if (setting.E("UsePlatformDeflate"))
			{
				if (setting.S())
				{
					return compression.v().ToString();
				}
				compression.wm(setting.b());
			}
			else if (setting.E("CompressHTTPRequest"))
			{
				if (setting.S())
				{
					return compression.b().ToString();
				}
				compression.wk(setting.b());
			}
			else if (setting.E("CalculateAuthorization"))
			{
				if (setting.S())
				{
					return calculateAuthorization.ToString();
				}
				calculateAuthorization = setting.b();
			}
			else if (setting.E("InBufferSize"))
			{
				// Resizes the transferredData buffer before the base applies the same setting.
				if (!setting.S())
					transferredData.t(setting.l());
				return base.Xd(setting);
			}
			else if (setting.E("HTTP2LocalWindowSize"))
			{
				if (setting.S())
					return http2Client.I().ToString();
				http2Client.C(setting.l());
			}
			else if (setting.E("ReuseDigest"))
			{
				if (setting.S())
				{
					return reuseDigest.ToString();
				}
				reuseDigest = setting.b();
			}
			else if (setting.E("HTTP2KeepaliveInterval"))
			{
				if (setting.S())
					return http2Client.D().ToString();
				http2Client.b(setting.l());
			}
			else if (setting.E("FallBackToHttpProxy"))
			{
				if (setting.S())
					return fallBackToHttpProxy.ToString();
				fallBackToHttpProxy = setting.b();
			}
			else if (setting.E("Http3EnableQUICLogs"))
			{
				// The QUIC log option requires the HTTP/3 client, which exists only after
				// HttpVersion 3.0 has been set.
				if (http3Client == null) throw new GFF(702, "Please set HTTPVersion to 3 before using the feature.");
				if (setting.S())
					return http3Client.p().ToString();
				http3Client.j(setting.b());
			}
			else if (setting.E("UseProxyAutoConfigURL"))
			{
				if (setting.S())
					return useProxyAutoConfigUrl.ToString();
				useProxyAutoConfigUrl = setting.b();
			}
			else
			{
				// Under HTTP/3 the negotiated TLS values come from the HTTP/3 client rather than
				// the base connection.
				if (httpVersion.Equals("3.0") &&
					(setting.E("SSLNegotiatedVersion") ||
					setting.E("SSLNegotiatedCipher") ||
					setting.E("SSLNegotiatedCipherEncAlg") ||
					setting.E("SSLNegotiatedCipherSuite") ||
					setting.E("SSLNegotiatedKeySize") ||
					setting.E("SSLNegotiatedKeyExchange") ||
					setting.E("SSLNegotiatedKeyExchangeSize"))
				)
				{
					return http3Client.v(setting);
				}

				return base.Xd(setting);
			}
			return "";
		}

		public override void cL(int code, string description)
		{
			if (owner != null)
			{
				owner.k(code, description);
			}
		}

		public override void cB(string version, int code, string description, string extra)
		{
			if (owner != null)
			{
				owner.U(version, code, description);
			}
		}

		public override void cU(int code, string description)
		{
			if (owner != null)
			{
				owner.f(code, description);
			}
		}

		public override void FireStartTransfer(int direction)
		{
			if (owner != null)
			{
				owner.d(direction);
			}
		}

		/// <summary>
		/// Fires the Transfer event with a percentage computed by qac[direction].C(bytes).
		/// </summary>
		public override void cL(int direction, long bytes, byte[] data)
		{
			FireTransfer(direction, bytes, qac[direction].C(bytes), data);
		}

		public virtual void FireTransfer(int direction, long bytes, int percent, byte[] data)
		{
			if (owner != null)
			{
				owner.T(direction, bytes, percent, data);
			}
		}

		/// <summary>
		/// Request bytes passed here are also captured when TransferredRequest is on, and the count
		/// is added to totalBytes.
		/// </summary>
		public override void cd(int count, byte[] data)
		{
			if (pyl != null)
			{
				pyl.t(data, 0, data.Length);
			}
			totalBytes += count;
			base.cd(count, data);
		}

		public override void FireEndTransfer(int direction)
		{
			if (owner != null)
			{
				owner.j(direction);
			}
		}

		public override void FireError(int code, string description)
		{
			if (owner != null)
			{
				owner.I(code, description);
			}
		}

		/// <summary>
		/// Stores a response header unless maxHeaders is reached; a line with an empty name is
		/// added to the previous header through iO.
		/// </summary>
		public void Sa(string name, string value)
		{
			if (name.Length == 0 && (maxHeaders == -1 || pyv.Count <= maxHeaders))
			{
				((GCa) pyv.W()).iO(value);
			}
			else if (maxHeaders == -1 || pyv.Count < maxHeaders)
			{
				pyv.M(new GCa(name, value));
			}
			FireHeader(name, value);
		}

		/// <summary>
		/// Header events are suppressed once paf holds an error, so no events fire for a failing
		/// response.
		/// </summary>
		public virtual void FireHeader(string name, string value)
		{
			if (owner != null && paf == null)
			{
				owner.w(name, value);
			}
		}

		public virtual void cR(string version, int code, string description)
		{
			if (owner != null)
			{
				owner.P(version, code, description);
			}
		}

		public override void FireLog(int level, string message, string logType)
		{
			if (owner != null)
			{
				owner.N(level, message, logType);
			}
		}

		/// <summary>
		/// Replaces a matching cookie or adds a new one within maxCookies; the Cookie event fires
		/// even when the cookie was dropped.
		/// </summary>
		public void Jw(Gyj cookie)
		{
			int index = o(cookie);
			if (index != -1)
			{
				cookies.a(cookie, index);
			}
			else if (maxCookies == -1 || cookies.Count < maxCookies)
			{
				cookies.M(cookie);
			}
			J(cookie.wF(), cookie.wz(), cookie.AT(), cookie.Ac(), cookie.AO(), cookie.AB());
		}

		public virtual void J(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (owner != null && paf == null)
			{
				owner.U(name, value, expires, domain, path, secure);
			}
		}

		/// <summary>
		/// The owner can veto a redirect by clearing accept[0]; without an owner it stays true.
		/// </summary>
		public virtual void Ow(string location, bool[] accept)
		{
			if (owner != null)
			{
				owner.J(location, accept);
			}
		}
	}
}
