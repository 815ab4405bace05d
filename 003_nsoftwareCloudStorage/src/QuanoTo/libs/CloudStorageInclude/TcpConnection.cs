using System;

using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.IO;

namespace BlobStorage
{
    internal sealed class TcpConnection    : BufferedSocket, IConnectionOwner
    {
        private object remoteResolveToken = null;
        private IPAddress remoteAddress = null;
        private object localResolveToken = null;
        private IPAddress localAddress = null;
        private HappyEyeballsHelper happyEyeballs = null;
        private string remoteHost = "";
        private int remotePort = 0;
        private bool useIPv6 = false;
        private int ipVersion = 0;
        private string localHost = "";
        private int localPort = 0;
        /// <summary>
        /// Systems with a major version below 6 get 64 KiB for both buffers. Later ones get 1 MiB
        /// for receive and 256 KiB for send.
        /// </summary>
        private int receiveBufferSize = EnvironmentInfo.GetOsMajorVersion() < 6 ? 65536 : 1048576;
        private int sendBufferSize = EnvironmentInfo.GetOsMajorVersion() < 6 ? 65536 : 262144;
        private bool linger = true;
        private int lingerTime = 0;
        private bool debug = false;
        private bool keepAlive = false;
        private int keepAliveTime = 0;
        private int keepAliveInterval = 0;
        private bool connecting = false;
        private System.AsyncCallback receiveCallback = null;
        private System.Threading.WaitCallback resolveRemoteCallback = null;
        private System.Threading.WaitCallback resolveLocalCallback = null;
        private System.Threading.WaitCallback waitWritableCallback = null;
        private System.Threading.WaitCallback connectCallback = null;
        public int pollTimeoutMs = 1000;
        public int writeWaitMs = -1;

        internal TcpConnection(ISslCertificateSettings owner, Socket socket, object state) : 
                base(owner, socket, state)
        
        {
            // Delegates are created once and reused for every receive and pool work item.
            receiveCallback = new System.AsyncCallback(this.OnReceiveCompleted);
            resolveLocalCallback = new System.Threading.WaitCallback(this.ResolveLocalHost);
            resolveRemoteCallback = new System.Threading.WaitCallback(this.ResolveRemoteHost);
            waitWritableCallback = new System.Threading.WaitCallback(this.WaitWritable);
            connectCallback = new System.Threading.WaitCallback(this.ConnectWorker);
        }
        
        public override void DisposeCore(bool disposing){
            base.DisposeCore(disposing);
        }
        
        /// <summary>
        /// While connected the actual endpoint is returned, before that the configured value. Cast
        /// errors are wrapped in MailProtocolException.
        /// </summary>
        public string GetRemoteHost() {
            lock (SyncRoot) {
                if (this.ActiveSocket != null && this.ActiveSocket.RemoteEndPoint != null) {
                    try {
                        return ((IPEndPoint) this.ActiveSocket.RemoteEndPoint).Address.ToString();
                    } catch (System.Exception ex) {
                        throw new MailProtocolException(ex);
                    }
                }
                
                return this.remoteHost;
            }
        }
        
        /// <summary>
        /// Allowed only while there is no socket, and null becomes "". A literal address is used
        /// directly. A name is resolved on a pool thread while this thread loops on
        /// Handler.DoEvents, until remoteAddress is set or PendingError holds the failure.
        /// </summary>
        public void SetRemoteHost(System.String host){
            lock(SyncRoot) {
                if(ActiveSocket != null) {
                    throw new MailProtocolException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
                }
                
                remoteHost = host != null ? host : "";
                this.remoteAddress = null; //The ip Address
                
                if(remoteHost.Length == 0) {
                    return;
                }
                
                if (IPAddress.TryParse(remoteHost, out this.remoteAddress)) {
                    // With ipVersion 2 the family follows the address. A local address of the
                    // other family is dropped, so BeginConnect picks the matching wildcard.
                    if (ipVersion == 2) {
                        useIPv6 = this.remoteAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
                        if (localAddress != null && localAddress.AddressFamily != this.remoteAddress.AddressFamily) localAddress = null;
                    }
                    return;
                }

                this.remoteAddress = null;

                // Each call gets a fresh token, and a resolve worker whose token no longer matches
                // returns without writing. Clearing it in finally makes a late worker do nothing.
                this.remoteResolveToken = new object();

                try {
                    this.Handler.PrepareWait();
                    
                    ThreadPool.QueueUserWorkItem(this.resolveRemoteCallback, this.remoteResolveToken);
                
                    while(this.remoteAddress == null && this.Handler.PendingError == null) {
                        this.Handler.DoEvents();
                    }
                } finally {
                    this.remoteResolveToken = null;
                }
            }
        }
        
        public int GetRemotePort() {
            lock (SyncRoot) {
                if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null) {
                    try {
                        return ((IPEndPoint) ActiveSocket.RemoteEndPoint).Port;
                    } catch (System.Exception ex) {
                        throw new MailProtocolException(ex);
                    }
                }
                
                return remotePort;
            }
        }
        
