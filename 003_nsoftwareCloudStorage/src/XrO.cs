/*
 * Implements an HTTP client on top of Xjw. Public verbs such as b (GET) and M (POST) set the URL
 * and call pL, whose loop in pU resets per-attempt state, computes Authorization and
 * Proxy-Authorization, and dispatches through p to Q for HTTP/1.x (which may hand off to
 * HttpWebRequest), O for HTTP/2 over XrC, or i for HTTP/3 over XjC. Responses come back through sg
 * (HTTP/1.x) and k (HTTP/2/3), which share C, transferMode, bytesRemaining and the pla status
 * line. The error left in oms drives redirects and auth retries, Fh maps named settings onto
 * fields, and events go to the Xjl owner.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
namespace cs220J {
  internal class XrO : Xjw {
        /// <summary>
        /// Method codes held in method. MethodNone doubles as the idle marker: pU refuses a new
        /// request with ErrInvalidOperation while method holds anything else, and sets it back to
        /// MethodNone in its finally block. MethodUploadData skips authorization and only runs b().
        /// </summary>
        private const int MethodNone = 0;
        private const int MethodGet = 1;
        private const int MethodPost = 2;
        private const int MethodHead = 3;
        private const int MethodUploadData = 4;
        private const int MethodPut = 5;
        private const int MethodDelete = 6;

        /// <summary>
        /// Parse states kept in C. For HTTP/1.x, sg moves from StateNone to StateHeaders, StateBody
        /// and StateEnd, and an interim 1xx status sends it back to StateNone. k sets
        /// StateRequestDone when an HTTP/2 or HTTP/3 response ends, which is the condition the
        /// waiting loops in O and i test.
        /// </summary>
        private const int StateNone = 0;
        private const int StateHeaders = 1;
        private const int StateBody = 2;
        private const int StateEnd = 3;
        private const int StateRequestDone = 4;

        /// <summary>
        /// Body framing kept in transferMode. ModeKnown comes from Content-Length, ModeChunked
        /// means the next line is a chunk size, ModeChunkData means bytesRemaining bytes of chunk
        /// data are pending, ModeChunkEnd collects the two bytes after a chunk, and
        /// ModeChunkTrailer reads trailer lines after the zero-size chunk. A ModeUnknown body ends
        /// when the connection closes (HEAD aside).
        /// </summary>
        private const int ModeUnknown = 0;
        private const int ModeKnown = 1;
        private const int ModeChunked = 2;
        private const int ModeChunkData = 3;
        private const int ModeChunkTrailer = 4;
        private const int ModeChunkEnd = 5;

        /// <summary>
        /// Where received body bytes go, kept in pkh: DownloadMemory appends to transferredData,
        /// DownloadFile writes through Q(data, offset, length, XOh.v), and DownloadNone, set after
        /// a failed write, drops them.
        /// </summary>
        private const int DownloadNone = 0;
        private const int DownloadMemory = 1;
        private const int DownloadFile = 2;

        /// <summary>
        /// Values compared with pnp. The proxy codes below come from pmb.r() and differ at the top
        /// end: ProxyAuthAuto is 6 while AuthAuto is 7, and 2 has no proxy name, so the two sets
        /// are not interchangeable.
        /// </summary>
        private const int AuthBasic = 0;
        private const int AuthDigest = 1;
        private const int AuthProprietary = 2;
        private const int AuthNone = 3;
        private const int AuthNtlm = 4;
        private const int AuthNegotiate = 5;
        private const int AuthOAuth = 6;
        private const int AuthAuto = 7;

        private const int ProxyAuthBasic = 0;
        private const int ProxyAuthDigest = 1;
        private const int ProxyAuthNone = 3;
        private const int ProxyAuthNtlm = 4;
        private const int ProxyAuthNegotiate = 5;
        private const int ProxyAuthAuto = 6;

        /// <summary>
        /// Values returned by pmb.f(isHttps): Always and Never force the SSL mode of the proxy
        /// connection, and Tunnel routes through oou with a tunnel firewall type chosen from the
        /// proxy auth scheme in PrepareRequest.
        /// </summary>
        private const int ProxySslAlways = 1;
        private const int ProxySslNever = 2;
        private const int ProxySslTunnel = 3;

        /// <summary>
        /// Firewall type codes given to oou.f and read back through oou.l(); FirewallNone leaves
        /// the socket target to the choice PrepareRequest makes between pmb's proxy and the URL's
        /// host.
        /// </summary>
        private const int FirewallNone = 0;
        private const int FirewallTunnel = 1;
        private const int FirewallSocks = 3;
        private const int FirewallNtlmTunnel = 4;
        private const int FirewallNegotiateTunnel = 5;
        private const int FirewallHttpProxy = 7;
        private const int FirewallDigestTunnel = 8;

        private const int SslImplicit = 1;
        private const int SslNone = 3;

        /// <summary>
        /// Direction indexes used both for pnr entries (pnr[DirUpload].u holds the upload size) and
        /// as the direction argument of the StartTransfer, Transfer and EndTransfer events.
        /// </summary>
        private const int DirUpload = 0;
        private const int DirDownload = 1;

        /// <summary>
        /// kind values accepted by k(int, object): ReceiveHeader carries a two-item YtB of name and
        /// value, ReceiveBody a byte array, and for the other two k does not read the value.
        /// </summary>
        private const int ReceiveHeader = 0;
        private const int ReceiveStatus = 1;
        private const int ReceiveBody = 2;
        private const int ReceiveEnd = 3;

        /// <summary>
        /// Log levels: H forwards a message only when its level is at most logLevel, so at the
        /// default LogInfo the JU messages pass while JE (LogVerbose) and JJ (LogDebug) messages
        /// are dropped.
        /// </summary>
        private const int LogInfo = 1;
        private const int LogVerbose = 2;
        private const int LogDebug = 3;

        private const int SendDirect = 1;
        private const int PostDataBody = 2;
        private const int TextCodePage = 1;
        private const int LogCodePage = 8;

        /// <summary>
        /// Error codes for XOr. In pU, an error left in oms with ErrHttp, ErrProxy or ErrStopped is
        /// what triggers a redirect or authentication retry, and ErrNegotiate sets mustClose for
        /// the connection.
        /// </summary>
        private const int ErrNotAvailable = 118;
        private const int ErrInvalidOperation = 143;
        private const int ErrHttp = 151;
        private const int ErrNoServer = 152;
        private const int ErrInvalidScheme = 153;
        private const int ErrInvalidIndex = 156;
        private const int ErrProxy = 157;
        private const int ErrAuthorization = 160;
        private const int ErrHttp2 = 161;
        private const int ErrProtocol = 163;
        private const int ErrChunked = 164;
        private const int ErrIncomplete = 165;
        private const int ErrHttp3 = 166;
        private const int ErrNegotiate = 201;
        private const int ErrInvalidVersion = 202;
        private const int ErrCompression = 305;
        private const int ErrTooManyRedirects = 310;
        private const int ErrInvalidState = 702;
        private const int ErrStopped = 32000;

        private int method = 0;
        /// <summary>
        /// Current response parse state, one of the State* values; e() returns it and the wait
        /// loops in ReadResponse, O and i test it.
        /// </summary>
        protected internal int C = 0;
        private int transferMode = 0;
        protected internal int pkh = 0;
        /// <summary>
        /// Bytes still owed by the current Content-Length body, chunk, or two-byte chunk
        /// terminator; ContinueBody uses it to size the next read and ReadResponse to detect a
        /// truncated body.
        /// </summary>
        private long bytesRemaining = 0L;
        /// <summary>
        /// bytesTransferred counts raw body bytes as received, before decompression; totalBytes
        /// adds the decompressed body bytes and, through sh, the counts passed there.
        /// </summary>
        private long bytesTransferred = 0L;
        private long totalBytes = 0L;
        private bool keepAlive = false;
        /// <summary>
        /// When true, W leaves out Connection: close. It is set for the NTLM and Negotiate schemes
        /// and whenever ParseChallenge sees a non-empty challenge.
        /// </summary>
        private bool keepConnectionForAuth = false;
        private bool useCompression = true;
        private bool useChunkedEncoding = false;
        private bool useIdns = false;
        private bool preserveConnection = false;
        private bool alwaysFireStartTransfer = false;
        private bool fireTransferForProxyAuthErrors = false;
        private bool autoCalculateAuthorization = true;
        private string url = "";
        private string urlScheme = "";
        private string urlServer = "";
        private string urlPath = "";
        private XCn urlParser = null;
        private bool encodeUrl = false;
        private bool encodeQueryString = true;
        private bool encodeRedirectLocation = false;
        private bool getOn302Redirect = false;
        /// <summary>
        /// 0 disables redirects, 1 follows any Location, and 2 follows only when the Location's
        /// scheme matches the current urlScheme (see FollowRedirect).
        /// </summary>
        private int followRedirects = 0;
        private string redirectLocation = "";
        private string user = "";
        private string password = "";
        private string authorization = "";
        private string accept = "";
        private string acceptEncoding = "gzip, deflate";
        private string fromHeader = "";
        private string ifModifiedSince = "";
        private string referer = "";
        private string pragma = "";
        private string otherHeaders = "";
        protected internal string pla = ""; // Stores the last HTTP status line
        private string httpVersion = "1.1";
        private string userAgent = "IPWorks HTTP Component - www.vendor.example";
        /// <summary>
        /// Version written on the HTTP/1.x request line when non-empty. p sets it to httpVersion
        /// for each request, and O drops it to "1.1" when HTTP/2 is not available, which also
        /// routes sg to the HTTP/1.x parser.
        /// </summary>
        private string negotiatedVersion = "";
        private bool usePlatformClient = false;
        private bool interrupted = false;
        private bool suppressTransferEvents = false;
        private bool append = false;
        private int authAttempts = 0;
        private string wwwAuthenticate = "";
        private string proxyAuthenticate = "";
        private string authChallengeScheme = "NTLM";
        /// <summary>
        /// Token that followed an NTLM or Negotiate challenge. Its presence tells ShouldSendBody,
        /// CalculateAuthorization and HandleAuthChallenge that the handshake has moved past its
        /// first leg.
        /// </summary>
        private string authChallengeToken = "";
        private bool preAuthenticate = false;
        private bool postDataAfterNegotiate = true;
        private bool keepCookiesOnUrlChange = false;
        private bool proxyPreAuthenticate = false;
        private bool reuseDigest = false;
        private XCh digestAuth = new XCh();
        private XCh proxyDigestAuth = new XCh();
        private XrC http2 = null; // HTTP/2 connection
        private XjC http3 = null; // HTTP/3 connection
        private int port = 80;
        private int defaultPort = 80;
        protected internal string plt = "http";
        /// <summary>
        /// Request body bytes, sent before any upload stream or attached file and counted into
        /// Content-Length.
        /// </summary>
        private byte[] postData = XOh.v;
        private string range = "";
        private string contentType = "";
        private string returnedContentType = "";
        private string lastProxyScheme = "";
        private string customMethod = "";
        private string requestMethod = "";
        /// <summary>
        /// Cap on bytes kept in transferredData; 0 means no cap. Body bytes beyond it are still
        /// counted and reported through the Transfer event, but not stored.
        /// </summary>
        private long maxTransferredData = 0L;
        protected internal byte[] plw = null; // The sent http headers
        protected internal XOq plx = null;
        private YtB cookies = new YtB();
        /// <summary>
        /// One-shot Cookie header text: W sends it in place of the stored cookies list and then
        /// clears it.
        /// </summary>
        private string cookieHeader = "";
        private XOq transferredHeaders = new XOq();
        private XOq transferredData = new XOq();
        /// <summary>
        /// Two bytes collected after each chunk's data in ModeChunkEnd; ContinueBody compares them
        /// with XOh.D before accepting the next chunk size.
        /// </summary>
        private byte[] chunkTerminator = new byte[2];
        protected internal XCF pmb = new XCF(); // proxy server
        private bool fallBackToHttpProxy = false;
        private Xjl owner = null;
        /// <summary>
        /// -1 means no limit; ik and JW stop storing new cookies or headers once the count reaches
        /// the limit.
        /// </summary>
        private int maxCookies = -1;
        private int maxHeaders = -1;
        protected internal YtB pmg = new YtB();
        private Xrs compression = new Xrs();
        private bool absoluteUri = false;
        private int maxRedirects = 20;
        private int chunkSize = 16384;
        protected internal string ej = "HTTP";
        protected internal string eT = "HTTPS";
        private bool allowIdenticalRedirect = false;
        private bool negotiateComplete = false;
        private string secureHeaderFields = "";
        private bool allowNtlmFallback = false;
        private bool allowHttpFallback = true;
        private bool http2PriorKnowledge = false;
        private bool useInternalKerberos = false;
        private Xrl kerberos = null;
        private string retryErrorCodes = "";
        private int logLevel = LogInfo;
        private int bufferedLength = 0;
        private bool useProxyAutoConfig = true;
        /// <summary>
        /// Reflection lookup cache for RegisterCertificateCallback, filled on the first platform
        /// request of this instance.
        /// </summary>
        private bool callbackChecked = false;
        private System.Reflection.PropertyInfo callbackProperty = null;
        /// <summary>
        /// Only an Xjl component becomes owner; with any other component the event forwarders below
        /// find owner null and drop their events. Q() then sets the defaults.
        /// </summary>
        public XrO(object component, object syncRoot) : base(component, syncRoot) {
    if (component is Xjl) {
      owner = (Xjl)component;
    }
    Q();
  }
  /// <summary>
  /// Resets request state and many options to their defaults; settings such as
  /// alwaysFireStartTransfer, allowHttpFallback, retryErrorCodes and autoCalculateAuthorization
  /// keep their values. Order matters: http2 must exist before ResetState, which calls http2.p()
  /// unless preserveConnection is set, and kerberos is replaced only after ResetState has read the
  /// old one. An existing http2 object is kept, while urlParser, the cookie lists, the digest
  /// helpers and the Xrl are rebuilt on each call.
  /// </summary>
  public void Q() {
    method = MethodNone;
    C = StateNone;
    transferMode = ModeUnknown;
    pkh = DownloadNone;
    bytesRemaining = 0;
    bytesTransferred = 0;
    totalBytes = 0;
    keepAlive = false;
    keepConnectionForAuth = false;
    useCompression = true;
    useChunkedEncoding = false;
    useIdns = false;
    preserveConnection = false;
    fireTransferForProxyAuthErrors = false;
    url = "";
    urlScheme = "";
    urlServer = "";
    urlPath = "";
    urlParser = null;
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
    fromHeader = "";
    ifModifiedSince = "";
    referer = "";
    pragma = "";
    otherHeaders = "";
    pla = "";
    httpVersion = "1.1";
    userAgent = "IPWorks HTTP Component - www.vendor.example";
    usePlatformClient = false;
    interrupted = false;
    suppressTransferEvents = false;
    append = false;
    authAttempts = 0;
    wwwAuthenticate = "";
    proxyAuthenticate = "";
    authChallengeScheme = "NTLM";
    authChallengeToken = "";
    preAuthenticate = false;
    postDataAfterNegotiate = true;
    keepCookiesOnUrlChange = false;
    proxyPreAuthenticate = false;
    reuseDigest = false;
    digestAuth = new XCh();
    proxyDigestAuth = new XCh();
    port = 80;
    defaultPort = 80;
    plt = "http";
    postData = XOh.v;
    range = "";
    contentType = "";
    returnedContentType = "";
    lastProxyScheme = "";
    customMethod = "";
    requestMethod = "";
    maxTransferredData = 0;
    plw = null;
    plx = null;
    cookies = new YtB();
    cookieHeader = "";
    transferredHeaders = new XOq();
    transferredData = new XOq();
    pmb = new XCF();
    maxCookies = -1;
    maxHeaders = -1;
    pmg = new YtB();
    compression.Ay();
    absoluteUri = false;
    maxRedirects = 20;
    chunkSize = 16384;
    base.ir(16384);
    ej = "HTTP";
    eT = "HTTPS";
    allowIdenticalRedirect = false;
    negotiateComplete = false;
    secureHeaderFields = "";
    // urlParser was nulled above and is rebuilt here; ParseUrl passes it to XOV.U for every URL
    // and redirect Location.
    urlParser = new XCn(null, omw);
    urlParser.c(3);
    urlParser.n('&', true);
    if (http2 == null) http2  = new XrC(this);
    this.iC(false);
    base.B = 80;
    this.ResetState();
    kerberos = new Xrl(owner, omw, this);
    logLevel = LogInfo;
    bufferedLength = 0;
  }
  public override void to() {
    Q();
  }
  /// <summary>
  /// With a live HTTP/2 connection (http2.r()), http2.O() runs before the normal step; for
  /// HttpVersion "3.0" http3.k() replaces base.ts(). That branch relies on iC(string) having
  /// created http3.
  /// </summary>
  public override void ts() {
    if (http2.r()) http2.O();
    if (httpVersion.Equals("3.0")) {
      http3.k();
    } else {
      base.ts();
    }
  }
  /// <summary>
  /// Releases the URL parser, the Kerberos helper and the HTTP/2 and HTTP/3 connections before the
  /// base disposal; http3 exists only after HttpVersion was set to "3.0".
  /// </summary>
  public override void FD(bool disposing) {
    if (urlParser != null) {
      urlParser.Dispose();
    }
    if (kerberos != null) {
      kerberos.e();
      kerberos.Dispose();
    }
    if (http2 != null) http2.S();
    if (http3 != null) http3.G();
    base.FD(disposing);
  }
  /// <summary>
  /// Keep-alive cannot change while tt() is true, because W and pU read keepAlive to decide on the
  /// Connection header and on reusing the connection.
  /// </summary>
  public override void tP(bool value) {
    if (this.tt()) {
      throw new XOr(ErrInvalidOperation, "KeepAlive cannot be set while connected.");
    }
    else {
      keepAlive = value;
    }
  }
  public override bool tL() {
    return keepAlive;
  }
  /// <summary>
  /// null becomes an empty Range. A non-empty value is sent as "Range: bytes=&lt;value&gt;" for
  /// HTTP 1.1 and 2.0, lets sg keep a file target for any status, and makes CheckResponse reject
  /// every status other than 206.
  /// </summary>
  public virtual void AJ(string value) {
    range = (object)value != null ? value : "";
  }
  public virtual string Ah() {
    return range;
  }
  public string M() {
    return authorization;
  }
  public void p(string value) {
    authorization = value;
  }
  public void i(bool value) {
    append = value;
  }
  public long U() {
    return totalBytes;
  }
  /// <summary>
  /// Recomputes authorization without logging; the result lands in the authorization field.
  /// </summary>
  public void O() {
    this.CalculateAuthorization(false);
  }
  /// <summary>
  /// DELETE, GET, HEAD, POST and PUT entry points share one pattern: pr sets the URL as a
  /// non-redirect, then pL runs the full request loop.
  /// </summary>
  public virtual void H(string address) {
    this.pr(address);
    pL(MethodDelete);
  }
  public virtual void b(string address) {
    this.pr(address);
    pL(MethodGet);
  }
  public virtual void d(string address) {
    this.pr(address);
    pL(MethodHead);
  }
  // Interrupts currently executing requests and those pending to begin.
  public override void FZ() {
    interrupted = true;
    base.FZ();
  }
  public virtual void M(string address) {
    this.pr(address);
    pL(MethodPost);
  }
  public virtual void n(string address) {
    this.pr(address);
    pL(MethodPut);
  }

  /// <summary>
  /// Runs MethodUploadData on the current URL; pU skips authorization for it and only calls b().
  /// </summary>
  public virtual void AI() {
    pL(MethodUploadData);
  }

  /// <summary>
  /// Linear search using Xrh.Equals; returns -1 when no stored cookie matches.
  /// </summary>
  public int V(Xrh cookie) {
    for (int index = 0; index < cookies.Count; index++) {
      if (cookie.Equals(cookies[index])) {
        return index;
      }
    }
    return -1;
  }

  /// <summary>
  /// Keeps only the cookies whose S() is true. SetUrl calls this when a new non-redirect URL
  /// changes host or port, unless DontClearCookiesOnUrlChange is set.
  /// </summary>
  public void f() {
    if (keepCookiesOnUrlChange || cookies.Count == 0) return;
    YtB kept = new YtB();
    for (int index = 0; index < cookies.Count; index++) {
      Xrh cookie = (Xrh)cookies[index];
      if (cookie.S()) {
        kept.W(cookie);
      }
    }
    cookies = kept;
  }
  /// <summary>
  /// A matching cookie is replaced at its index rather than removed and re-added, so the positions
  /// read through iJ stay stable.
  /// </summary>
  public void U(string name, string value) {
    Xrh cookie = new Xrh(name, value, "", "", "", false, true);
    int index = V(cookie);
    // Don't remove an old cookie to preserve indexes.
    if (index == -1) {
      cookies.W(cookie);
    }
    else {
      cookies.S(cookie, index);
    }
  }
  /// <summary>
  /// After k(stream) receives the upload stream, pnn is cleared so the body comes from the stream
  /// rather than the attached file path; a null stream leaves pnn as it was.
  /// </summary>
  public virtual void U(YtF stream) {
    k(stream);
    if (stream != null) pnn = "";
  }
  /// <summary>
  /// Same pattern on the download side: a non-null stream clears base.t, the path that
  /// GetAppendOffset measures.
  /// </summary>
  public virtual void r(YtF stream) {
    Q(stream);
    if (stream != null) base.t = "";
  }
  /// <summary>
  /// Fills oou from the proxy list in bb for the given scheme, then picks the firewall type from
  /// the scheme and the host and port oou reports back: http gives FirewallHttpProxy, https
  /// FirewallTunnel, socks FirewallSocks, and an empty host or zero port FirewallNone. An empty
  /// scheme after a non-empty one first runs b(), which resets request state.
  /// </summary>
  private void ConfigureSystemProxy(string scheme) {
    if (lastProxyScheme.Length != 0 && scheme.Length == 0) b();
    lastProxyScheme = scheme;
    if (oou == null) oou = new XCO();
    string proxyHost = ProxyHostFor(scheme);
    // With FallBackToHttpProxy on, an https lookup that finds no host retries with the http entry,
    // and the firewall type is then chosen as for http.
    if ((fallBackToHttpProxy) && XOV.JZ(proxyHost) && scheme.Equals("https")) {   // Connecting to a https server through a http proxy
      scheme = "http";
      proxyHost = ProxyHostFor(scheme);
    }
    oou.M(proxyHost);
    oou.O(ProxyPortFor(scheme));
    string host;
    int hostPort;
        // When XOh.e() and XCK.rT() both hold, XCK.sA may supply a host and port for this URL that
        // replace the ones from bb; a result with an empty host or a negative port is ignored.
        if (XOh.e()) {
            if (XCK.rT()) {
                string foundHost = "";
                int foundPort = -1;
                XCK.sA(url, ref foundHost, ref foundPort);
                if (foundHost.Length > 0 && foundPort > -1) {
                    oou.M(foundHost); oou.O(foundPort);
                }
            }
        }
    host = oou.Y();
    hostPort = oou.d();
    if (host.Length == 0 || hostPort == 0) {
      oou.f(FirewallNone);
    }
    else if (scheme.Equals("http")) {
      oou.f(FirewallHttpProxy);
    }
    else if (scheme.Equals("https")) {
      oou.f(FirewallTunnel);
    }
    else if (scheme.Equals("socks")) {
      oou.f(FirewallSocks);
    }
    else {
      oou.f(FirewallNone);
    }
  }
  private string ProxyHostFor(string scheme) {
    if (!XCF.XB(bb)) return "";
    YtC entries = new YtC(XCF.XJ(bb), ";");
    while (entries.W()) {
      string entry = entries.Q();
      int start = entry.IndexOf("=", System.StringComparison.Ordinal);
      if (start < 0) {
        // try for ://
        start = entry.IndexOf("://", System.StringComparison.Ordinal);
        if (!(start < 0)) {
          start += 2;
        }
      }
      int colon = entry.LastIndexOf(":", System.StringComparison.Ordinal);
      if ((start < 0) && (colon > -1) && (!scheme.Equals("socks"))) {
        return XOV.H(entry, 0, colon);
      }
      if ((colon > -1) && (entry.StartsWith(scheme + "=", System.StringComparison.Ordinal))) {
        return XOV.H(entry, start + 1, colon);
      }
      if ((colon > 0) && (entry.StartsWith(scheme + "://", System.StringComparison.Ordinal))) {
        return XOV.H(entry, start + 1, colon);
      }
    }
    return "";
  }
  private int ProxyPortFor(string scheme) {
    if (!XCF.XB(bb)) return 0;
    YtC entries = new YtC(XCF.XJ(bb), ";");
    int result = 0;
    while (entries.W()) {
      string entry = entries.Q();
      int equals = entry.IndexOf("=", System.StringComparison.Ordinal);
      int colon = entry.LastIndexOf(":", System.StringComparison.Ordinal);
      if ((colon > -1) && ((!(equals >= 0) && !scheme.Equals("socks")) || (entry.StartsWith(scheme + "=", System.StringComparison.Ordinal)))) {
        return int.Parse(XOV.oA(entry, colon + 1).Trim());
      }
    }
    return result;
  }
  /// <summary>
  /// Applies the system proxy for the scheme; if that leaves the firewall type at FirewallNone, a
  /// socks entry is tried instead. For http and https with a firewall set, host and port move into
  /// pmb and the firewall is cleared, so PrepareRequest and W treat the request through pmb's proxy
  /// handling rather than oou.
  /// </summary>
  public void Q(string scheme) {
    ConfigureSystemProxy(scheme);
    if (oou.l() == 0) {
      ConfigureSystemProxy("socks");
    }
    else if (scheme.Equals("http") || scheme.Equals("https")) {
      pmb.i(oou.Y());
      pmb.p(oou.d());
      oou.f(FirewallNone);
    }
  }
  /// <summary>
  /// Chooses where the socket connects and with which SSL mode. Q, O and i call it only when tt()
  /// is false, so a reused connection keeps its earlier routing. Steps in order: validate server
  /// and scheme, apply a proxy auto-config result, apply the system proxy, turn proxies off for
  /// hosts XCF.Y reports as local, pick the proxy or direct target, set the SSL mode, let the proxy
  /// SSL mode override it, and log the outcome with masked passwords.
  /// </summary>
  private void PrepareRequest(string verb) {
    if (urlServer.Length == 0) {
      throw new XOr(ErrNoServer, "No server specified in URL.");
    }
    // When j() equals the literal tested here, only eT passes; otherwise both ej and eT pass. Any
    // other scheme fails with ErrInvalidScheme.
    if (XOV.oN(((XOh) this).j(), "IPWorksSSL") || !XOV.oN(urlScheme, ej)) {
      if (!XOV.oN(urlScheme, eT)) {
        throw new XOr(ErrInvalidScheme, "Specified URLScheme (" + urlScheme + ") is invalid.");
      }
    }
    string message = "Sending Request: " + verb + " (HTTP " + httpVersion + ") to " + this.MA();
    string proxyInfo = "";
    string autoProxy = "";
    bool local;
    if (((pmb.a()) || (oou.i())) && useProxyAutoConfig) {
      XOs details = new XOs();
      autoProxy = XCF.W(url, details);
      string[] lines = XOV.oF(details.f(), "\r\n");
      for (int index = 0; index < lines.Length; index++) JE(lines[index], "Info");
      if (autoProxy.Length > 0) {
        string[] proxies = XOV.oF(autoProxy, ";");
        int colon = proxies[0].LastIndexOf(":", System.StringComparison.Ordinal);
        oou.O(int.Parse(proxies[0].Substring(colon + 1)));
        if (proxies[0].StartsWith("https://", System.StringComparison.Ordinal)) {
          int prefixLength = "https://".Length;
          oou.M(proxies[0].Substring(prefixLength, colon - prefixLength));
          oou.f(FirewallTunnel);
        } else {
          oou.M(proxies[0].Substring(0, colon));
          oou.f(FirewallSocks);
        }
        oou.n(true);
      }
    } 
    // Without an auto-config result and with pmb.a() set, the system proxy is applied unless XCF.X
    // reports true for this host, port and scheme; in that case the firewall and pmb's server are
    // cleared.
    if ((autoProxy.Length == 0) && pmb.a()) {
      if (!XCF.X(urlServer, port, urlScheme)) {
        Q(urlScheme);
      } else {
        if (oou != null) oou.f(FirewallNone); // Turn off the firewall
        if (pmb.T().Length > 0) pmb.i("");
      }
    }
    local = XCF.Y(this.eq(), urlServer, port, urlScheme);
    // Localhost doesn't use a proxy.
    if (oou != null) {
      oou.b(!local);
    }
    if (pmb != null) {
      pmb.O(!local);
    }
    if ((pmb.T().Length > 0) && (pmb.f(XOV.oN(urlScheme, eT)) != ProxySslTunnel) && (!local)) {
      oou.f(FirewallNone);
      ((XCK) this).iM(pmb.T());
      base.@in(pmb.j());
      proxyInfo = " via proxy server '" + pmb.T() + ":" + pmb.j().ToString() + "' with credentials '" + pmb.X() + "\\" + MaskPassword(pmb.l()) + "' (" + pmb.e() + ")";
    } else {
      ((XCK) this).iM(urlServer);
      base.@in(port);
    }
    if (!XOV.JZ(userAgent)) {
      oou.W(userAgent);
    }
    // The base SSL mode follows the scheme. For a non-local pmb proxy, Always or Never then
    // override it, and Tunnel hands host, port, user and password to oou with a firewall type
    // chosen from pmb.r(). A proxy auth scheme not listed, such as ProxyAuthAuto, leaves the
    // firewall type as it was while the endpoint and credentials are still copied.
    if (XOV.oN(urlScheme, ej)) {
      pC(SslNone);
    }
    else if (XOV.oN(urlScheme, eT)) {
      pC(SslImplicit);
    }
    else {
      throw new XOr(ErrInvalidScheme, "Specified URLScheme is invalid.");
    }

    if ((pmb.T().Length > 0) && (!local)) {
      switch (pmb.f(XOV.oN(urlScheme, eT))) {
        case ProxySslAlways:
          pC(SslImplicit);
          break;
        case ProxySslNever:
          pC(SslNone);
          break;
        case ProxySslTunnel:
          switch (pmb.r()) {
            case ProxyAuthBasic:
            case ProxyAuthNone:
              oou.f(FirewallTunnel);
              break;
            case ProxyAuthDigest:
              oou.f(FirewallDigestTunnel);
              // The digest tunnel also receives urlPath through ML().
              oou.T(ML());
              break;
            case ProxyAuthNtlm:
              oou.f(FirewallNtlmTunnel);
              break;  
            case ProxyAuthNegotiate:
              oou.f(FirewallNegotiateTunnel);
              break;  
          } // end switch
          oou.M(pmb.T());
          oou.O(pmb.j());
          oou.c(pmb.X());
          oou.U(pmb.l());
          break;
      } // end switch
    } // end if
    // Set up the firewall args for display
    if ((oou.l() != 0) && (!local)) {
      proxyInfo = " via proxy server '" + oou.Y() + ":" + oou.d().ToString() + "' with credentials '" + oou.O() + "\\" + MaskPassword(oou.p()) + "' (" + pmb.e() + ")";
    }
    ix(message + proxyInfo);
  }
  /// <summary>
  /// Full HTTP/1.x request text including the request line; pi encodes it for plw.
  /// </summary>
  public virtual string pg(string verb) {
    return W(verb, true);
  }
  /// <summary>
  /// Builds the request line and header block as one string ending in a blank line. It records verb
  /// in requestMethod, which the digest computations later read, and it consumes the one-shot
  /// cookieHeader. With includeRequestLine false only header lines are produced; BuildHttp2Headers
  /// and SendPlatformRequest use that form.
  /// </summary>
  public virtual string W(string verb, bool includeRequestLine) {
    requestMethod = verb;
    // Port 80 counts as the default when eu() returns 3; for any other eu() value 443 does. A
    // non-default port is appended to the proxy-form request target and to Host, so an https
    // request on 8443 gets "Host: server:8443".
    bool defaultPortUsed = port == 80;
    if (!(eu() == 3)) {
      defaultPortUsed = (port == 443); // default https port
    }
    Ytm headers = new Ytm();
    string hostPrefix;
    if (includeRequestLine) {
      headers.NA(verb + " ");
      bool local = XCF.Y(this.eq(), urlServer, port, urlScheme);
      if ((pmb.T().Length > 0) && (pmb.f(XOV.oN(urlScheme, eT)) != ProxySslTunnel) && !local) {
        headers.NA(urlScheme + "://" + urlServer);
        if (!defaultPortUsed) {
          headers.NA(":" + port.ToString());
        }
      }
      if (absoluteUri) {
        headers.NA(url);
      }
      else {
        headers.NA(urlPath);
      }
      // negotiatedVersion wins when set, so after the HTTP/2 fallback the request line reads
      // HTTP/1.1 even though HttpVersion is 2.0.
      headers.NA(" HTTP/" + (XOV.JZ(negotiatedVersion) ? httpVersion : negotiatedVersion) + "\r\n");
    }

    // If user has specified Host Header Field then skip the following
    hostPrefix = otherHeaders.Length > 4 ? XOV.H(otherHeaders, 0, 5) : "";
    // Only the first five characters of otherHeaders are compared, so a caller's Host header
    // replaces the generated one only when it is the first line of OtherHeaders. With absoluteUri
    // on, no Host line is generated.
    if (!XOV.oN(hostPrefix, "host:") && !absoluteUri) {
      headers.NA("Host: " + urlServer);
      if (!defaultPortUsed) {
        headers.NA(":" + port.ToString());
      }
      headers.NA("\r\n");
    }
    if (authorization.Length > 0) {
      headers.NA("Authorization: " + authorization + "\r\n");
    }
    if (pmb.n().Length > 0) {
      headers.NA("Proxy-Authorization: " + pmb.n() + "\r\n");
    }
    if (accept.Length > 0) {
      headers.NA("Accept: " + accept + "\r\n");
    }
    // Only set "Accept-Encoding" header if UseHTTPCompression is set.
    if (useCompression && (acceptEncoding.Length > 0)) {
      headers.NA("Accept-Encoding: " + acceptEncoding + "\r\n");
    }
    if (fromHeader.Length > 0) {
      headers.NA("From: " + fromHeader + "\r\n");
    }
    if (userAgent.Length > 0) {
      headers.NA("User-Agent: " + userAgent + "\r\n");
    }
    if (ifModifiedSince.Length > 0) {
      headers.NA("If-Modified-Since: " + ifModifiedSince + "\r\n");
    }
    if (referer.Length > 0) {
      headers.NA("Referer: " + referer + "\r\n");
    }
    if (pragma.Length > 0) {
      headers.NA("Pragma: " + pragma + "\r\n");
    }
    if (httpVersion.Equals("1.1") || httpVersion.Equals("2.0")) {
      if (range.Length > 0) {
        headers.NA("Range: bytes=" + range + "\r\n");
      }
      // Connection: close is left out while keep-alive, an NTLM/Negotiate handshake
      // (keepConnectionForAuth) or a pmb proxy server is in play; HTTP/1.0 instead needs an
      // explicit Keep-Alive request.
      if (!keepAlive && !(keepConnectionForAuth) && (pmb.T().Length == 0)) // only send "Connection:close" on non-proxy requests
      {
        headers.NA("Connection: close\r\n");
      }
    }
    else if (httpVersion.Equals("1.0")) {
      if (keepAlive) {
        headers.NA("Connection: Keep-Alive\r\n");
      }
    } // must explicitly ask for keep-alive under http 1.0 using a Connection: Keep-Alive
    // cookieHeader replaces the stored cookies for one request and is then emptied. Otherwise the
    // stored cookies are joined with "; " through iJ, which gives a null slot a new Xrh before it
    // is read.
    if (cookieHeader.Length > 0) {
      headers.NA("Cookie: ").NA(cookieHeader).NA("\r\n");
      cookieHeader = "";
    }
    else if (cookies.Count > 0) {
      headers.NA("Cookie: ").NA(iJ(0).ToString());
      for (int count = cookies.Count, index = 1; index < count; index++) {
        headers.NA("; ").NA(iJ(index).ToString());
      }
      headers.NA("\r\n");
    }
    // Append any user specified HTTP headers
    pH(headers);
    // Only write 'Content-Length' or chunked if this is a method that can support it.
    bool hasBody;
    // A request with no postData, no upload stream (base.g) and no attached file path still counts
    // as having a body for POST and PUT, so they send Content-Length: 0. GET, HEAD and DELETE get
    // no body headers here, even with data set.
    if ((postData == null || postData.Length == 0) && (base.g == null) && (pnn == null || pnn.Length <= 0)) {
      hasBody = method == MethodPost || method == MethodPut;
    }
    else {
      hasBody = true;
    }
    if (hasBody && method != MethodGet && method != MethodHead && method != MethodDelete) {
      // While ShouldSendBody holds the body back during an authentication handshake, the header
      // says Content-Length: 0, matching what Q sends. Otherwise the length is postData plus
      // base.d(): 10 bytes of postData and a base.d() of 0 give "Content-Length: 10". Compression
      // swaps in the gzip header and the compressed size, and chunked encoding replaces the
      // length.
      if (!ShouldSendBody()) {
        headers.NA("Content-Length: 0\r\n");
      }
      else {
        if (contentType.Length > 0) {
          headers.NA("Content-Type: " + contentType + "\r\n");
        }
        if (useChunkedEncoding) {
          headers.NA("Transfer-Encoding: chunked\r\n");
        }
        else {
          if (compression.NP()) {
            headers.NA("Content-encoding: gzip\r\n");
            headers.NA("Content-Length: " + GetCompressedLength().ToString() + "\r\n");
          }
          else {
            headers.NA("Content-Length: " + (postData.Length + base.d()).ToString() + "\r\n");
          }
        }
      }
    }
    // OtherHeaders text is appended verbatim after the generated headers; the blank line that ends
    // the block follows it.
    if (otherHeaders.Length > 0) {
      headers.NA(otherHeaders);
    }
    headers.NA("\r\n");
    return headers.i();
  }

  // Will be true if the postData/Attachment should be sent during the current exchange.
  private bool ShouldSendBody() {
    if (!(postDataAfterNegotiate)) return true;
    // UsePlatformHTTPClient is enabled, so data has to be sent before it can be retrieved.
    if (usePlatformClient) return true;
    switch (pnp) {
      case AuthDigest:
        return ((authAttempts > 0) || (reuseDigest && (authorization.Length > 0)));
      case AuthNtlm:
      case AuthNegotiate:
        if (pnp == AuthNegotiate && negotiateComplete) return true;
        return (authChallengeToken != null && authChallengeToken.Length > 0);
      default:
        return true;
    } // end switch
  }

  /// <summary>
  /// Produces the SentHeaders text with the values of the listed fields replaced by "******".
  /// fields is a comma list split by XOV.l. A first line that ends before the first colon is
  /// treated as the request line and copied unchanged; the rest is parsed by XCz.b and each entry
  /// matched by b(name) is overwritten. The text is rebuilt only when something matched, so
  /// unmatched input comes back untouched, and any exception also returns the original.
  /// </summary>
  private string MaskHeaders(string headers, string fields) {
    if (XOV.JZ(fields)) return headers;
    try {
      string[] names = XOV.l(fields, ",", true);
      if (names.Length == 0) return headers;
      int lineEnd = headers.IndexOf("\r\n", System.StringComparison.Ordinal);
      int colon = headers.IndexOf(":", System.StringComparison.Ordinal);
      string requestLine = "";
      string headerText = headers;
      if (lineEnd < colon) {
        requestLine = XOV.H(headers, 0, lineEnd + "\r\n".Length);
        headerText = XOV.oA(headers, lineEnd + "\r\n".Length);
      }
      YtB parsed = new YtB();
      XCz.b(parsed, headerText);
      bool masked = false;
      for (int index = 0; index < parsed.Count; index++) {
        XCC header = (XCC)parsed[index];
        for (int nameIndex = 0; nameIndex < names.Length; nameIndex++) {
          if (header.b(names[nameIndex])) {
            header.W("******");
            masked = true;
            break;
          }
        }
      }
      if (!masked) return headers;
      Ytm result = new Ytm();
      result.NA(requestLine);
      for (int index = 0; index < parsed.Count; index++) {
        XCC header = (XCC)parsed[index];
        result.NA(header.X());
        result.NA(": ");
        result.NA(header.Y());
        result.NA("\r\n");
      }
      result.NA("\r\n");
      return result.i();
    }
    catch (System.Exception) {
      return headers;
    }
  }
  private YtB BuildHttp2Headers(string verb) {
    YtB headers = new YtB();
    headers.Add((object) ":method");
    headers.Add((object) verb.ToUpper(CultureInfo.InvariantCulture));
    headers.Add((object) ":scheme");
    headers.Add((object) urlScheme);
    headers.Add((object) ":path");
    if (absoluteUri) {
      headers.Add((object) url);
    } else {
      headers.Add((object) urlPath);
    }
    headers.Add((object) ":authority");
    if (port == 80) {
      headers.Add((object) urlServer);
    } else {
      headers.Add((object) (urlServer + ":" + port.ToString()));
    }
    plw = this.pi(verb);
    string[] lines = XOV.oF(W(verb, false), "\r\n");
    int index = 0;
    while (index < lines.Length) {
      string line = lines[index];
      int colon = line.IndexOf(":", System.StringComparison.Ordinal);
      if (colon < 0) {
        index++;
        continue;
      }
      string name = XOV.H(line, 0, colon).Trim();
      string value = XOV.oA(line, colon + 1).Trim();
      if (!XOV.oN(name, "Host")) {
        headers.Add((object) name);
        headers.Add((object) value);
      }
      index++;
    }
    
    string sent = "";
    for (int pair = 0; pair < headers.Count; pair += 2) {
      sent = sent + (string)headers[pair] + ": " + (string)headers[pair + 1] + "\r\n";
    }
    plw = ((XOh) this).f.W(sent);
    return headers;
  }
  protected internal byte[] pi(string verb) {
    return ((XOh) this).f.W(this.pg(verb));
  }
  /// <summary>
  /// Hook for derived classes to append headers. It runs after Cookie and before the body headers
  /// and OtherHeaders; the base version adds nothing.
  /// </summary>
  protected internal virtual void pH(Ytm headers) {
  }
  /// <summary>
  /// Sends the request through HttpWebRequest instead of the socket code. It copies options onto
  /// the request, reuses W's header block for the rest, waits on each asynchronous step by polling
  /// CheckInterrupt and ts() until OnRequestCompleted sets state.q, streams the body, then turns
  /// the HttpWebResponse into the same status line, headers, cookies and body storage the socket
  /// path produces, ending with CheckResponse.
  /// </summary>
  private void SendPlatformRequest(string verb, bool sendBody) {
    // The timeout is n() times X; zero maps to -1, which HttpWebRequest treats as no timeout for
    // both Timeout and ReadWriteTimeout.
    int timeout = ((XCB) this).n() * ((XCB) this).X;
    int protocols = 0;
    int flags = this.rl();
    // Protocol bits found in rl() are copied into ServicePointManager.SecurityProtocol, a
    // process-wide setting. The last two values are applied only when Enum.IsDefined finds them in
    // SecurityProtocolType, and nothing changes when no bit matched.
    if ((0x0030 & flags) == 0x0030) {
      protocols |= (int)System.Net.SecurityProtocolType.Ssl3;
    }
    if ((0x00C0 & flags) == 0x00C0) {
      protocols |= (int)System.Net.SecurityProtocolType.Tls;
    }
    if (Enum.IsDefined(typeof(SecurityProtocolType), 0x0300)) {
      if ((0x0300 & flags) == 0x0300) {
        protocols |= 0x0300;
      }
    }
    if (Enum.IsDefined(typeof(SecurityProtocolType), 0x0C00)) {
      if ((0x0C00 & flags) == 0x0C00) {
        protocols |= 0x0C00;
      }
    }
    if (protocols != 0) {
      ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType)protocols;
    }
    string requestUrl = urlScheme + "://" + urlServer + ":" + port.ToString() + urlPath;
    HttpWebRequest request = (HttpWebRequest) WebRequest.Create(new Uri(requestUrl));
    request.Method = verb;
    // Credential choice: AuthProprietary sends the stored authorization as-is; NTLM or Negotiate
    // without a user uses the process's default credentials; any user gets a NetworkCredential
    // with domain oop. Only when none of these apply does W's Authorization line pass the copy
    // loop below.
    bool sendAuthorizationHeader = false;
    if (pnp == AuthProprietary) {
      request.Headers["Authorization"] = authorization;
    }
    if ((user == null || user.Length == 0) && 
             ((pnp == AuthNtlm) || (pnp == AuthNegotiate))) {
      // Use default cached credentials (NTLM/Negotiate)
      request.Credentials = CredentialCache.DefaultCredentials;
    }
    else if (user != null && user.Length != 0) {
      request.Credentials = new NetworkCredential(user, password, oop);
    }
    else if (pnp != AuthProprietary) {
      sendAuthorizationHeader = true;
    }
    request.AllowAutoRedirect = (followRedirects != 0);
    request.SendChunked = useChunkedEncoding;
    request.KeepAlive = keepAlive;
    request.PreAuthenticate = preAuthenticate;
    if (useCompression) {
      request.AutomaticDecompression = System.Net.DecompressionMethods.GZip |  DecompressionMethods.Deflate;
    }
    request.Timeout = timeout == 0 ? -1 : timeout;
    request.ReadWriteTimeout = timeout == 0 ? -1 : timeout;
    RegisterCertificateCallback(request);
    if (contentType != null && contentType.Length > 0) {
      request.ContentType = contentType;
    }
    // With write buffering off, HttpWebRequest needs ContentLength or SendChunked before the body
    // is written; ContentLength comes from the Content-Length line that W emits.
    request.AllowWriteStreamBuffering = false;

    plw = this.pi(verb);
    // Headers will be written as part of the Request object-model, so remove them from convenience variable.
    YtB headers = new YtB();
    // Restricted headers such as Host, Connection and Content-Length cannot be set through
    // Headers, so they are mapped to properties or skipped; Authorization and Proxy-Authorization
    // are skipped because credentials are handled separately. break falls through to the Headers
    // assignment, continue skips it. Content-Length and If-Modified-Since are parsed here, so
    // malformed values throw FormatException.
    XCz.b(headers, W(verb, false));
    foreach (XCC header in headers) {
      switch (header.X()) {
        case "Authorization":
          if (sendAuthorizationHeader) {
            break;
          }
          continue;
        case "Connection":
          continue;
        case "Host":
          continue;
        case "Proxy-Authorization":
          continue;
        case "Transfer-Encoding":
          continue;
        case "Accept":
          request.Accept = header.Y();
          continue;
        case "Content-Type":
          request.ContentType = header.Y();
          continue;
        case "Content-Length":
          request.ContentLength = long.Parse(header.Y());
          continue;
        case "If-Modified-Since":
          request.IfModifiedSince = System.DateTime.Parse(header.Y());
          continue;
        case "Referer":
          request.Referer = header.Y();
          continue;
        case "User-Agent":
          request.UserAgent = header.Y();
          continue;
      }
      request.Headers[header.X()] = header.Y();
    }
    // Proxy choice: oou.i() means the system default proxy; an oou tunnel type maps to a WebProxy
    // with explicit or default credentials; FirewallNone leaves the choice to pmb below; any other
    // firewall type fails with ErrNotAvailable.
    bool proxySet = false;
    if (oou.i())
    {
        request.Proxy = WebProxy.GetDefaultProxy();
        proxySet = true;
    }
    else
    {
        switch (oou.l())
        {
            case FirewallTunnel:
            case FirewallNtlmTunnel:
            case FirewallNegotiateTunnel:
                request.Proxy = new WebProxy(oou.Y(), oou.d());
                proxySet = true;
                if (oou.O() != null && oou.O().Length > 0)
                    request.Proxy.Credentials = new NetworkCredential(oou.O(), oou.p());
                else
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                break;
            case FirewallNone:
                break;
            default:
                throw new XOr(ErrNotAvailable, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
        }
    }
    if (!proxySet)
    {
        if (pmb.a()) request.Proxy = WebProxy.GetDefaultProxy();
        else if (!XOV.JZ(pmb.T()))
        {
            request.Proxy = new WebProxy(pmb.T(), pmb.j());
            if (!XOV.JZ(pmb.X()))
                request.Proxy.Credentials = new NetworkCredential(pmb.X(), pmb.l());
            else
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
        }
    }
    IAsyncResult asyncResult = null;
    XrU state = new XrU();
    // HV receives null after a successful request-stream step, or the XOr on failure just before
    // it is rethrown.
    if (sendBody) {
      Stream requestStream = null;
      try {
        asyncResult = request.BeginGetRequestStream(new AsyncCallback(this.OnRequestCompleted), state);
        while (!(state.q)) {
          CheckInterrupt(request);
          this.ts();
        }
        // Retrieve the outgoing request stream
        requestStream = request.EndGetRequestStream(asyncResult);
        HV(null);
      }
      catch (WebException ex) {
        XOr error = new XOr(ex, ErrHttp, "Cannot get HTTP request stream: " + XOr.i(ex));
        HV(error);
        throw error;
      }
      using (requestStream) {
        Stream source = null;
        bool closeSource = false;
        string sourceName = "";
        // Write the request body, if any
        if (compression.NP()) {
          source = (Stream)GetCompressedStream();
          closeSource = true;
          sourceName = "DeflateStream";
        }else{
          source = (Stream)base.g;
          closeSource = base.N;
          sourceName = "UploadStream";
          if (source == null && !string.IsNullOrEmpty(pnn) && pnn.Length > 0) {
            try {
              source = new FileStream(pnn, FileMode.Open, System.IO.FileAccess.Read);
              sourceName = "AttachedFile";
              closeSource = true;
            }catch (IOException ex) {
              throw new XOr(ex, ErrHttp, "Cannot open AttachedFile: " + XOr.i(ex));
            }
          }
          // pnq counts uploaded bytes for the Transfer events. The upload total in
          // pnr[DirUpload].u is postData length plus source length, and StartTransfer fires only
          // for a non-zero total unless AlwaysFireStartTransfer is set.
          pnq = 0;
          pnr[DirUpload].u = 0;
          if (postData != null) pnr[DirUpload].u += postData.Length;
          if (source != null) pnr[DirUpload].u += source.Length;
          if (pnr[DirUpload].u > 0 || alwaysFireStartTransfer) FireStartTransfer(DirUpload);
          if (postData != null) {
            try {
              // postData goes out in slices of at most 4096 bytes: 10000 bytes are written as
              // 4096, 4096 and 1808. Each slice is also passed to plx.W when TransferredRequest
              // recording is on.
              int remaining = postData.Length;
              int offset = 0;
              int count = Math.Min(remaining, 4096);
              while (count > 0) {
                CheckInterrupt(request);
                requestStream.Write(postData, offset, count);
                if (plx != null) {
                  plx.W(postData, offset, count);
                }
                pnq += count;
                sv(DirUpload, pnq, postData);
                remaining -= count;
                offset += count;
                count = Math.Min(remaining, 4096);
              }
            } catch (IOException ex) {
              throw new XOr(ex, ErrHttp, "Cannot upload data: " + XOr.i(ex));
            }
          }
        }
        if (source != null) {
          try {
            try {
              // Upload the file content
              int count = 0;
              byte[] buffer = new byte[4096];
              while ((count = source.Read(buffer, 0, buffer.Length)) > 0) {
                CheckInterrupt(request);
                requestStream.Write(buffer, 0, count);
                if (plx != null) {
                  plx.W(buffer, 0, count);
                }
                pnq += count;
                W(DirUpload, pnq, buffer, 0, count);
              }
            }catch (IOException ex) {
              throw new XOr(ex, ErrHttp, "Cannot upload " + sourceName + ": " + XOr.i(ex));
            }
          }finally {
            // The source is closed here only when this code owns it: the compressed stream, an
            // attached file it opened, or an upload stream whose base.N flag is set.
            if (closeSource) source.Close();
          }
        }
        if (pnr[DirUpload].u > 0 || alwaysFireStartTransfer) FireEndTransfer(DirUpload);
      }
    }else {
      if (alwaysFireStartTransfer) {
        FireStartTransfer(DirUpload);
        FireEndTransfer(DirUpload);
      }
    }
    int statusCode = 0;
    string statusDescription = "";
    // Get the response
    state.q = false;
    // state.q was reset so this wait loop starts fresh. A WebException that carries a response,
    // such as a 404, is handled as a normal response and reaches CheckResponse; without one it
    // becomes ErrHttp.
    HttpWebResponse response = null;
    XOr failure = null;
    try {
      asyncResult = request.BeginGetResponse(new AsyncCallback(this.OnRequestCompleted), state);
      while (!(state.q)) {
        CheckInterrupt(request);
        this.ts();
      }
      response = (HttpWebResponse)request.EndGetResponse(asyncResult);
    }
    catch (WebException ex) {
      if (ex.Response != null) {
        response = (HttpWebResponse) ex.Response;
      }
      else {
        failure = new XOr(ex, ErrHttp, "Cannot retrieve HTTP response: " + XOr.i(ex));
      }
    }
    catch (XOr ex) {
      failure = ex;
    }
    catch (Exception ex) {
      failure = new XOr(ex, ErrHttp, "Cannot retrieve HTTP response: " + XOr.i(ex));
    }
    // Without a body, HV has not run yet, so it runs here with the failure or null.
    if (!sendBody) {
      HV(failure);  // Need to call HandleError on async actions in case the exception is supressed.
    }
    if (failure != null) throw failure;
    using (response) {
      statusCode = (int)response.StatusCode;
      statusDescription = response.StatusDescription;
      this.sg(this.UQ(), statusCode, statusDescription);
      // pla is assembled from HttpVersion, the status code and the description so that pn and
      // CheckResponse can parse it like a received status line; the version is the configured one,
      // not the response's.
      pla = "HTTP/" + this.UQ() + " " + statusCode.ToString() + " " + statusDescription;
      headers.Clear();
      transferredHeaders.W(); // Clear the HeadersCollection
      // Iterate over all of the headers
      foreach (string name in (response.Headers).Keys) {
        // Each value of a repeated header is stored and processed separately, so every Set-Cookie
        // value reaches ik.
        foreach (string value in (response.Headers).GetValues(name)) {
          transferredHeaders.k(XOV.oB(name + ": " + value + "\r\n", ((XOh) this).f.H()));
          ProcessResponseHeader(name, value);
        } // end foreach
      }
      try {
        using (Stream responseStream = response.GetResponseStream()) {
          base.M();
          transferredData.i();
          // base.b() picks file or memory storage; with a local file path set, the offset from
          // GetAppendOffset is passed to b(long).
          if (base.b()) {
            pkh = DownloadFile;
            if (base.t != null && base.t.Length > 0) {
              b(this.GetAppendOffset());
            }
          }
          else {
            pkh = DownloadMemory;
          }
          // Get the entire HTTP response
          int count = 0;
          byte[] buffer = new byte[4096];
          FireStartTransfer(DirDownload);
          while ((count = responseStream.Read(buffer, 0, buffer.Length)) > 0) {
            CheckInterrupt(request);
            bytesTransferred += count;
            totalBytes += count;
            // With a cap set, count is cut to the space left in transferredData; once it is full,
            // count drops to zero and nothing more is stored, while bytesTransferred keeps
            // growing.
            if (pkh == DownloadMemory) {
              if (maxTransferredData > 0) {
                count = Math.Min(count, (int)(maxTransferredData - transferredData.U()));
              }
              if (count > 0) {
                transferredData.W(buffer, 0, count);
              }
              sv(DirDownload, bytesTransferred, XOV.i(buffer, 0, count));
            }
            else if (pkh == DownloadFile) {
              try {
                Q(buffer, 0, count, XOh.v);
                sv(DirDownload, bytesTransferred, XOh.v);
              }catch (XOr ex) {
                // A failed file write switches pkh to DownloadNone and passes the error to k and
                // FI, so the rest of the body is read but dropped.
                pkh = DownloadNone;
                k(ex);
                FI(ex);
              }
            } // end else if
          }  // while
          FireEndTransfer(DirDownload);
        }
        HC(null);
      }catch (Exception ex) {
        XOr error = new XOr(ex, ErrProtocol, "HTTP protocol error. Cannot read reply: " + XOr.i(ex));
        HC(error);
        throw error;
      }finally {
        // CheckResponse runs in finally, after the body was read or failed, and raises for non-2xx
        // statuses and for unmet Range or authentication conditions.
        CheckResponse();
      }
    }
  }

  /// <summary>
  /// ServerCertificateValidationCallback is looked up by reflection once per instance, so the code
  /// still runs where the property does not exist; there the SSLServerAuthentication event is not
  /// raised and an SSLStatus message says so.
  /// </summary>
  private void RegisterCertificateCallback(System.Net.HttpWebRequest request) {
    if (!callbackChecked) {
      callbackChecked = true;
      callbackProperty = typeof(System.Net.HttpWebRequest).GetProperty("ServerCertificateValidationCallback");
    }
    if (callbackProperty != null) {
      callbackProperty.SetValue(request, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
      FireSSLStatus(".NET 4.5 or higher is present on this system. The SSLServerAuthentication event will be fired.");
    } else {
      FireSSLStatus(".NET 4.5 or higher is not present on this system. The SSLServerAuthentication event will not be fired.");
    }
  }

  /// <summary>
  /// accepted starts true only when the platform found no policy errors; the event handler may
  /// change it, and its final value is returned to the platform as the verdict. The event fires
  /// under a lock on omw.
  /// </summary>
  private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors) {
    bool[] accepted = new bool[] {(errors == SslPolicyErrors.None)};
    lock (omw) {
      FireSSLServerAuthentication(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer, "SslPolicyErrors." + errors.ToString(), accepted);
    }
    return accepted[0];
  }
  /// <summary>
  /// Once FZ has set interrupted, the pending HttpWebRequest is aborted and V() runs; the loops
  /// that call this keep polling ts() between checks.
  /// </summary>
  private void CheckInterrupt(HttpWebRequest request) {
    if (interrupted) {
      request.Abort();
      ((XOh) this).V();
    }
  }
  /// <summary>
  /// May run on another thread; it only sets the completion flag that the polling loops in
  /// SendPlatformRequest wait for, and the End call then collects the result on the calling thread.
  /// </summary>
  private void OnRequestCompleted(System.IAsyncResult result) {
    XrU state = result.AsyncState as XrU;
    state.q = true;
  }

  /// <summary>
  /// Validates HttpVersion, resets negotiatedVersion to it for this request, and dispatches: "2.0"
  /// to O, "3.0" to i, anything else to Q. base.H("") runs first when tt() is false.
  /// </summary>
  protected internal void p(string verb, bool sendBody) {
    this.iV(httpVersion);
    JE("HTTP Method: " + verb, "Info");
    JE("HTTP Version: " + httpVersion, "Info");
    negotiatedVersion = httpVersion;
    if (!this.tt()) base.H("");
    JJ("UsePlatformHTTPClient: " + usePlatformClient.ToString(), "Info");
    JJ("UseInternalSecurityAPI: " + (httpVersion.Equals("3.0") || ((XOh) this).l()).ToString(), "Info");
    if (httpVersion.Equals("2.0")) O(verb, sendBody);
    else if (httpVersion.Equals("3.0")) i(verb, sendBody);
    else Q(verb, sendBody);
  }

  /// <summary>
  /// HTTP/1.x exchange: clears the previous status, challenges and headers, prepares routing on a
  /// fresh connection, then either hands off to SendPlatformRequest or connects, writes headers and
  /// body, and reads the response. customMethod replaces verb only after PrepareRequest has logged
  /// the standard verb.
  /// </summary>
  protected internal void Q(string verb, bool sendBody) {
    // pnr[1] is the DirDownload entry; its size is cleared before the new response sets it from
    // Content-Length.
    pnr[1].u = 0;
    pla = "";
    wwwAuthenticate = "";
    proxyAuthenticate = "";
    pmg.Clear();
    transferredHeaders.W(); // Clear the HeadersCollection
    
    // Configure the request
    if (!(this.tt())) {
      this.PrepareRequest(verb);
    }
    else {
      ix("Already Connected. Sending Request: " + verb + " (HTTP " + httpVersion + ") to " + this.MA());
    }
    if (customMethod.Length > 0) {
      verb = customMethod;
    }
    if (usePlatformClient) {
      // interrupted is cleared before each platform request, so an FZ call made earlier does not
      // abort this one.
      interrupted = false;
      SendPlatformRequest(verb, sendBody);
    }
    else {
      // Connect
      if (!(this.tt())) {
        H();
        JJ("Remote Host IP: " + ra(), "Info");
      }
      string headerText = pg(verb);
      plw = ((XOh) this).f.W(headerText);
      JJ("Sending Headers", "Info");
      if (logLevel >= LogDebug) {
        headerText = AC(headerText);
        JJ(headerText, "RequestHeaders");
      }
      Exception sendError = null;
      try {
        // Send the headers
        // If chunking is enabled, do not flush the headers so that they're batched with the first data chunk.
        sD(plw, SendDirect);
        if (useChunkedEncoding) this.iV(true);

        // uploadSize stays 0 when sendBody is false or ShouldSendBody holds the body back,
        // matching the Content-Length: 0 that W wrote. A chunked request with an empty body still
        // takes the branch below and sends only the final "0\r\n\r\n" chunk.
        long uploadSize = 0;
        if (sendBody && ShouldSendBody()) {
          // Send the body
          if (compression.NP()) {
            uploadSize = GetCompressedLength();
          }else {
            uploadSize = base.d() + postData.Length;
          }
        }
        if ((uploadSize > 0) || (useChunkedEncoding && headerText.Contains("Transfer-Encoding: chunked"))) {
          JE("Upload Size: " + uploadSize.ToString(), "Info");
          pnr[DirUpload].u = uploadSize;
          pnq = 0;
          if (redirectLocation.Length == 0 || alwaysFireStartTransfer) {
            FireStartTransfer(DirUpload);
          }
          if (compression.NP()) {
            SendBody(GetCompressedStream(), "DeflateStream", true);          
          }else {
            if (postData.Length > 0) {
              JE("Preparing PostData", "Info");
              SendBody(new Ytz(postData), "PostData", true);
            }
            // postData goes first, then either the upload stream or, when there is no stream, the
            // attached file at pnn. An upload stream flagged by base.N is closed by SendBody and
            // its reference dropped.
            if (base.g != null) {
              SendBody(base.g, "UploadStream", base.N);
              if (base.N) {
                base.g = null;
              }
            }else if (!string.IsNullOrEmpty(pnn) && pnn.Length > 0) {
              try {
                SendBody(new Yth(new YgE(pnn)), "AttachedFile", true);
              }catch (IOException ex) {
                throw new XOr(ex, ErrHttp, "Cannot open AttachedFile: " + XOr.i(ex));
              }
            }
          }
          if (useChunkedEncoding) {
            base.p("0\r\n\r\n", SendDirect);
            JE("Sending Chunk: 0\r\n\r\n", "Info");
          }
          if (redirectLocation.Length == 0 || alwaysFireStartTransfer) {
            FireEndTransfer(DirUpload);
          }
        }else {
          if (alwaysFireStartTransfer) {
            FireStartTransfer(DirUpload);
            FireEndTransfer(DirUpload);
          }
        }
        JE("Request Sent", "Info");
      }catch (Exception ex) {
        sendError = ex;
      }finally {
        // ReadResponse runs even when sending failed, so a status the server sent early, such as
        // 401 or 413, is still read; it rethrows sendError itself only when no status line
        // arrived. If ReadResponse returns normally, the send error is wrapped and thrown
        // afterwards.
        ReadResponse(sendError);
        this.iV(false);
      }
      if (sendError != null) {
        throw new XOr(sendError);
      }
    }
  }
  /// <summary>
  /// HTTP/2 exchange. After routing and connecting, it looks for "h2" in the ALPN result, or
  /// accepts prior knowledge when eG() is false; without it the request either falls back to Q with
  /// negotiatedVersion "1.1" or fails with ErrHttp2. On the HTTP/2 path it sends headers and body
  /// through http2, reads until k reports StateRequestDone or tt() turns false, then calls
  /// http2.z() and CheckResponse.
  /// </summary>
  protected internal void O(string verb, bool sendBody) {
    pmg.Clear();
    transferredHeaders.W();

    // Configure the request.
    if (!this.tt()) {
      this.PrepareRequest(verb);
    }
    else {
      ix("Already Connected. Sending Request: " + verb + " (HTTP " + httpVersion + ") to " + this.MA());
    }
    if (customMethod.Length > 0) {
      verb = customMethod;
    }
    if (!(this.tt())) {
      // Bit 0x04 of the XOh flags is set around H() unless XVz.h holds, and cleared in finally
      // even when connecting fails.
      if (!(XVz.h)) ((XOh) this).b = ((XOh) this).b | 0x04;
      try {
        H();
        JJ("Remote Host IP: " + ra(), "Info");
        if (keepAlive) http2.XT();
      }finally {
        ((XOh) this).b = ((XOh) this).b & ~(0x04); // Reset the non blocking flag
      }
    }
    bool http2Supported = false;
    if (((XCK) this).n().Length > 0) {
      JE("Received ALPN: " + ((XCK) this).n(), "Info");
      string[] protocols = XOV.oF(((XCK) this).n(), ",");
      for (int index = 0; index < protocols.Length; index++) {
        if (protocols[index].Equals("h2")) {
          http2Supported = true;
          break;
        }
      }
    } else if (http2PriorKnowledge && !eG()) {
      http2Supported = true;
    }
    // With AllowHTTPFallback off the request fails at once; with it on, only the eG() case falls
    // back to HTTP/1.1, and the other case fails with the plaintext error.
    if (!(http2Supported)) {
        if (!allowHttpFallback)
          throw new XOr(ErrHttp2, "Server does not support HTTP/2 and AllowHTTPFallback is False.");
      else if (eG())
        FireSSLStatus("Server does not support ALPN protocol h2. Falling back to HTTP/1.1");
      else
        throw new XOr(ErrHttp2, "Plaintext URLs are not supported over HTTP/2.");
      negotiatedVersion = "1.1";
      Q(verb, sendBody);
    }
    else {
      pA(false);
      this.iF(XOh.v); // For Http/2, we always parse headers in native code
      bool uploading = false;
      try {
        if (!(http2.r())) http2.e();
        // Send the headers
        if (useChunkedEncoding) this.iV(true);
        long uploadSize = 0;
        // uploadSize counts raw postData plus base.d(); compression changes only the data stream
        // sent below, not this figure.
        if (sendBody && ShouldSendBody()) {
          // Send the body
          uploadSize = base.d() + postData.Length;
        }
        YtB headers = this.BuildHttp2Headers(verb);
        // http2.oA receives !uploading, which is true for a request without body; http2.T(null, 0,
        // 0, true) follows only after a body was sent.
        uploading = uploadSize > 0 || (useChunkedEncoding && base.g != null);
        http2.oA(headers, !uploading);
        if (uploading) {
          JE("Upload Size: " + uploadSize.ToString(), "Info");
          pnr[DirUpload].u = uploadSize;
          pnq = 0;
          if (redirectLocation.Length == 0 || alwaysFireStartTransfer) {
            FireStartTransfer(DirUpload);
          }
          if (compression.NP()) {
            SendHttp2Body(GetCompressedStream(), "DeflateStream", true);
          }else {
            if (postData.Length > 0) {
              JE("Preparing PostData", "Info");
              SendHttp2Body(new Ytz(postData), "PostData", true);
            }
            if (base.g != null) {
              SendHttp2Body(base.g, "UploadStream", base.N);
              if (base.N) {
                base.g = null;
              }
            }else if (!string.IsNullOrEmpty(pnn) && pnn.Length > 0) {
              try {
                SendHttp2Body(new Yth(new YgE(pnn)), "AttachedFile", true);
              }catch (IOException ex) {
                throw new XOr(ex, ErrHttp, "Cannot open AttachedFile: " + XOr.i(ex));
              }
            }
          }
          // Flush the outgoing stream
          http2.T(null, 0, 0, true);
        }else {
          if (alwaysFireStartTransfer) FireStartTransfer(DirUpload);
        }
        // Then iC(true) and the loop below read until k(ReceiveEnd) sets StateRequestDone or tt()
        // turns false.
        JE("Request Sent", "Info");

        // Get the response
        this.iC(true);

        // Read incoming data until the whole response has been received.
        while (this.tt() && !(C == StateRequestDone)) {
          this.ts();
        }
      }catch (Exception ex) {
        http2.p(); // Don't hang on the ServerFinished if there was an error while uploading
        throw new XOr(ex);
      }
      try {
        // Read incoming data until the GOAWAY arrives
        http2.z();
        
        if (!keepAlive) http2.XT();
        
        CheckResponse();
      }finally {
        // The upload EndTransfer fires in finally, after CheckResponse, so a failing status still
        // completes the upload event pair.
        if ((uploading && redirectLocation.Length == 0) || alwaysFireStartTransfer) FireEndTransfer(DirUpload);
      }
    }
  }
  /// <summary>
  /// For HTTP/3 the answer comes from http3.l(); other versions use the base state.
  /// </summary>
  public override bool tt() {
    if (httpVersion.Equals("3.0")) {
      return http3.l();
    }
    return base.tt();
  }
  public override void tK(bool graceful) {
    if (httpVersion.Equals("3.0")) {
      http3.W(graceful);
    }
    else {
      base.tK(graceful);
    }
  }
  /// <summary>
  /// pM and i(byte[], ...) relay SSL status and server-certificate events to the owner; with no
  /// owner both do nothing.
  /// </summary>
  public void pM(string message) {
    if (owner != null) owner.FireSSLStatus(message);
  }
  public void i(byte[] certificate, string subject, string issuer, string status, bool[] accept) {
    if (owner != null) owner.FireSSLServerAuthentication(certificate, subject, issuer, status, accept);
  }

  /// <summary>
  /// HTTP/3 exchange. It refuses a URL when eG() is false, connects through http3.j(), gets the
  /// header list from http3.p and a stream id from http3.X(), records the name: value text in plw,
  /// sends headers and body on that stream, and waits like O. Unlike the HTTP/1.x and HTTP/2 paths,
  /// the body is not passed through GetCompressedStream here.
  /// </summary>
  protected internal void i(string verb, bool sendBody) {
    pmg.Clear();
    transferredHeaders.W();
    if (!(this.tt())) {
      this.PrepareRequest(verb);
    }
    else {
      ix("Already Connected. Sending Request: " + verb + " (HTTP " + httpVersion + ") to " + this.MA());
    }
    if (customMethod.Length > 0) {
      verb = customMethod;
    }
    if (!eG()) throw new XOr(ErrHttp3, "Plaintext URLs are not supported over HTTP/3.");
    if (!(this.tt())) {
      http3.j();
      JJ("Remote Host IP: " + http3.n(), "Info");
    }
    bool uploading = false;
    long streamId = -1;
    try {
      // Send the headers
      long uploadSize = 0;
      if (sendBody && ShouldSendBody()) {
        // Send the body
        uploadSize = base.d() + postData.Length;
      }
      // The header list comes from http3.p with scheme, verb and path; the HTTP/1.x block from pi
      // only fills plw briefly before the flattened text replaces it.
      YtB headers = http3.p(urlScheme, verb, absoluteUri ? url : urlPath);
      streamId = http3.X();
      plw = this.pi(verb);
      string sent = "";
      for (int pair = 0; pair < headers.Count; pair += 2) {
        sent = sent + (string)headers[pair] + ": " + (string)headers[pair + 1] + "\r\n";
      }
      plw = ((XOh) this).f.W(sent);
      JJ("Sending Headers", "Info");
      if (logLevel >= LogDebug) {
        sent = AC(sent);
        JJ(sent, "RequestHeaders");
      }
      uploading = uploadSize > 0 || (useChunkedEncoding && base.g != null);
      http3.i(streamId, headers, !uploading);
      if (uploading) {
        // Push data
        JE("Upload Size: " + uploadSize.ToString(), "Info");
        pnr[DirUpload].u = uploadSize;
        pnq = 0;
        if (redirectLocation.Length == 0 || alwaysFireStartTransfer) {
          FireStartTransfer(DirUpload);
        }
        if (postData.Length > 0) {
          JE("Preparing PostData", "Info");
          http3.H(streamId, new Ytz(postData), true);
        }
        if (base.g != null) {
          http3.H(streamId, base.g, base.N);
          if (base.N) {
            base.g = null;
          }
        }else if (!string.IsNullOrEmpty(pnn) && pnn.Length > 0) {
          try {
            http3.H(streamId, new Yth(new YgE(pnn)), true);
          }catch (IOException ex) {
            throw new XOr(ex, ErrHttp, "Cannot open AttachedFile: " + XOr.i(ex));
          }
        }
      }else {
        if (alwaysFireStartTransfer) FireStartTransfer(DirUpload);
      }
      JE("Request Sent", "Info");

      // Get the response
      this.iC(true);

      // Read incoming data until the whole response has been received.
      while (this.tt() && !(C == StateRequestDone)) {
        this.ts();
      }
    }catch (Exception ex) {
      // On failure http3.a() runs before the wrapped error is thrown; the stream cleanup below is
      // reached only when sending and waiting succeeded.
      http3.a();
      throw new XOr(ex);
    }
    try {
      // http3.H(streamId) runs only when a stream id was obtained, and T() only when keep-alive is
      // off.
      if (streamId >= 0) http3.H(streamId);
      
      if (!keepAlive) http3.T();
      
      CheckResponse();
    }finally {
      if (uploading && (redirectLocation.Length == 0) || alwaysFireStartTransfer) FireEndTransfer(DirUpload);
    }
  }
  /// <summary>
  /// Streams one source onto the HTTP/1.x connection. Reads are up to chunkSize bytes when chunked
  /// encoding is on and chunkSize is positive, otherwise 8192. In chunked mode each read is framed
  /// by a size line from XOV.Jb and a trailing XOh.D; the final zero chunk is written by Q. Any
  /// failure becomes ErrHttp naming the source, and an owned source is closed in finally with
  /// IOException ignored.
  /// </summary>
  private void SendBody(YtF source, string sourceName, bool closeSource) {
    try {
      int count = 0;
      byte[] buffer = null;
      if (useChunkedEncoding && chunkSize > 0) {
        buffer = new byte[chunkSize];
      }else {
        buffer = new byte[8192];
      }
      JE("Sending Body", "Info");
      while ((count = source.sN(buffer, 0, buffer.Length)) > 0) {
        if (useChunkedEncoding) {
          if (logLevel >= LogDebug) {
            JJ(XOV.Jb(count) + "\r\n", "RequestBody");
          }
          base.p(XOV.Jb(count) + "\r\n", SendDirect);
        }
        if (logLevel >= LogDebug) {
          JJ(XOV.ii(buffer, 0, count), "RequestBody");
        }
        b(buffer, 0, count, PostDataBody);
        if (useChunkedEncoding) {
          if (logLevel >= LogDebug) {
            JJ("\r\n", "RequestBody");
          }
          sD(XOh.D, SendDirect);
        }
      }
    }catch (Exception ex) {
      string message = "Cannot upload " + sourceName + ": " + XOr.i(ex);
      throw new XOr(ex, ErrHttp, message);
    }finally {
      if (closeSource) {
        try {
          source.tJ();
        }catch (IOException) {
        }
      }
    }
  }
  /// <summary>
  /// HTTP/2 counterpart of SendBody: the buffer size comes from http2.b(), each read goes to
  /// http2.T with false, and the caller ends the stream with T(null, 0, 0, true). Debug logging
  /// converts each block through XOV.X with LogCodePage.
  /// </summary>
  private void SendHttp2Body(YtF source, string sourceName, bool closeSource) {
    try {
      JE("Sending Body", "Info");
      int count = 0;
      byte[] buffer = null;
      buffer = new byte[http2.b()];
      while ((count = source.sN(buffer, 0, buffer.Length)) > 0) {
        if (logLevel >= LogDebug) {
          JJ(XOV.JO(XOV.X(LogCodePage, buffer, 0, count, true)), "RequestBody");
        }
        http2.T(buffer, 0, count, false);
      }
    }catch (Exception ex) {
      string message = "Cannot upload " + sourceName + ": " + XOr.i(ex);
      throw new XOr(ex, ErrHttp, message);
    }finally {
      if (closeSource) {
        try {
          source.tJ();
        }catch (IOException) {
        }
      }
    }
  }

  /// <summary>
  /// Returns the second whitespace-separated token of a status line: "HTTP/1.1 404 Not Found" gives
  /// "404". The result is text, so callers trim and parse it. When tokenizing fails, ErrProtocol is
  /// thrown with the line quoted if it is not null.
  /// </summary>
  protected internal string pn(string statusLine) {
    try {
      YtC tokens = new YtC(statusLine);
      tokens.Q(); // version
      return tokens.Q(); // code
    }catch (Exception) {
      string message = "Http protocol error. Cannot parse status line";
      if (statusLine != null) {
        message = message + " \"" + statusLine + "\"";
      }
      message += ".";
      throw new XOr(ErrProtocol, message);
    }
  }

  /// <summary>
  /// Returns what follows the code and one separator: in "HTTP/1.1 404 Not Found" the code starts
  /// at 9, so the text from 13, "Not Found", comes back. The code is located with IndexOf, its
  /// first occurrence in the line. Any failure returns an empty string.
  /// </summary>
  protected internal string pV(string statusLine) {
    try {
      YtC tokens = new YtC(statusLine);
      tokens.Q(); // version
      string code = tokens.Q(); // code
      return XOV.oA(statusLine, statusLine.IndexOf(code, System.StringComparison.Ordinal) + code.Length + 1);
    }catch (Exception) {
      return "";
    }
  }

  protected internal int e() {
    return C;
  }
  protected internal int n() {
    return transferMode;
  }
  /// <summary>
  /// Called on request header text before debug logging and on the Authorization value before
  /// MaskPassword.
  /// </summary>
  protected internal virtual string AC(string text) {
    // Derived classes can use this to mask sensitive information before logging
    return text;
  }
  /// <summary>
  /// Reads an HTTP/1.x response after the request was sent. It switches to line mode, reads the
  /// status line, lets sg handle header lines until C leaves StateHeaders, and repeats while sg
  /// sends C back to StateNone. It then reads body data until StateEnd (or StateBody for HEAD),
  /// checks for truncated bodies and runs CheckResponse.
  /// </summary>
  private void ReadResponse(System.Exception sendError) {
    try {
      ooo.LA(true);
      // Read incoming data until we have received all of the headers, then stop.
      C = StateNone;
      this.a(true, 0);
      // This is a loop because sg resets C to StateNone after an interim status: "HTTP/1.1 100
      // Continue" and its blank line send it round again to read "HTTP/1.1 200 OK".
      while (this.tt() && C == StateNone) {
        JE("Response Received", "Info");
        pla = U(0, this.en());
        try {
          string code = this.pn(pla);
          string reason = this.pV(pla);
          this.sg(UQ(), int.Parse(code.Trim()), reason);
          JE("Status Line: " + pla, "Info");
        }catch (Exception) {
          // Switch to receiving raw body mode.
          C = StateBody;
          // The unparsable line is fed back through sg as body data, the rest of the connection is
          // read into memory, and ErrProtocol then reports the line.
          pkh = DownloadMemory;
          pA(false);
          this.sg(XOV.oB(pla + "\r\n", this.en()), false);
          this.iF(XOh.v);
          // Read in all remaining data... it is the body of the response.
          this.iC(true);
          while (this.tt() && C == StateBody) this.ts();
          throw new XOr(ErrProtocol, "Http protocol error. Cannot parse response code in \"" + oqw + "\".");
        }
        // pla takes oqw before header parsing, and the header list is emptied so only this
        // response's headers remain.
        pla = oqw;
        transferredHeaders.W();
        pmg.Clear();
        // Move into the next state, parsing headers.
        C = StateHeaders;
        this.iC(true);
        while (this.tt() && C == StateHeaders) {
          this.ts();
        }
      }
      // Check for certificate or other errors during parsing attempt above.
      if (sendError == null && oms != null) throw oms;

      // Read incoming data until we are finished.
      while (this.tt()) {
        if (C == StateEnd || (method == MethodHead && C == StateBody)) {
          break;
        }
        this.ts();
      }
      // A ModeUnknown body ends with the connection, so only chunked and Content-Length bodies can
      // be found incomplete: a Content-Length of 500 with 300 bytes read leaves bytesRemaining at
      // 200 and raises ErrIncomplete.
      if (C != StateEnd && !(method == MethodHead && C == StateBody)) {
        if (transferMode == ModeChunkData || transferMode == ModeChunked) {
          throw new XOr(ErrChunked, "Connection was closed before all chunked data was received. Chunked data is incomplete.");
        }
        if (transferMode == ModeKnown && bytesRemaining > 0) {
          throw new XOr(ErrIncomplete, "Connection was closed before all data was received. Http response data is incomplete.");
        }
      }
      JE("Transfer Complete", "Info");
      ix("Response: " + pla + ", " + bytesTransferred.ToString() + " Bytes Transferred");
      // A send error is rethrown here only when no status line arrived; otherwise the server's
      // response takes precedence.
      if (!(sendError == null) && XOV.JZ(pla)) {
        throw new XOr(sendError);
      }
      CheckResponse();
    }finally {
      this.iC(false);
      ooo.LA(false);
      int status = -1;
      try {
        status = int.Parse(this.pn(pla).Trim());
      }
      catch (Exception) { }
      // CheckResponse throws for 401 and 407, so the download EndTransfer for those statuses fires
      // here in finally; the call after this block runs only when no exception escaped. An
      // unreadable status line leaves status at -1.
      if ((status == 401 || status == 407) && redirectLocation.Length == 0) {
        FireEndTransfer(DirDownload);
      }
    }
    if (redirectLocation.Length == 0) {
      FireEndTransfer(DirDownload);
    }
  }

  /// <summary>
  /// Turns the parsed response into an exception where needed: an authentication challenge while
  /// the matching scheme is None, a Range request answered with anything but 206, and any status
  /// outside 2xx other than 101. The message is the status line after its first space, so "HTTP/1.1
  /// 404 Not Found" gives "HTTP protocol error. 404 Not Found."; 407 uses ErrProxy, the rest
  /// ErrHttp. An empty or malformed pla makes pn throw first.
  /// </summary>
  private void CheckResponse() {
    string status = pn(pla);
    if ((wwwAuthenticate.Length > 0) && (pnp == AuthNone)) {
      throw new XOr(ErrAuthorization, "Server requires authentication and AuthScheme was set to authNone.");
    }
    if ((proxyAuthenticate.Length > 0) && (pmb.r() == ProxyAuthNone)) {
      throw new XOr(ErrAuthorization, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
    }
    if (range.Length > 0 && !status.Equals("206")) {
      string message = "HTTP protocol error. " + status + " " + pV(pla);
      throw new XOr(ErrHttp, message);
    }
    if (!status.StartsWith("2", System.StringComparison.Ordinal) && !status.Equals("101")) {
      // Before throwing, 304 and 305 on GET or HEAD clear redirectLocation so FollowRedirect does
      // not act on them, and 303, or 302 with GetOn302Redirect set, switch the method to GET and
      // drop postData and the upload stream so the redirected request carries no body.
      if ((method == MethodGet || method == MethodHead) && (status.Equals("304") || status.Equals("305"))) {
        redirectLocation = "";
      }
      if (status.Equals("303") || status.Equals("302") && getOn302Redirect) {
        method = MethodGet;
        postData = XOh.v;
        if (base.N && base.g != null) {
          try {
            base.g.tJ();
          }catch (IOException) {
          }
        }
        base.g = null;
      }
      string message = "HTTP protocol error. " + XOV.oA(pla, pla.IndexOf(' ') + 1) + ".";
      if (status.Equals("407"))
        throw new XOr(ErrProxy, "Proxy error: " + message);
      else
        throw new XOr(ErrHttp, message);
    }
  }
  /// <summary>
  /// Parses a non-negative length in base 10 with long.Parse, or in another radix with
  /// Convert.ToInt64. "1A" in radix 16 is 26. "-5" and unparsable text raise ErrHttp, as does
  /// "FFFFFFFFFFFFFFFF", which Convert.ToInt64 reads as -1.
  /// </summary>
  private long ParseLength(string text, int radix) {
    try {
      long value = radix != 10 ? System.Convert.ToInt64(text, radix) : long.Parse(text);
      if (!(value < 0)) {
        return value;
      }
    }catch (Exception) {
    }
    string message = "HTTP protocol error. Value " + text + " not valid.";
    throw new XOr(ErrHttp, message);
  }

  /// <summary>
  /// Any non-empty challenge keeps the connection for the handshake. For NTLM and Negotiate
  /// challenges the first token becomes authChallengeScheme and the next, if present,
  /// authChallengeToken: "Negotiate abc123" gives "Negotiate" and "abc123", while a bare "NTLM"
  /// gives an empty token, which marks the first leg.
  /// </summary>
  private void ParseChallenge(string challenge) {
    if (string.IsNullOrEmpty(challenge))
    {
    }
    else
    {
      keepConnectionForAuth = true;
      string lower = challenge.ToLower(CultureInfo.InvariantCulture);
      if (lower.StartsWith("ntlm", System.StringComparison.Ordinal) || lower.StartsWith("negotiate", System.StringComparison.Ordinal)) {
        YtC tokens = new YtC(challenge);
        authChallengeScheme = tokens.Q();
        if (tokens.W()) {
          authChallengeToken = tokens.Q();
        }
        else {
          authChallengeToken = "";
        }
      }
    }
  }

  /// <summary>
  /// Header handler shared by the socket, platform and HTTP/2-3 paths. JW stores and reports the
  /// header under its original name first; matching below then uses the lowercased name with
  /// StartsWith.
  /// </summary>
  private void ProcessResponseHeader(string name, string value) {
    JW(name, value);
    name = name.ToLower(CultureInfo.InvariantCulture);
    // :status comes from HTTP/2 or HTTP/3 and is turned into an HTTP/1-style pla with a reason
    // phrase from XjX.W.
    if (":status".Equals(name)) {
      int status = int.Parse(value.Trim());
      string reason = XjX.W(status);
      pla = "HTTP/" + UQ() + " " + value + " " + reason;
      this.sg(UQ(), status, reason);
    } else if (name.StartsWith("location", System.StringComparison.Ordinal) &&  followRedirects != 0) {
      // Location is kept only when redirects are enabled and the current status starts with 3; a
      // status line pn cannot parse is ignored here.
      try {
        if (pn(pla).StartsWith("3", System.StringComparison.Ordinal)) {
          redirectLocation = value;
        }
      }catch (XOr) {
      }
    } else if (name.StartsWith("www-authenticate", System.StringComparison.Ordinal)) {
      // A challenge is stored only when the configured scheme, or AuthAuto, matches its text, and
      // a later matching header overwrites an earlier one. The NTLM fallback branch applies only
      // while no challenge is stored yet and the scheme is Negotiate with AllowNTLMFallback on; it
      // also drops a Negotiate authorization so CalculateAuthorization builds an NTLM one.
      string lower = value.ToLower(CultureInfo.InvariantCulture);
      if ((pnp == AuthAuto ||  pnp == AuthBasic) && lower.IndexOf("basic", System.StringComparison.Ordinal) > -1) {
        wwwAuthenticate = value;
        ParseChallenge(wwwAuthenticate);
      } else if ((pnp == AuthAuto ||  pnp == AuthDigest) && lower.IndexOf("digest", System.StringComparison.Ordinal) > -1) {
        wwwAuthenticate = value;
        digestAuth.b(wwwAuthenticate);
      } else if ((pnp == AuthAuto ||  pnp == AuthNtlm) && lower.IndexOf("ntlm", System.StringComparison.Ordinal) > -1) {
        wwwAuthenticate = value;
        ParseChallenge(wwwAuthenticate);
      } else if ((pnp == AuthAuto ||  pnp == AuthNegotiate) && lower.IndexOf("negotiate", System.StringComparison.Ordinal) > -1) {
        wwwAuthenticate = value;
        ParseChallenge(wwwAuthenticate);
      } else if (allowNtlmFallback && pnp == AuthNegotiate && XOV.JZ(wwwAuthenticate) && lower.IndexOf("ntlm", System.StringComparison.Ordinal) > -1) {
        // NTLM fallback
        wwwAuthenticate = value;
        if (authorization.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", System.StringComparison.Ordinal)) authorization = "";
        ParseChallenge(wwwAuthenticate);
      }
    } else if (name.StartsWith("proxy-authenticate", System.StringComparison.Ordinal)) {
      // Proxy challenges follow the same rule using pmb.r(); the NTLM and Negotiate proxy schemes
      // accept either challenge word.
      int proxyScheme = pmb.r();
      string lower = value.ToLower(CultureInfo.InvariantCulture);
      if ((proxyScheme == ProxyAuthAuto || proxyScheme == ProxyAuthBasic) && lower.IndexOf("basic", System.StringComparison.Ordinal) > -1) {
        proxyAuthenticate = value;
        ParseChallenge(proxyAuthenticate);
      } else if ((proxyScheme == ProxyAuthAuto || proxyScheme == ProxyAuthDigest) && lower.IndexOf("digest", System.StringComparison.Ordinal) > -1) {
        proxyAuthenticate = value;
        proxyDigestAuth.b(proxyAuthenticate);
      } else if ((proxyScheme == ProxyAuthAuto ||
                 proxyScheme == ProxyAuthNtlm || proxyScheme == ProxyAuthNegotiate) &&
                 (lower.IndexOf("ntlm", System.StringComparison.Ordinal) > -1 || lower.IndexOf("negotiate", System.StringComparison.Ordinal) > -1)) {
        proxyAuthenticate = value;
        ParseChallenge(proxyAuthenticate);
      }
    } else if (useCompression && name.StartsWith("content-encoding", System.StringComparison.Ordinal)) {
      // The decompressor is chosen from Content-Encoding only when compression is allowed; gzip is
      // checked before deflate.
      string encoding = value.ToLower(CultureInfo.InvariantCulture);
      if (encoding.IndexOf("gzip", System.StringComparison.Ordinal) > -1) {
        compression.S("gzip");
      }
      else if (encoding.IndexOf("deflate", System.StringComparison.Ordinal) > -1) {
        compression.S("deflate");
      }
    } else if (name.StartsWith("content-length", System.StringComparison.Ordinal) && (transferMode == ModeUnknown)) {
      // Content-Length is honored only while transferMode is ModeUnknown, and a later
      // Transfer-Encoding: chunked overrides it, so chunked framing wins whichever header comes
      // first. An unparsable length calls tK(false) and passes the error to k.
      try {
        bytesRemaining = ParseLength(value.Trim(), 10);
        pnr[DirDownload].u = bytesRemaining;
        transferMode = ModeKnown;
      }catch (XOr ex) {
        FI(ex);
        // Cancel the process since we cannot parse the response.
        try {
          this.tK(false);
        }catch (XOr) {
        }
        k(ex);
      }
    }else if (name.StartsWith("transfer-encoding", System.StringComparison.Ordinal)) {
      if (XOV.oN(value.Trim(), (string)"chunked")) transferMode = ModeChunked;
    } else if (name.StartsWith("content-type", System.StringComparison.Ordinal)) {
      // Only the media type before any ';' is kept: "text/html; charset=utf-8" gives "text/html".
      int separator = value.IndexOf(";", System.StringComparison.Ordinal);
      if (separator == -1) {
        separator = value.Length;
      }
      returnedContentType = XOV.H(value, 0, separator);
    } else if (name.StartsWith("set-cookie", System.StringComparison.Ordinal)) {
      // Set-Cookie values that Xrh.i cannot parse (null) are ignored; the rest go through ik,
      // which also fires the cookie event.
      Xrh cookie = Xrh.i(value);
      if (cookie != null) {
        ik(cookie);
      }
    }
  }

  /// <summary>
  /// Receives each line or block of incoming data, or passes it to http2.c when HTTP/2 was
  /// negotiated. length is oqz when bW is set, else the array length. In StateHeaders a non-empty
  /// line is a header and an empty one ends the block; in StateBody handling follows transferMode:
  /// chunk size lines, trailer lines, chunk terminators, or body data that is decompressed, counted
  /// and stored.
  /// </summary>
  public override void sg(byte[] data, bool complete) {
    int length = bW ? oqz : data.Length;
    if (httpVersion.Equals("2.0") && "2.0".Equals(negotiatedVersion)) {
      http2.c(data, length, complete);
    } else {
      switch (C) {
        case StateHeaders:
          if (length > 0) {
            transferredHeaders.W(data, 0, length).X(XOh.D);
            string line = XOV.iv(data, 0, length);
            string headerName = XCz.X(line);
            string headerValue = XCz.d(line);
            JJ(line, "ResponseHeaders");
            ProcessResponseHeader(headerName, headerValue);
          }
          else {
            // End of headers
            int status;
            try {
              // With no status seen yet, or a 1xx status other than 101, parsing restarts at
              // StateNone so ReadResponse reads the next status line.
              if (pla.Length == 0 || this.pn(pla).StartsWith("1", System.StringComparison.Ordinal) && ! this.pn(pla).StartsWith("101", System.StringComparison.Ordinal)) {
                // Continue to get the actual status reported by the server
                transferMode = ModeUnknown;
                C = StateNone;
                this.iC(false);
                return;
              }
            }catch (XOr ex) {
              FI(ex);
            }
            // 304 (not modified), 204 (no content) and 101 (switching protocols) have no body.
            status = int.Parse(this.pn(pla).Trim());
            // Transfer events are suppressed for 401 and 407 bodies unless
            // FireTransferForProxyAuthErrors is set.
            suppressTransferEvents = (status == 401 || status == 407) && !(fireTransferForProxyAuthErrors);
            // No body follows a Content-Length of 0 or a 304, 204 or 101 status, so the response
            // ends here and line mode is restored.
            if (((transferMode == ModeKnown) && bytesRemaining == 0) || status == 304 || status == 204 || status == 101) {
              if (transferMode == ModeKnown && bytesRemaining == 0 && alwaysFireStartTransfer) FireStartTransfer(DirDownload);
              C = StateEnd;
              this.a(true, 0); // Trigger the end of the response processing.
            }else {
              C = StateBody;
              // Storage is chosen only when no redirect is pending. A file target is kept for 200,
              // 201 and 206, or for any status when Range is set; other statuses go to memory.
              if (redirectLocation.Length == 0) {
                bool toFile = base.b();
                if (status != 200 && status != 201 && status != 206 && range.Length == 0) {
                  toFile = false;
                }
                if (toFile) {
                  pkh = DownloadFile;
                  if (!(base.t.Length == 0)) {
                    try {
                      b(this.GetAppendOffset());
                    }catch (XOr ex) {
                      k(ex);
                      FI(ex);
                    }
                  }
                }else {
                  pkh = DownloadMemory;
                }
                FireStartTransfer(DirDownload);
              }
              // For non-chunked bodies the next read is capped at bytesRemaining when that is
              // below rD(): a Content-Length of 100 with an rD() of 16384 asks for 100 bytes.
              // Chunked bodies stay in line mode to read the size line.
              if (transferMode != ModeChunked) {
                if (transferMode == ModeKnown && bytesRemaining < rD()) {
                  this.a(false, bytesRemaining);
                }else {
                  this.a(false, rD());
                }
              }
            }
          }
          break;
        case StateBody:
          // A size line such as "1a;name=x" loses its extension, "1a" is parsed as 26 in base 16,
          // and 26 bytes are requested in block mode; size 0 moves to the trailer. A bad size
          // calls O(false, false) and passes the error to k; an empty line raises ErrChunked.
          if (transferMode == ModeChunked && complete) {
            if (length > 0) {
              // Parse size of chunk
              try {
                string size = XOV.iv(data, 0, length).Trim();
                if (logLevel >= LogDebug) {
                  JJ(size, "ResponseBody");
                }
                // Chop off the extension
                int extension = size.IndexOf(";", System.StringComparison.Ordinal);
                if (extension > 0) {
                  size = XOV.H(size, 0, extension);
                }
                bytesRemaining = ParseLength(size, 16);
                if (bytesRemaining == 0) {
                  transferMode = ModeChunkTrailer;
                }else {
                  transferMode = ModeChunkData;
                  this.a(false, bytesRemaining);
                }
              }catch (XOr ex) {
                try {
                  O(false, false);
                }catch (XOr) {
                }
                k(ex);
              }
            }else {
              XOr error = new XOr(ErrChunked, "Illegal or missing hexadecimal sequence in chunked-encoding.");
              FireError(error.i(), error.W());
              k(error);
            }
          }else if (transferMode == ModeChunkTrailer) {
            if (length > 0) {
              transferredHeaders.W(data, 0, length).X(XOh.D);
              string line = XOV.iv(data, 0, length);
              string headerName = XCz.X(line);
              string headerValue = XCz.d(line);
              JJ("Header: " + line, "ResponseHeaders");
              if (redirectLocation.Length == 0) {
                JW(headerName, headerValue);
              }
            }else {
              C = StateEnd;
            }
          }else if (transferMode == ModeChunkEnd) {
            // The two terminator bytes may arrive split. With a single byte, its slot is 1 -
            // bytesRemaining after the decrement: the first byte lands at 0 (2 becomes 1) and the
            // second at 1 (1 becomes 0).
            bytesRemaining -= Math.Min(length, (int)bytesRemaining);
            if (length == 1) {
              chunkTerminator[1 - (int)bytesRemaining] = data[0];
            }
            if (length > 1) {
              chunkTerminator[0] = data[0];
              chunkTerminator[1] = data[1];
            }
            ContinueBody();
          }
          else {
            if (redirectLocation.Length == 0) {
              int count = length;
              // count is limited to the bytes this body or chunk still owes, and bytesRemaining
              // drops before decompression; received keeps that raw figure for bytesTransferred.
              if ((transferMode == ModeChunkData) || (transferMode == ModeKnown)) {
                count = (int)Math.Min(count, bytesRemaining);
                bytesRemaining -= count;
              }
              int received = count;
              if (compression.Nq() != null) {
                // When compression.U returns false, this block produces no output: only
                // ContinueBody runs before leaving.
                if (!(compression.U(data, 0, length))) {
                  ContinueBody();
                  break;
                }
                data = compression.Ns();
                length = compression.No();
                if (!bW && data.Length != length) {
                  data = compression.NK();
                }
              }
              bytesTransferred += received;
              // totalBytes adds the length of the data after decompression, so with compressed
              // responses it can differ from bytesTransferred.
              totalBytes += data.Length;
              if (logLevel >= LogDebug) {
                JJ(XOV.oR(data, length), "ResponseBody");
              }
              if (pkh == DownloadMemory) {
                count = length;
                if (maxTransferredData > 0) {
                  count = Math.Min(count, (int)(maxTransferredData - transferredData.U()));
                }
                if (count > 0) {
                  transferredData.W(data, 0, count);
                }
                if (bW) bufferedLength = length;
                if (!suppressTransferEvents && length > 0) sv(DirDownload, bytesTransferred, data);
              }else if (pkh == DownloadFile) {
                try {
                  Q(data, 0, length, XOh.v);
                  if (!suppressTransferEvents && length > 0) sv(DirDownload, bytesTransferred, XOh.v);
                }catch (XOr ex) {
                  pkh = DownloadNone;
                  k(ex);
                  FI(ex);
                }
              } // end else if
            }else {
              // While a redirect is pending the body is discarded, but the counters still advance
              // so the framing stays in step.
              if ((transferMode == ModeChunkData) || (transferMode == ModeKnown)) {
                bytesRemaining -= Math.Min(length, (int)bytesRemaining);
              }
              bytesTransferred += length;
              totalBytes += length;
              if (logLevel >= LogDebug) {
                JJ(XOV.oR(data, length), "ResponseBody");
              }
            }
            ContinueBody();
          }
          break;
      } // end switch
    }
  }
  /// <summary>
  /// Entry point for response data reported as kind codes. ReceiveHeader logs and processes one
  /// name/value pair; ReceiveStatus decides event suppression, the no-body cases and storage;
  /// ReceiveBody decompresses, counts and stores a block; ReceiveEnd sets StateRequestDone, which
  /// ends the waiting loops in O and i, and fires the download EndTransfer.
  /// </summary>
  public void k(int kind, object value) {
    if (kind == ReceiveHeader) {
      string name = (string)((YtB)value)[0];
      string headerValue = (string)((YtB)value)[1];
      byte[] headerBytes = XOV.JG(name + ":" + headerValue);
      transferredHeaders.k(headerBytes).X(XOh.D);
      if (logLevel >= LogDebug) {
        JJ(XOV.JO(headerBytes), "ResponseHeaders");
      }
      ProcessResponseHeader(name, headerValue);
    }
    else if (kind == ReceiveStatus) {
      JE("Response: " + pla, "Info");
      int status = int.Parse(pn(pla).Trim());
      suppressTransferEvents = (status == 401 || status == 407) && !(fireTransferForProxyAuthErrors);
      if (((transferMode == ModeKnown) && bytesRemaining == 0) || status == 304 || status == 204 || status == 101) {
        if (transferMode == ModeKnown && bytesRemaining == 0 && alwaysFireStartTransfer) FireStartTransfer(DirDownload);
        C = StateEnd;
      }
      if (redirectLocation.Length == 0) {
        bool toFile = base.b();
        // Here a file target survives only for 200 and 206, or for any status when Range is set.
        if (status != 200 && status != 206 && range.Length == 0) {
          toFile = false;
        }
        if (toFile) {
          pkh = DownloadFile;
          if (base.t.Length != 0) {
            try {
              b(GetAppendOffset());
            }catch (XOr ex) {
              k(ex);
              FI(ex);
            }
          }
        }else {
          pkh = DownloadMemory;
        }
        FireStartTransfer(DirDownload);
      }
    }
    else if (kind == ReceiveBody) {
      byte[] data = (byte[])value;
      if (redirectLocation.Length == 0) {
        int received = data.Length;
        int length = data.Length;
        if (compression.Nq() != null) {
          compression.U(data, 0, data.Length);
          data = compression.Ns();
          length = compression.No();
          if (!bW && data.Length != length) {
            data = compression.NK();
          }
        }
        if (logLevel >= LogDebug) {
          JJ(XOV.oR(data, length), "ResponseBody");
        }
        bytesTransferred += received;
        // With a decompressor active and output produced, totalBytes grows by the decompressed
        // length; otherwise by the raw length.
        totalBytes += (compression.Nq() != null && length > 0) ? length : received;
        if (pkh == DownloadMemory) {
          int count = length;
          if (maxTransferredData > 0) {
            count = Math.Min(count, (int)(maxTransferredData - transferredData.U()));
          }
          if (count > 0) {
            transferredData.W(data, 0, count);
          }
          if (bW) bufferedLength = length;
          if (!suppressTransferEvents && length > 0) sv(DirDownload, bytesTransferred, data);
        }else if (pkh == DownloadFile) {
          try {
            Q(data, 0, length, XOh.v);
            if (!suppressTransferEvents && length > 0) sv(DirDownload, bytesTransferred, XOh.v);
          }catch (XOr ex) {
            pkh = DownloadNone;
            k(ex);
            FI(ex);
          }
        } // end else if
      }else {
        bytesTransferred += data.Length;
        totalBytes += data.Length;
      }
    }
    else if (kind == ReceiveEnd) {
      C = StateRequestDone;
      JE("Response Received", "Info");
      ix("Response:" + pla + ", " + Uv().Length.ToString() + " Bytes Transferred");
      FireEndTransfer(DirDownload);
    } // end if
  }
  /// <summary>
  /// Chooses the next read after a body block. A finished chunk switches to ModeChunkEnd and asks
  /// for exactly 2 bytes; a finished Content-Length body ends the response; a completed terminator
  /// is checked against XOh.D, raising ErrChunked on mismatch, before returning to line mode for
  /// the next size. While bytes remain, the read is narrowed to bytesRemaining when that is below
  /// rD(). Other modes change nothing.
  /// </summary>
  private void ContinueBody() {
    switch (transferMode) {
      case ModeChunkData:
        if (bytesRemaining == 0) {
          transferMode = ModeChunkEnd;
          bytesRemaining = 2; // looking for 2 bytes
          chunkTerminator = new byte[2];
          this.a(false, 2);
        }else {
          if (bytesRemaining < rD()) {
            this.a(false, bytesRemaining);
          }
        }
        break;
      case ModeKnown:
        if (bytesRemaining == 0) {
          C = StateEnd;
          this.a(true, 0);
        }else {
          if (bytesRemaining < rD()) {
            this.a(false, bytesRemaining);
          }
        }
        break;
      case ModeChunkEnd:
        if (bytesRemaining == 0) {
          if (!XOq.T(chunkTerminator, XOh.D)) {
            XOr error = new XOr(ErrChunked, "Malformed encoding found in chunked-encoding.");
            FireError(error.i(), error.W());
            k(error);
          }
          transferMode = ModeChunked;
          this.a(true, 0);
        }else {
          if (bytesRemaining < rD()) {
            this.a(false, bytesRemaining);
          }
        }
        break;
    } // end switch
  }
  /// <summary>
  /// Switches the receive mode: line mode uses XOh.D as terminator, block mode XOh.v with a byte
  /// count. iC(false) is applied during the change and the earlier rS() value restored afterwards.
  /// count is cast to int.
  /// </summary>
  protected internal void a(bool lineMode, long count) {
    bool receiving = rS();
    this.iC(false);
    pA(lineMode);
    this.iF(lineMode ? XOh.D : XOh.v);
    ooo.Lm((int) count);
    this.iC(receiving);
  }
  /// <summary>
  /// Overridable reset hook; pU calls it for MethodUploadData and ConfigureSystemProxy when the
  /// proxy scheme becomes empty.
  /// </summary>
  protected internal virtual void b() {
    this.ResetState();
  }

  /// <summary>
  /// With Append on, the offset is file.U() of the existing local file when file.W() holds,
  /// otherwise 0; any exception also yields 0, so the download then starts at offset 0.
  /// </summary>
  private long GetAppendOffset() {
    if (append) {
      try {
        Ytg file = new Ytg(base.t);
        return file.W() ? file.U() : 0L;
      }catch (System.Exception) {
        return 0;
      }
    }else return 0;
  }

  /// <summary>
  /// Clears per-request values: body, extra headers, range, custom method, local and attached file
  /// paths, status line, challenges, digest state, proxy user, password and computed
  /// Proxy-Authorization, authorization and cookies. With PreserveConnection the scheme, server and
  /// port stay and the HTTP/2 and HTTP/3 connections are not reset.
  /// </summary>
  private void ResetState() {
    if (!preserveConnection) {
      port = defaultPort;
      urlScheme = plt;
      urlServer = "";
    }
    postData = XOh.v;
    requestMethod = range = redirectLocation = customMethod = base.t = pnn = pla = otherHeaders = pragma = referer = ifModifiedSince = fromHeader = accept = returnedContentType = contentType = urlPath = url = "";
    digestAuth.W();
    proxyDigestAuth.W();
    // keepConnectionForAuth is re-derived from the scheme so NTLM and Negotiate keep the
    // connection through their handshake.
    keepConnectionForAuth = pnp == AuthNtlm || pnp == AuthNegotiate;
    proxyAuthenticate = wwwAuthenticate = authChallengeToken = "";
    authAttempts = 0;
    pmb.H("");
    pmb.V("");
    pmb.o = "";
    // user and password survive only when PreAuthenticate is on and kerberos.z(), the
    // KerberosAutoRefreshToken value in Fh, is true.
    if (!(kerberos != null && kerberos.z()) || !preAuthenticate) {
      password = user = "";
    }
    authorization = "";
    cookies.Clear();
    pmg.Clear();
    if (!preserveConnection) {
      http2.p();
      if (http3 != null) http3.a();
    }
    compression.Ay();  // Clear Compression Tracking    
  }

  /// <summary>
  /// Builds the compressed body once per compression cycle from postData plus the upload stream or
  /// the attached file, closing a source it owns; compression.Ay() in pU starts a new cycle. W's
  /// GetCompressedLength call normally reaches this at header time, before the body is sent. On
  /// failure an ErrCompression error event fires and null is returned, which GetCompressedLength
  /// reports as length 0.
  /// </summary>
  private YtF GetCompressedStream() {
    if (compression.NE() == null) {
      try {
        YtF source = base.g;
        bool closeSource = base.N;
        if (source == null && !XOV.JZ(pnn)) {
          source = new Yth(new YgE(pnn));
          closeSource = true;
        }
        try {
          compression.G(postData, source);  // Load Data
        }finally {
          if (closeSource) {
            try {
              source.tJ();
            } catch (System.Exception) {
            }
          }
        }
      }catch (System.Exception ex) {
        FireError(ErrCompression, "Faield to compress the post data: " + XOr.i(ex));
        return null;
      }
    }
    return compression.NE();
  }

  /// <summary>
  /// The length is tw() of the compressed stream cast to int; a failure or a null stream gives 0.
  /// </summary>
  private int GetCompressedLength() {
    try {
      YtF source = GetCompressedStream();
      return source == null ? 0 : (int)source.tw();
    }catch (System.Exception) {
      return 0;
    }
  }

  public virtual int MM() {
    return method;
  }

  /// <summary>
  /// Per-attempt reset run at the top of each pU iteration: byte counters, framing mode and
  /// download target start over, and plx.i() is called when TransferredRequest recording is on.
  /// </summary>
  internal override void Fy() {
    base.Fy();
    bytesRemaining = 0L;
    bytesTransferred = 0L;
    totalBytes = 0L;
    transferMode = ModeUnknown;
    pkh = DownloadNone;
    if (plx != null) {
      plx.i();
    }
  }

  public bool MU() {
    return method == MethodNone;
  }

  /// <summary>
  /// Decides whether the last Location is followed. Mode 1 follows any Location; mode 2 parses it
  /// into temporaries seeded with the current URL parts and follows only when the scheme stays the
  /// same. An accepted redirect raises the redirect event, which may veto it, calls k(null),
  /// applies the URL through SetUrl as a redirect and calls ts(). With maxRedirects 20, twenty
  /// redirects are followed and the next fails with ErrTooManyRedirects.
  /// </summary>
  private bool FollowRedirect(int redirectsLeft) {
    if (redirectLocation.Length != 0) {
      bool follow = false;
      switch (followRedirects) {
        case 1:
          follow = true;
          break;
        case 2:
          string[] schemes = new string[] {urlScheme};
          string[] hosts = new string[] {urlServer};
          int[] ports = new int[] {port};
          string[] paths = new string[] {urlPath};
          string[] users = new string[] {user};
          string[] passwords = new string[] {password};
          ParseUrl(redirectLocation, schemes, hosts, paths, users, passwords, ports, true);
          follow = XOV.oN(urlScheme, schemes[0]);
          break;
        default:
          follow = false;
          break;
      } // switch
      if (follow) {
        if (redirectsLeft > 0) {
          bool[] accepted = new bool[] {true};
          om(redirectLocation, accepted);
          if (accepted[0]) {
            k((Exception)null);
            SetUrl(redirectLocation, true);
            this.ts();
          }
          return accepted[0];
        } else {
          k((Exception)null);
          k(new XOr(ErrTooManyRedirects, "There were too many redirects."));
          return false;
        }
      }
    }else {
      // Without a Location, a 3xx other than 304 and 305 on GET, HEAD or POST with redirects
      // enabled is reported as a missing Location header.
      string status = "";
      try {
        status = pn(pla);
      }catch (System.Exception) {
      }
      if (followRedirects != 0 && (method == MethodGet || method == MethodHead || method == MethodPost) && (status.StartsWith("3", System.StringComparison.Ordinal) && !status.Equals("304")) && !status.Equals("305")) {
        k((Exception)null);
        k(new XOr(ErrHttp, "HTTP protocol error. Expected header 'redirectlocation' was not found."));
      }
    }
    return false;
  }

  /// <summary>
  /// Returns true when the request should be repeated with new credentials. A proxy challenge is
  /// considered only when no server challenge is pending. Digest retries only while authAttempts is
  /// 0. NTLM and Negotiate retry while no authorization was sent yet or the server returned a
  /// continuation token; the server case keeps the connection, and the proxy case closes it when
  /// Proxy-Connection: close was received. Basic, proprietary and OAuth challenges return false, so
  /// the error status stands.
  /// </summary>
  private bool HandleAuthChallenge(bool[] closeConnection) {
    bool retry = false;
    if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0) {
      bool isProxy = wwwAuthenticate.Length == 0;
      string challenge = isProxy ? proxyAuthenticate.ToLower(CultureInfo.InvariantCulture) : wwwAuthenticate.ToLower(CultureInfo.InvariantCulture);
      int scheme = isProxy ? pmb.r() : pnp;
      switch (scheme) {
        case AuthBasic:
        case AuthProprietary:
        case AuthOAuth: // Silently ignore these
          break;
        case AuthDigest:
          if (challenge.StartsWith("digest", System.StringComparison.Ordinal)) {
            if (authAttempts == 0) {
              k((Exception)null);
              retry = true;
            }
          }
          break;
        case AuthNtlm:
        case AuthNegotiate:
          // Work with server challenge
          if (challenge.StartsWith("ntlm", System.StringComparison.Ordinal) || challenge.StartsWith("negotiate", System.StringComparison.Ordinal)) {
            if (isProxy) {
              if (pmb.o.Length == 0 || authChallengeToken.Length != 0) {
                k((Exception)null);
                retry = true;
              }
              XCC connection = XCz.k(pmg, "Proxy-Connection");
              closeConnection[0] = (connection  != null && XOV.oN(connection.Y(), "close"));
            }else if (authorization.Length == 0 || authChallengeToken.Length != 0) {
              k((Exception)null);
              retry = true;
              closeConnection[0] = false;
            }
          }
          break;
        case AuthAuto:
          break;
      } // end switch
    }
    return retry;
  }
  /// <summary>
  /// authAttempts is reset after every public request, success or failure, so each call starts its
  /// handshake count at zero.
  /// </summary>
  public virtual void pL(int methodType) {
    try {
      this.pU(methodType);
    }finally {
      authAttempts = 0;
    }
  }

  /// <summary>
  /// Runs one logical request, repeating attempts for redirects and authentication. Each pass
  /// clears per-attempt state, computes authorization (except for UploadData), refuses to send when
  /// a challenge is pending without computed credentials, and dispatches the verb through p. XOr
  /// errors are handed to k, and the switch on oms afterwards decides the next step. The finally
  /// block resets method, challenges and compression tracking even when an attempt throws.
  /// </summary>
  public void pU(int methodType) {
    if (methodType == MethodNone) {
      this.tq();
    }
    else {
      if (method != MethodNone) {
        throw new XOr(ErrInvalidOperation, "Busy performing other action.");
      }
      else {
        JE("URL: " + MA(), "Info");
        JJ("UseFIPSComplaintAPI: " + XOh.E.ToString(), "Info");
        method = methodType;
        int redirectsLeft = maxRedirects;
        bool waitForClose = false;
        try {
          for (;;) {
            Fy();
            pmg.Clear();
            compression.Ay(); // Clear Compression Tracking
            pla = "";
            redirectLocation = "";
            returnedContentType = "";
            C = StateNone;
            transferredHeaders.W();
            this.UK();
            bool reuseConnection;
            bool[] mustClose;
            bool retry, authRetry;
            try {
              if (!(method == MethodUploadData)) {
                this.CalculateAuthorization(true);
                CalculateProxyAuthorization();
              }
              // A challenge from the previous pass that produced no authorization is reported as
              // ErrAuthorization through k instead of sending the request again.
              if (method != MethodUploadData && wwwAuthenticate.Length > 0 && authorization.Length == 0) {
                string message = "Server requires authentication but valid authorization credentials could not be found.";
                k(new XOr(ErrAuthorization, message));
              }else if (method != MethodUploadData && proxyAuthenticate.Length > 0 && pmb.o.Length == 0) {
                string message = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
                k(new XOr(ErrAuthorization, message));
              }else {
                switch (method) {
                  case MethodGet:
                    p("GET", false);
                    break;
                  case MethodPost:
                    p("POST", true);
                    break;
                  case MethodPut:
                    p("PUT", true);
                    break;
                  case MethodHead:
                    p("HEAD", false);
                    break;
                  case MethodDelete:
                    p("DELETE", false);
                    break;
                  case MethodUploadData:
                    b();
                    return;
                }
              }
            }catch (XOr ex) {
              k(new XOr(ex));
            }
            // With RetryErrorCodes containing the status code, AllowHTTPFallback on and Negotiate
            // selected, a Negotiate authorization is dropped and an "NTLM" challenge is simulated;
            // the next CalculateAuthorization then switches to NTLM when AllowNTLMFallback is set.
            // RetryErrorCodes "401" with a 401 reply is such a case.
            if (retryErrorCodes.Length > 0 && retryErrorCodes.Contains(pn(pla)) && allowHttpFallback && MW() == AuthNegotiate) {
              if (authorization.ToLower(CultureInfo.InvariantCulture).StartsWith("negotiate", System.StringComparison.Ordinal)) authorization = "";
              wwwAuthenticate = "NTLM";
            }
            // The connection counts as reusable only with keep-alive on and no "Connection: close"
            // in the response headers.
            reuseConnection = keepAlive;
            if (reuseConnection) {
              XCC connection = XCz.k(pmg, "Connection");
              reuseConnection = connection == null || !XOV.oN(connection.Y(), "close");
            }
            // Handle redirects and authorization
            mustClose = new bool[] {!reuseConnection};
            retry = false;
            authRetry = false;
            if (oms != null) {
              switch (oms.i()) {
                case ErrHttp:
                case ErrProxy:
                case ErrStopped:
                  if (this.FollowRedirect(redirectsLeft)) {
                    redirectsLeft--;
                    authAttempts = 0;
                    retry = true;
                  }else if (HandleAuthChallenge(mustClose)) {
                    authAttempts++;
                    retry = true;
                    authRetry = true;
                  }
                  break;
                case ErrNegotiate:
                  mustClose[0] = true;
                  break;
              } // end switch
            }
            // Unless the connection is reused, forced closed or held for an auth retry, ts() is
            // polled until tt() and oou.U() both report false; a forced close calls O(false,
            // false) and polls the same way.
            waitForClose = !(reuseConnection || mustClose[0] || authRetry);
            if (mustClose[0]) {
              O(false, false);
              waitForClose = true;
            }
            if (waitForClose) {
              while (this.tt() || (oou != null && oou.U())) {
                this.ts();
              }
            }
            if (!retry) {
              break;
            }
          }
        }finally {
          if (waitForClose) {
            base.eT();
          }
          method = MethodNone;
          Fx();
          redirectLocation = "";
          wwwAuthenticate = "";
          proxyAuthenticate = "";
          compression.Ay();  // Clear Compression Tracking
          // Delete the temporary files
          base.M();
        }
        this.V();
      }
    }
  } // end formRequest
  public virtual string MA() {
    return url;
  }

  public virtual void pr(string address) {
    SetUrl(address, false);
  }

  /// <summary>
  /// Applies a new URL or a redirect Location to the scheme, server, port, path and credential
  /// fields. A change of scheme, host or port calls O(false, false); host or port changes also
  /// clear stored challenges and, for non-redirects, filter cookies through f(). It ends by
  /// recomputing authorization and resetting authAttempts. An empty address resets the URL fields
  /// and credentials.
  /// </summary>
  private void SetUrl(string address, bool redirect) {
    int[] newPort = new int[] {0};
    string[] newScheme = new string[] {""};
    string[] newHost = new string[] {""};
    string[] newPath = new string[] {""};
    string[] newUser = new string[] {""};
    string[] newPassword = new string[] {""};
    string oldServer = urlServer;
    int oldPort = port;
    if (address.Length == 0) {
      url = "";
      urlScheme = plt;
      urlServer = "";
      port = defaultPort;
      urlPath = "";
      user = "";
      password = "";
    }else {
      if (redirect) {
        // A redirect back to the same URL calls O(false, false) and throws ErrHttp unless
        // AllowIdenticalRedirectURL is set.
        if (!allowIdenticalRedirect && address.Equals(url)) {
          O(false, false);
          // Redirecting to the identical URL could cause an endless loop.
          string message = "Attempting to redirect to identical URL.  Aborting connection.";
          throw new XOr(ErrHttp, message);
        }
        // For a redirect the parse targets start with the current scheme, host, port and path and
        // XOV.U receives redirect=true; for a new URL they start with the default port and plt.
        newScheme[0] = urlScheme;
        newHost[0] = urlServer;
        newPort[0] = port;
        newPath[0] = urlPath;
      }else { 
        // The default port follows the prefix, compared in upper case: an address starting with
        // "https:" sets 443. An address with neither prefix keeps the previous defaultPort.
        string upper = address.ToUpper(CultureInfo.InvariantCulture);
        // Set the default port for the scheme
        if (upper.StartsWith(ej + ":", System.StringComparison.Ordinal)) {
          defaultPort = 80;
        }else if (upper.StartsWith(eT + ":", System.StringComparison.Ordinal)) {
          defaultPort = 443;
        }
        newPort[0] = defaultPort;
        newScheme[0] = plt;
      }
      url = address;
      ParseUrl(address, newScheme, newHost, newPath, newUser, newPassword, newPort, redirect);
      urlPath = newPath[0];
      bool hostChanged = false;
      if (!(XOV.oN(urlScheme, newScheme[0]) && XOV.oN(urlServer, newHost[0]) && port == newPort[0])) {
        O(false, false); // Close the connection gracefully since the host has changed
        hostChanged = true;
      }
      if (newScheme[0].Length > 0) {
        urlScheme = newScheme[0];
      }
      if (newHost[0].Length > 0) {
        SetServer(newHost[0]);
      }
      if (newPort[0] != 0) {
        port = newPort[0];
      }
      if (hostChanged || !reuseDigest) digestAuth.W(); 
      proxyDigestAuth.W();
      // These assignments apply the parsed values whether or not they are empty.
      urlScheme = newScheme[0];
      SetServer(newHost[0]);
      port = newPort[0];
      // Credentials are replaced on redirects, except when FollowRedirects is 1 and the server is
      // unchanged, and whenever the address carries its own user or password: userinfo of bob:pw
      // sets user to bob.
      if ((redirect && (followRedirects != 1 || !XOV.oN(urlServer, oldServer))) || newUser[0].Length > 0 || newPassword[0].Length > 0) {
        user = newUser[0];
        password = newPassword[0];
      }
      if (!redirect) {
        if (port != oldPort || !(XOV.oN(urlServer, oldServer))) {
          f();
        }
      }
      if (port != oldPort || !(XOV.oN(urlServer, oldServer))) {
        proxyAuthenticate = wwwAuthenticate = authChallengeToken = "";
      }
      this.CalculateAuthorization(false);
      authAttempts = 0;
    }
  }

  /// <summary>
  /// XOV.U splits the address using the scheme names and the default ports 80 and 443; when it
  /// reports re-encoding, z(true) runs. A query is appended back onto the path, so path "/a" and
  /// query "x=1" become "/a?x=1".
  /// </summary>
  private void ParseUrl(string address, string[] scheme, string[] host, string[] path, string[] userName, string[] userPassword, int[] portNumber, bool redirect) {
    bool[] reencode = new bool[] {false};
    string[] query = new string[] {""};
    XOV.U(address, scheme, host, path, query, userName, userPassword, portNumber, reencode, redirect, encodeQueryString, encodeRedirectLocation, encodeUrl, ej, 80, eT, 443, ((XOh) this).a(), urlParser); 
    if (reencode[0]) { // repopulate the encoded url
      this.z(true);
    }
    if (query[0].Length > 0) {
      path[0] += "?" + query[0];
    }
  }
  public string Mv() {
    return urlServer;
  }
  /// <summary>
  /// With UseIDNs on, a host that XOV.EW rejects is converted by XOV.M before being stored.
  /// </summary>
  private void SetServer(string host) {
    if (useIdns && (!XOV.EW(host))) {
      urlServer = XOV.M(host);
    }
    else {
      urlServer = host;
    }
  }

  public int MO() {
    return port;
  }

  public string ML() {
    return urlPath;
  }

  public XCF MK() {
    return pmb;
  }

  public void px(XCF proxy) {
    pmb = proxy;
  }

  public byte[] MI() {
    return postData;
  }

  public void po(byte[] data) {
    postData = XOV.H(data);
  }

  public void V(byte[] data, int offset, int length) {
    postData = XOV.i(data, offset, length);
  }
  public virtual string MJ() {
    return contentType;
  }

  public virtual void pk(string value) {
    contentType = (object)value != null ? value : "";
  }
  public string Mg() {
    return returnedContentType;
  }

  public bool Mf() {
    return plx != null;
  }

  /// <summary>
  /// Enabling TransferredRequest starts a fresh XOq, which receives request bytes in the platform
  /// upload loops and in sh; disabling discards it.
  /// </summary>
  public void pT(bool enabled) {
    if (enabled) {
      plx = new XOq();
    }
    else {
      plx = null;
    }
  }

  public string Mh() {
    if (plx == null) {
      return "";
    }
    return XOV.JQ(plx.Q());
  }

  public bool Mc() {
    return useCompression;
  }

  public void pQ(bool value) {
    useCompression = value;
  }

  public bool My() {
    return useChunkedEncoding;
  }

  public void py(bool value) {
    useChunkedEncoding = value;
  }
  public virtual string Ax() {
    this.CalculateAuthorization(false);
    return authorization;
  }
  /// <summary>
  /// The result depends only on secret.Length and the character 'x', so logs reflect the length but
  /// none of the characters. A null secret throws NullReferenceException.
  /// </summary>
  private string MaskPassword(string secret) {
    XOs masked = new XOs();
    masked.z(secret.Length, 'x');
    return masked.f();
  }

  /// <summary>
  /// Computes pmb.o, the Proxy-Authorization value, unless CalculateAuthorization is off. Basic is
  /// built whenever a proxy user or password exists; Digest waits for a proxy challenge; NTLM runs
  /// on its first leg with ProxyAuthenticateAfterHeader off, or after a challenge; Negotiate runs
  /// with preauthentication or after a challenge, with pmb.G() (ProxyKerberosSPN) or "HTTP/" plus
  /// the server as SPN. ProxyAuthNone and ProxyAuthAuto leave pmb.o untouched. A built value is
  /// logged masked.
  /// </summary>
  private void CalculateProxyAuthorization() {
    if (!autoCalculateAuthorization) return;
    string scheme = "";
    switch (pmb.r()) {
      case ProxyAuthBasic:
        pmb.o = "";
        if (pmb.X().Length != 0 || pmb.l().Length != 0) {
          scheme = pmb.e();
          JE("Proxy AuthScheme: " + scheme, "Info");
          pmb.o = "Basic " + XOV.sx(TextCodePage, pmb.X() + ":" + pmb.l());
        }
        break;
      case ProxyAuthDigest:
        pmb.o = "";
        if ((pmb.X().Length != 0 || pmb.l().Length != 0) && proxyAuthenticate.Length > 0) {
          scheme = pmb.e();
          JE("Proxy AuthScheme: " + scheme, "Info");
          proxyDigestAuth.l(pmb.X(), pmb.l());
          proxyDigestAuth.b(requestMethod, ML(), MI());
          pmb.o = proxyDigestAuth.i();
        }
        break;
      case ProxyAuthNtlm:
        pmb.o = "";
        if ((proxyPreAuthenticate && authChallengeToken.Length == 0) || proxyAuthenticate.Length != 0) {
          scheme = pmb.e();
          JE("Proxy AuthScheme: " + scheme, "Info");
          pmb.o = authChallengeScheme + " " + X(authChallengeScheme, pmb.X(), pmb.l(), urlServer, authChallengeToken);
          JE(j(), "ProxyRequest");
        }
        break;
      case ProxyAuthNegotiate:
        pmb.o = "";
        if ((proxyPreAuthenticate || (proxyAuthenticate.Length != 0))) {
          scheme = pmb.e();
          JE("Proxy AuthScheme: " + scheme, "Info");
          string spn = pmb.G();
          if (XOV.JZ(spn)) spn = "HTTP/" + urlServer;
          pmb.o = "Negotiate " + X("Negotiate", pmb.X(), pmb.l(), spn, authChallengeToken);
          JE(j(), "ProxyRequest");
        }
        break;
    } // end switch
    if (!XOV.JZ(scheme)) {
      JE("Proxy Authorization: " + MaskPassword(pmb.o), "Info");
      string message = "Authenticating to Proxy: Server '" + pmb.T() + "' on port " + pmb.j().ToString() + " with AuthScheme " + scheme + ". User:'" + pmb.X() + "', Password:'" + MaskPassword(pmb.l()) + "'";
      JE(message, "Info");
    }
  }
  /// <summary>
  /// Computes the Authorization value for pnp unless CalculateAuthorization is off. Basic is built
  /// whenever user or password is set; Digest needs a challenge or ReuseDigest; NTLM runs on its
  /// first leg with PreAuthenticate, or after a challenge; Negotiate runs with PreAuthenticate or
  /// after a challenge. Proprietary, OAuth, None and Auto leave authorization untouched, so a value
  /// set through Aw survives. With log set, the masked value is logged.
  /// </summary>
  private void CalculateAuthorization(bool log) {
    if (!autoCalculateAuthorization) return;
    negotiateComplete = false;
    int scheme = pnp;
    // With AllowNTLMFallback on, a Negotiate scheme whose stored challenge mentions NTLM is
    // handled as NTLM for this computation only; pnp itself is unchanged.
    if (allowNtlmFallback && scheme == AuthNegotiate &&
         wwwAuthenticate.ToLower(CultureInfo.InvariantCulture).IndexOf("ntlm", System.StringComparison.Ordinal) > -1) {
      scheme = AuthNtlm;
    }
    switch (scheme) {
      case AuthBasic:
        authorization = "";
        if (user.Length != 0 || password.Length != 0) {
          if (log) JE("AuthScheme: Basic", "Info");
          authorization = "Basic " + XOV.sx(TextCodePage, user + ":" + password);
        }
        break;
      case AuthDigest:
        authorization = "";
        if ((user.Length != 0 || password.Length != 0) && (wwwAuthenticate.Length > 0 || reuseDigest)) {
          if (log) JE("AuthScheme: Digest", "Info");
          digestAuth.l(user, password);
          digestAuth.b(requestMethod, ML(), MI());
          authorization = digestAuth.i();
        }
        break;
      case AuthNtlm:
        authorization = "";
        if ((preAuthenticate && authChallengeToken.Length == 0) || wwwAuthenticate.Length > 0) {
          if (log) JE("AuthScheme: NTLM", "Info");
          authorization = authChallengeScheme + " " + X(authChallengeScheme, user, password, urlServer, authChallengeToken);
          if (log) JE(j(), "Info");
        }
        break;
      case AuthNegotiate:
        authorization = "";
        if (preAuthenticate || wwwAuthenticate.Length > 0) {
          if (log) JE("AuthScheme: Negotiate", "Info");
          // The SPN is eX() or "HTTP/" plus the server: a server named host1 gives "HTTP/host1".
          string spn = eX();
          if (string.IsNullOrEmpty(spn)) spn = "HTTP/" + urlServer;
          // The internal Kerberos path is taken when UseInternalKerberos is set or kerberos.X()
          // already holds a value. The password is handed over only when kerberos.X() and
          // kerberos.l(), the KerberosCredentialsCacheFile value in Fh, are both empty; the realm
          // is ora when set, else the server. Otherwise X builds the token from
          // authChallengeToken.
          if (useInternalKerberos || !XOV.JZ(kerberos.X())) {
            if (XOV.JZ(kerberos.X()) && XOV.JZ(kerberos.l())) {
              kerberos.f(password);
            }
            kerberos.p(spn);
            kerberos.X(user);
            if (!XOV.JZ(ora)) {
              kerberos.V(ora);
            }else {
              kerberos.V(urlServer);
            }
            kerberos.i(true);
            kerberos.ii();
            authorization = XOV.Jx(kerberos.k());
          }else {
            authorization = X("Negotiate", user, password, spn, authChallengeToken);
            if (log) JE(j(), "Info");
          }
          // negotiateComplete is judged on the bare token before the "Negotiate " prefix is added;
          // ShouldSendBody reads it to release the body.
          negotiateComplete = XCr.U(authorization);
          authorization = "Negotiate " + authorization;
        }
        break;
    } // end switch
    if (log) {
      string logged = MaskPassword(AC(authorization));
      JE("Authorization: " + logged, "Info");
    }
  }
  public bool Me() {
    return encodeUrl;
  }
  public void ig(bool value) {
    encodeUrl = value;
  }
  public virtual string Mn() {
    return user;
  }
  public virtual void ip(string value) {
    user = XOV.W(value);
  }
  public virtual string MT() {
    return password;
  }
  public virtual void ii(string value) {
    password = XOV.W(value);
  }

  /// <summary>
  /// Setting an Authorization value switches the scheme to AuthProprietary unless it is already
  /// Proprietary or OAuth, which keeps CalculateAuthorization from overwriting it.
  /// </summary>
  public virtual void Aw(string value) {
    authorization = XOV.W(value);
    if (pnp != AuthProprietary && pnp != AuthOAuth) {
      pnp = AuthProprietary;
    }
  }

  public int MW() {
    return pnp;
  }

  /// <summary>
  /// Changing the scheme clears authorization, user and password; setting the same scheme again
  /// keeps them. keepConnectionForAuth follows the new scheme either way.
  /// </summary>
  public void iH(int scheme) {
    if (pnp != scheme) {
      pnp = scheme;
      authorization = password = user = "";
    }
    keepConnectionForAuth = pnp == AuthNtlm || pnp == AuthNegotiate;
  }

  public virtual string Mb() {
    return fromHeader;
  }
  public virtual void iA(string value) {
    fromHeader = (object)value != null ? value : "";
  }
  public string Md() {
    return userAgent;
  }
  public void ib(string value) {
    userAgent = (object)value != null ? value : "";
  }
  public string MR() {
    return ifModifiedSince;
  }
  public void id(string value) {
    ifModifiedSince = (object)value != null ? value : "";
  }
  public virtual string MX() {
    return otherHeaders;
  }

  public virtual void iM(string value) {
    otherHeaders = Xjw.X(value);
  }
  public string Mp() {
    return pla;
  }
  public bool MZ() {
    return usePlatformClient;
  }

  public void @in(bool value) {
    usePlatformClient = value;
  }

  public string UQ() {
    return httpVersion;
  }

  public void iV(string version) {
    if (string.IsNullOrEmpty(version) || (!"1.0".Equals(version) && !"1.1".Equals(version) && !"2.0".Equals(version) && !"3.0".Equals(version))) {
      throw new XOr(ErrInvalidVersion, "Invalid HTTP version. Please use a supported HTTP version (1.0, 1.1, 2.0, 3.0).");
    }
  }

  /// <summary>
  /// httpVersion is stored before validation, so after ErrInvalidVersion the rejected text is still
  /// held. "2.0" adds the h2 ALPN setting through base.Fh, and "3.0" creates http3 on first use,
  /// which tt, tK, ts and the HTTP/3 settings depend on.
  /// </summary>
  public void iC(string version) {
    httpVersion = (object)version != null ? version : "";
    this.iV(version);
    if (httpVersion.Equals("2.0")) {
      base.Fh("ALPNExtension=h2");
    }
    if (httpVersion.Equals("3.0")) {
      if (http3 == null) http3 = new XjC(this);
    }
  }

  public int UM() {
    return followRedirects;
  }

  public void iF(int value) {
    followRedirects = value;
  }

  /// <summary>
  /// Negative limits are stored as 0, which means no limit.
  /// </summary>
  public void iw(long value) {
    maxTransferredData = value >= 0 ? value : 0;
  }

  public YtB UU() {
    return cookies;
  }
  public Xrh iJ(int index) {
    iL(index);
    return (Xrh) cookies[index];
  }
  /// <summary>
  /// Throws ErrInvalidIndex outside 0..Count-1; a null slot is given a new Xrh through cookies.S
  /// before iJ reads it.
  /// </summary>
  internal void iL(int index) {
    if (index < 0 || !(index < cookies.Count)) {
      throw new XOr(ErrInvalidIndex, "Invalid cookie index.");
    }
    if (cookies[index] == null) {
      cookies.S(new Xrh(), index);
    }
  }
  public YtB UA() {
    return pmg;
  }
  public void iU(string value) {
    customMethod = XOV.W(value);
  }
  public byte[] Uv() {
    return transferredData.Q();
  }
  public string UO() {
    return transferredHeaders.e();
  }
  public long UL() {
    return bytesTransferred;
  }

  public override int FI() {
    return logLevel;
  }

  /// <summary>
  /// LogVerbose or higher also turns on Kerberos packet logging; lower levels turn it off.
  /// </summary>
  public override void Fx(int level) {
    logLevel = level;
    if (logLevel >= LogVerbose) {
      kerberos.Fh("LogKerberosPackets=true");
    } else {
      kerberos.Fh("LogKerberosPackets=false");
    }
  }

  protected internal void UK() {
    if (bW) transferredData.W();
    else transferredData.i();
  }

  /// <summary>
  /// Walks fixed bv indexes through the parsed response. A non-zero k() at bv(0).bv(0).bv(0) raises
  /// ErrInvalidVersion; otherwise the node at bv(0).bv(2).bv(0) is parsed again and the H() bytes
  /// of its child 2 are returned. GetKerberosSecurityData passes them to the session as ParseAPRep.
  /// </summary>
  private byte[] ParseSpnegoResponse(byte[] token) {
    Xsr response = new Xsr(token);
    response.Jx();
    if (response.bv(0).bv(0).bv(0).k() != 0) throw new XOr(ErrInvalidVersion, "The target dosen't accept the preferred security mechanism.");
    Xsr inner = response.bv(0).bv(2).bv(0).b();
    inner.Jx();
    return inner.bv(2).H();
  }
  /// <summary>
  /// The caller's token enters only through z, after bN(0xA2), and JC returns the assembled bytes.
  /// </summary>
  private byte[] WrapSpnegoToken(byte[] token) {
    Xsr wrapper = new Xsr();
    wrapper.bN(0x60);
    wrapper.bC("1.3.6.1.5.5.2");
    wrapper.bN(0xA0);
    wrapper.Ji();
    wrapper.bN(0xA0);
    wrapper.Ji();
    wrapper.bC("1.2.840.113554.1.2.2");
    wrapper.JG();
    wrapper.JR();
    wrapper.bN(0xA2);
    wrapper.z(token);
    wrapper.JR();
    wrapper.JG();
    wrapper.JR();
    wrapper.JR();
    return wrapper.JC();
  }
  /// <summary>
  /// Runs a WS-Trust token request carrying the XqC session token and returns five ';'-joined
  /// parts: the DecryptIssuedKey result, the SecurityContextToken element's V(), its Identifier,
  /// the Lifetime Expires value and the response element's V(). The session is configured from SPN,
  /// realm, credentials and the kerberos settings, its token is wrapped by WrapSpnegoToken and
  /// posted through pL(MethodPost), which overwrites contentType and postData and runs the whole
  /// request loop.
  /// </summary>
  private string GetKerberosSecurityData() {
    Xnr xml = new Xnr(null, omw);
    xml.bj(true);
    contentType = " application/soap+xml; charset=utf-8";
    XqC session = new XqC(null, new object());
    string spn = eX();
    if (XOV.JZ(spn)) spn = "HTTP/" + urlServer;
    session.p(spn);
    if (!XOV.JZ(ora)) {
      session.V(ora);
    }else {
      session.V(urlServer);
    }
    session.X(user);
    session.f(password);
    if (!XOV.JZ(kerberos.X())) session.k(kerberos.X());
    if (!XOV.JZ(kerberos.l())) session.O(kerberos.l());
    if (!XOV.JZ(kerberos.M())) session.l(kerberos.M());
    if (kerberos.f() != 0) session.Xf(kerberos.f());
    if (!XOV.JZ(kerberos.H())) session.XX(kerberos.H());
    if (!XOV.JZ(kerberos.Fh("GSSChecksum"))) session.Fh("GSSChecksum="+kerberos.Fh("GSSChecksum"));
    session.Fh("KerberosEncryptionTypes="+kerberos.Fh("KerberosEncryptionTypes"));
    session.H(kerberos.b());
    session.d(kerberos.W());
    // The checksum buffer is 0x18 (24) bytes; XOV.b gets 0x10 with width 4 at offset 0 and the OR
    // of the five named flags, 0x3E, with width 4 at offset 0x14 (20). The result replaces any
    // GSSChecksum copied from kerberos above.
    byte[] checksum = new byte[0x18];
    XOV.b(0x10, checksum, 0, 4);
    int mutualFlag = 0x2;
    int replayFlag = 0x4;
    int sequenceFlag = 0x8;
    int confidentialityFlag = 0x10;
    int integrityFlag = 0x20;
    XOV.b((long)(mutualFlag | replayFlag | sequenceFlag | confidentialityFlag | integrityFlag), checksum, 0x14, 4);
    session.Fh("GSSChecksum=" + XOV.JH(checksum));
    session.ii();
    // Wrap up SPNEGO context around Session Token.
    string token = XOV.JQ(XOV.sD(WrapSpnegoToken(session.k()), false));
    string messageId = XOV.S();
    string contextId = XOV.S();
    string envelope = 
        "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
        "  <s:Header>" +
        "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
        "    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>" +
        "    <a:ReplyTo>" +
        "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
        "    </a:ReplyTo>" +
        "    <a:To s:mustUnderstand=\"1\">" + MA() + "</a:To>" +
        "  </s:Header>" +
        "  <s:Body>" +
        "    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
        "      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>" +
        "      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
        "      <t:KeySize>256</t:KeySize>" +
        "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + token + "</t:BinaryExchange>" +
        "    </t:RequestSecurityToken>" +
        "  </s:Body>" +
        "</s:Envelope>";
    po(((XOh) this).f.W(envelope));
    this.pL(MethodPost);
    // The reply is read from Uv(), the in-memory body, so this exchange depends on the POST
    // storing its body in memory rather than a local file.
    string reply = ((XOh) this).f.f(Uv());
    xml.bS(reply);
    // Get the SPNEGO token from the BinaryExchange element
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/BinaryExchange");
    byte[] responseToken = XOV.O(xml.pr());
    session.Fh("ParseAPRep=" + XOV.JQ(XOV.sD(ParseSpnegoResponse(responseToken), false)));
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
    string result = session.Fh("DecryptIssuedKey=" + xml.pr());
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
    result = result + ";" + ((Xnn)xml.pH()[0]).V();
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
    result = result + ";" + xml.pr();
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
    result = result + ";" + xml.pr();
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
    result = result + ";" + ((Xnn)xml.pH()[0]).V();
    return result;
  }
  /// <summary>
  /// The same WS-Trust exchange over two POSTs with NTLM messages from XCr: the first carries the
  /// initial token, the challenge from its reply's BinaryExchange feeds the second token, and the
  /// second reply yields the encrypted key, processed by ntlm.G with a flag that is true for the eT
  /// scheme. xml.pC() runs before that reply is parsed. The result has the same five-part ';' shape
  /// as the Kerberos variant.
  /// </summary>
  private string GetNtlmSecurityData() {
    XCr ntlm = new XCr(false, false, false);
    ntlm.O(this.eo());
    ntlm.f(true);
    Xnr xml = new Xnr(null, omw);
    xml.bj(true);
    // Initialize
    string negotiateToken = XOV.G(ntlm.f("NTLM", user, "", password, "", XOh.v, null));
    string messageId = XOV.S();
    string contextId = XOV.S();
    string envelope =
        "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
        "  <s:Header>" +
        "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
        "    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>" +
        "    <a:ReplyTo>" +
        "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
        "    </a:ReplyTo>" +
        "    <a:To s:mustUnderstand=\"1\">" + MA() + "</a:To>" +
        "  </s:Header>" +
        "  <s:Body>" +
        "    <t:RequestSecurityToken Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
        "      <t:TokenType>http://schemas.xmlsoap.org/ws/2005/02/sc/sct</t:TokenType>" +
        "      <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
        "      <t:KeySize>256</t:KeySize>" +
        "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + negotiateToken + "</t:BinaryExchange>" +
        "    </t:RequestSecurityToken>" +
        "  </s:Body>" +
        "</s:Envelope>";
    po(((XOh) this).f.W(envelope));
    this.pL(MethodPost);
    string reply = ((XOh) this).f.f(Uv());
    xml.bS(reply);
    // Get the challenge from the BinaryExchange element
    xml.bR("/Envelope/Body/RequestSecurityTokenResponse/BinaryExchange");
    byte[] challenge = XOV.O(xml.pr());
    string authenticateToken = XOV.G(ntlm.f("NTLM", user, "", password, "", challenge, null));
    messageId = XOV.S();
    string responseEnvelope =
        "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
        "  <s:Header>" +
        "    <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue</a:Action>" +
        "    <a:MessageID>urn:uuid:" + messageId + "</a:MessageID>" +
        "    <a:ReplyTo>" +
        "      <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>" +
        "    </a:ReplyTo>" +
        "    <a:To s:mustUnderstand=\"1\">" + MA() + "</a:To>" +
        "  </s:Header>" +
        "  <s:Body>" +
        "    <t:RequestSecurityTokenResponse Context=\"uuid-" + contextId + "-1\" xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"" + @"  xmlns:u=""http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd"">" +
        "      <t:BinaryExchange ValueType=\"http://schemas.xmlsoap.org/ws/2005/02/trust/spnego\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" + authenticateToken + "</t:BinaryExchange>" +
        "    </t:RequestSecurityTokenResponse>" +
        "  </s:Body>" +
        "</s:Envelope>";
    po(((XOh) this).f.W(responseEnvelope));
    this.pL(MethodPost);
    string finalReply = ((XOh) this).f.f(Uv());
    xml.pC();
    xml.bS(finalReply);
    bool[] secure = new bool[] {XOV.oN(urlScheme, eT)};
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedProofToken/EncryptedKey/CipherData/CipherValue");
    byte[] encryptedKey = XOV.O(xml.pr());
    string result = XOV.G(ntlm.G(encryptedKey, 0, secure));
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken");
    result = result + ";" + ((Xnn)xml.pH()[0]).V();
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/SecurityContextToken/Identifier");
    result = result + ";" + xml.pr();
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/Lifetime/Expires");
    result = result + ";" + xml.pr();
    xml.bR("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse");
    result = result + ";" + ((Xnn)xml.pH()[0]).V();
    return result;
  }
  public void ix(string message) {
    JU(message, "Info");
  }

  public virtual void JU(string message, string type) {
    H(LogInfo, message, type);
  }

  public virtual void JJ(string message, string type) {
    H(LogDebug, message, type);
  }

  public virtual void JE(string message, string type) {
    H(LogVerbose, message, type);
  }

  /// <summary>
  /// Example: with LogLevel 2, JU and JE messages reach FireLog and JJ messages are dropped.
  /// </summary>
  public virtual void H(int level, string message, string type) {
    if (level > logLevel) {
    } // end if
    else {
      FireLog(level, message, type);
    }
  }
  /// <summary>
  /// Firewall traffic is logged after the base handling; exceptions from formatting or the log
  /// event are swallowed so logging does not interrupt the exchange.
  /// </summary>
  protected internal override void tF(byte[] data) {
    base.tF(data);
    try {
      if (logLevel >= LogInfo) {
        JU(FormatBytes(data), "FirewallResponse");
      }
    }catch (System.Exception) {
    }
  }
  protected internal override void tE(byte[] data) {
    base.tE(data);
    try {
      if (logLevel >= LogInfo) {
        JU(FormatBytes(data), "FirewallRequest");
      }
    }catch (System.Exception) {
    }
  }
  /// <summary>
  /// Bytes below 32 other than CR (13) and LF (10) are written as "0x" plus XOV.oL(value, 1); the
  /// rest become the char with the same code, so bytes above 127 appear as Latin-1 characters.
  /// </summary>
  private string FormatBytes(byte[] data) {
    System.Text.StringBuilder text = new System.Text.StringBuilder();
    for (int index = 0; index < data.Length; index++) {
      byte value = data[index];
      if (value < 32 && value != 13 && value != 10) {
        text.Append("0x" + XOV.oL(value, 1));
      } else {
        text.Append((char) value);
      }
    }
    return text.ToString();
  }

  /// <summary>
  /// Maps named settings onto this class. In most branches a true setting.U() returns the current
  /// value as text; otherwise the value from setting is applied and "" is returned at the end.
  /// Read-only names match only when setting.U() is true, so writes to them fall through to
  /// base.Fh, as do unknown names. TransferredDataLimit and MaxTransferredData share one field, and
  /// AuthenticateAfterHeader and ProxyAuthenticateAfterHeader store the inverse of the
  /// preauthentication flags.
  /// </summary>
  protected internal override string Fh(XOi setting) {
    if (setting.d("UsePlatformHTTPClient")) {
       if (setting.U()) {
         return MZ().ToString();
       }
       @in(setting.e());
     }
     else if (setting.d("HttpVersion")) {
       if (setting.U()) {
         return UQ();
       }
       iC(setting.c());
     }
     else if (setting.d("UseChunkedEncoding")) {
       if (setting.U()) {
         return My().ToString();
       }
       py(setting.e());
     }
     else if (setting.d("IgnoreInvalidChunkHeaders")) {}
     else if (setting.d("AllowHTTPCompression")) {
       if (setting.U()) {
         return Mc().ToString();
       }
       pQ(setting.e());
     }
     else if (setting.d("UserAgent")) {
       if (setting.U()) {
         return Md();
       }
       ib(setting.c());
     }
     else if (setting.d("Authorization")) {
       if (setting.U()) {
         return Ax();
       }
       Aw(setting.c());
     }
     else if (setting.d("AuthorizationString")) {
       if (setting.U()) {
         return M();
       }
       p(setting.c());
     }
     else if (setting.d("TransferredDataLimit") || setting.d("MaxTransferredData")) {
       if (setting.U()) {
         return maxTransferredData.ToString();
       }
       // The value is stored as given; only values above 0 act as a cap on transferredData.
       maxTransferredData = setting.T();
     }
     else if (setting.d("TransferredData") && setting.U()) {
       return XOV.JQ(Uv());
     }
     else if (setting.d("ResetTransferredData") && setting.U()) {
       UK();
     }
     else if (setting.d("TransferredHeaders") && setting.U()) {
       return UO();
     }
     else if (setting.d("StatusLine") && setting.U()) {
       return Mp();
     }
     else if (setting.d("TransferredRequest")) {
       if (setting.U()) {
         return Mh() ?? "";
       }
       pT(XOV.oN(setting.f(), "On"));
     }
     else if (setting.d("SentHeaders") && setting.U()) {
       // SentHeaders returns plw as text with the SecureHeaderFields values masked by MaskHeaders.
       return plw == null ? "" : MaskHeaders(XOV.JQ(plw), secureHeaderFields);
     }
     else if (setting.d("SecureHeaderFields")) {
       if (setting.U()) {
         return secureHeaderFields;
       }
       secureHeaderFields = setting.f();
     }
     else if (setting.d("ReturnedContentType") && setting.U()) {
       return Mg();
     }
     else if (setting.d("KeepAlive")) {
       if (setting.U()) {
         return tL().ToString();
       }
       // The KeepAlive setter throws ErrInvalidOperation while tt() is true.
       tP(setting.e());
     }
     else if (setting.d("ProxyAuthScheme")) {
       if (setting.U()) {
         return pmb.r().ToString();
       }
       pmb.X(setting.n());
     }
     else if (setting.d("ProxyAuthorization")) {
       if (setting.U()) {
         return pmb.n();
       }
       pmb.d(setting.c());
     }
     else if (setting.d("ProxyPassword")) {
       if (setting.U()) {
         return pmb.l();
       }
       pmb.V(setting.c());
     }
     else if (setting.d("ProxyUser")) {
       if (setting.U()) {
         return pmb.X();
       }
       pmb.H(setting.c());
     }
     else if (setting.d("ProxyServer")) {
       if (setting.U()) {
         return pmb.T();
       }
       pmb.i(setting.c());
     }
     else if (setting.d("ProxyPort")) {
       if (setting.U()) {
         return pmb.j().ToString();
       }
       pmb.p(setting.n());
     }
     else if (setting.d("ProxySSL")) {
       if (setting.U()) {
         return pmb.k().ToString();
       }
       pmb.k(setting.n());
     }
     else if (setting.d("ProxyKerberosSPN")) {
       if (setting.U()) {
         return pmb.G();
       }
       pmb.l(setting.c());
     }
     else if (setting.d("IfModifiedSince")) {
       if (setting.U()) {
         return MR();
       }
       this.id(setting.f());
     }
     else if (setting.d("LocalFile")) {
       if (setting.U()) {
         return ((Xjw)this).@p();
       }
       W(setting.f());
     }
     else if (setting.d("MaxHTTPCookies")) {
       if (setting.U()) {
         return maxCookies.ToString();
       }
       maxCookies = setting.n();
     }
     else if (setting.d("MaxHeaders")) {
       if (setting.U()) {
         return maxHeaders.ToString();
       }
       maxHeaders = setting.n();
     }
     else if (setting.d("AcceptEncoding")) {
       if (setting.U()) {
         return acceptEncoding ?? "";
       }
       acceptEncoding = setting.c();
     }
     else if (setting.d("EncodeURL")) {
       if (setting.U()) {
         return Me().ToString();
       }
       ig(setting.e());
     }
     else if (setting.d("EncodeQueryString")) {
       if (setting.U()) {
         return encodeQueryString.ToString();
       }
       encodeQueryString = setting.e();
     }
     else if (setting.d("EncodeRedirectLocation")) {
       if (setting.U()) {
         return encodeRedirectLocation.ToString();
       }
       encodeRedirectLocation = setting.e();
     }
     else if (setting.d("GetOn302Redirect")) {
       if (setting.U()) {
         return getOn302Redirect.ToString();
       }
       getOn302Redirect = setting.e();
     }
     else if (setting.d("AbsoluteURI")) {
       if (setting.U()) {
         return absoluteUri.ToString();
       }
       absoluteUri = setting.e();
     }
     else if (setting.d("AuthenticateAfterHeader")) {
       if (setting.U()) {
         return (!preAuthenticate).ToString();
       }
       preAuthenticate = !setting.e();
     }
     else if (setting.d("PreAuthenticate")) {
       if (setting.U()) {
         return preAuthenticate.ToString();
       }
       preAuthenticate = setting.e();
     }
     else if (setting.d("Append")) {
       if (setting.U()) {
         return append.ToString();
       }
       append = setting.e();
     }
     else if (setting.d("PostDataAfterNegotiate")) {
       if (setting.U()) {
         return postDataAfterNegotiate.ToString();
       }
       postDataAfterNegotiate = setting.e();
     }
     else if (setting.d("DontClearCookiesOnUrlChange")) {
       if (setting.U()) {
         return keepCookiesOnUrlChange.ToString();
       }
       keepCookiesOnUrlChange = setting.e();
     }
     else if (setting.d("FollowRedirects")) {
       if (setting.U()) {
         return UM().ToString();
       }
       iF(setting.n());
     }
     else if (setting.d("MaxRedirectAttempts")) {
       if (setting.U()) {
         return maxRedirects.ToString();
       }
       maxRedirects = setting.n();
     }
     else if (setting.d("HttpCookies")) {
       if (setting.U()) {
         return cookieHeader ?? "";
       }
       cookieHeader = setting.c();
     }
     else if (setting.d("BytesTransferred") && setting.U()) {
       return bytesTransferred.ToString();
     }
     else if (setting.d("ChunkSize")) {
       if (setting.U()) {
         return chunkSize.ToString();
       }
       // ChunkSize also goes to http2.k, so it affects the HTTP/2 connection as well as SendBody's
       // chunk buffer.
       chunkSize = setting.n();
       http2.k(chunkSize);
     }
     else if (setting.d("AllowIdenticalRedirectURL")) {
       if (setting.U()) {
         return allowIdenticalRedirect.ToString();
       }
       allowIdenticalRedirect = setting.e();
     }
     else if (setting.d("ProxyAuthenticateAfterHeader")) {
       if (setting.U()) {
         return (!proxyPreAuthenticate).ToString();
       }
       proxyPreAuthenticate = !setting.e();
     }
     else if (setting.d("SpnegoSecurityData")) {
       // Only a setting whose U() is false with the value "kerberos" runs the Kerberos exchange;
       // any other call runs the NTLM exchange and returns its result.
       if (!setting.U() && XOV.oN(setting.c(), "kerberos")) return GetKerberosSecurityData();
       return GetNtlmSecurityData();
     }
     else if (setting.d("OtherHeaders")) {
       if (setting.U()) {
         return MX() ?? "";
       }
       iM(setting.c());
     }
     else if (setting.d("KerberosToken") && !setting.U()) {
       // KerberosToken switches to AuthProprietary and sends "Negotiate " plus the given token as
       // Authorization.
       iH(AuthProprietary);
       Aw("Negotiate " + setting.f());
     }
     else if (setting.d("NegotiatedHTTPVersion") && setting.U()) {
       return negotiatedVersion;
     }
     else if (setting.d("LogLevel")) {
       if (setting.U()) {
         return FI().ToString();
       }
       Fx(setting.n());
     }
     else if (setting.d("AllowNTLMFallback")) {
       if (setting.U()) {
         return allowNtlmFallback.ToString();
       }
       allowNtlmFallback = setting.e();
     }
     else if (setting.d("AllowHTTPFallback")) {
         if (setting.U()) {
           return allowHttpFallback.ToString();
         }
         allowHttpFallback = setting.e();
     }
     else if (setting.d("HTTP2HeadersWithoutIndexing")) {
       if (setting.U()) {
         return http2.d();
       }
       http2.d(setting.c());
     }
     else if (setting.d("UseInternalKerberos")) {
       if (setting.U()) {
         return useInternalKerberos.ToString();
       }
       useInternalKerberos = setting.e();
     }
     else if (setting.d("KerberosKeytabFile")) {
       return kerberos.Fh(setting);
     }
     else if (setting.d("KerberosEncryptionTypes")) {
       return kerberos.Fh(setting);
     }
     else if (setting.d("KerberosUseTCP")) {
       if (setting.U()) return kerberos.b().ToString();
       kerberos.H(setting.e());
     }
     else if (setting.d("KerberosCredentialsCacheFile")) {
       if (setting.U()) return kerberos.l();
       kerberos.O(setting.c());
     }
     else if (setting.d("")) {
       if (setting.U()) return kerberos.M();
       kerberos.l(setting.c());
     }
     else if (setting.d("")) {
       if (setting.U()) return kerberos.f().ToString();
       kerberos.Xf(setting.n());
     }
     else if (setting.d("KerberosTGSRealm") || setting.d("KerberosServiceRealm")) {
       if (setting.U()) return kerberos.H();
       kerberos.XX(setting.c());
     }
     else if (setting.d("KerberosKDCPort")) {
       if (setting.U()) return kerberos.W().ToString();
       kerberos.d(setting.n());
     }
     else if (setting.d("KerberosAutoRefreshToken")) {
       if (setting.U()) return kerberos.z().ToString();
       kerberos.XB(setting.e());
     }
     else if (setting.d("KerberosMaxAuthRetryCount")) {
       if (setting.U()) return kerberos.iv().ToString();
       kerberos.XJ(setting.n());
     }
     else if (setting.d("KerberosGSSChecksum")) {
       if (setting.U()) return kerberos.Fh("GSSChecksum");
       kerberos.Fh("GSSChecksum=" + setting.c());
     }
     else if (setting.d("KerberosIncludePAC")) {
       if (setting.U()) return kerberos.Fh("IncludePAC");
       // KerberosIncludePAC also turns on internal Kerberos and sets the KerberosUseTCP value
       // (kerberos.H) to true before passing the flag.
       useInternalKerberos = true;
       kerberos.H(true);
       kerberos.Fh("IncludePAC=" + setting.e().ToString());
     }
     else if (setting.d("KerberosIntermediateTGSCount")) {
       if (setting.U()) return kerberos.Fh("IntermediateTGSCount");
       kerberos.Fh("IntermediateTGSCount=" + setting.n().ToString());
     }
     else if (setting.d("KerberosIntermediateTGSKDCHosts")) {
       if (setting.U()) return kerberos.Fh("IntermediateTGSKDCHosts");
       kerberos.Fh("IntermediateTGSKDCHosts=" + setting.c());
     }
     else if (setting.d("KerberosIntermediateTGSKDCPorts")) {
       if (setting.U()) return kerberos.Fh("IntermediateTGSKDCPorts");
       kerberos.Fh("IntermediateTGSKDCPorts=" + setting.n().ToString());
     }
     else if (setting.d("KerberosIntermediateTGSRealms")) {
       if (setting.U()) return kerberos.Fh("IntermediateTGSRealms");
       kerberos.Fh("IntermediateTGSRealms=" + setting.c());
     }
     else if (setting.d("RetryErrorCodes")) {
       if (setting.U()) {
         return retryErrorCodes;
       }
       retryErrorCodes = setting.f();
     }
     else if (setting.d("UseIDNs")) {
       if (setting.U()) {
         return useIdns.ToString();
       }
       useIdns = setting.e();
     }
     else if (setting.d("PreserveConnection")) {
       if (setting.U()) {
         return preserveConnection.ToString();
       }
       preserveConnection = setting.e();
     }
     else if (setting.d("FireTransferForProxyAuthErrors")) {
       if (setting.U()) {
         return fireTransferForProxyAuthErrors.ToString();
       }
       fireTransferForProxyAuthErrors = setting.e();
     }
     else if (setting.d("AlwaysFireStartTransfer")) {
       if (setting.U()) {
         return alwaysFireStartTransfer.ToString();
       }
       alwaysFireStartTransfer = setting.e();
     }
     else if (setting.d("UsePlatformDeflate")) {
       if (setting.U()) {
         return compression.AZ().ToString();
       }
       compression.W(setting.e());
     }
     else if (setting.d("CompressHTTPRequest")) {
       if (setting.U()) {
         return compression.NP().ToString();
       }
       compression.O(setting.e());
     }
     else if (setting.d("CalculateAuthorization")) {
       if (setting.U()) {
         return autoCalculateAuthorization.ToString();
       }
       autoCalculateAuthorization = setting.e();
     }
     else if (setting.d("InBufferSize")) {
       if (!setting.U()) transferredData.W(setting.n());
       return base.Fh(setting);
     }
     else if(setting.d("HTTP2LocalWindowSize")) {
       if (setting.U()) {
         return http2.a().ToString();
       }
       http2.O(setting.n());
     }
     else if (setting.d("ReuseDigest")) {
       if (setting.U()) {
         return reuseDigest.ToString();
       }
       reuseDigest = setting.e();
     }
     else if (setting.d("HTTP2KeepaliveInterval")) {
       if (setting.U()) return http2.k().ToString();
       http2.U(setting.n());
     }
     else if (setting.d("FallBackToHttpProxy")) {
      if (setting.U()) return fallBackToHttpProxy.ToString();
      fallBackToHttpProxy = setting.e();
     }
     else if(setting.d("Http3EnableQUICLogs")) {
        // Http3EnableQUICLogs needs http3, which exists only after HttpVersion was set to "3.0";
        // otherwise ErrInvalidState is thrown.
        if (http3 == null)
          throw new XOr(ErrInvalidState, "Please set HTTPVersion to 3 before using the feature.");
        if (setting.U()) return http3.r().ToString();
        http3.U(setting.e());
     }
     else if ( setting.d("UseProxyAutoConfigURL")) {
        if (setting.U()) return useProxyAutoConfig.ToString();
        useProxyAutoConfig = setting.e();
     }
     else if ( httpVersion.Equals("3.0") &&
                ( (setting.d("SSLNegotiatedVersion"))
                  || (setting.d("SSLNegotiatedCipher"))
                  || (setting.d("SSLNegotiatedCipherEncAlg"))
                  || (setting.d("SSLNegotiatedCipherSuite"))
                  || (setting.d("SSLNegotiatedKeySize"))
                  || (setting.d("SSLNegotiatedKeyExchange"))
                  || setting.d("SSLNegotiatedKeyExchangeSize"))) {
        // The negotiated SSL values come from http3 only when HttpVersion is "3.0"; otherwise
        // these names fall through to base.Fh.
        return http3.V(setting);
     }
     else
       return base.Fh(setting);
    return "";
  }

  /// <summary>
  /// The overrides below forward events to the owner and do nothing without one; sK passes host,
  /// port and user but not the password.
  /// </summary>
  public override void sv(int code, string message) {
    if (owner != null) {
       owner.f(code, message);
    }
  }

  public override void sK(string host, int hostPort, string user, string password) {
    if (owner != null) {
      owner.U(host, hostPort, user);
    }
  }

  public override void sI(int code, string description) {
    if (owner != null) {
      owner.X(code, description);
    }
  }

  public override void FireStartTransfer(int direction) {
    if (owner != null) {
      owner.i(direction);
    }
  }

  /// <summary>
  /// Percent done is computed by pnr[direction].d from the running total.
  /// </summary>
  public override void sv(int direction, long transferred, byte[] text) {
    FireTransfer(direction, transferred, pnr[direction].d(transferred), text);
  }

  public virtual void FireTransfer(int direction, long transferred, int percentDone, byte[] text) {
    if (owner != null) {
      owner.f(direction, transferred, percentDone, text);
    }
  }

  /// <summary>
  /// Bytes passed here are also given to plx.W when TransferredRequest recording is on, and count
  /// is added to totalBytes before the base handling.
  /// </summary>
  public override void sh(int count, byte[] data) {
    if (plx != null) {
      plx.W(data, 0, data.Length);
    }
    totalBytes += count;
    base.sh(count, data);
  }

  public override void FireEndTransfer(int direction) {
    if (owner != null) {
      owner.v(direction);
    }
  }

  public override void FireError(int code, string description) {
    if (owner != null) {
      owner.B(code, description);
    }
  }
  /// <summary>
  /// Stores a response header and fires the Header event. An empty name hands the value to the last
  /// stored entry's e(). With MaxHeaders set, new entries stop being stored once the count reaches
  /// it, but the Header event still fires for them.
  /// </summary>
  public void JW(string name, string value) {
    if (name.Length == 0 && (maxHeaders == -1 || pmg.Count <= maxHeaders)) {
      ((XCC)pmg.M()).e(value);
    }else {
      if (maxHeaders == -1 || pmg.Count < maxHeaders) {
        pmg.W(new XCC(name, value));
      }
    }
    FireHeader(name, value);
  }
  /// <summary>
  /// Header and cookie events are withheld while oms holds an error.
  /// </summary>
  public virtual void FireHeader(string name, string value) {
    if (owner != null && oms == null) {
      owner.J(name, value);
    }
  }

  public virtual void sg(string version, int statusCode, string description) {
    if (owner != null) {
      owner.E(version, statusCode, description);
    }
  }

  public override void FireLog(int level, string message, string type) {
    if (owner != null) {
      owner.J(level, message, type);
    }
  }
  /// <summary>
  /// A cookie equal to a stored one replaces it in place; a new one is added only below
  /// MaxHTTPCookies. The cookie event fires in both cases, including for a new cookie the limit
  /// kept out.
  /// </summary>
  public void ik(Xrh cookie) {
    int index = V(cookie);
    if (index != -1) {
      cookies.S(cookie, index);
    }else {
      if (maxCookies == -1 || cookies.Count < maxCookies) {
        cookies.W(cookie);
      }
    }
    J(cookie.b(), cookie.W(), cookie.k(), cookie.i(), cookie.Q(), cookie.j());
  }
  public virtual void J(string name, string value, string expiration, string domain, string path, bool secure) {
    if (owner != null && oms == null) {
      owner.g(name, value, expiration, domain, path, secure);
    }
  }
  /// <summary>
  /// Redirect event: the handler can clear accept[0] to stop FollowRedirect from following the
  /// Location.
  /// </summary>
  public virtual void om(string location, bool[] accept) {
    if (owner != null) {
      owner.g(location, accept);
    }
  }
}
}
