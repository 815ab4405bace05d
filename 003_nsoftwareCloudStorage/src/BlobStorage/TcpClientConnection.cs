/*
 * Manages a client TCP connection for a ProxyConnection owner: it holds the connection settings,
 * resolves host names, opens and binds the socket and streams data in and out. OnOpenAsync picks
 * or creates a socket, then either finishes at once or hands off to BindAndConnectAsync on the
 * thread pool. Both paths meet in FinishConnectAsync, which applies the stored options and starts
 * the receive cycle in OnReadyAsync. Settings are kept in fields while no socket exists and are
 * pushed to the live socket when possible. Many steps compare a captured socket with the current
 * `socket` field, so work started for a socket that OnDetachAsync has cleared or replaced stops
 * quietly.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage
{
    /// <summary>
    /// Transport over a Socket; receive buffer positions, close state and locks come from
    /// BufferedSocketChannel.
    /// </summary>
    internal sealed class TcpClientConnection : BufferedSocketChannel, ISocketTransport
    {
        #region Private Fields
        /// <summary>
        /// Target address for the next connect; OnOpenAsync fails with error 102 while this is
        /// null.
        /// </summary>
        IPAddress IPAddr = null;
        /// <summary>
        /// Local bind address; OnOpenAsync replaces null with Any or IPv6Any to match useIPv6.
        /// </summary>
        IPAddress localIPAddr = null;

        /// <summary>
        /// HappyEyeballs
        /// </summary>
        HappyEyeballsState HappyEyeballs = null;

        /// <summary>
        /// Host string as the caller gave it, kept for HappyEyeballs and for GetRemoteAddress when
        /// no socket is open.
        /// </summary>
        string remoteHost = "";
        private int remotePort = 0;
        private bool useIPv6 = false;
        /// <summary>
        /// Accepted values are 0 to 3: 1 and 2 prefer IPv6, 2 also lets the resolved remote address
        /// pick the family, and 3 enables HappyEyeballs.
        /// </summary>
        private int ipVersion = 0;
        private string localHost = "";
        private int localPort = 0;
        /// <summary>
        /// Example: an OS major version of 5 gives 65536 bytes, version 6 or later gives 1048576.
        /// </summary>
        private int recvBufferSize = RuntimeInfo.GetOsMajorVersion() < 6 ? 65536 : 1048576;
        /// <summary>
        /// Same check as the receive size: 65536 on older OS versions, otherwise 262144.
        /// </summary>
        private int sendBufferSize = RuntimeInfo.GetOsMajorVersion() < 6 ? 65536 : 262144;
        private bool linger = true;
        private int lingerTime = 0;
        private bool debug = false;
        private bool KEEPALIVE = false;
        private int KEEPIDLE = 0;
        private int KEEPINTVL = 0;
        /// <summary>
        /// True from the start of BindAndConnectAsync until FinishConnectAsync runs; OnDetachAsync
        /// uses it to skip shutdown of a socket that never connected.
        /// </summary>
        private bool connecting = false;
        #endregion

        /// <summary>
        /// Passed to Socket.Poll, which takes microseconds, so the default 1000 waits one
        /// millisecond per check in WriteBytesAsync.
        /// </summary>
        public int PollTimeout = 1000;
        /// <summary>
        /// When positive, WriteBytesAsync waits with owner.PollAsync(ReconnectDelay) between write
        /// checks; otherwise it uses owner.WaitForTimeoutAsync.
        /// </summary>
        public int ReconnectDelay = -1;
        /// <summary>
        /// Semaphore for the receive loop.
        /// </summary>
        protected SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);

        #region Constructors

        internal TcpClientConnection(ProxyConnection owner, Socket socket, object state) : base(owner, socket, state) { }
        #endregion

        /// <summary>
        /// Reports the live peer address while a socket has a remote endpoint, otherwise the
        /// configured host string; a failed cast or lookup is rethrown as MailException.
        /// </summary>
        public string GetRemoteAddress()
        {
            if (socket != null && socket.RemoteEndPoint != null)
            {
                try
                {
                    return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
                }
                catch (Exception ex)
                {
                    throw new MailException(ex);
                }
            }
            else
                return remoteHost;
        }

        /// <summary>
        /// Accepts an IP literal directly and resolves anything else through DNS; changing it while
        /// a socket exists throws error 101.
        /// </summary>
        public async Task SetRemoteHostAsync(string val)
        {
            if (socket != null)
            {
                throw new MailException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
            }

            // Clearing IPAddr here means a failed or pending lookup leaves no stale target behind.
            remoteHost = val ?? "";
            IPAddr = null;

            if (remoteHost.Length == 0)
                return;

            if (IPAddress.TryParse(remoteHost, out IPAddr))
            {
                // With ipVersion 2 the literal's family decides IPv6 use, and a local address of
                // the other family is dropped so OnOpenAsync falls back to the matching Any
                // address.
                if (ipVersion == 2)
                {
                    useIPv6 = IPAddr.AddressFamily == AddressFamily.InterNetworkV6;
                    // Reset localIPAddr to null if it is different AddressFamily
                    if (localIPAddr != null && localIPAddr.AddressFamily != IPAddr.AddressFamily)
                        localIPAddr = null;
                }
            }
            else
            {
                // Host names reset the owner's session before lookup; the result lands in IPAddr
                // or owner.heldError.
                IPAddr = null;
                owner.ResetSession();
                await ResolveRemoteHostAsync();
            }
        }

        /// <summary>
        /// Live remote port when connected, otherwise the value stored by SetRemotePort.
        /// </summary>
        public int GetRemotePort() {
            if (socket != null && socket.RemoteEndPoint != null)
            {
                try
                {
                    return ((IPEndPoint)socket.RemoteEndPoint).Port;
                }
                catch (Exception ex)
                {
                    throw new MailException(ex);
                }
            }
            else
                return remotePort;
        }

        /// <summary>
        /// Live local address when bound; otherwise the configured local host, or the machine's
        /// host name when none was set.
        /// </summary>
        public string GetLocalAddress()
		{
		    if (socket != null && socket.LocalEndPoint != null)
			{
				try
				{
					return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
				}
                catch (Exception ex)
                {
                    throw new MailException(ex);
                }
            }
			else
            {
                if(localHost.Length > 0)
                    return localHost;

                // Returns a host name rather than an address when nothing is bound or configured.
                return Dns.GetHostName();
            }
		}

		/// <summary>
		/// Same pattern as SetRemoteHostAsync for the local side: IP literals parse directly, other
		/// names are resolved by ResolveLocalHostAsync; error 1119 while a socket exists.
		/// </summary>
		public void SetLocalHost(string val)
		{
            if (socket != null)
            {
                string message = "Cannot change the LocalHost at this time. A connection is in progress.";
                throw new MailException(1119, message);
            }

            localHost = val ?? "";

            localIPAddr = null;

            if(localHost.Length == 0)
                return;

            // TryParse sets localIPAddr on success, so nothing else is needed for a literal.
            if(IPAddress.TryParse(localHost, out localIPAddr))
                return;

            // if localHost is not a valid address then assume it is a host name and resolve it
            owner.ResetSession();
            // The resolution task goes to TaskHelper.a; its failures end up in owner.heldError
            // instead of being thrown here.
            TaskHelper.a(ResolveLocalHostAsync());
		}

		/// <summary>
		/// Live local port when bound, otherwise the configured value, where 0 lets
		/// BindAndConnectAsync choose.
		/// </summary>
		public int GetLocalPort()
        {
            if (socket != null && socket.LocalEndPoint != null)
            {
                try
                {
                    return ((IPEndPoint)socket.LocalEndPoint).Port;
                }
                catch (Exception ex)
                {
                    throw new MailException(ex);
                }
            }
            else
                return localPort;
        }

        /// <summary>
        /// Port can only change while no socket exists; otherwise error 100 is thrown and the old
        /// value stays.
        /// </summary>
        public void SetRemotePort(int val)
        {
            if (socket == null)
                remotePort = val;
            else
            {
                string message = "Cannot change the RemotePort at this time. A connection is in progress.";
                throw new MailException(100, message);
            }
        }

		public void SetLocalPort(int val)
        {
            if (socket != null)
            {
                string message = "Cannot change the LocalPort at this time. A connection is in progress.";
                throw new MailException(106, message);
            }

            localPort = val;
        }

		/// <summary>
		/// Maps true to ipVersion 1 and false to 0, leaving the HappyEyeballs state untouched.
		/// </summary>
		public void SetIPv6Enabled(bool val)
		{
            useIPv6 = val;

			ipVersion = val ? 1 : 0;
		}

		public bool IsIPv6Enabled()
		{
			return useIPv6;
		}

		/// <summary>
		/// Anything outside 0 to 3 throws before any field changes.
		/// </summary>
		public void SetIPVersion(int val)
		{
            if (!(val == 0 || val == 1 || val == 2 || val == 3))
                throw new Exception("Invalid IPVersion value.");
            ipVersion = val;
            useIPv6 = val == 1 || val == 2;
            // Version 3 gets a fresh HappyEyeballsState, so earlier winning addresses are
            // forgotten; other versions drop it.
            HappyEyeballs = ipVersion == 3 ? new HappyEyeballsState() : null;
        }

		public int GetIPVersion()
		{
			return ipVersion;
		}

        /// <summary>
        /// Reports the allocated length of receiveBuffer.
        /// </summary>
        public int CheckReady()
        {
            return receiveBuffer.Length;
        }

        /// <summary>
        /// Replaces both buffers with new arrays of the given size, discarding any bytes they held;
        /// refused while connected.
        /// </summary>
        public void ResizeBuffers(int val)
        {
            if (socket != null && socket.Connected)
            {
                throw new MailException(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
            }

            // A socket that exists but isn't connected gets the new OS buffer size at once; a
            // failure here propagates.
            if (socket != null)
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, val);

            recvBufferSize = val;

            // overflowBuffer is sized like receiveBuffer because OnReadyAsync receives raw bytes
            // into it when a transform is active.
            receiveBuffer = new byte[val];
            overflowBuffer = new byte[val];
        }

        /// <summary>
        /// Stores the size for ApplySocketOptions; on a connected socket it is also applied now,
        /// but only above 2048 bytes, and errors are ignored.
        /// </summary>
        public void SetReceiveBufferSize(int val)
        {
            if (socket != null && socket.Connected)
            {
                try
                {
                    if(val > 2048)
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, val);
                }
                catch { }
            }
            recvBufferSize = val;
        }

        public int GetReceiveBufferSize()
        {
            return recvBufferSize;
        }

        /// <summary>
        /// Mirrors SetReceiveBufferSize for the send side, with the same 2048-byte floor and
        /// ignored errors.
        /// </summary>
        public void SetSendBufferSize(int val)
        {
            if (socket != null && socket.Connected)
            {
                try
                {
                    if (val > 2048)
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, val);
                }
                catch { }
            }
            sendBufferSize = val;
        }
        public int GetSendBufferSize()
        {
            return sendBufferSize;
        }

		/// <summary>
		/// Only acts when IsClosed() returns true; setting failures become error 202.
		/// </summary>
		public void SetOutOfBandInline(bool val)
		{
            if (IsClosed())
            {
                try { socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, (val ? 1 : 0)); } 
                catch (Exception ex) {
                    string message = "Could not set OutOfBand: " + ex.Message;
                    throw new MailException(202, message);
                }
            }
        }

		/// <summary>
		/// Reads the live option when IsClosed() is true and reports false otherwise.
		/// </summary>
		public bool GetOutOfBandInline()
		{
            if (IsClosed())
                return (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;

            return false;
        }

        /// <summary>
        /// The stored flag is kept even when the socket call fails or there is no connection, so
        /// ApplySocketOptions can apply it later.
        /// </summary>
        public void SetLinger(bool val)
        {
            if (socket != null && socket.Connected)
            {
                try
                {
                    LingerOption lingerOption = null;
                    // linger true with lingerTime 0 turns the OS linger option off, so Close
                    // returns at once; a positive lingerTime makes Close wait up to that many
                    // seconds.
                    if (val)
                    {
                        if (lingerTime == 0)
                        {
                            lingerOption = new LingerOption(false, 0);
                        }
                        else
                        {
                            lingerOption = new LingerOption(true, lingerTime);
                        }
                    }
                    else
                    {
                        // linger false sets linger on with a zero timeout, which makes Close reset
                        // the connection instead of closing it gracefully.
                        lingerOption = new LingerOption(true, 0);
                    }
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
                }
                catch
                {
                }
            }
            linger = val;
        }

        public bool IsLingerEnabled()
        {
            return linger;
        }

        /// <summary>
        /// Reapplies the current linger flag so the new time reaches a connected socket right away.
        /// </summary>
        public void SetLingerTime(int val)
        {
            lingerTime = val;
            SetLinger(linger);
        }

        public int GetLingerTime()
        {
            return lingerTime;
        }

        /// <summary>
        /// The stored flag is always updated; the socket is only touched while connected, and
        /// errors there are ignored.
        /// </summary>
        public void SetKeepAlive(bool val)
        {
            if (socket != null && socket.Connected)
            {
                try
                {
                    // Custom timing needs the IOControl form; plain on or off uses the standard
                    // KeepAlive option.
                    if (val && (KEEPIDLE > 0 || KEEPINTVL > 0))
                    {
                        // Three 32-bit values in order: on flag, idle time in milliseconds, probe
                        // interval in milliseconds; example: KEEPIDLE 0 and KEEPINTVL 5000 give
                        // 7200000 and 5000.
                        byte[] keepAlive = new byte[12];
                        BitConverter.GetBytes((UInt32)(val ? 1 : 0)).CopyTo(keepAlive, 0);
                        BitConverter.GetBytes((UInt32)(KEEPIDLE > 0 ? KEEPIDLE : 7200000)).CopyTo(keepAlive, 4);
                        BitConverter.GetBytes((UInt32)(KEEPINTVL > 0 ? KEEPINTVL : 1000)).CopyTo(keepAlive, 8);
                        socket.IOControl(IOControlCode.KeepAliveValues, (byte[])keepAlive, null);
                    }
                    else
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, val ? 1 : 0);
                }
                catch
                {
                }
            }

            KEEPALIVE = val;
        }

        public bool IsKeepAliveEnabled()
        {
            return KEEPALIVE;
        }

        public void SetKeepAliveTime(int val)
        {
            KEEPIDLE = val;
            // Setting any positive timing turns keep-alive on; example: SetKeepAliveTime(30000)
            // calls SetKeepAlive(true) even if keep-alive was off.
            SetKeepAlive((KEEPIDLE > 0 || KEEPINTVL > 0) || KEEPALIVE);
        }

        public int GetKeepAliveTime()
        {
            return KEEPIDLE;
        }

        /// <summary>
        /// Same rule as SetKeepAliveTime: a positive interval switches keep-alive on.
        /// </summary>
        public void SetKeepAliveInterval(int val)
        {
            KEEPINTVL = val;
            SetKeepAlive((KEEPIDLE > 0) || (KEEPINTVL > 0) || KEEPALIVE);
        }

        public int GetKeepAliveInterval()
        {
            return KEEPINTVL;
        }

        /// <summary>
        /// Stored for ApplySocketOptions and applied now if connected; socket errors are ignored.
        /// </summary>
        public void SetDebug(bool val)
        {
            if (socket != null && socket.Connected)
            {
                try
                {
                    socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, val);
                }
                catch { }
            }

            debug = val;
        }

		public bool IsDebugEnabled()
		{
            return debug;
        }

		/// <summary>
		/// isBlocking is what ApplySocketOptions uses on the next connection; the live socket is
		/// only changed when IsClosed() is true.
		/// </summary>
		public void SetBlocking(bool val)
		{
            if(IsClosed())
                socket.Blocking = val;

            isBlocking = val;
        }

		/// <summary>
		/// Prefers the live socket's mode over the stored flag.
		/// </summary>
		public bool IsBlocking()
		{
            if (socket != null)
                return socket.Blocking;

            return isBlocking;
        }

        /// <summary>
        /// Starts one receive when dataReceived is set and the ring buffer has room; the flag
        /// guarded by SendLock keeps a second receive from starting before the first completes.
        /// </summary>
        public override async Task OnReadyAsync()
        {
            await SendLock.WaitAsync(owner.bbu);

            if (dataReceived)
            {
                // Free space is counted in receiveBuffer; with no room the flag stays set, so a
                // later call can retry.
                int num = GetFreeSpace();
                if (num > 0)
                {
                    // Clearing the flag before releasing the lock means a concurrent caller sees
                    // no receive is due.
                    dataReceived = false;
                    SendLock.Release();

                    byte[] array = receiveBuffer;
                    int num2 = writePosition;
                    if (activeTransform != null)
                    {
                        // Data already decrypted inside the transform is copied straight into the
                        // ring buffer with no socket read, then the flag is set again so the next
                        // OnReadyAsync keeps draining.
                        if (activeTransform.HasBufferedData())
                        {
                            int num3 = activeTransform.ReadDecrypted(array, num2, num);
                            owner.RecordData(1, array, num2, num3);
                            // WrapIndex moves writePosition forward by the decrypted count.
                            writePosition = WrapIndex(writePosition, num3);
                            dataReceived = true;
                            await FlushAsync();
                            return;
                        }
                        else
                        {
                            // With a transform active but nothing buffered, raw bytes go into
                            // overflowBuffer from offset 0, so undecrypted data never lands in
                            // receiveBuffer.
                            array = overflowBuffer;
                            num2 = 0;
                            num = overflowBuffer.Length;
                        }
                    }

                    try
                    {
                        if (socket != null)
                        {
                            // A new SocketAsyncEventArgs per receive, with the socket as UserToken
                            // so the completion handler knows which socket it came from.
                            SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
                            socketAsyncEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketCompleted);
                            socketAsyncEventArgs.SetBuffer(array, num2, num);
                            socketAsyncEventArgs.UserToken = socket;
                            bool? flag = socket?.ReceiveAsync(socketAsyncEventArgs);
                            // ReceiveAsync returns false when it finished synchronously and then
                            // raises no Completed event, so the handler is run by hand on the
                            // thread pool.
                            if (flag == false)
                                Task.Run(() => OnSocketCompleted(null, socketAsyncEventArgs));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed receive start is reported, then either the halt is deferred
                        // while unread data remains or the session loop runs; errors from that
                        // step are swallowed.
                        ReportError(new MailException(ex));

                        try
                        {
                            if (isHalted && HasUnreadData())
                                pendingHalt = true;
                            else
                                await RunSessionAsync(false, false);
                        }
                        catch { }
                    }
                }
                else
                {
                    SendLock.Release();
                }
            }
            else
            {
                SendLock.Release();
            }
        }

		/// <summary>
		/// Sends out-of-band data only when IsClosed() is true and data is non-empty; errors become
		/// error 0 with the socket message.
		/// </summary>
		public void SendUrgentData(byte[] data)
		{
            if (data != null && data.Length > 0 && IsClosed())
            {
                try
                {
                    socket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
                }
                catch (Exception ex)
                {
                    string message = "Error sending TCP urgent data: " + ex.Message;
                    throw new MailException(0, message);
                }
            }
        }

        /// <summary>
        /// Loops until all length bytes are sent or, when block is false, after the first send;
        /// bytesWritten holds the total sent.
        /// </summary>
        public override async Task WriteBytesAsync(byte[] buffer, int offset, int length, int timeout, bool block)
        {
            bytesWritten = 0;
            try
            {
                // suppressErrors stays true for the whole write so OnDetachAsync waits for it; the
                // finally block always clears it.
                suppressErrors = true;
                // Captures the socket so a reconnect during the write is detected and refused
                // instead of writing to a new connection.
                Socket current = socket;

                while (length > 0)
                {
                    // Blocking writes wait here until Poll reports writable; the loop ends early
                    // on an error or when the socket is cleared or replaced.
                    while (lastError == null && block && socket != null && current == socket)
                    {
                        if (socket.Poll(PollTimeout, SelectMode.SelectWrite))
                            break;

                        if (ReconnectDelay > 0)
                            await owner.PollAsync(ReconnectDelay);
                        else
                            await owner.WaitForTimeoutAsync();
                    }

                    if (lastError != null)
                        throw lastError;

                    await MonitorBandwidthAsync();

                    if (current != socket || socket == null)
                        throw new MailException(1117, "Action impossible while not connected.");

                    Exception sendError = null;
                    try
                    {
                        // Send may take fewer bytes than asked; the loop continues with the rest.
                        int num = current.Send(buffer, offset, length, SocketFlags.None);

                        owner.RefreshTimer(num);

                        // Unless timeout is 1, a copy of just the sent bytes goes to
                        // SendToOwnerAsync; example: offset 20, length 80 and 50 bytes sent copy
                        // buffer[20..69], then offset becomes 70 and length 30.
                        if (timeout != 1)
                        {
                            byte[] buffer2;
                            if (num < buffer.Length)
                            {
                                buffer2 = StringUtil.SubArray(buffer, offset, num);
                            }
                            else
                            {
                                buffer2 = buffer;
                            }

                            await SendToOwnerAsync(num, buffer2);
                        }
                        bytesWritten += num;
                        offset += num;
                        length -= num;
                        // rateStamp and bytesInWindow feed MonitorBandwidthAsync on the next pass.
                        rateStamp = Clock.a();

                        bytesInWindow += num;

                        if (!block)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        sendError = ex;
                    }

                    if (sendError == null)
                        continue;

                    // A non-socket error, or a SocketException whose code isn't 10035, ends the
                    // write: the connection is detached, listeners are told and the wrapped error
                    // is thrown.
                    if (!(sendError is SocketException) || MailException.GetErrorCode(sendError) != 10035)
                    {
                        MailException ex2 = new MailException(sendError);
                        suppressErrors = false;
                        if (socket != null && socket.Connected)
                        {
                            await OnDetachAsync();
                            await NotifyDisconnectAsync(ex2);
                        }
                        throw ex2;
                    }

                    // For code 10035 a background poll waits for writability; it carries the
                    // socket so it stops if the connection changes.
                    PollState state = new PollState(socket, block);
                    Task.Run(async delegate
                    {
                        await Task.Yield();
                        PollWritable(state);
                    });

                    // Non-blocking callers get error 135 at once, and the background poll later
                    // signals the owner.
                    if (!block)
                    {
                        NotifyOwnerIdle();
                        throw new MailException(135, "Operation would block.");
                    }

                    // Blocking callers wait until PollWritable sets canWrite; if the wait throws,
                    // the poll is switched to non-blocking so it notifies the owner instead.
                    while (!canWrite)
                    {
                        try
                        {
                            await owner.WaitForTimeoutAsync();
                        }
                        catch
                        {
                            state.isBlocking = false;
                            throw;
                        }
                    }
                    // canWrite is cleared so the next would-block cycle has to see a fresh signal.
                    canWrite = false;
                }

                // After the full buffer is sent the socket counts as writable again.
                canWrite = true;
            }
            finally
            {
                suppressErrors = false;
                workerThread = null;
            }
        }

        /// <summary>
        /// Waits out busy or closing states, resets the ring buffer, then chooses a socket: a
        /// preset replacement, a HappyEyeballs connection or a new one.
        /// </summary>
        protected override async Task OnOpenAsync()
        {
            while (isBusy)
                await FlushPendingAsync(1);

            while (closeState != 0)
                await FlushPendingAsync(1);

            // Drops any error left by an earlier host lookup before this attempt.
            owner.heldError = null;

            readPosition = scanPosition = writePosition = 0;
            closeState = 0;

            // Error 102 names the FirewallHost when owner.EU() is true and the RemoteHost
            // otherwise.
            if (IPAddr == null)
            {
                if (owner.EU())
                    throw new MailException(102, "The FirewallHost address is invalid.");
                else
                    throw new MailException(102, "The RemoteHost address is invalid.");
            }

            if (localIPAddr == null)
                localIPAddr = useIPv6 ? IPAddress.IPv6Any : IPAddress.Any;

            Socket S = null;
            // A replacement socket is used once and cleared, skipping address family and
            // HappyEyeballs choices.
            if (replacementSocket != null)
            {
                S = replacementSocket;
                replacementSocket = null;
            }
            else
            {
                if (GetIPVersion() == 3)
                {
                    owner.FireLog(3, "HappyEyeballs: Local Address: " + localHost + ", Remote Address: " + remoteHost, "Info");
                    // Prepare keeps cached results when both host strings are unchanged, so a
                    // repeat connect can reuse the winning addresses.
                    HappyEyeballs.Prepare(localHost, remoteHost);
                    if (HappyEyeballs.IsSucceeded())
                    {
                        // Winning addresses exist only after a successful TryConnect; for literal
                        // hosts Prepare succeeds without them and IPAddr stays as resolved.
                        if (HappyEyeballs.GetWinningRemote() != null)
                        {
                            IPAddr = HappyEyeballs.GetWinningRemote();
                            localIPAddr = HappyEyeballs.GetWinningLocal();
                        }
                        owner.FireLog(3, "HappyEyeballs: Connect to remote host with " + (HappyEyeballs.IsRemoteIPv6() ? "IPv6" : "IPv4"), "Info");
                    }
                    else
                    {
                        // A synchronous connect attempt; on failure both hosts are resolved again
                        // with ResolveAddress(..., false) and the normal path is used, and lookup
                        // errors are ignored so the old addresses remain.
                        S = HappyEyeballs.TryConnect(localPort, remotePort, IsSuspended());
                        if (S == null)
                        {
                            owner.FireLog(3, "HappyEyeballs: Failed to connected to remote host with IPv6", "Info");

                            try
                            {
                                IPAddress localAddress = StringUtil.IsNullOrEmpty(localHost) ? IPAddress.Any : ThreadUtil.ResolveAddress(localHost, false);
                                IPAddress hostIPAddr = ThreadUtil.ResolveAddress(remoteHost, false);

                                IPAddr = hostIPAddr;
                                localIPAddr = localAddress;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            owner.FireLog(3, "HappyEyeballs: Connected to remote host with IPv6 successfully", "Info");
                        }
                    }
                }
                // A socket already connected by TryConnect is kept; otherwise a new one is made
                // for IPAddr's family.
                if (S == null || !S.Connected)
                    S = new Socket(IPAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // ReuseAddress is set when IsSuspended() is true.
                if (IsSuspended())
                    S.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            }

            socket = S;

            // A socket that is already connected skips binding and goes straight to setup.
            if (S.Connected)
            {
                disposeSignal = new TaskCompletionSource<int>();
                await FinishConnectAsync(S);
            }
            else
            {
                // sendLock is held from here until the background connect has finished, so writers
                // can't use the socket first.
                sendLockTaken = true;
                await sendLock.WaitAsync(owner.bbu);

                // Not awaited: OnOpenAsync returns while binding and connecting run on the thread
                // pool.
                Task.Run(() => BindAndConnectAsync(S));
            }
        }

        /// <summary>
        /// Binds and connects the given socket, storing failures in lastError instead of throwing,
        /// then always calls FinishConnectAsync to complete or report the attempt.
        /// </summary>
        private async Task BindAndConnectAsync(object expectedSocket)
        {
            // Exits if OnDetachAsync or another open has replaced the socket since this task was
            // queued.
            if (expectedSocket != socket)
                return;

            connecting = true;
            try
            {
                if (!socket.Connected)
                {
                    // With no fixed local port and IsCloseRequested() true, a free port below 1000
                    // is searched for, starting at 512 plus the remainder of Clock.a() divided by
                    // 300.
                    if (localPort == 0 && IsCloseRequested())
                    {
                        bool bindSuccess = false;
                        // Example: a remainder of 100 starts at 612 and tries each port up to 999;
                        // a remainder of 299 tries 811 to 999.
                        int bindPort = 512 + (int)(Clock.a() % 300L);
                        while (!bindSuccess && bindPort < 1000)
                        {
                            try
                            {
                                socket.Bind(new IPEndPoint(localIPAddr, bindPort));
                                bindSuccess = true;
                            }
                            catch (SocketException)
                            {
                                owner.RefreshTimer(0);
                            }
                            ++bindPort;
                        }

                        if (!bindSuccess)
                            lastError = new MailException(5001, "All addresses are in use at this moment.");
                    }
                    else
                    {
                        try
                        {
                            socket.Bind(new IPEndPoint(localIPAddr, localPort));
                        }
                        catch (Exception e)
                        {
                            // On non-Windows systems a failed bind to port 0 is ignored and the
                            // connect goes ahead unbound.
                            if (!(Defaults.IsNotWindows() && localPort == 0))
                            {
                                string message = localPort != 0
                                    ? string.Format("Could not bind to LocalAddress or LocalPort ({0}:{1}). Error: {2}", localIPAddr, localPort, e.Message)
                                    : string.Format("Could not bind to LocalAddress ({0}). Error: {1}", localIPAddr, e.Message);

                                lastError = new MailException(e, 5001, message);
                            }
                        }
                    }

                    // Connect is only tried when binding left no error.
                    if (lastError == null)
                    {
                        SocketAsyncEventArgs SAoptionConnect = new SocketAsyncEventArgs();
                        SAoptionConnect.RemoteEndPoint = new IPEndPoint(IPAddr, remotePort);
                        AcceptAwaitable connectAwaitable = new AcceptAwaitable(SAoptionConnect);
                        try
                        {
                            try
                            {
                                disposeSignal = new TaskCompletionSource<int>();
                                // disposeSignal is replaced before connecting so
                                // FinishConnectAsync can complete it after initialization; any
                                // failure becomes error 700.
                                await AcceptOperation.P(socket, connectAwaitable);
                            }
                            catch (Exception ex)
                            {
                                lastError = new MailException(ex, 700, "Connection failed: " + ex.Message);
                            }
                        }
                        finally
                        {
                            SAoptionConnect.Dispose();
                        }
                    }
                }

                // callerBuffer is only allocated when owner.isDebug is set.
                callerBuffer = owner.isDebug ? new byte[receiveBuffer.Length] : null;
                // Runs for failed attempts too; FinishConnectAsync checks socket.Connected and
                // reports lastError if needed.
                await FinishConnectAsync(socket);
            }
            catch { }

            // With HappyEyeballs, success records the family actually used; failure resets the
            // state so the next Prepare recomputes.
            if (GetIPVersion() == 3)
            {
                if (lastError == null)
                {
                    HappyEyeballs.SetSucceeded(true);
                    HappyEyeballs.SetRemoteIPv6(IPAddr.AddressFamily == AddressFamily.InterNetworkV6);
                    owner.FireLog(3, "HappyEyeballs: Connected to remote host with " + (HappyEyeballs.IsRemoteIPv6() ? "IPv6" : "IPv4") + " successfully", "Info");
                }
                else
                {
                    owner.FireLog(3, "Failed to connect to the remote host", "Info");
                    HappyEyeballs.Reset();
                }
            }
        }

        /// <summary>
        /// Pushes every stored option onto a newly connected socket; when setting one fails, the
        /// field is reloaded from the socket so getters show the real value.
        /// </summary>
        private void ApplySocketOptions()
        {
            socket.Blocking = isBlocking;
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0);
            }
            catch { try { debug = (int)socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1;  } catch { } }

            // SetKeepAlive ignores its own socket errors, so the read-back here only runs if
            // something outside its try block throws.
            try { SetKeepAlive(KEEPALIVE); }
            catch { try { KEEPALIVE = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1; } catch { } }

            // RecvBufferSize
            // SndBufferSize
            try
            {
                // Sizes of 2048 bytes or less are never applied, leaving the OS default.
                if (recvBufferSize > 2048)
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, recvBufferSize);
            }
            catch { try { recvBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer); } catch { } }
            try
            {
                if (sendBufferSize > 2048)
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
            }
            catch { try { sendBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer); } catch { } }

            // Linger
            LingerOption lingerOption = null;
            try
            {
                // Same mapping as SetLinger.
                if (linger)
                {
                    if (lingerTime == 0)
                        lingerOption = new LingerOption(false, 0);
                    else
                        lingerOption = new LingerOption(true, lingerTime);
                }
                else
                    lingerOption = new LingerOption(true, 0);

                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
            }
            catch { }
        }

        /// <summary>
        /// Tears down the current socket and resets the buffer state; the field is cleared before
        /// shutdown so running loops comparing against it stop.
        /// </summary>
        protected override async Task OnDetachAsync()
        {
            dataReceived = autoFlush = false;

            Socket current = socket;
            socket = null;

            if (current != null)
            {
                // A socket still being connected is closed without shutdown.
                if (!connecting || current.Connected)
                {
                    try
                    {
                        current.Shutdown(SocketShutdown.Receive);
                    }
                    catch (Exception ex)
                    {
                        ReportError(new MailException(ex));
                    }

                    // While a write is running, it waits for closeState to reach 0 or 2, unless
                    // this is the worker thread itself, which would otherwise wait for itself.
                    while (suppressErrors && closeState != 0 && closeState != 2)
                    {
                        if (workerThread == ThreadUtil.GetCurrentThread())
                            break;
                        await owner.WaitForTimeoutAsync();
                    }

                    try
                    {
                        // The send side is only shut down if the socket still reports connected
                        // after the receive side was closed.
                        if (current.Connected)
                            current.Shutdown(SocketShutdown.Send);
                    }
                    catch (Exception ex)
                    {
                        ReportError(new MailException(ex));
                    }
                }

                try
                {
                    current?.Close();
                }
                catch (Exception ex)
                {
                    ReportError(new MailException(ex));
                }
            }

            // Buffer positions and closeState are reset even when there was no socket.
            readPosition = scanPosition = writePosition = 0;
            closeState = 0;
        }

        /// <summary>
        /// Resolves localHost and prefers an address whose family matches useIPv6, falling back to
        /// the first one; failures are stored in owner.heldError.
        /// </summary>
        private async Task ResolveLocalHostAsync()
        {
            try
            {
                IPHostEntry hostEntry = await Dns.GetHostEntryAsync(localHost);
                localIPAddr = hostEntry.AddressList[0];
                for (int i = 0; i < hostEntry.AddressList.Length; i++)
                {
                    // Example: useIPv6 false and addresses [IPv6, IPv4] select the IPv4 entry;
                    // with no IPv4 entry the IPv6 one stays.
                    if (hostEntry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                    {
                        localIPAddr = hostEntry.AddressList[i];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                owner.heldError = new MailException(ex);
            }
        }

        /// <summary>
        /// Resolves remoteHost the same way as the local host, with the blocking lookup run on the
        /// thread pool.
        /// </summary>
        private async Task ResolveRemoteHostAsync()
        {
            try
            {
                IPHostEntry hostEntry = await Task.Run<IPHostEntry>(ResolveRemoteHostEntry);
                IPAddr = hostEntry.AddressList[0];
                for (int i = 0; i < hostEntry.AddressList.Length; i++)
                {
                    if (hostEntry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                    {
                        IPAddr = hostEntry.AddressList[i];
                        break;
                    }
                }

                // ipVersion 2 lets the chosen address decide IPv6 use and drops a local address of
                // the other family.
                if (ipVersion == 2)
                {
                    useIPv6 = IPAddr.AddressFamily == AddressFamily.InterNetworkV6;
                    if (localIPAddr != null && localIPAddr.AddressFamily != IPAddr.AddressFamily)
                        localIPAddr = null;
                }
            }
            catch (Exception ex)
            {
                owner.heldError = new MailException(ex);
            }

            // Called whether or not the lookup failed, then waiters are woken.
            owner.ThrowPendingError();
            TriggerWaiter();
        }

        /// <summary>
        /// Runs in the background after a would-block send, polling until the socket is writable or
        /// replaced.
        /// </summary>
        private void PollWritable(object state)
        {
            PollState pollState = (PollState)state;
            object expectedSocket = pollState.Socket;

            while (!canWrite)
            {
                // Stops quietly if the connection went away or changed.
                if (socket == null || expectedSocket != socket)
                    return;

                try
                {
                    // Poll waits up to 1000 microseconds, followed by a short pause through
                    // ThreadUtil.WaitOrDelay; poll errors are ignored and the loop retries.
                    canWrite = socket.Poll(1000, SelectMode.SelectWrite);
                    ThreadUtil.WaitOrDelay(base.t, 10);
                }
                catch (Exception)
                {
                }
            }

            // canWrite may have been set by another path while the socket changed; only the
            // matching socket gets signalled.
            if (expectedSocket != socket)
                return;

            canWrite = true;
            // A non-blocking writer isn't waiting, so the owner is told the socket can take data
            // again.
            if (!pollState.isBlocking)
                NotifyOwnerAsync();
            TriggerWaiter();
        }

        /// <summary>
        /// Completes a connect attempt: a connected socket gets options, a first receive and
        /// initialization; otherwise the stored lastError is reported and cleared.
        /// </summary>
        private async Task FinishConnectAsync(object expectedSocket)
        {
            try
            {
                connecting = false;

                if (socket != null && socket.Connected)
                {
                    ApplySocketOptions();
                    // closeState 1 marks the connection open for OnDetachAsync's wait.
                    closeState = 1;

                    await sendLock.WaitAsync(owner.bbu);

                    // Both flags are set so writers may proceed and OnReadyAsync starts the first
                    // receive.
                    canWrite = dataReceived = true;
                    TriggerWaiter();

                    await OnReadyAsync();

                    try
                    {
                        try
                        {
                            // Initialization runs under sendLock so no user data is written before
                            // it finishes; afterwards disposeSignal is completed once and cleared.
                            await InitializeAsync();

                            if (disposeSignal != null)
                            {
                                TaskCompletionSource<int> signal = disposeSignal;
                                if (signal != null)
                                {
                                    signal.TrySetResult(0);
                                    disposeSignal = null;
                                }
                            }
                        }
                        catch (MailException ex)
                        {
                            // Only error 303 with a record file name set and no such file is
                            // handled here; it closes the transform, reports and stops, and every
                            // other MailException is rethrown.
                            if (!(ex.GetCode() == 303 && owner.GetRecordFileName().Length > 0 && !File.Exists(owner.GetRecordFileName())))
                                throw;

                            try
                            {
                                await CloseTransformAsync();
                            }
                            catch { }

                            await ReportErrorAsync(ex);
                            return;
                        }
                    }
                    finally
                    {
                        // Released on every path, including the handled 303 case and rethrown
                        // errors.
                        sendLock.Release();
                    }

                    // A socket replaced during initialization isn't flushed.
                    if (expectedSocket != socket)
                        return;

                    await FlushAsync();
                }
                else
                {
                    // Failure path: the transform is closed, lastError is reported, then cleared
                    // under sendLock so writers don't see it.
                    await CloseTransformAsync();
                    await ReportErrorAsync(lastError);

                    await sendLock.WaitAsync(owner.bbu);
                    lastError = null;
                    sendLock.Release();
                }

                TriggerWaiter();
            }
            catch (Exception ex)
            {
                await ReportErrorAsync(ex as MailException ?? new MailException(ex));
            }
        }

        /// <summary>
        /// Blocking DNS lookup, run on the thread pool by ResolveRemoteHostAsync.
        /// </summary>
        private IPHostEntry ResolveRemoteHostEntry()
        {
            return Dns.GetHostEntry(remoteHost);
        }

        /// <summary>
        /// Identifies the socket a background poll belongs to and whether its writer is still
        /// waiting.
        /// </summary>
        private sealed class PollState
        {
            public object Socket = null;
            public bool isBlocking = false;

            public PollState(object socket, bool blocking)
            {
                Socket = socket;
                isBlocking = blocking;
            }
        }

        /// <summary>
        /// Caches a HappyEyeballs decision for one local and remote host pair: whether a connect
        /// already succeeded, which family won and which addresses to reuse.
        /// </summary>
        private sealed class HappyEyeballsState
        {
            private string localHost = "";
            private string remoteHost = "";
            private bool succeeded = false;
            private bool remoteIPv6 = false;
            public IPAddress WinningLocalAddress = null;
            public IPAddress WinningRemoteAddress = null;

            public bool IsSucceeded()
            {
                return succeeded;
            }

            public void SetSucceeded(bool value)
            {
                succeeded = value;
            }

            public bool IsRemoteIPv6()
            {
                return remoteIPv6;
            }

            public void SetRemoteIPv6(bool value)
            {
                remoteIPv6 = value;
            }

            public IPAddress GetWinningLocal()
            {
                return WinningLocalAddress;
            }

            public IPAddress GetWinningRemote()
            {
                return WinningRemoteAddress;
            }

            /// <summary>
            /// Recomputes only when either host string changed, clearing the winning addresses;
            /// unchanged hosts keep the earlier result.
            /// </summary>
            public void Prepare(string local, string remote)
            {
                if (!localHost.Equals(local) || !remoteHost.Equals(remote))
                {
                    localHost = local;
                    remoteHost = remote;
                    WinningLocalAddress = null;
                    WinningRemoteAddress = null;

                    bool noLocal = local.Length == 0;
                    bool localIsIPv4 = IsIPv4Literal(local);
                    bool localIsIPv6 = IsIPv6Literal(local);
                    bool remoteIsIPv4 = IsIPv4Literal(remote);
                    bool remoteIsIPv6 = IsIPv6Literal(remote);

                    // Example: no local host and remote "::1" gives succeeded true and remoteIPv6
                    // true, so OnOpenAsync skips TryConnect.
                    if (noLocal && (remoteIsIPv4 | remoteIsIPv6))
                    {
                        succeeded = true;
                        remoteIPv6 = remoteIsIPv6;
                    }
                    else if (!noLocal && (localIsIPv4 | localIsIPv6 | remoteIsIPv4 | remoteIsIPv6))
                    {
                        succeeded = true;
                        remoteIPv6 = remoteIsIPv6;
                    }
                    else
                    {
                        // Two host names with no literal mark the pair as not yet decided, so
                        // OnOpenAsync tries TryConnect first.
                        succeeded = false;
                        remoteIPv6 = true;
                    }
                }
            }

            /// <summary>
            /// Emptying the hosts makes the next Prepare recompute for any non-empty remote host.
            /// </summary>
            public void Reset()
            {
                succeeded = false;
                remoteIPv6 = false;
                localHost = "";
                remoteHost = "";
            }

            /// <summary>
            /// Resolves both hosts with ResolveAddress(..., true), then binds and connects
            /// synchronously; on success the addresses are kept as winners and the connected socket
            /// is returned, otherwise null.
            /// </summary>
            public Socket TryConnect(int localPort, int remotePort, bool reuseAddress)
            {
                // With no local host the bind uses IPv6Any.
                IPAddress localAddress = IPAddress.IPv6Any;
                IPAddress remoteAddress = null;
                try
                {
                    if (!StringUtil.IsNullOrEmpty(localHost))
                        localAddress = ThreadUtil.ResolveAddress(localHost, true);
                    remoteAddress = ThreadUtil.ResolveAddress(remoteHost, true);

                    Socket socket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    if (reuseAddress)
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                    socket.Bind(new IPEndPoint(localAddress, localPort));
                    socket.Connect(new IPEndPoint(remoteAddress, remotePort));

                    // On success remoteIPv6 is set to true without checking the resolved family.
                    remoteIPv6 = true;
                    succeeded = true;
                    WinningLocalAddress = localAddress;
                    WinningRemoteAddress = remoteAddress;
                    return socket;
                }
                catch (Exception)
                {
                    // Any failure during resolve, bind or connect returns null; a socket created
                    // before the failure isn't kept.
                    remoteIPv6 = false;
                    return null;
                }
            }

            /// <summary>
            /// True only for a non-empty string that parses as an IPv6 address.
            /// </summary>
            private bool IsIPv6Literal(string host)
            {
                if (host.Length == 0)
                    return false;

                IPAddress address = null;
                if (!IPAddress.TryParse(host, out address))
                    return false;
                return address.AddressFamily == AddressFamily.InterNetworkV6;
            }

            /// <summary>
            /// True only for a non-empty string that parses as an IPv4 address.
            /// </summary>
            private bool IsIPv4Literal(string host)
            {
                if (host.Length == 0)
                    return false;

                IPAddress address = null;
                if (!IPAddress.TryParse(host, out address))
                    return false;
                return address.AddressFamily == AddressFamily.InterNetwork;
            }
        }
    }
}
