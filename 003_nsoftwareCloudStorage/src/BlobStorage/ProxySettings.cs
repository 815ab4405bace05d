using System;

namespace BlobStorage
{
  /// <summary>
  /// The HTTP proxy a component's requests go through (the component's Proxy property): server, port and
  /// whether SSL is used towards it (SslAutomatic: https through a CONNECT tunnel; SslNever: plain HTTP
  /// requests in absolute form).
  /// </summary>
  internal class ProxySettings
  {
    public const int SslAutomatic = 0, SslAlways = 1, SslNever = 2, SslTunnel = 3;

    private string server = "";
    private int port = 80;
    private int ssl = SslAutomatic;

    public string GetServer()
    {
      return server;
    }

    public void SetServer(string value)
    {
      server = value ?? "";
    }

    public int GetPort()
    {
      return port;
    }

    public void SetPort(int value)
    {
      port = value;
    }

    public int GetSsl()
    {
      return ssl;
    }

    public void SetSsl(int value)
    {
      ssl = value;
    }
  }
}