        /// <summary>
        /// Falls back to the machine's host name when no LocalHost is set.
        /// </summary>
        public string GetLocalHost() {
            lock (SyncRoot) {
                
                if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null) {
                    try {
                        return ((IPEndPoint) ActiveSocket.LocalEndPoint).Address.ToString();
                    } catch (System.Exception ex) {
                        throw new MailProtocolException(ex);
                    }
                }
                
                if (localHost.Length > 0) {
                    return localHost;
                }
                
                return Dns.GetHostName();
            }
        }
        
        /// <summary>
        /// Resolves a name the same way as SetRemoteHost. An empty value leaves localAddress null,
        /// which BeginConnect turns into the wildcard address.
        /// </summary>
        public void SetLocalHost(string value) {

            lock (SyncRoot) {
                if(ActiveSocket != null) {
                    String msg = "Cannot change the LocalHost at this time. A connection is in progress.";
                    throw new MailProtocolException(1119, msg);
                }
                
                if (value == null) {
                    value = "";
                }
                
                localHost = value;
                localAddress = null;
                
                if(localHost.Length == 0) {
                    return;
                }
                
                if (IPAddress.TryParse(localHost, out localAddress)) {
                    return;
                }

                this.localResolveToken = new object();
                
                try {
                    this.Handler.PrepareWait();
                    
                    ThreadPool.QueueUserWorkItem(this.resolveLocalCallback, this.localResolveToken);
                    
                    while(localAddress == null && this.Handler.PendingError == null) {
                        this.Handler.DoEvents();
                    }
                } finally {
                    this.localResolveToken = null;
                }
            }
        }
        
        public int GetLocalPort() {
            lock (SyncRoot) {
                if(ActiveSocket != null && ActiveSocket.LocalEndPoint != null) {
                    try {
                        return ((IPEndPoint) ActiveSocket.LocalEndPoint).Port;
                    } catch (System.Exception ex) {
                        throw new MailProtocolException(ex);
                    }
                }
                
                return localPort;
            }
        }
        
        public void SetRemotePort(int port){
            lock(SyncRoot) {
                if(ActiveSocket == null) {
                    remotePort = port;
                    return;
                } else {
                    String msg = "Cannot change the RemotePort at this time. A connection is in progress.";
                    throw new MailProtocolException(100, msg);
                }
            }
        }
        
        public void SetLocalPort(int port){
            lock(SyncRoot) {
                if(ActiveSocket != null) {
                    String msg = "Cannot change the LocalPort at this time. A connection is in progress.";
                    throw new MailProtocolException(106, msg);
                }
                
                localPort = port;
            }
        }
        
        /// <summary>
        /// Maps only to versions 0 and 1 and leaves the happy-eyeballs helper as it is.
        /// </summary>
        public void SetIPv6Enabled(bool value){
            useIPv6 = value;
            ipVersion = value ? 1 : 0;
        }
        
        public bool IsIPv6Enabled() {
            return useIPv6;
        }
        
        /// <summary>
        /// Only 0 to 3 are accepted. 1 and 2 start with IPv6; with 2 the family is then taken from
        /// the resolved remote address. 3 creates the HappyEyeballsHelper that BeginConnect uses;
        /// any other value drops it.
        /// </summary>
        public void SetIPVersion(int value){
            if (value != 0 && value != 1 && value != 2 && value != 3) throw new Exception("Invalid IPVersion value."); 
            ipVersion = value;
            useIPv6 = (value == 1 || value == 2);
            happyEyeballs = (ipVersion == 3) ? new HappyEyeballsHelper() : null;
        }
        
        public int GetIPVersion(){
            return ipVersion;
        }
        
        public int GetBufferLength(){
            lock (SyncRoot) {
                return ReceiveBuffer.Length;
            }
        }
        
        /// <summary>
        /// Unlike SetReceiveBufferSizeOption, this also reallocates ReceiveBuffer and SinkBuffer to
        /// value bytes, so it is refused on a connected socket. A socket that exists but is not
        /// connected gets the option at once.
        /// </summary>
        public void SetReceiveBufferSize(int value){
            lock (SyncRoot) {
                if(ActiveSocket != null && ActiveSocket.Connected) {
                    throw new MailProtocolException(00, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
                }
                
                if(ActiveSocket != null) ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
                receiveBufferSize = value;
                ReceiveBuffer = new byte[value];
                SinkBuffer = new byte[value];
            }
        }
       
        /// <summary>
        /// Only sizes above 2048 reach a connected socket, and errors are ignored. The value is
        /// always stored for the next connect.
        /// </summary>
        public void SetReceiveBufferSizeOption(int value){
            lock (SyncRoot) {
                if(ActiveSocket != null && ActiveSocket.Connected) {
                    try {
                        if(value > 2048) {
                            ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
                        }
                    } catch {}
                }
                
                receiveBufferSize = value;
            }
        }
        
        public int GetReceiveBufferSize(){
            lock(SyncRoot) {
                return receiveBufferSize;
            }
        }
        
        public void SetSendBufferSize(int value){
            lock (SyncRoot) {
                if (ActiveSocket != null && ActiveSocket.Connected) {
                    try {
                        if (value > 2048) {
                            ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
                        }
                    } catch {}
                }

                sendBufferSize = value;
            }
        }
        
        public int GetSendBufferSize(){
            lock(SyncRoot) {
                return sendBufferSize;
            }
        }
        
        public void SetOutOfBandInline(bool value){
            lock(SyncRoot) {
                if(this.IsReadyState()) {
                    try {
                        ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0);
                    } catch (System.Exception ex) {
                        string msg = "Could not set OutOfBand: " + ex.Message;
                        throw new MailProtocolException(202, msg);
                    }
                }
            }
        }
        
        public bool GetOutOfBandInline() {
            lock(SyncRoot) {
                if(IsReadyState()) {
                    return (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
                }
                
                return false;
            }
        }
        
        /// <summary>
        /// The mapping is inverted from the flag's name. Linger on with lingerTime 0 turns
        /// SO_LINGER off, so Close returns at once. Linger on with a time makes Close wait up to
        /// that many seconds. Linger off sets lingering with timeout 0, an abortive close that
        /// resets the connection.
        /// </summary>
        public void SetLinger(bool value){
            lock(SyncRoot) {
                if(ActiveSocket != null && ActiveSocket.Connected) {
                    try {
                        LingerOption lo = null;
                        
                        if(value) {
                            if(lingerTime == 0) {
                                lo = new LingerOption(false, 0);
                            } else {
                                lo = new LingerOption(true, lingerTime);
                            }
                        } else {
                            lo = new LingerOption(true, 0);
                        }
                        
                        ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);
                    } catch {}
                }
                
                linger = value;
            }
        }
        
        public bool GetLingerEnabled() {
            lock(SyncRoot) {
                return linger;
            }
        }
        
        /// <summary>
        /// Reapplies the current flag so the new time reaches a connected socket.
        /// </summary>
        public void SetLingerTime(int value){
            this.lingerTime = value;
            this.SetLinger(linger);
        }
        
        public int GetLingerTime(){
            lock(SyncRoot) {
                return this.lingerTime;
            }
        }
        
        /// <summary>
        /// Applied only to a connected socket and socket errors are ignored. Otherwise the value is
        /// kept for ApplySocketOptions on connect.
        /// </summary>
        public void SetKeepAlive(bool value){
            lock (SyncRoot) {
                if(ActiveSocket != null && ActiveSocket.Connected) {
                    try {
                        // With a custom time or interval on Windows, the tcp_keepalive structure
                        // is passed as three UInt32 values in machine byte order: on/off, idle
                        // time in ms and probe interval in ms. Unset values default to 7200000 ms
                        // (2 hours) and 1000 ms.
                        if(ProviderBase.IsWindowsOs() && value && (this.keepAliveTime > 0 || this.keepAliveInterval > 0)) {
                            byte[] lpInBuffer = new byte[12];
                            
                            BitConverter.GetBytes((UInt32) (value ? 1 : 0)).CopyTo(lpInBuffer, 0);
                            BitConverter.GetBytes((UInt32) (this.keepAliveTime > 0 ? keepAliveTime : 7200000)).CopyTo(lpInBuffer, 4);
                            BitConverter.GetBytes((UInt32) (this.keepAliveInterval > 0 ? keepAliveInterval : 1000)).CopyTo(lpInBuffer, 8);

                            ActiveSocket.IOControl(IOControlCode.KeepAliveValues, lpInBuffer, null);
                         } else {
                            ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
                        }
                    } catch {}
                }
                
                keepAlive = value;
            }
        }
        
        public bool IsKeepAliveEnabled() {
            lock(SyncRoot) {
                return keepAlive;
            }
        }
        
        public void SetKeepAliveTime(int value){
            lock(SyncRoot) {
                this.keepAliveTime = value;
                
                // A positive time or interval turns keep-alive on. Values of zero or less for both
                // leave the current flag. Example: keepAlive false, interval 0, time 5000 enables
                // it; time 0 leaves it off.
                this.SetKeepAlive(!(value <= 0 && this.keepAliveInterval <= 0) || keepAlive);
            }
        }
        
        public int GetKeepAliveTime(){
            lock(SyncRoot) {
                return this.keepAliveTime;
            }
        }
        
        public void SetKeepAliveInterval(int value){
            lock(SyncRoot) {
                this.keepAliveInterval = value;
                
                this.SetKeepAlive(!(this.keepAliveTime <= 0 && value <= 0) || keepAlive);
            }
        }
        
        public int GetKeepAliveInterval(){
            lock(SyncRoot) {
                return this.keepAliveInterval;
            }
        }
        
       public void SetDebug(bool value){
            lock(SyncRoot) {             
                if(ActiveSocket != null && ActiveSocket.Connected) {
                    try {
                        ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
                    } catch {}
                }
                
                debug = value;
            }
        }
       
        public bool GetDebug(){
            lock(SyncRoot) {
                return debug;
            }
        }
        
        /// <summary>
        /// The value is kept in BlockingEnabled, which ApplySocketOptions applies on connect.
        /// </summary>
        public void SetBlocking(bool value){
            lock (SyncRoot) {
                if(this.IsReadyState()) {
                    ActiveSocket.Blocking = value;
                }

                BlockingEnabled = value;
            }
        }
        
        public bool GetBlocking() {
            lock (SyncRoot) {
                if (ActiveSocket != null) {                 
                    return ActiveSocket.Blocking;
                }
                                
                return BlockingEnabled;
            }
        }
        
        public bool IsSocketOpen(){
            return this.HasPendingBytes();
        }
        
        /// <summary>
        /// HasData2 is cleared before a receive is posted, so another call does not post a second
        /// one while it runs.
        /// </summary>
        public override void OnReady() {
            if(!HasData2) {
                return;
            }
            
            int freeSpace = this.GetFreeSpace();
            
            if(freeSpace > 0) {
                HasData2 = false;
                byte[] buffer = ReceiveBuffer;
                int offset = WritePosition;
                
                // Data already pending in Sink is copied into ReceiveBuffer at WritePosition
                // instead of reading the socket. Otherwise the socket fills SinkBuffer from offset
                // 0 at its full length.
                if(Sink != null) {
                    if(Sink.HasPendingData()) {
                        int read = Sink.ReadInto(buffer, offset, freeSpace);
                        Handler.ReportData(1, buffer, offset, read);
                        WritePosition = this.WrapIndex(WritePosition, read);
                        HasData2 = true;
                        this.ProcessIncoming();
                        return;
                    }
                                        
                    buffer = SinkBuffer;
                    offset = 0;
                    freeSpace = SinkBuffer.Length;
                }

                try {
                    ActiveSocket.BeginReceive(buffer, offset, freeSpace, SocketFlags.None, receiveCallback, ActiveSocket);
                } catch (System.Exception ex) {
                    this.ReportError(new MailProtocolException(ex));

                    // After a failed BeginReceive, a paused connection with bytes left is marked
                    // Pending; otherwise it is marked disconnected.
                    try {
                        if (this.Paused && this.IsSocketOpen()) {
                            this.Pending = true;
                        } else {
                            this.SetConnected(false, false);
                        }
                    } catch { }
                }
            }
        }
        
        /// <summary>
        /// Does nothing for null or empty data or when not ready. Send errors become
        /// MailProtocolException 0.
        /// </summary>
        public void SendUrgentData(byte[] data){
            if (data == null || data.Length == 0 || !IsReadyState()) return;
            
            try {
                ActiveSocket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
            } catch (System.Exception ex) {
                string msg = "Error sending TCP urgent data: " + ex.Message ;
                throw new MailProtocolException(0, msg);
            }
        }
        
        public override void WriteRaw(byte[] data, int offset, int count, int mode, bool blocking){
            // PendingSize counts only the bytes sent by this call. It is reset here and grows with
            // each partial send.
            PendingSize = 0;
            
            try {
                Disposed2 = true;
                
                WorkerThread = PlatformUtil.GetCurrentThread();
                
                Socket socket = ActiveSocket;
                
                while (count > 0) {
                    lock (SyncRoot) {                        
                        // Poll's timeout is in microseconds, so the default pollTimeoutMs of 1000
                        // waits 1 ms per try. The loop runs only for blocking writes. It stops
                        // once the socket is writable, an error is recorded, or ActiveSocket has
                        // been replaced or cleared.
                        while (LastError == null & blocking && ActiveSocket != null && (object) socket == (object) ActiveSocket) {           
                            if ( ActiveSocket.Poll(pollTimeoutMs, SelectMode.SelectWrite) ) break;
                            if (writeWaitMs > 0) Handler.DoEventsFor(writeWaitMs); else Handler.DoEvents();
                        }
                        
                        if( LastError != null ) {
                            throw LastError;
                        }
                        
                        this.WaitForLimit();
                        
                        // The captured socket is compared by reference, so a reconnect during the
                        // wait fails this write with 1117 instead of sending on the new
                        // connection.
                        if ((object) socket != (object) ActiveSocket || ActiveSocket == null) {
                            throw new MailProtocolException(1117, "Action impossible while not connected.");
                        }
                    }

                    try {
                        int sent = ActiveSocket.Send(data, offset, count, SocketFlags.None);
                        ((ITimeoutSettings) Handler).Throttle(sent);

                        // Every mode except 1 reports the sent bytes through NotifyCommand.
                        if (mode != 1) {
                            byte[] sentBytes;

                            if (sent < data.Length) {
                                sentBytes = ByteSlicer.Slice(data, offset, sent);
                            } else {
                                sentBytes = data;
                            }
                            NotifyCommand(sent, sentBytes);
                        }

                        PendingSize += sent;
                        offset += sent;
                        count -= sent;

                        lock(SyncRoot) {
                            this.LastTick = Clock2.GetTicks();
                            bytesInWindow += sent;
                        }
                        
                        // A non-blocking call sends at most once and may return with bytes left.
                        // PendingSize tells how many went out.
                        if (!blocking) {
                            break;
                        }
                    } catch (System.Exception ex) {
                        // 10035 is WSAEWOULDBLOCK: the send buffer is full and the write is
                        // retried once WaitWritable sees the socket writable. Any other error
                        // tears the connection down if it is still connected, then is rethrown.
                        if (!(ex is System.Net.Sockets.SocketException && MailProtocolException.ErrorCodeOf(ex) == 10035)) {
                            MailProtocolException error = new MailProtocolException(ex);
                            
                            lock(SyncRoot) {
                                Disposed2 = false;
                                
                                if (ActiveSocket != null && ActiveSocket.Connected) {
                                    this.ResetState();
                                    this.ReportError2(error);
                                }
                            }
                        
                            throw error;
                        } else {
                            lock (SyncRoot) {
                                // WaitWritable runs on a pool thread and sets WouldBlock to true
                                // once the socket polls writable. A blocking write loops on
                                // DoEvents until then and clears the flag before retrying the same
                                // offset and count. A non-blocking write throws 135 at once.
                                PendingSend pending = new PendingSend(this.ActiveSocket, blocking);
                                ThreadPool.QueueUserWorkItem(waitWritableCallback, pending);
                                
                                if (!blocking) {
                                    NotifyWouldBlock();
                                    throw new MailProtocolException(135, "Operation would block.");
                                }
                                
                                while (!WouldBlock) {
                                    try {
                                        Handler.DoEvents();
                                    } catch (System.Exception exception) {
                                        // Marks the pending send non-blocking, so the still
                                        // running WaitWritable takes its non-blocking path after
                                        // this write has given up.
                                        pending.blocking = false;
                                        throw exception;
                                    }
                                }

                                WouldBlock = false;
                            }
                        }
                    }
                }
                
                WouldBlock = true;
            } finally {
                // Clearing Disposed2 and WorkerThread here ends the wait in ResetState, which
                // loops while Disposed2 is set.
                Disposed2 = false;
                WorkerThread = null;
            }
        }
        
        /// <summary>
        /// Stream positions are reset first, so they are cleared even when the address check below
        /// fails.
        /// </summary>
        protected override void BeginConnect(){
            Handler.PendingError = null;
            this.BufferStart = this.ReadPosition = this.WritePosition = State2 = 0; //set stream positions
 
            // remoteAddress is null when no RemoteHost was set or resolution failed. The message
            // names FirewallHost when Handler uses a firewall.
            if (this.remoteAddress == null) {
                if (Handler.UsesFirewall()) throw new MailProtocolException(102, "The FirewallHost address is invalid.");
                throw new MailProtocolException(102, "The RemoteHost address is invalid.");
            }
                        
            //Setup the remoteip and localip addresses
            if(localAddress == null) {
                localAddress = useIPv6 ? System.Net.IPAddress.IPv6Any : System.Net.IPAddress.Any;
            }

            // The wildcard is switched to the family in use, so the bind in ConnectWorker matches
            // the remote address family.
            if (localAddress == System.Net.IPAddress.IPv6Any && !useIPv6) {
                localAddress = System.Net.IPAddress.Any;
            } else if (localAddress == System.Net.IPAddress.Any && useIPv6) {
                localAddress = System.Net.IPAddress.IPv6Any;
            }

            // A socket supplied in Connection is taken over and the field cleared, so it is used
            // once. ReuseAddress is not set on it here.
            if (Connection != null) {
                ActiveSocket = Connection;
                Connection = null;
            } else {
                //Create the socket for communication
                if (this.GetIPVersion() == 3) {
                    Handler.FireLog(3, "HappyEyeballs: Local Address: " + localHost + ", Remote Address: " + remoteHost, "Info");
                    happyEyeballs.SetAddresses(localHost, remoteHost);
                    
                    // A helper that counts as resolved supplies its stored addresses when it has
                    // them, otherwise the connection keeps its own. An unresolved helper makes
                    // TryConnect attempt a blocking connect. If that fails, both names are
                    // resolved again and the plain connect below is used.
                    if (happyEyeballs.HasResolvedAddress()) {
                        if (happyEyeballs.GetRemoteAddress() != null) {
                            this.remoteAddress = happyEyeballs.GetRemoteAddress();
                            localAddress = happyEyeballs.GetLocalAddress();
                        }
                        
                        Handler.FireLog(3, "HappyEyeballs: Connect to remote host with " + (happyEyeballs.IsIPv6Resolved() ? "IPv6" : "IPv4") , "Info");
                    } else {
                        ActiveSocket = happyEyeballs.TryConnect(localPort, remotePort, this.IsFlushing());
                        if (this.ActiveSocket == null) {
                            Handler.FireLog(3, "HappyEyeballs: Failed to connected to remote host with IPv6", "Info");
                            try {
                                IPAddress local = ByteSlicer.IsNullOrEmpty(localHost) ? System.Net.IPAddress.Any : PlatformUtil.ResolveHostAddress(localHost, false);
                                IPAddress remote = PlatformUtil.ResolveHostAddress(remoteHost, false);
                                
                                this.remoteAddress = remote;
                                localAddress = local;
                            } catch (System.Exception) {}
                        } else {
                            Handler.FireLog(3, "HappyEyeballs: Connected to remote host with IPv6 successfully", "Info");
                        }
                    }
                }
                
                // A new socket of remoteAddress's family is created unless TryConnect returned a
                // connected one.
                if (ActiveSocket == null || !ActiveSocket.Connected) {
                    ActiveSocket = new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                }
                
                if (this.IsFlushing()) {
                    ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress , 1);
                }
            }
            
            //Only do this if we aren't already connected by an outside socket (or by HappyEyeballs)
            if(!ActiveSocket.Connected) {
                ThreadPool.QueueUserWorkItem(connectCallback, ActiveSocket);
            } else OnConnected(ActiveSocket);
        }
        
        /// <summary>
        /// Runs on a pool thread and returns at once if the socket it was queued for is no longer
        /// ActiveSocket. Bind and connect failures go into LastError instead of being thrown.
        /// OnConnected reports them, because the socket is then not connected.
        /// </summary>
        private void ConnectWorker(object state){
            lock (SyncRoot) {
                if(!(state == this.ActiveSocket)) {
                    return;
                }
                
                connecting=true;
            }
                
            try {
                if (!ActiveSocket.Connected) {
                    if (localPort == 0 && IsReceiving()) {
                        bool bound = false;
                        // With no fixed local port and IsReceiving() true, a port below 1000 is
                        // searched, starting at 512 plus ticks modulo 300. Example: ticks % 300 =
                        // 250 gives 762, and ports 762 to 999 are tried in order, 238 in all. If
                        // every one fails, error 5001 is stored.
                        int port = 512 + (int) (Clock2.GetTicks() % 300);
                        
                        while (!bound && port < 1000 ) {
                            try {
                                ActiveSocket.Bind(new IPEndPoint(localAddress, port));
                                bound = true;
                            } catch (System.Net.Sockets.SocketException) {
                                ((ITimeoutSettings) Handler).Throttle(0);
                            }
                            
                            port++;
                        }
                        
                        if (!bound) {
                            LastError = new MailProtocolException(5001 , "All addresses are in use at this moment.");
                        }
                    } else {
                        try {
                            ActiveSocket.Bind(new IPEndPoint(localAddress, localPort));
                        } catch (System.Exception ex) {
                            // On Mono a failed bind to port 0 is ignored; Connect then picks the
                            // local endpoint itself.
                            if (ProviderBase.IsMonoRuntime() && localPort == 0) {
                            } else {
                                if (localPort == 0) {
                                    LastError = new MailProtocolException(ex, 5001, String.Format("Could not bind to LocalAddress ({0}). Error: {1}", localAddress, ex.Message));
                                } else {
                                    LastError = new MailProtocolException(ex, 5001, String.Format("Could not bind to LocalAddress or LocalPort ({0}:{1}). Error: {2}", localAddress, localPort, ex.Message));
                                }
                            }
                        }
                    }
                    
                    if (LastError == null) {
                        try {
                            ActiveSocket.Connect(new IPEndPoint(remoteAddress, remotePort));
                        } catch (System.Exception ex) {
                            LastError = new MailProtocolException(ex, 700, "Connection failed: " + ex.Message);
                        }
                    }
                }
                
                // UserBuffer gets ReceiveBuffer's length only when Handler.KeepUserBuffer is set.
                UserBuffer = Handler.KeepUserBuffer ? new byte[ReceiveBuffer.Length] : null;
                OnConnected(ActiveSocket);
            } catch {}
               
            if (this.GetIPVersion() == 3) {
                if (LastError == null) {
                    happyEyeballs.SetResolved(true);
                    happyEyeballs.SetIPv6Resolved(remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
                    Handler.FireLog(3, "HappyEyeballs: Connected to remote host with " + (happyEyeballs.IsIPv6Resolved() ? "IPv6" : "IPv4") + " successfully", "Info");
                } else {
                    Handler.FireLog(3, "Failed to connect to the remote host", "Info");
                    happyEyeballs.Reset();
                }
            }
            
        }

        /// <summary>
        /// Runs once the socket is connected. Each option is tried on its own. When setting one
        /// fails, the field is read back from the socket so the getters show what is in effect.
        /// Buffer sizes of 2048 or less are never applied, which leaves the system default.
        /// </summary>
        private void ApplySocketOptions() {
            ActiveSocket.Blocking = BlockingEnabled;

            try {
                ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0);
            } catch {
                try {
                    debug = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug ) == 1;
                } catch {}
            }

            try {
                this.SetKeepAlive(keepAlive);
            } catch {
                try {
                    keepAlive = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;
                } catch {}
            }

            try {
                if(receiveBufferSize > 2048) {
                    ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
                }
            } catch {
                try {
                    receiveBufferSize = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
                } catch {}
            }

            try {
                if(sendBufferSize > 2048) {
                    ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
                }
            } catch {
                try {
                    sendBufferSize = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
                } catch {}
            }

            LingerOption lo;

            try {
                if (linger) {
                    if (lingerTime == 0) {
                        lo = new LingerOption(false, 0);
                    } else {
                        lo = new LingerOption(true, lingerTime);
                    }
                } else {
                    lo = new LingerOption(true, 0);
                }
                ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);
            } catch {}
        }
                
        /// <summary>
        /// Receive is shut down first. Send is shut down only after a WriteRaw in progress
        /// (Disposed2 set) has finished. The socket is then closed and the stream positions are
        /// reset.
        /// </summary>
        protected override void ResetState(){
            HasData2 = false;
            AutoFlush = false;
            if (ActiveSocket != null) {
                // A socket that is still connecting is only closed, not shut down.
                if (!connecting || ActiveSocket.Connected) {
                    try {
                        ActiveSocket.Shutdown(SocketShutdown.Receive);
                    } catch (System.Exception ex) {
                        ReportError(new MailProtocolException(ex));
                    }

                    // The wait also ends when State2 is 0 or 2. WorkerThread is the thread inside
                    // WriteRaw, which calls ResetState itself on a send error; waiting there would
                    // never end.
                    while (this.Disposed2 && this.State2 != 0 && this.State2 != 2) {
                        if (WorkerThread == PlatformUtil.GetCurrentThread()) break;
                        Handler.DoEvents();
                    }

                    try {
                        ActiveSocket.Shutdown(SocketShutdown.Send);
                    } catch (System.Exception ex) {
                        ReportError(new MailProtocolException(ex));
                    }
                }

                try {
                    ActiveSocket.Close();
                } catch(System.Exception ex) {
                    ReportError(new MailProtocolException(ex));
                }
                
                ActiveSocket = null;
            }
            
            this.BufferStart = this.ReadPosition = this.WritePosition = State2 = 0;
        }
        
        /// <summary>
        /// Uses the same selection rule as ResolveRemoteHost and acts only for the current token.
        /// </summary>
        private void ResolveLocalHost(object token){
            lock(SyncRoot) {
                if(!(token == localResolveToken)) return;
                
                try {
                    IPHostEntry entry  = Dns.GetHostEntry(localHost);

                    this.localAddress = entry.AddressList[0];

                    for (int i = 0; i < entry.AddressList.Length; i++) {
                        if (entry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
                            this.localAddress = entry.AddressList[i];
                            break;
                        }
                    }
                } catch (System.Exception ex) {
                    Handler.PendingError = new MailProtocolException(ex);
                }
                
                this.localResolveToken = null;
                PlatformUtil.PulseAllWaiters(SyncRoot);
            }
        }
        
        /// <summary>
        /// The first address serves as a fallback and the first one of the preferred family
        /// replaces it. Example: [IPv6, IPv4] with useIPv6 false gives the IPv4 entry. An empty
        /// list throws, and the error lands in PendingError, which ends the caller's wait.
        /// </summary>
        private void ResolveRemoteHost(object token){
            lock(SyncRoot) {
                if(!(token == remoteResolveToken)) return;
                
                try {
                    //at this point we know its not an ip
                    IPHostEntry entry  = Dns.GetHostEntry(remoteHost);

                    this.remoteAddress = entry.AddressList[0];

                    for (int i = 0; i < entry.AddressList.Length; i++) {
                        if (entry.AddressList[i].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
                            this.remoteAddress = entry.AddressList[i];
                            break;
                        }
                    }

                    if (this.ipVersion == 2) {
                        this.useIPv6 = this.remoteAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
                        if (localAddress != null && localAddress.AddressFamily != this.remoteAddress.AddressFamily) localAddress = null;
                    }
                } catch (System.Exception ex) {
                    Handler.PendingError = new MailProtocolException(ex);
                }

                PlatformUtil.PulseAllWaiters(SyncRoot);
            }
        }
        
        /// <summary>
        /// The callback runs on a pool thread, so the configured culture names are applied to it.
        /// An invalid name is ignored.
        /// </summary>
        private void OnReceiveCompleted(IAsyncResult result) {
            lock(SyncRoot) {
                try {
                    if (!ByteSlicer.IsNullOrEmpty(Handler.GetTimeout())) {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Handler.GetTimeout());
                    }

                    if (!ByteSlicer.IsNullOrEmpty(((ITimeoutSettings) Handler).GetThreadUiCulture())) {
                        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(((ITimeoutSettings) Handler).GetThreadUiCulture());
                    }
                } catch {}

                // Completions for a replaced socket are dropped.
                if (!(result.AsyncState == ActiveSocket)) {
                    return;
                }

                int received = 0;
                try{
                    received = ActiveSocket.EndReceive(result);
                } catch(System.Exception ex) {
                    // While IsEnabled() holds and no WriteRaw is running (Disposed2 clear),
                    // aborted or reset connections (995, 10052, 10053, 10054) count as a normal
                    // end. CommitWrite is always called, with 0 after any error.
                    if (this.IsEnabled() && ex is System.Net.Sockets.SocketException) {
                        switch (MailProtocolException.ErrorCodeOf(ex)) {
                            case 995: //WSA_OPERATION_ABORTED
                            case 10052: //WSAENETRESET
                            case 10053: //WSAECONNABORTED
                            case 10054: //WSAECONNRESET
                                if (!this.Disposed2) {
                                    ex = null;
                                }
                                break;
                        }
                    }
                    
                    if (ex != null) {
                        this.LastError = new MailProtocolException(ex);
                    }
                }
                
                CommitWrite(received);
            }
        }
        
        /// <summary>
        /// Handed to WaitWritable; TargetSocket lets it tell whether the connection has been
        /// replaced.
        /// </summary>
        private sealed class PendingSend {
            public PendingSend(object socket, bool isBlocking) {
                TargetSocket = socket;
                this.blocking = isBlocking;
            }
            public object TargetSocket = null;
            public bool blocking = false;
        }

        /// <summary>
        /// Poll waits up to 1000 microseconds (1 ms), then WaitOnMonitor gets 10 ms, so the socket
        /// is checked about every 11 ms. Poll errors are ignored and the loop retries. If the
        /// socket was replaced or closed, it returns without touching WouldBlock.
        /// </summary>
        private void WaitWritable(object state) {
            PendingSend pending = (PendingSend) state;
            object socket = pending.TargetSocket;
            bool isBlocking = pending.blocking;

            lock (SyncRoot) {
                while(!WouldBlock) {
                    if (ActiveSocket == null || (object) socket != (object) ActiveSocket) { //Socket changed
                        return;
                    }

                    try {
                        
                        WouldBlock = ActiveSocket.Poll(1000, SelectMode.SelectWrite);
                        PlatformUtil.WaitOnMonitor(SyncRoot, 10); 
                        if (!pending.blocking) Handler.DoEventsFor(1);
                    } catch (System.Exception) {
                    }
                }
                
                if ((object) socket != (object) ActiveSocket || ActiveSocket == null) { //Socket changed
                    return;
                }

                WouldBlock = true;

                if (!pending.blocking) this.NotifyDisconnect(); 
                
                PlatformUtil.PulseAllWaiters(SyncRoot);
            }
        }
                
        /// <summary>
        /// Every exception is swallowed here. On success, options are applied and HasData2 is set
        /// so OnReady can post the first receive.
        /// </summary>
        private void OnConnected(object state){
            try {
                lock (SyncRoot) {
                    this.connecting = false;
                
                    if (ActiveSocket != null && ActiveSocket.Connected) {
                        ApplySocketOptions();
                        
                        this.State2 = 1;
                        this.WouldBlock = this.HasData2 = true;
                        
                        try {
                            this.OnClosed();
                        } catch (MailProtocolException ex) {
                            if (ex.GetErrorCode() == 303 && ((ITimeoutSettings) Handler).FinishAsync().Length > 0 && !System.IO.File.Exists(((ITimeoutSettings) Handler).FinishAsync())) {
                                try {
                                    this.ResetSink();
                                } catch { }

                                this.HandleError(ex);
                                return;
                            }

                            try {
                                this.ResetSink();
                            } catch { }

                            this.HandleError(ex);
                            return;
                        }
                        
                        // If OnClosed replaced the socket, incoming data is not processed for the
                        // old one.
                        if ((object) state != (object) ActiveSocket) {
                            return;
                        }
                        
                        this.ProcessIncoming();
                    } else  {                        
                        // On failure the LastError stored by ConnectWorker is reported, then
                        // cleared.
                        this.ResetSink();

                        this.HandleError(LastError);

                        this.LastError = null;
                    }
                    
                    PlatformUtil.PulseAllWaiters(SyncRoot);
                }               
            } catch{}
        }
        
        /// <summary>
        /// For ipVersion 3, remembers whether an earlier attempt settled on an address family for
        /// the same pair of host names.
        /// </summary>
        private sealed class HappyEyeballsHelper {
            private string localHostName = "";
            private string remoteHostName = "";
            private int fallbackDelayMs = 300;
            private bool resolved = false;
            private bool ipv6Resolved = false;
            public IPAddress localAddress = null;
            public IPAddress remoteAddress = null;

            public HappyEyeballsHelper() {
            }

            public bool HasResolvedAddress() {
                return resolved;
            }

            public void SetResolved(bool value) {
                resolved = value;
            }

            public bool IsIPv6Resolved() {
                return ipv6Resolved;
            }

            public void SetIPv6Resolved(bool value) {
                ipv6Resolved = value;
            }

            public IPAddress GetLocalAddress() {
                return localAddress;
            }

            public IPAddress GetRemoteAddress() {
                return this.remoteAddress;
            }

            /// <summary>
            /// Recomputed only when either name changes, so the state from a successful connect
            /// carries over to the next one with the same hosts. The arguments must not be null;
            /// BeginConnect passes localHost and remoteHost, which the setters keep non-null.
            /// </summary>
            public void SetAddresses(string local, string remote) {
                if (!localHostName.Equals(local) || !remoteHostName.Equals(remote)) {
                    localHostName = local;
                    remoteHostName = remote;
                    localAddress = null;
                    this.remoteAddress = null;

                    bool localEmpty = local.Length == 0;
                    bool localIsIPv4 = IsIPv4Literal(local);
                    bool localIsIPv6 = IsIPv6Literal(local);
                    bool remoteIsIPv4 = IsIPv4Literal(remote);
                    bool remoteIsIPv6 = IsIPv6Literal(remote);

                    if (localEmpty && (remoteIsIPv4 | remoteIsIPv6)) {
                        resolved = true;
                        ipv6Resolved = remoteIsIPv6;
                    } else if (!localEmpty && (localIsIPv4 | localIsIPv6 | remoteIsIPv4 | remoteIsIPv6)) {
                        resolved = true;
                        ipv6Resolved = remoteIsIPv6;
                    } else {
                        resolved = false;
                        ipv6Resolved = true;
                    }
                }
            }

            /// <summary>
            /// Clearing the names forces the next SetAddresses to recompute.
            /// </summary>
            public void Reset() {
                resolved = false;
                ipv6Resolved = false;
                localHostName = "";
                remoteHostName = "";
            }

            /// <summary>
            /// Binds and connects blocking, with names resolved through ResolveHostAddress(...,
            /// true), and the local side defaults to IPv6Any. Returns the connected socket and
            /// records both addresses, or null on any failure.
            /// </summary>
            public Socket TryConnect(int localPort, int remotePort, bool reuseAddress) {
                IPAddress local = IPAddress.IPv6Any;
                IPAddress remote = null;

                try {
                    if (!ByteSlicer.IsNullOrEmpty(localHostName)) {
                        local = PlatformUtil.ResolveHostAddress(localHostName, true);
                    }

                    remote = PlatformUtil.ResolveHostAddress(remoteHostName, true);

                    Socket socket = new Socket(remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                    if (reuseAddress) {
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                    }

                    socket.Bind(new IPEndPoint(local, localPort));
                    socket.Connect(new IPEndPoint(remote, remotePort));

                    ipv6Resolved = true;
                    resolved = true;
                    localAddress = local;
                    this.remoteAddress = remote;

                    return socket;
                } catch (System.Exception) {
                    ipv6Resolved = false;
                    return null;
                }
            }

            private bool IsIPv6Literal(string host) {
                if (host.Length == 0) return false;

                IPAddress address = null;

                if (!IPAddress.TryParse(host, out address)) return false;

                return address.AddressFamily == AddressFamily.InterNetworkV6;
            }

            private bool IsIPv4Literal(string host) {
                if (host.Length == 0) return false;

                IPAddress address = null;

                if (!IPAddress.TryParse(host, out address)) return false;

                return address.AddressFamily == AddressFamily.InterNetwork;
            }
        }
    }
}
