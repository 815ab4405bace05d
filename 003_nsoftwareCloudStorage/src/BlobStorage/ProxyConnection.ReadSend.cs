using System;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage {
  internal partial class ProxyConnection : ExpectClient, ISslEvents
  {
    #region Methods

#if STUB_COPY
    public async Task ConnectAsync()
    {
      await ConnectAsync(GetRemoteHost(), GetRemotePort());
    }
#endif

    public async Task ConnectAsync(string host, int port)
    {
      SetRemoteHost(host);
      SetRemotePort(port);
      await ReconnectAsync(true);
    }

    public async Task DisconnectAsync()
    {
      await ReconnectAsync(false);
    }

    public async Task<string> ReadLineAsync()
    {
      if (connectionState != 2)
        throw new MailException(1117, "Action impossible while not connected.");

      ResetSession();

      try
      {
        return await ReadTextAsync();
      }
      finally
      {
        if (SynchronizeEvents)
          base.Release();
      }
    }

    public async Task<string> ReadTextAsync()
    {
      return await ReadMessageAsync(0);
    }

    public async Task<string> ReadMessageAsync(int index)
    {
      return await ReadFieldAsync(index, null);
    }

    public async Task<string> ReadFieldAsync(int code, string text)
    {
      if (connectionState != 2)
        throw new MailException(1117, "Action impossible while not connected.");

      retryWindow = code;
      proxyUser = text;
      expectedHost = null;
      sendQueue.Reset();
      sendQueue.SetCharset(bcj.k());
      await Rs(true);
      while (expectedHost == null)
      {
        if (!IsConnected())
          throw heldError == null ? new MailException(32000, "Connection closed.") : heldError;
        await WaitForTimeoutAsync();
      }
      retryWindow = 0;
      proxyUser = null;
      return expectedHost;
    }

    public async Task SendBytesAsync(byte[] data)
    {
      await Rz(data);
    }

    public async Task SendDataAsync(byte[] data)
    {
      await Rz(data);
    }

    public async Task SendRangeAsync(byte[] data, int offset, int count)
    {
      await f(data, offset, count);
    }

    public async Task SendStringAsync(string text)
    {
      await Rz(ByteSlicer.GetCharsetBytes(text, GetTextEncoding()));
    }

    public async Task SendLineAsync(string line)
    {
      await Rz(bcj.e(line + "\r\n"));
    }

    public async Task RefreshAsync()
    {
      await Rs(false);
    }

    private async Task ReconnectAsync(bool reconnect)
    {
      bool shouldConnect = Timeout > 0 || (reconnect && pendingCount > 0);
      bool shouldReset = (shouldConnect && StartTicks == 0);
      if (reconnect)
      {
        if (connectionState == 1)
          throw new MailException(1105, "Already connecting. If you want to reconnect, close the current connection first.");
        else if (connectionState == 2)
          throw new MailException(104, "Already connected. If you want to reconnect, close the current connection first.");
        else if (shouldReset)
          ResetSession();
        else
          handshakeCount = 0;
      }
      try
      {
        await ConnectInternalAsync(reconnect, shouldConnect);
      }
      finally
      {
        if (shouldReset)
        {
          StartTicks = 0;
          if (SynchronizeEvents)
            base.Release();
        }
      }
    }

    internal async Task ConnectInternalAsync(bool reconnect, bool initial)
    {
      int savedTimeout = Timeout;
      long savedTicks = StartTicks;
      bool restored = false;
      if (reconnect && initial)
      {
        if (pendingCount > 0)
        {
          Timeout = pendingCount;
          restored = true;
        }
        if (Timeout > 0) ResetSession();
      }
      else if (!reconnect && initial && Timeout > 0) StartTimer();
      try
      {
        if (reconnect)
        {
          UpdateEffectiveVersion();
          if (!IsConnected() && proxy != null && proxy.GetAutoDetect() && !proxy.IsConnected())
          {
            if (!ProxyCredential.IsBypassed(remoteHost, remotePort, null))
              ApplyProxyFromEnvironment();
            else
              proxy.SetFirewallType(0);
          }
          bool authenticated = ProxyCredential.MatchesBypassList(GetUserAgent(), remoteHost, remotePort, null);
          if (proxy != null) proxy.SetEnabled(!authenticated);
          if (EU())
          {
            await connection.SetRemoteHostAsync(proxy.GetHost());
            connection.SetRemotePort(proxy.GetPort());
          }
          else
          {
            await connection.SetRemoteHostAsync(remoteHost);
            connection.SetRemotePort(remotePort);
          }
          tlsExtensions = "";
          connectionState = 1;
          sendState = 0;
          sendQueue.Reset();
          V(null);
          await connection.SetReceivingAsync(true);
        }
        else if (connectionState == 0)
        {
          await connection.RunSessionAsync(false, false);
          return;
        }
        else
          connectionState = 3;

        recvState = initial ? 1 : 2;
        int previousState = connectionState;
        try
        {
          await connection.RunSessionAsync(reconnect, initial);
        }
        catch (MailException ex)
        {
          connectionState = 0;
          throw ex;
        }
        if (recvState == 1)
        {
          while (previousState == connectionState || isLocked)
          {
            try
            {
              await WaitForTimeoutAsync();
            }
            catch (MailException ex)
            {
              bool wasConnected = connectionState == 2;
              connectionState = 0;
              await connection.RunSessionAsync(false, false);
              if (wasConnected)
                await dh(ex);
              throw ex;
            }
          }
        }

        if (reconnect && connectionState != 2)
          ThrowPendingError();
      }
      finally
      {
        if (restored)
        {
          Timeout = savedTimeout;
          if (AbsoluteTimeout) StartTicks = savedTicks;
        }
      }
    }

    #endregion Methods
  }
}
