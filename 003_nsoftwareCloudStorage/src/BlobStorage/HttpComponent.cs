using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BlobStorage
{
  /// <summary>
  /// HTTP/1.1 client base of the synchronous engines: builds the request from the URL, the action, the
  /// headers and the body set on it, sends it over TCP (TLS through the platform's SslStream for https),
  /// reads the status line, headers and body, and fires the transfer events the engines relay.
  /// </summary>
  internal abstract class HttpComponent : ComponentBase, ISslEvents
  {
    /// <summary>Expected length of the body in one direction (0 send, 1 receive); -1 when not known.</summary>
    internal sealed class TransferState
    {
      public long expectedLength = -1;
    }

    /// <summary>Copy of the body bytes sent, kept when TransferredRequest is on.</summary>
    internal sealed class TransferLog
    {
      private MemoryStream data = new MemoryStream();

      public void Append(byte[] buffer, int offset, int count)
      {
        data.Write(buffer, offset, count);
      }

      public void Clear()
      {
        data.SetLength(0);
      }

      public byte[] ToArray()
      {
        return data.ToArray();
      }
    }

    private const int ActionGet = 1, ActionPost = 2, ActionHead = 3, ActionPut = 5, ActionDelete = 6;

    private ISslEvents sslEvents = null;
    protected internal TransferState[] transferStates = new TransferState[] { new TransferState(), new TransferState() };
    protected internal TransferLog transferLog = new TransferLog();
    protected internal byte[] sentHeaderBytes = null;

    private string url = "";
    private string customMethod = "";
    private string contentType = "";
    private string otherHeaders = "";
    private string range = "";
    private string userName = "";
    private string password = "";
    private string authorization = "";
    private int authScheme = 0;
    private int followRedirects = 0;
    private bool encodeUrl = false;
    private bool logTransfers = false;
    private bool alwaysFireStartTransfer = false;
    private bool closeStreamAfterTransfer = true;
    private MemoryStream postData = new MemoryStream();
    private string localFile = "";
    private string attachedFile = "";
    private bool append = false;
    private IStreamAdapter uploadStream = null;
    private long transferLimit = 0;
    private int bufferSize = 64 * 1024;
    private FirewallSettings2 firewall = new FirewallSettings2();
    private ProxySettings proxy = new ProxySettings();
    private CertificateHandle sslAcceptServerCert = null;
    // TLS versions the internal provider offers: 192 TLS 1.0, 768 TLS 1.1, 3072 TLS 1.2
    private int sslEnabledProtocols = 4032;
    private byte[] sslServerCert = null;

    private string statusLine = "";
    private int statusCode = 0;
    private ObjectList2 responseHeaders = new ObjectList2();
    private StringBuilder transferredHeaders = new StringBuilder();
    private MemoryStream responseBody = new MemoryStream();
    private string returnedContentType = "";
    private int bodyMode = 0;
    private int responseState = 0;
    private long totalBytes = 0;
    private bool idle = true;
    private volatile bool cancelled = false;
    private Socket socket = null;
    private Stream connection = null;
    private string connectionKey = "";

    // The thread the component was made on when it runs a message loop (a UI thread), else null.
    protected internal System.Threading.Thread uiThread = null;

    // Clock2.J() ticks (milliseconds) in a second.
    protected internal const long TicksPerSecond = 1000;

    protected HttpComponent(object owner, object context) : base(owner, context)
    {
      if (owner is ISslEvents) sslEvents = (ISslEvents)owner;
      if (System.Threading.SynchronizationContext.Current != null) uiThread = System.Threading.Thread.CurrentThread;
    }

    /******* Request settings *******/

    public string GetUrl()
    {
      return url;
    }

    public void SetUrl(string value)
    {
      url = value ?? "";
    }

    // Sets the method sent instead of the action's own (PATCH, MOVE...); empty restores the action's.
    public void SetRedirectUrl(string method)
    {
      customMethod = method ?? "";
    }

    public string GetContentType()
    {
      return contentType;
    }

    public void SetContentType(string value)
    {
      contentType = value ?? "";
    }

    public string GetOtherHeaders()
    {
      return otherHeaders;
    }

    public void SetOtherHeaders(string value)
    {
      otherHeaders = value ?? "";
    }

    // The byte range asked for ("bytes=0-99"); empty for the whole body.
    public string GetRange()
    {
      return range;
    }

    public void SetRange(string value)
    {
      range = value ?? "";
    }

    public void SetPostData(byte[] data)
    {
      postData.SetLength(0);
      if (data != null) postData.Write(data, 0, data.Length);
    }

    public void AppendPostData(byte[] data, int offset, int length)
    {
      postData.SetLength(0);
      if (data != null && length > 0) postData.Write(data, offset, length);
    }

    public void SetUsername(string value)
    {
      userName = value ?? "";
    }

    public void SetPassword(string value)
    {
      password = value ?? "";
    }

    public virtual string GetAuthorization()
    {
      return authorization;
    }

    public virtual void SetAuthorization(string value)
    {
      authorization = value ?? "";
    }

    public virtual int GetAuthMechanism()
    {
      return authScheme;
    }

    public void SetAuthScheme(int scheme)
    {
      authScheme = scheme;
    }

    public void ResetAuthentication()
    {
      userName = "";
      password = "";
      authorization = "";
      authScheme = 0;
    }

    public FirewallSettings2 GetFirewall()
    {
      return firewall;
    }

    public void SetFirewall(FirewallSettings2 value)
    {
      firewall = value ?? new FirewallSettings2();
    }

    public ProxySettings GetProxy()
    {
      return proxy;
    }

    public void SetProxySettings(ProxySettings value)
    {
      proxy = value ?? new ProxySettings();
    }

    // Whether plain HTTP requests go to the proxy with the absolute URL (not tunnelled).
    private bool ForwardsThroughProxy(bool secure)
    {
      return proxy.GetServer().Length > 0 && !secure && proxy.GetSSL() != 3;
    }

    public int GetFollowRedirects()
    {
      return followRedirects;
    }

    public void SetFollowRedirects(int value)
    {
      followRedirects = value;
    }

    // The server certificate accepted even when the platform does not trust it.
    public CertificateHandle GetSSLAcceptServerCert()
    {
      return sslAcceptServerCert;
    }

    public void SetSSLAcceptServerCert(CertificateHandle value)
    {
      sslAcceptServerCert = value;
    }

    public CertificateHandle GetSslAcceptServerCert()
    {
      return GetSSLAcceptServerCert();
    }

    public void SetSslAcceptServerCert(CertificateHandle value)
    {
      SetSSLAcceptServerCert(value);
    }

    // The certificate the server presented on the last connection (null before any).
    public CertificateHandle GetSSLServerCert()
    {
      return sslServerCert == null ? null : new CertificateHandle(new X509Certificate2(sslServerCert).RawData);
    }

    public CertificateHandle GetSslServerCert()
    {
      return GetSSLServerCert();
    }

    // The client certificate and the TLS provider (0 automatic, 1 platform, 2 internal).
    public CertificateHandle GetSSLCert()
    {
      return GetSslCert();
    }

    public int GetSSLProvider()
    {
      return GetSslProvider();
    }

    // The received body goes to this file (empty: to memory).
    public void SetDownloadFile(string fileName)
    {
      localFile = fileName ?? "";
    }

    // The request body is read from this file (empty: from the post data).
    public void SetAttachedFile(string fileName)
    {
      attachedFile = fileName ?? "";
    }

    public void SetAppend(bool value)
    {
      append = value;
    }

    // The received body goes to this stream.
    public void SetProxyUrl(IStreamAdapter stream)
    {
      OutputStream = stream;
    }

    public void SetUploadStream(IStreamAdapter stream)
    {
      uploadStream = stream;
    }

    // At most this many body bytes are received (0: no limit).
    public void SetTransferLimit(long limit)
    {
      transferLimit = limit;
    }

    public void SetBufferSize(int size)
    {
      if (size > 0) bufferSize = size;
    }

    // Whether the upload and download streams are closed when a transfer is done.
    public bool GetCloseStreamAfterTransfer()
    {
      return closeStreamAfterTransfer;
    }

    public bool HasTransferLog()
    {
      return logTransfers;
    }

    public void ResetTransferLog()
    {
      transferLog.Clear();
    }

    public bool IsIdle()
    {
      return idle;
    }

    // Lets other work run while the component waits.
    public void Poll()
    {
      System.Threading.Thread.Sleep(10);
    }

    public void LogInfo(string message)
    {
      FireLog(1, message, "Info");
    }

    // Opens the connection to the host of the URL now; the next request goes over it.
    public void Connect()
    {
      if (url.Length == 0) throw new MailProtocolException(202, "No URL specified.");
      Uri uri = new Uri(url);
      bool secure = string.Compare(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase) == 0;
      CloseConnection();
      cancelled = false;
      connection = OpenConnection(uri, secure);
      connectionKey = uri.Scheme + "://" + uri.Host + ":" + uri.Port;
    }

    private void CloseConnection()
    {
      if (connection != null)
      {
        try
        {
          connection.Close();
        }
        catch (Exception)
        {
        }
        connection = null;
        connectionKey = "";
        socket = null;
        FireProxyResponse("Disconnected", 0, "OK", "");
        FireStatus(0, "OK");
      }
    }

    public void DoEvents()
    {
      if (cancelled) throw new MailProtocolException(301, "Interrupted.");
    }

    /******* Response *******/

    public string GetStatusLine()
    {
      return statusLine;
    }

    public int GetStatusCode()
    {
      return statusCode;
    }

    public ObjectList2 GetResponseHeaders()
    {
      return responseHeaders;
    }

    public string GetTransferredHeaders()
    {
      return transferredHeaders.ToString();
    }

    public byte[] GetResponseBody()
    {
      return responseBody.ToArray();
    }

    public string GetReturnedContentType()
    {
      return returnedContentType;
    }

    // How the body of the message being transferred is delimited: 0 none (read to close), 1 length, 2 chunked.
    public int GetBodyMode()
    {
      return bodyMode;
    }

    // Direction of the transfer in progress: 0 sending, 1 receiving.
    public int GetResponseState()
    {
      return responseState;
    }

    public long GetTotalBytes()
    {
      return totalBytes;
    }

    /******* Configuration *******/

    protected internal override string ApplyConfig(ConfigEntry entry)
    {
      return HandleProperty(entry);
    }

    protected internal virtual string HandleProperty(ConfigEntry entry)
    {
      if (entry.NameEquals("TransferredRequest"))
      {
        if (entry.IsFlag()) return logTransfers ? "On" : "Off";
        logTransfers = string.Compare(entry.GetValue(), "On", StringComparison.OrdinalIgnoreCase) == 0 || (string.Compare(entry.GetValue(), "Off", StringComparison.OrdinalIgnoreCase) != 0 && entry.AsBool());
      }
      else if (entry.NameEquals("EncodeURL"))
      {
        if (entry.IsFlag()) return encodeUrl ? "True" : "False";
        encodeUrl = entry.AsBool();
      }
      else if (entry.NameEquals("AlwaysFireStartTransfer"))
      {
        if (entry.IsFlag()) return alwaysFireStartTransfer ? "True" : "False";
        alwaysFireStartTransfer = entry.AsBool();
      }
      else if (entry.NameEquals("SSLEnabledProtocols"))
      {
        if (entry.IsFlag()) return sslEnabledProtocols.ToString();
        sslEnabledProtocols = entry.AsInt();
      }
      else if (entry.NameEquals("CloseStreamAfterTransfer"))
      {
        if (entry.IsFlag()) return closeStreamAfterTransfer ? "True" : "False";
        closeStreamAfterTransfer = entry.AsBool();
      }
      else if (entry.NameEquals("StatusCode"))
      {
        if (entry.IsFlag()) return statusCode.ToString();
      }
      else if (entry.NameEquals("StatusLine"))
      {
        if (entry.IsFlag()) return statusLine;
      }
      else if (entry.NameEquals("TransferredHeaders"))
      {
        if (entry.IsFlag()) return GetTransferredHeaders();
      }
      else if (entry.NameEquals("FollowRedirects"))
      {
        if (entry.IsFlag()) return followRedirects.ToString();
        followRedirects = entry.AsInt();
      }
      else
      {
        return base.ApplyConfig(entry);
      }
      return "";
    }

    public virtual void Reset()
    {
      url = "";
      customMethod = "";
      contentType = "";
      otherHeaders = "";
      ResetAuthentication();
      followRedirects = 0;
      postData.SetLength(0);
      localFile = "";
      attachedFile = "";
      append = false;
      OutputStream = null;
      uploadStream = null;
      transferLimit = 0;
      ClearResponse();
    }

    public virtual void Cancel()
    {
      cancelled = true;
      Socket s = socket;
      if (s != null)
      {
        try
        {
          s.Close();
        }
        catch (Exception)
        {
        }
      }
    }

    /******* Events (the engines override them to relay to their component) *******/

    public virtual void FireHeader(string field, string value)
    {
    }

    public virtual void FireStartTransfer(int direction)
    {
    }

    public virtual void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
    {
    }

    public virtual void FireEndTransfer(int direction)
    {
    }

    public virtual void FireLog(int logLevel, string message, string logType)
    {
    }

    // The connection closed (code 0 when it went well).
    public virtual void FireStatus(int code, string description)
    {
    }

    public virtual void FireStatusLine(string httpVersion, int statusCode, string description)
    {
    }

    // The connection opened (code 0 when it went well).
    public virtual void FireWarning(int code, string description)
    {
    }

    // A redirect to location: accept[0] false keeps it from being followed.
    public virtual void FireFirewallCheck(string location, bool[] accept)
    {
    }

    // Connection status: connectionEvent is "Connected" or "Disconnected" (code 0 when it went well).
    public virtual void FireProxyResponse(string connectionEvent, int code, string description, string extra)
    {
    }

    // A Set-Cookie header of the response.
    public virtual void FireCookie(string name, string value, string expires, string domain, string path, bool secure)
    {
    }

    // The request of the action is over (whether it went well or not).
    internal virtual void FinishTransfer(int action)
    {
    }

    public virtual void FireSSLStatus(string message)
    {
      if (sslEvents != null && sslEvents != this) sslEvents.FireSSLStatus(message);
    }

    public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
    {
      if (sslEvents != null && sslEvents != this) sslEvents.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }

    /******* Sending *******/

    // Sends the request for the action (1 GET, 2 POST, 3 HEAD, 5 PUT, 6 DELETE) and reads the response.
    public void SendAction(int action)
    {
      string method;
      switch (action)
      {
        case ActionGet: method = "GET"; break;
        case ActionPost: method = "POST"; break;
        case ActionHead: method = "HEAD"; break;
        case ActionPut: method = "PUT"; break;
        case ActionDelete: method = "DELETE"; break;
        case ActionReset: ResetState(); return;
        default: throw new MailProtocolException(202, "Invalid HTTP action.");
      }
      if (customMethod.Length > 0) method = customMethod;
      if (url.Length == 0) throw new MailProtocolException(202, "No URL specified.");

      lock (SyncRoot)
      {
        if (!idle) throw new MailProtocolException(603, "Component is busy.");
        idle = false;
      }
      cancelled = false;
      string user = userName, pass = password;
      try
      {
        string target = url;
        bool sendBody = action == ActionPost || action == ActionPut;
        for (int hops = 0; ; hops++)
        {
          Exchange(method, target, sendBody);
          string location = FindHeader("Location");
          bool redirect = (statusCode == 301 || statusCode == 302 || statusCode == 303 || statusCode == 307 || statusCode == 308) && location.Length > 0;
          if (!redirect || followRedirects == 0 || hops >= 20) break;
          Uri next = new Uri(new Uri(target), location);
          if (followRedirects == 2 && next.Scheme != new Uri(target).Scheme) break;
          bool[] accept = new bool[] { true };
          FireFirewallCheck(next.AbsoluteUri, accept);
          if (!accept[0]) break;
          if (!string.Equals(next.Host, new Uri(target).Host, StringComparison.OrdinalIgnoreCase)) userName = password = "";
          if (statusCode == 303 || ((statusCode == 301 || statusCode == 302) && method == "POST"))
          {
            method = "GET";
            sendBody = false;
          }
          target = next.AbsoluteUri;
        }
        if (statusCode < 200 || statusCode >= 300)
        {
          throw new MailProtocolException(151, "HTTP protocol error. " + statusLine.Substring(Math.Min(statusLine.Length, statusLine.IndexOf(' ') + 1)));
        }
      }
      finally
      {
        userName = user;
        password = pass;
        idle = true;
      }
    }

    private void ClearResponse()
    {
      statusLine = "";
      statusCode = 0;
      responseHeaders.Clear();
      transferredHeaders.Length = 0;
      responseBody.SetLength(0);
      returnedContentType = "";
      bodyMode = 0;
      responseState = 0;
      totalBytes = 0;
      transferStates[0].expectedLength = -1;
      transferStates[1].expectedLength = -1;
    }

    private string FindHeader(string name)
    {
      for (int i = 0; i < responseHeaders.Count; i++)
      {
        HeaderEntry header = (HeaderEntry)responseHeaders[i];
        if (header.e(name)) return header.GetValue();
      }
      return "";
    }

    private void Exchange(string method, string target, bool sendBody)
    {
      ClearResponse();
      transferLog.Clear();
      sentHeaderBytes = null;

      Uri uri;
      try
      {
        uri = new Uri(encodeUrl ? Uri.EscapeUriString(target) : target);
      }
      catch (UriFormatException e)
      {
        throw new MailProtocolException(202, "Invalid URL: " + e.Message);
      }
      bool secure = string.Compare(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase) == 0;
      if (!secure && string.Compare(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase) != 0)
        throw new MailProtocolException(202, "Unsupported URL scheme: " + uri.Scheme);

      Stream body = null;
      long bodyLength = 0;
      bool closeBody = false;
      if (sendBody)
      {
        if (attachedFile.Length > 0)
        {
          try
          {
            body = new FileStream(attachedFile, FileMode.Open, FileAccess.Read);
          }
          catch (IOException e)
          {
            throw new MailProtocolException(611, MailProtocolException.DescribeError(e));
          }
          closeBody = true;
          bodyLength = body.Length;
        }
        else if (uploadStream != null)
        {
          body = uploadStream;
          bodyLength = uploadStream.AsStream.CanSeek ? uploadStream.AsStream.Length - uploadStream.AsStream.Position : -1;
        }
        else
        {
          body = new MemoryStream(postData.ToArray());
          bodyLength = body.Length;
        }
      }

      try
      {
        Stream net;
        if (connection != null && connectionKey == uri.Scheme + "://" + uri.Host + ":" + uri.Port)
        {
          net = connection;
          connection = null;
          connectionKey = "";
        }
        else
        {
          CloseConnection();
          net = OpenConnection(uri, secure);
        }
        try
        {
          StringBuilder head = new StringBuilder();
          head.Append(method).Append(' ').Append(ForwardsThroughProxy(secure) ? uri.AbsoluteUri : uri.PathAndQuery).Append(" HTTP/1.1\r\n");
          if (ForwardsThroughProxy(secure) && proxy.GetAuthScheme() == 0 && proxy.GetUser().Length > 0)
            head.Append("Proxy-Authorization: Basic ").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(proxy.GetUser() + ":" + proxy.GetPassword()))).Append("\r\n");
          head.Append("Host: ").Append(uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port).Append("\r\n");
          head.Append("Accept-Encoding: identity\r\n");
          head.Append("User-Agent: nsoftware.CloudStorage\r\n");
          if (range.Length > 0) head.Append("Range: ").Append(range.StartsWith("bytes=") ? range : "bytes=" + range).Append("\r\n");
          string auth = BuildAuthorization();
          if (auth.Length > 0) head.Append("Authorization: ").Append(auth).Append("\r\n");
          if (sendBody && contentType.Length > 0) head.Append("Content-Type: ").Append(contentType).Append("\r\n");
          if (sendBody)
          {
            if (bodyLength >= 0) head.Append("Content-Length: ").Append(bodyLength).Append("\r\n");
            else head.Append("Transfer-Encoding: chunked\r\n");
          }
          head.Append("Connection: close\r\n");
          foreach (string line in otherHeaders.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
          {
            head.Append(line).Append("\r\n");
          }
          head.Append(CookieHeader());
          head.Append("\r\n");
          byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
          if (logTransfers) sentHeaderBytes = headBytes;
          FireLog(2, head.ToString().TrimEnd('\r', '\n'), "Request");
          net.Write(headBytes, 0, headBytes.Length);

          if (sendBody) SendBody(net, body, bodyLength);
          net.Flush();

          ReadResponse(net, method == "HEAD");
        }
        finally
        {
          net.Close();
          socket = null;
          FireProxyResponse("Disconnected", 0, "OK", "");
          FireStatus(0, "OK");
        }
      }
      catch (MailProtocolException)
      {
        throw;
      }
      catch (Exception e)
      {
        if (cancelled) throw new MailProtocolException(301, "Interrupted.");
        if (e is SocketException || e.InnerException is SocketException)
        {
          SocketException se = e as SocketException ?? (SocketException)e.InnerException;
          if (se.SocketErrorCode == SocketError.TimedOut) throw new MailProtocolException(301, "Timeout.");
        }
        if (e is AuthenticationException) throw new MailProtocolException(270, "SSL handshake failed: " + e.Message);
        throw new MailProtocolException(e);
      }
      finally
      {
        if (closeBody) body.Close();
      }
    }

    private string BuildAuthorization()
    {
      if (authorization.Length > 0)
      {
        if (authScheme == 6 && authorization.IndexOf(' ') < 0) return "Bearer " + authorization;
        return authorization;
      }
      if (authScheme == 0 && userName.Length > 0)
      {
        return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
      }
      return "";
    }

    private Stream OpenConnection(Uri uri, bool secure)
    {
      Socket s = null;
      bool viaProxy = proxy.GetServer().Length > 0;
      bool viaFirewall = !viaProxy && firewall.GetFirewallType() != 0 && firewall.GetHost().Length > 0;
      string connectHost = viaProxy ? proxy.GetServer() : viaFirewall ? firewall.GetHost() : uri.DnsSafeHost;
      int connectPort = viaProxy ? proxy.GetPort() : viaFirewall ? firewall.GetPort() : uri.Port;
      try
      {
        System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(connectHost);
        if (addresses.Length == 0) throw new MailProtocolException(11001, "Host not found: " + connectHost);
        System.Net.IPAddress address = addresses[0];
        s = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        if (Timeout > 0)
        {
          s.SendTimeout = Timeout * 1000;
          s.ReceiveTimeout = Timeout * 1000;
        }
        string localHost = GetLocalHost();
        if (localHost.Length > 0 || LocalPort > 0) s.Bind(new System.Net.IPEndPoint(localHost.Length > 0 ? System.Net.IPAddress.Parse(localHost) : (address.AddressFamily == AddressFamily.InterNetworkV6 ? System.Net.IPAddress.IPv6Any : System.Net.IPAddress.Any), LocalPort));
        socket = s;
        IAsyncResult pending = s.BeginConnect(address, connectPort, null, null);
        if (!pending.AsyncWaitHandle.WaitOne(Timeout > 0 ? Timeout * 1000 : -1))
        {
          s.Close();
          throw new MailProtocolException(301, "Timeout.");
        }
        s.EndConnect(pending);
        FireLog(2, "Connected to " + address + ":" + connectPort + ".", "Info");
        FireProxyResponse("Connected", 0, "OK", "");
        FireWarning(0, "OK");
      }
      catch (SocketException e)
      {
        if (s != null) s.Close();
        if (cancelled) throw new MailProtocolException(301, "Interrupted.");
        throw new MailProtocolException((int)e.SocketErrorCode, "Could not connect to " + connectHost + ":" + connectPort + ": " + e.Message);
      }

      Stream net = new NetworkStream(s, true);
      try
      {
        if (viaFirewall) NegotiateFirewall(net, uri.DnsSafeHost, uri.Port);
        else if (viaProxy && (secure || proxy.GetSSL() == 3))
        {
          string credentials = proxy.GetAuthScheme() == 0 && proxy.GetUser().Length > 0 ? proxy.GetUser() + ":" + proxy.GetPassword() : "";
          OpenTunnel(net, uri.DnsSafeHost, uri.Port, credentials);
        }
      }
      catch (Exception)
      {
        net.Close();
        throw;
      }
      if (!secure) return net;

      if (GetSslProvider() == 2)
      {
        FireSSLStatus("Starting TLS handshake with " + uri.Host + " (internal provider).");
        return new OwnTlsStream(this, net, uri.Host);
      }

      SslStream ssl = new SslStream(net, false, ValidateServerCertificate);
      FireSSLStatus("Starting TLS handshake with " + uri.Host + ".");
      ssl.AuthenticateAsClient(uri.Host, null, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
      FireSSLStatus("TLS handshake done: " + ssl.SslProtocol + ", " + ssl.CipherAlgorithm + ".");
      return ssl;
    }

    // Asks an HTTP proxy or tunnel firewall for a tunnel to host:port (CONNECT).
    private void OpenTunnel(Stream net, string host, int port, string credentials)
    {
      StringBuilder request = new StringBuilder();
      request.Append("CONNECT ").Append(host).Append(':').Append(port).Append(" HTTP/1.1\r\nHost: ").Append(host).Append(':').Append(port).Append("\r\n");
      if (credentials.Length > 0) request.Append("Proxy-Authorization: Basic ").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials))).Append("\r\n");
      request.Append("\r\n");
      byte[] bytes = Encoding.ASCII.GetBytes(request.ToString());
      net.Write(bytes, 0, bytes.Length);
      string status = ReadLine(net);
      if (status == null) throw new MailProtocolException(273, "The proxy closed the connection.");
      string[] parts = status.Split(' ');
      string line;
      while ((line = ReadLine(net)) != null && line.Length > 0)
      {
      }
      if (parts.Length < 2 || parts[1] != "200") throw new MailProtocolException(273, "The proxy refused the tunnel: " + status);
    }

    // Connects through the firewall to host:port (tunnel, SOCKS4, SOCKS4A, SOCKS5).
    private void NegotiateFirewall(Stream net, string host, int port)
    {
      int type = firewall.GetFirewallType();
      if (type == 1)
      {
        OpenTunnel(net, host, port, firewall.GetUser().Length > 0 ? firewall.GetUser() + ":" + firewall.GetPassword() : "");
        return;
      }
      if (type == 2 || type == 10)
      {
        MemoryStream request = new MemoryStream();
        request.WriteByte(4);
        request.WriteByte(1);
        request.WriteByte((byte)(port >> 8));
        request.WriteByte((byte)port);
        byte[] address = new byte[] { 0, 0, 0, 1 };
        if (type == 2)
        {
          System.Net.IPAddress ipv4 = Array.Find(System.Net.Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
          if (ipv4 == null) throw new MailProtocolException(274, "SOCKS4 needs an IPv4 address for " + host + ".");
          address = ipv4.GetAddressBytes();
        }
        request.Write(address, 0, 4);
        byte[] user = Encoding.ASCII.GetBytes(firewall.GetUser());
        request.Write(user, 0, user.Length);
        request.WriteByte(0);
        if (type == 10)
        {
          byte[] name = Encoding.ASCII.GetBytes(host);
          request.Write(name, 0, name.Length);
          request.WriteByte(0);
        }
        net.Write(request.ToArray(), 0, (int)request.Length);
        byte[] reply = ReadExactly(net, 8);
        if (reply[1] != 90) throw new MailProtocolException(274, "The SOCKS4 firewall refused the connection (code " + reply[1] + ").");
        return;
      }
      // SOCKS5
      bool login = firewall.GetUser().Length > 0;
      net.Write(login ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 }, 0, login ? 4 : 3);
      byte[] choice = ReadExactly(net, 2);
      if (choice[1] == 2)
      {
        byte[] user = Encoding.UTF8.GetBytes(firewall.GetUser());
        byte[] password = Encoding.UTF8.GetBytes(firewall.GetPassword());
        MemoryStream auth = new MemoryStream();
        auth.WriteByte(1);
        auth.WriteByte((byte)user.Length);
        auth.Write(user, 0, user.Length);
        auth.WriteByte((byte)password.Length);
        auth.Write(password, 0, password.Length);
        net.Write(auth.ToArray(), 0, (int)auth.Length);
        if (ReadExactly(net, 2)[1] != 0) throw new MailProtocolException(274, "The SOCKS5 firewall refused the user name and password.");
      }
      else if (choice[1] != 0)
      {
        throw new MailProtocolException(274, "The SOCKS5 firewall accepts none of the offered authentication methods.");
      }
      byte[] hostBytes = Encoding.ASCII.GetBytes(host);
      MemoryStream connect = new MemoryStream();
      connect.Write(new byte[] { 5, 1, 0, 3, (byte)hostBytes.Length }, 0, 5);
      connect.Write(hostBytes, 0, hostBytes.Length);
      connect.WriteByte((byte)(port >> 8));
      connect.WriteByte((byte)port);
      net.Write(connect.ToArray(), 0, (int)connect.Length);
      byte[] head = ReadExactly(net, 4);
      if (head[1] != 0) throw new MailProtocolException(274, "The SOCKS5 firewall refused the connection (code " + head[1] + ").");
      int addressLength = head[3] == 1 ? 4 : head[3] == 4 ? 16 : ReadExactly(net, 1)[0];
      ReadExactly(net, addressLength + 2);
    }

    private static byte[] ReadExactly(Stream net, int count)
    {
      byte[] data = new byte[count];
      int done = 0;
      while (done < count)
      {
        int read = net.Read(data, done, count - done);
        if (read <= 0) throw new MailProtocolException(274, "The firewall closed the connection.");
        done += read;
      }
      return data;
    }

    // Whether a server certificate the platform does not trust is accepted by SSLAcceptServerCert.
    private bool AcceptsServerCert(byte[] encoded)
    {
      if (sslAcceptServerCert == null) return false;
      byte[] presented = new X509Certificate2(encoded).RawData;
      byte[] accepted = sslAcceptServerCert.aS();
      if (presented.Length != accepted.Length) return false;
      for (int i = 0; i < presented.Length; i++) if (presented[i] != accepted[i]) return false;
      return true;
    }

    /// <summary>
    /// The project's own TLS client (TlsConnection) over the socket, as a stream (SSLProvider internal).
    /// </summary>
    private sealed class OwnTlsStream : Stream
    {
      private readonly HttpComponent owner;
      private readonly Stream net;
      private readonly TlsConnection tls = new TlsConnection(true, 0);
      private readonly Sink sink;
      private readonly MemoryStream received = new MemoryStream();
      private bool closed = false;

      private sealed class Sink : IDataSink, ISslEvents
      {
        private readonly OwnTlsStream stream;
        public bool HandshakeEnded;

        public Sink(OwnTlsStream stream) { this.stream = stream; }
        public override void NE() { HandshakeEnded = true; }
        public override void NF(MailProtocolException error) { stream.owner.FireError(error.GetErrorCode(), error.Message); }
        public override void NK(byte[] sent) { }
        public override void NN(bool closed) { stream.closed = closed; }
        public override void Ni() { }
        public override int OE(byte[] data, int offset, int count)
        {
          long position = stream.received.Position;
          stream.received.Seek(0, SeekOrigin.End);
          stream.received.Write(data, offset, count);
          stream.received.Position = position;
          return count;
        }
        public override void Ol(byte[] data, int offset, int count, int mode, int total) { stream.net.Write(data, offset, count); }
        public void FireSSLStatus(string message) { stream.owner.FireSSLStatus(message); }
        public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
          stream.owner.sslServerCert = certEncoded;
          if (!accept[0] && stream.owner.AcceptsServerCert(certEncoded)) accept[0] = true;
          stream.owner.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        }
      }

      public OwnTlsStream(HttpComponent owner, Stream net, string host)
      {
        this.owner = owner;
        this.net = net;
        sink = new Sink(this);
        tls.SetServerName(host);
        tls.SetProtocolMask(owner.sslEnabledProtocols);
        tls.SetEventSinks(sink);
        tls.StartHandshake(sink);
        byte[] buffer = new byte[16384];
        while (!sink.HandshakeEnded)
        {
          int read = net.Read(buffer, 0, buffer.Length);
          if (read <= 0) throw new MailProtocolException(270, "The server closed the connection during the TLS handshake.");
          tls.ProcessIncoming(buffer, 0, read);
        }
      }

      public override bool CanRead { get { return true; } }
      public override bool CanSeek { get { return false; } }
      public override bool CanWrite { get { return true; } }
      public override long Length { get { throw new NotSupportedException(); } }
      public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
      public override void Flush() { net.Flush(); }
      public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
      public override void SetLength(long value) { throw new NotSupportedException(); }

      public override void Write(byte[] buffer, int offset, int count)
      {
        tls.WriteAppData(buffer, offset, count, 0);
      }

      public override int Read(byte[] buffer, int offset, int count)
      {
        byte[] chunk = new byte[16384];
        while (received.Position == received.Length && !closed)
        {
          int read = net.Read(chunk, 0, chunk.Length);
          if (read <= 0) break;
          tls.ProcessIncoming(chunk, 0, read);
        }
        int available = received.Read(buffer, offset, count);
        if (received.Position == received.Length) received.SetLength(0);
        return available;
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          try
          {
            tls.CloseConnection();
          }
          catch (Exception)
          {
          }
          net.Close();
        }
        base.Dispose(disposing);
      }
    }

    private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
      if (certificate == null) return false;
      byte[] encoded = certificate.GetRawCertData();
      sslServerCert = encoded;
      bool accept = errors == SslPolicyErrors.None || AcceptsServerCert(encoded);
      bool[] answer = new bool[] { accept };
      FireSSLServerAuthentication(encoded, certificate.Subject, certificate.Issuer, errors == SslPolicyErrors.None ? "OK" : errors.ToString(), answer);
      return answer[0];
    }

    private void SendBody(Stream net, Stream body, long bodyLength)
    {
      responseState = 0;
      bodyMode = bodyLength >= 0 ? 1 : 2;
      transferStates[0].expectedLength = bodyLength;
      totalBytes = 0;
      FireStartTransfer(0);
      byte[] buffer = new byte[bufferSize];
      int read;
      while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
      {
        if (cancelled) throw new MailProtocolException(301, "Interrupted.");
        if (bodyLength < 0)
        {
          byte[] size = Encoding.ASCII.GetBytes(read.ToString("x") + "\r\n");
          net.Write(size, 0, size.Length);
        }
        net.Write(buffer, 0, read);
        if (bodyLength < 0) net.Write(ProviderBase.CrLf, 0, 2);
        if (logTransfers) transferLog.Append(buffer, 0, read);
        totalBytes += read;
        byte[] chunk = new byte[read];
        Array.Copy(buffer, chunk, read);
        FireTransfer(0, totalBytes, bodyLength > 0 ? (int)(totalBytes * 100 / bodyLength) : 0, chunk);
      }
      if (bodyLength < 0)
      {
        byte[] last = Encoding.ASCII.GetBytes("0\r\n\r\n");
        net.Write(last, 0, last.Length);
      }
      FireEndTransfer(0);
    }

    private string ReadLine(Stream net)
    {
      MemoryStream line = new MemoryStream();
      while (true)
      {
        int b = net.ReadByte();
        if (b < 0)
        {
          if (line.Length == 0) return null;
          break;
        }
        if (b == '\n') break;
        line.WriteByte((byte)b);
      }
      byte[] bytes = line.ToArray();
      int length = bytes.Length;
      if (length > 0 && bytes[length - 1] == '\r') length--;
      return Encoding.UTF8.GetString(bytes, 0, length);
    }

    private void ReadResponse(Stream net, bool isHead)
    {
      string line;
      do
      {
        line = ReadLine(net);
        if (line == null) throw new MailProtocolException(152, "The server closed the connection without a response.");
        statusLine = line;
        string[] parts = line.Split(new char[] { ' ' }, 3);
        if (parts.Length < 2 || !parts[0].StartsWith("HTTP/") || !int.TryParse(parts[1], out statusCode))
          throw new MailProtocolException(152, "Invalid HTTP status line: " + line);
        FireStatusLine(parts[0].Substring(5), statusCode, parts.Length > 2 ? parts[2] : "");
        responseHeaders.Clear();
        transferredHeaders.Length = 0;
        while ((line = ReadLine(net)) != null && line.Length > 0)
        {
          transferredHeaders.Append(line).Append("\r\n");
          int colon = line.IndexOf(':');
          if (colon <= 0) continue;
          HeaderEntry header = new HeaderEntry(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
          responseHeaders.Add(header);
          FireHeader(header.GetName(), header.GetValue());
        }
      }
      while (statusCode >= 100 && statusCode < 200);

      returnedContentType = FindHeader("Content-Type");
      FireLog(2, statusLine, "Response");

      long length = -1;
      bool chunked = string.Compare(FindHeader("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase) == 0;
      string lengthValue = FindHeader("Content-Length");
      if (!chunked && lengthValue.Length > 0) long.TryParse(lengthValue, out length);
      bool noBody = isHead || statusCode == 204 || statusCode == 304;

      responseState = 1;
      bodyMode = chunked ? 2 : (length >= 0 ? 1 : 0);
      transferStates[1].expectedLength = noBody ? 0 : length;
      totalBytes = 0;

      bool success = statusCode >= 200 && statusCode < 300;
      Stream sink = null;
      bool closeSink = false;
      if (success && OutputStream != null)
      {
        sink = OutputStream;
      }
      else if (success && localFile.Length > 0)
      {
        try
        {
          sink = new FileStream(localFile, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }
        catch (IOException e)
        {
          throw new MailProtocolException(611, MailProtocolException.DescribeError(e));
        }
        closeSink = true;
      }
      else
      {
        sink = responseBody;
      }

      try
      {
        if (success || alwaysFireStartTransfer) FireStartTransfer(1);
        if (!noBody)
        {
          if (chunked)
          {
            while (true)
            {
              string sizeLine = ReadLine(net);
              if (sizeLine == null) break;
              int semi = sizeLine.IndexOf(';');
              if (semi >= 0) sizeLine = sizeLine.Substring(0, semi);
              long size = Convert.ToInt64(sizeLine.Trim(), 16);
              if (size == 0)
              {
                while ((line = ReadLine(net)) != null && line.Length > 0)
                {
                }
                break;
              }
              CopyBody(net, sink, size, -1);
              if (transferLimit > 0 && totalBytes >= transferLimit) break;
              ReadLine(net);
            }
          }
          else
          {
            CopyBody(net, sink, length, length);
          }
        }
        if (success || alwaysFireStartTransfer) FireEndTransfer(1);
      }
      finally
      {
        if (closeSink) sink.Close();
        else if (sink != responseBody) sink.Flush();
      }
    }

    private void CopyBody(Stream net, Stream sink, long count, long expected)
    {
      byte[] buffer = new byte[bufferSize];
      while (count != 0)
      {
        int want = count < 0 || count > buffer.Length ? buffer.Length : (int)count;
        int read = net.Read(buffer, 0, want);
        if (read <= 0)
        {
          if (count > 0) throw new MailProtocolException(152, "The connection was closed before the whole body arrived.");
          break;
        }
        if (cancelled) throw new MailProtocolException(301, "Interrupted.");
        if (count > 0) count -= read;
        if (transferLimit > 0 && totalBytes + read > transferLimit) read = (int)(transferLimit - totalBytes);
        if (read > 0)
        {
          sink.Write(buffer, 0, read);
          totalBytes += read;
          byte[] chunk = new byte[read];
          Array.Copy(buffer, chunk, read);
          FireTransfer(1, totalBytes, expected > 0 ? (int)(totalBytes * 100 / expected) : 0, chunk);
        }
        if (transferLimit > 0 && totalBytes >= transferLimit) break;
      }
    }
  

    // Azureblob: action 4 (OAuthAuthorizer.Reset, the OAuth settings of the Azure engine) resets the request state as Reset does, without the engine's override
    private const int ActionReset = 4;

    private void ResetState()
    {
      url = "";
      customMethod = "";
      contentType = "";
      otherHeaders = "";
      ResetAuthentication();
      followRedirects = 0;
      postData.SetLength(0);
      localFile = "";
      attachedFile = "";
      append = false;
      OutputStream = null;
      uploadStream = null;
      transferLimit = 0;
      ClearResponse();
    }

    /******* ShareFile (ShareFileClient): a request to url by its method *******/

    public void Get(string url)
    {
      SetUrl(url);
      SendAction(ActionGet);
    }

    public void Post(string url)
    {
      SetUrl(url);
      SendAction(ActionPost);
    }

    public void Put(string url)
    {
      SetUrl(url);
      SendAction(ActionPut);
    }

    public void Delete(string url)
    {
      SetUrl(url);
      SendAction(ActionDelete);
    }

    public void Head(string url)
    {
      SetUrl(url);
      SendAction(ActionHead);
    }

    // --- Oauth: the cookies sent with each request (AddCookie, Cookies) and the connection state (Connected) ---
    private ObjectList2 cookies = new ObjectList2();

    public ObjectList2 GetCookies()
    {
      return cookies;
    }

    public void SetCookie(string name, string value)
    {
      cookies.Add(new TextPair(name, value));
    }

    private string CookieHeader()
    {
      if (cookies.Count == 0) return "";
      StringBuilder header = new StringBuilder("Cookie: ");
      for (int i = 0; i < cookies.Count; i++)
      {
        TextPair cookie = (TextPair)cookies[i];
        if (i > 0) header.Append("; ");
        header.Append(cookie.GetName()).Append('=').Append(cookie.GetValue());
      }
      return header.Append("\r\n").ToString();
    }

    public bool IsConnected()
    {
      return connection != null;
    }

    public void SetConnectionState(bool connected)
    {
      if (connected) Connect();
      else CloseConnection();
    }

    // Box (BoxApiClient2): sets whether the streams are closed when a transfer is done (GetCloseStreamAfterTransfer reads it)
    public void SetCloseStreamAfterTransfer(bool value)
    {
      closeStreamAfterTransfer = value;
    }

    // Cloudfiles: CloudFileClient drops its provider engine's connection by this
    public void Disconnect()
    {
      CloseConnection();
    }

    // Cloudfiles (CloudStorageCore's Box file system): the code of a status line ("HTTP/1.1 404 Not Found" -> "404")
    public string ParseStatusCode(string statusLine)
    {
      string[] parts = statusLine.Split(' ');
      return parts.Length > 1 ? parts[1] : "";
    }
  }
}
