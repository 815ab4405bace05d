/*
 * Wraps a System.Net.Sockets.Socket for UDP datagrams. Settings are kept in fields that can change
 * while the socket is closed, and OpenSocketAsync applies them when it creates, binds and
 * configures the socket. HandleOptionAsync reads or writes those settings by key and hands unknown
 * keys to the base class. Sends go through SendDatagramAsync, which resolves the remote endpoint
 * on demand and uses the readyToSend flag to refuse overlapping sends. Receives form a chain:
 * StartReceive posts one asynchronous receive, and OnReceiveCompleted copies the datagram, hands
 * it to HandleReceivedDataAsync and posts the next receive. Host names are parsed as IP literals
 * or resolved through DNS, with the IPv4/IPv6 choice driven by UseIPv6 and
 * AddressFamilyPreference.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace BlobStorage
{
    using System.Collections;
    using System.Threading.Tasks;

    /// <summary>
    /// The datagram class which supports unicast and broadcast UDP traffic.
    /// </summary>
    class DatagramSocket : ExpectClient
    {
        /// <summary>
        /// Values for AddressFamilyPreference. IpModeBoth lets the family of each parsed or
        /// resolved host address decide UseIPv6. The UseIPv6 option compares its trimmed raw text
        /// with the string form of IpModeBoth, which is "2".
        /// </summary>
        private const int IpModeIPv4 = 0;
        private const int IpModeIPv6 = 1;
        private const int IpModeBoth = 2;

        /// <summary>
        /// True only when the CLR version string begins with 4.0.30319. The constructor stores the
        /// result in RecreateSendArgs, so on that runtime every send builds fresh
        /// SocketAsyncEventArgs and a fresh SendState.
        /// </summary>
        protected Boolean IsNet4Runtime()
        {
            if (System.Environment.Version.ToString().StartsWith("4.0.30319")) {
                // .NET 4.x runtime.
                return true;
            }
            return false;
        }

        //properties
        private int maxPacketSize = 4096;
        /// <summary>
        /// Replaced by an array of maxPacketSize bytes each time the socket opens, so this initial
        /// 4096-byte array only exists until the first open.
        /// </summary>
        private byte[] receiveBuffer = new System.Byte[4096];
        /// <summary>
        /// Holds the host as given until resolution succeeds, after which ApplyRemoteHostEntry
        /// overwrites it with the chosen address's text. requestedRemoteHost keeps the original
        /// text for GetRequestedHost.
        /// </summary>
        private string remoteHost = "";
        private string requestedRemoteHost = "";
        private int remotePort = 0;
        private string localHost = "";
        private int localPort = 0;
        private bool active = false;
        /// <summary>
        /// Defaults to 65536 when the OS major version is below 6 and to 0 otherwise.
        /// ApplySocketOptions and SetInBufferSize only apply sizes above 2048, so 0 leaves the
        /// system's own buffer size in place. The same rule holds for outBufferSize.
        /// </summary>
        private int inBufferSize = RuntimeInfo.GetOsMajorVersion() < 6 ? 65536 : 0;
        private int outBufferSize = RuntimeInfo.GetOsMajorVersion() < 6 ? 65536 : 0;
        private bool receiveEnabled = true;
        /// <summary>
        /// When true, OpenSocketAsync connects the socket to RemoteEndPoint right after binding.
        /// While active, SetRemoteHostAsync and SetRemotePort then refuse changes.
        /// </summary>
        private bool connectToRemote = false;
        private bool dontRoute = false;
        protected bool UseIPv6 = false;
        /// <summary>
        /// One of the IpMode constants. Only the UseIPv6 option sets it, and ResetState does not
        /// restore it.
        /// </summary>
        protected int AddressFamilyPreference = IpModeIPv4;
        /// <summary>
        /// Works as a single-send gate. It is cleared while a send is in flight, while a blocked
        /// send waits for writability, and whenever no socket is open, so SendDatagramAsync throws
        /// error 135 in those states.
        /// </summary>
        private bool readyToSend = false;
        /// <summary>
        /// A value of 0 means not configured. ApplySocketOptions and SetTimeToLive skip writing the
        /// socket option in that case.
        /// </summary>
        protected Int32 TimeToLive = 0;
        private bool shareLocalPort = false;
        protected bool DontFragment = false;
        protected Int32 TypeOfService = 0;
        protected Int16 QosTrafficType = 0;
        protected Int32 QosDscpValue = 0;
        protected IntPtr NativeHandle = IntPtr.Zero;
        protected Int32 ExtraFlags = 0;
        protected bool UseIcmp = false;
        protected Int32 LogLevel = 1;
        /// <summary>
        /// Created by PrepareReceiveArgs and tied to one socket through its UserToken. It is
        /// rebuilt whenever NetSocket is a different object.
        /// </summary>
        private SocketAsyncEventArgs receiveArgs = null;
        /// <summary>
        /// SendState wraps SendEventArgs, so replacing one requires replacing the other with it, as
        /// SendDatagramAsync does when RecreateSendArgs is set.
        /// </summary>
        protected SocketAsyncEventArgs SendEventArgs = new SocketAsyncEventArgs();
        protected AcceptAwaitable SendState = null;
        private int hostChangeCount = 0; // incremented on every host change
        protected System.Net.Sockets.Socket NetSocket = null;
        protected IPAddress LocalAddress = null;
        protected EndPoint LocalEndPoint = null;
        protected IPAddress RemoteAddress = null;
        protected EndPoint RemoteEndPoint = null;
        /// <summary>
        /// Before each receive this holds an any-address placeholder of the socket's family, passed
        /// to the receive call. Once a datagram arrives it holds the real sender.
        /// </summary>
        protected EndPoint ReceivedEndPoint = null;
        /// <summary>
        /// Filled from the packet info of each received datagram, only while capturePacketInfo is
        /// on. It can be read through the DestinationAddress option but not written.
        /// </summary>
        private IPAddress destinationAddress = null;
        /// <summary>
        /// AddressFamily.Unknown is -1, so GetAddressFamily ignores this field until the
        /// AddressFamily option stores a non-negative value.
        /// </summary>
        private AddressFamily addressFamilyOverride = AddressFamily.Unknown;
        private bool capturePacketInfo = false;
        /// <summary>
        /// When true, SetRemoteHost only stores the name. Resolution then waits until ResetState3
        /// runs before a send or connect.
        /// </summary>
        protected bool DelayHostResolution = true;
        protected bool RecreateSendArgs = true;

        //constructor
        internal DatagramSocket(object owner)
            : base(owner)
        {
            // SendState must wrap the same SendEventArgs instance that SendDatagramAsync
            // configures before each send.
            SendState = new AcceptAwaitable(SendEventArgs);
            RecreateSendArgs = IsNet4Runtime();
        }


        //method
        /// <summary>
        /// Resets the socket's properties to their defaults.
        /// </summary>
        public virtual async Task ResetStateAsync()
        {
            // Nothing here is awaited, so the returned task has already completed by the time
            // ResetState returns.
            ResetState();
        }

        /// <summary>
        /// Resets the socket's properties to their defaults.
        /// </summary>
        public virtual void Reset()
        {
            ResetState();
        }

        /// <summary>
        /// Restores most fields to their initial values and closes any socket.
        /// AddressFamilyPreference, DontFragment, DelayHostResolution, UseIcmp, LogLevel,
        /// requestedRemoteHost and the send and receive event args keep their current values.
        /// </summary>
        protected internal virtual void ResetState()
        {
            this.maxPacketSize = 4096;
            this.receiveBuffer = new System.Byte[4096];
            this.remoteHost = "";
            this.remotePort = 0;
            this.localHost = "";
            this.localPort = 0;
            this.active = false;
            this.inBufferSize = RuntimeInfo.GetOsMajorVersion() < 6 ? 65536 : 0;
            this.outBufferSize = RuntimeInfo.GetOsMajorVersion() < 6 ? 65536 : 0;
            this.receiveEnabled = true;
            this.connectToRemote = false;
            this.dontRoute = false;
            this.UseIPv6 = false;
            this.readyToSend = false;
            this.TimeToLive = 0;
            this.shareLocalPort = false;
            this.TypeOfService = 0;
            this.QosTrafficType = 0;
            this.QosDscpValue = 0;
            this.NativeHandle = IntPtr.Zero;
            this.ExtraFlags = 0;
            this.hostChangeCount = 0;
            // Runs after active is cleared and before the addresses and endpoints are nulled.
            // CloseSocket also clears readyToSend.
            this.CloseSocket();
            this.LocalAddress = null;
            this.LocalEndPoint = null;
            this.RemoteAddress = null;
            this.RemoteEndPoint = null;
            this.ReceivedEndPoint = null;
            this.destinationAddress = null;
            this.addressFamilyOverride = AddressFamily.Unknown;
            this.capturePacketInfo = false;
        }

        /// <summary>
        /// After the base handler has run, a held native handle is passed by reference to
        /// NativeHandles.j, but only when Defaults.A() is true. Passing by reference lets the
        /// callee replace the field.
        /// </summary>
        public override void OnGuiChanged(bool value)
        {
            base.OnGuiChanged(value);
            if (Defaults.A()) {
                if (this.NativeHandle != IntPtr.Zero) {
                    NativeHandles.j(ref this.NativeHandle);
                }
            }
        }

        /// <summary>
        /// A key-only entry is a read: the branch returns the current value as text. An entry with
        /// a value is a write: the branch stores it and falls through to the final empty-string
        /// return. Unlisted keys go to the base class, and its result is returned unchanged. For
        /// example, reading TimeToLive returns the live or cached value, while writing 300 stores
        /// 255 through SetTimeToLive.
        /// </summary>
        protected internal override async Task<String> HandleOptionAsync(ConfigEntry2 entry)
        {
            // MaxMessageSize is a second key for the same setting. A write throws error 112 while
            // active, because the receive buffer is sized only when the socket opens.
            if (entry.MatchesKey("MaxPacketSize") || entry.MatchesKey("MaxMessageSize"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetMaxPacketSize().ToString() ?? "");
                }
                else
                {
                    this.SetMaxPacketSize(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("InBufferSize"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetInBufferSize().ToString() ?? "");
                }
                else
                {
                    this.SetInBufferSize(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("OutBufferSize"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetOutBufferSize().ToString() ?? "");
                }
                else
                {
                    // The OutBufferSize write goes through SetInputCount, which is the method that
                    // stores outBufferSize and applies the send buffer size.
                    this.SetInputCount(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("AbsoluteTimeout"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetAbsoluteTimeout().ToString() ?? "");
                }
                else
                {
                    this.SetAbsoluteTimeout(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("TimeToLive"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetTimeToLive().ToString() ?? "");
                }
                else
                {
                    this.SetTimeToLive(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("QOSFlags"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetQosFlags().ToString() ?? "");
                }
                else
                {
                    this.SetQosFlags(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("ShareLocalPort"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetShareLocalPort().ToString() ?? "");
                }
                else
                {
                    this.SetShareLocalPort(entry.AsBool());
                }
            }
            else if (entry.MatchesKey("SocketHandle"))
            {
                if (entry.IsKeyOnly())
                {
                    // Reading SocketHandle returns the text of the current Socket object, or an
                    // empty string when there is none. Writing hands the entry's raw value to
                    // SetSocket.
                    return (this.GetSynchronizeEvents()?.ToString() ?? "");
                }
                else
                {
                    this.SetSocket(entry.RawValue());
                }
            }
            else if (entry.MatchesKey("UseIPv6"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.UseIPv6.ToString() ?? "");
                }
                else
                {
                    // Text equal to "2" selects dual mode, in which each later parsed or resolved
                    // host address decides UseIPv6. Any other text is read as a boolean that
                    // selects IPv6-only or IPv4-only mode.
                    if (entry.RawValue().Trim().Equals(IpModeBoth.ToString() ?? ""))
                    {
                        this.UseIPv6 = true;
                        this.AddressFamilyPreference = IpModeBoth;
                    }
                    else
                    {
                        this.UseIPv6 = entry.AsBool();
                        this.AddressFamilyPreference = this.UseIPv6 ? IpModeIPv6 : IpModeIPv4;
                    }
                }
            }
            else if (entry.MatchesKey("QOSTrafficType"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.QosTrafficType.ToString() ?? "");
                }
                else
                {
                    // Throws error 702 when Defaults.A() returns false. Otherwise the six names
                    // are checked in order and map to 0 through 5. Any other text is read as an
                    // integer and cast to short, so 6 stores 6.
                    if (!Defaults.A())
                        throw new MailException(702, "QOSTrafficType is not supported on this operating system.");
                    else
                        if (StringUtil.Xd(entry.RawValue(), "BestEffort"))
                        this.QosTrafficType = 0;
                    else
                            if (StringUtil.Xd(entry.RawValue(), "Background"))
                        this.QosTrafficType = 1;
                    else
                                if (StringUtil.Xd(entry.RawValue(), "ExcellentEffort"))
                        this.QosTrafficType = 2;
                    else
                                    if (StringUtil.Xd(entry.RawValue(), "AudioVideo"))
                        this.QosTrafficType = 3;
                    else
                                        if (StringUtil.Xd(entry.RawValue(), "Voice"))
                        this.QosTrafficType = 4;
                    else
                                            if (StringUtil.Xd(entry.RawValue(), "Control"))
                        this.QosTrafficType = 5;
                    else
                        this.QosTrafficType = ((short)entry.AsInt());
                }
            }
            else if (entry.MatchesKey("CaptureIPPacketInfo"))
            {
                if (entry.IsKeyOnly())
                {
                    return this.capturePacketInfo ? "True" : "False";
                }
                else
                {
                    this.capturePacketInfo = entry.AsBool();
                }
            }
            else if (entry.MatchesKey("DestinationAddress"))
            {
                // There is no write branch, so a value given for DestinationAddress is ignored and
                // an empty string is returned.
                if (entry.IsKeyOnly())
                {
                    return this.destinationAddress == null ? "" : this.destinationAddress.ToString();
                }
            }
            else if (entry.MatchesKey("QOSDSCPValue"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.QosDscpValue.ToString() ?? "");
                }
                else
                {
                    // Uses the same Defaults.A() gate and error 702 as QOSTrafficType. When
                    // allowed, the integer is stored as is.
                    if (!Defaults.A())
                        throw new MailException(702, "QOSDSCPValue is not supported on this operating system.");
                    else
                        this.QosDscpValue = entry.AsInt();
                }
            }
            else if (entry.MatchesKey("LocalHost"))
            {
                if (entry.IsKeyOnly())
                {
                    // The read does not echo the configured localHost text. It returns the bound
                    // address while active, and otherwise the machine host name, or an empty
                    // string in IPv6 mode.
                    return this.GetLocalHostAddress();
                }
                else
                {
                    this.SetLocalHost(entry.RawValue());
                }
            }
            else if (entry.MatchesKey("LocalPort"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetLocalPort().ToString() ?? "");
                }
                else
                {
                    this.SetLocalPort(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("LogLevel"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.GetLogLevel().ToString() ?? "");
                }
                else
                {
                    this.SetLogLevel(entry.AsInt());
                }
            }
            else if (entry.MatchesKey("AddressFamily"))
            {
                if (entry.IsKeyOnly())
                {
                    // Returned as the integer enum value, so an unset override reads as -1.
                    return ((int) this.addressFamilyOverride).ToString() ?? "";
                }
                else
                {
                    this.addressFamilyOverride = ((AddressFamily) entry.AsInt());
                }
            }
            else if (entry.MatchesKey("DontFragment"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.DontFragment ? "True" : "False");
                }
                else
                {
                    this.DontFragment = entry.AsBool();
                }
            }
            else if (entry.MatchesKey("DelayHostResolution"))
            {
                if (entry.IsKeyOnly())
                {
                    return (this.DelayHostResolution ? "True" : "False");
                }
                else
                {
                    this.DelayHostResolution = entry.AsBool();
                }
            }
            else
            {
                // Keys not handled above go to the base class, so this branch is the only one that
                // returns the base result.
                return await base.HandleOptionAsync(entry);
            }
            return "";
        }

        /// <summary>
        /// Closes the current socket first, but only while active. OpenSocketAsync then uses a
        /// supplied socket as is: it skips creation, binding and option setup and copies that
        /// socket's endpoints instead.
        /// </summary>
        internal void SetSocket(Object socket)
        {
            if (this.active)   // close current socket connection if any
            {
                this.CloseSocket();
            }
            this.NetSocket = ((System.Net.Sockets.Socket) socket);
        }

        /// <summary>
        /// Returns the current Socket object, or null when none exists. The SocketHandle read uses
        /// it.
        /// </summary>
        internal Object GetSynchronizeEvents()
        {
            return this.NetSocket;
        }

        /// <summary>
        /// Sends a buffer of data.
        /// </summary>
        public virtual async Task SendBytesAsync(byte[] data)
        {
            // data must not be null here, because data.Length is read before SendDatagramAsync
            // gets the chance to ignore a null buffer.
            await SendDatagramAsync(data, 0, data.Length);
        }

        internal async Task SendBufferAsync(byte[] data)
        {
            await SendDatagramAsync(data, 0, data.Length);
        }

        internal async Task SendRangeAsync(byte[] data, int offset, int count)
        {
            await SendDatagramAsync(data, offset, count);
        }

        internal async Task SendStringAsync(String text)
        {
            // The bytes returned by TextConverter.B for the text and GetCodecCharset() are sent
            // only when they are non-null and non-empty.
            await SendIfNotEmptyAsync(TextConverter.B(text, this.GetCodecCharset()));
        }

        /// <summary>
        /// While active, the live socket option replaces the cached field, using the IPv6 option
        /// level for IPv6 sockets. A failed read keeps the cached value. When inactive, the cached
        /// value is returned unchanged.
        /// </summary>
        internal virtual int GetTimeToLive()
        {
            // If this read fails with an exception, it's because
            // a prior attempt to set the option hasn't succeeded.
            if (this.active) {
                try
                {
                    this.TimeToLive = ((int) this.NetSocket.GetSocketOption(this.NetSocket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive));
                }
                catch
                {
                }
            }
            return this.TimeToLive;
        }

        internal virtual void SetTimeToLive(int value)
        {
            // Values below 0 or above 255 are stored as 255: -1 stores 255 and 64 stores 64. The
            // socket is written only while active and only for a nonzero value, and a failure
            // there raises error 700.
            this.TimeToLive = value < 0 || value > 255 ? 255 : value;
            if (this.active && value != 0)
            {
                try
                {
                    this.NetSocket.SetSocketOption(this.NetSocket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, value);
                }
                catch (Exception ex)
                {
                    string message = "Could not set TimetoLive: " + MailException.DescribeError(ex);
                    throw new MailException(700, message);
                }
            }
        }

        /// <summary>
        /// Reads the TypeOfService option on the level that matches the socket's family. Read
        /// failures are swallowed so the last stored value is returned.
        /// </summary>
        internal Int32 GetQosFlags()
        {
            // If this read fails with an exception, it's because
            // a prior attempt to set the option hasn't succeeded.
            if (this.active)
            {
                try
                {
                    this.TypeOfService = ((int) this.NetSocket.GetSocketOption(this.NetSocket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService));
                }
                catch
                {
                }
            }
            return this.TypeOfService;
        }

        /// <summary>
        /// Every value, including 0, is stored unchanged and written to an active socket. A failure
        /// there raises error 700 after the field has already been updated.
        /// </summary>
        internal void SetQosFlags(int value)
        {
            this.TypeOfService = value;
            if (this.active)
            {
                try
                {
                    this.NetSocket.SetSocketOption(this.NetSocket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, value);
                }
                catch (Exception ex)
                {
                    string message = "Could not set QOSFlags: " + MailException.DescribeError(ex);
                    throw new MailException(700, message);
                }
            }
        }

        /// <summary>
        /// The base interrupt runs first and the socket closes afterwards. The active flag is left
        /// unchanged.
        /// </summary>
        internal override async Task InterruptAsync()
        {
            await base.InterruptAsync();
            this.CloseSocket();
        }

        /// <summary>
        /// Opens the socket.
        /// </summary>
        public virtual async Task OpenAsync()
        {
            await this.SetActiveAsync(true);
        }

        /// <summary>
        /// Close the current socket.
        /// </summary>
        public virtual async Task CloseAsync()
        {
            await this.SetActiveAsync(false);
        }

        /// <summary>
        /// Opens or closes the socket.
        /// </summary>
        public virtual async Task SetActiveAsync(bool value)
        {
            // Opening an instance that is already active throws error 104. Closing an inactive
            // instance does nothing.
            if (value)
            {
                if (this.IsActive())
                {
                    throw new MailException(104, "Control is already Active.");
                }
                // active is still false while OpenSocketAsync runs. This matters because
                // OpenSocketAsync calls SetLocalHost, which throws error 107 when active. If the
                // open fails, the exception skips the assignment below and active stays false.
                await this.OpenSocketAsync();
            }
            else if (this.IsActive())
            {
                this.CloseSocket();
            }
            this.active = value;
        }

        /// <summary>
        /// Whether the socket is active.
        /// </summary>
        public virtual bool IsActive()
        {
            return this.active;
        }

        /// <summary>
        /// Applies the configured options to the socket.
        /// </summary>
        protected virtual void ApplySocketOptions()
        {
            // Each option is applied inside its own try. When setting an option fails, the field
            // is refreshed from the socket's current value so the getters report what the socket
            // actually uses; if that read also fails, the field is left alone. Buffer sizes of
            // 2048 or less and a TimeToLive of 0 are not written, and DontRoute is only written
            // when true.
            try
            {
                if (this.inBufferSize > 2048)
                {
                    this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, inBufferSize);
                }
            }
            catch
            {
                try {
                    this.inBufferSize = ((int) this.NetSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer));
                }
                catch
                {
                }
            }
            try
            {
                if (this.outBufferSize > 2048)
                {
                    this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, this.outBufferSize);
                }
            }
            catch
            {
                try {
                    this.outBufferSize = ((int) this.NetSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer));
                }
                catch
                {
                }
            }

            if (this.dontRoute)
            {
                try
                {
                    this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, this.dontRoute);
                }
                catch
                {
                    try {
                        this.dontRoute = ((Boolean) this.NetSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute));
                    }
                    catch
                    {
                    }
                }
            }
            try
            {
                // The option level follows the socket's real address family, which may differ from
                // UseIPv6 when addressFamilyOverride is set.
                this.NetSocket.SetSocketOption(this.NetSocket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, this.TypeOfService);
            }
            catch
            {
                try {
                    this.TypeOfService = ((int) this.NetSocket.GetSocketOption(this.UseIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService));
                }
                catch
                {
                }
            }
            try
            {
                if (this.TimeToLive != 0) this.NetSocket.SetSocketOption(this.NetSocket.AddressFamily == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, this.TimeToLive);
            }
            catch
            {
                // During OpenSocketAsync active is still false, so this call returns the cached
                // TimeToLive without reading the socket.
                this.TimeToLive = this.GetTimeToLive();
            }

            // Turns the socket's Broadcast option on or off to match IsBroadcastAddress, and
            // writes it only when the current state differs.
            bool broadcast = ((int) this.NetSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast)) != 0;
            if (broadcast != this.IsBroadcastAddress())
                this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, this.IsBroadcastAddress() ? 1 : 0);
        }

        /// <summary>
        /// An override that returns true makes OpenSocketAsync bind IPv6 sockets to the address
        /// chosen by Release instead of IPv6Any.
        /// </summary>
        protected virtual bool UsesLinkLocalAddress()
        {
            return false;
        }

        /// <summary>
        /// Finds a local IPv6 address matching the remote scope, or a usable non-loopback one.
        /// </summary>
        protected IPAddress Release()
        {
            // A remote scope id above 0 selects the first local address with the same scope id.
            // With no remote address, or a scope id of 0, the scan below is used instead. Error
            // 118 is thrown when neither path finds an address.
            long scopeId = this.RemoteAddress == null ? 0L : this.RemoteAddress.ScopeId;
            ArrayList availableInterfaces = LocalAddressList.pq(true);

            if (scopeId > 0)
            {
                for (int i = 0; i < availableInterfaces.Count; i += 1)
                {
                    IPAddress address = (IPAddress) availableInterfaces[i];
                    if (scopeId == address.ScopeId)
                    {
                        return address;
                    }
                }
            }
            else
            {
                int i = 0;
                while (i < availableInterfaces.Count)
                {
                    IPAddress address = (IPAddress) availableInterfaces[i];
                    String s = address.ToString();
                    // Only addresses whose text starts with "f" are candidates. IPv4 addresses and
                    // an address such as 2001:db8::1 are skipped, fe80::1%3 is returned, and
                    // loopback forms ending in ::1 or containing ::1% are passed over.
                    if (!s.StartsWith("f", StringComparison.Ordinal))
                    {
                        // IPv4
                    }
                    else
                    {
                        if (s.EndsWith("::1", StringComparison.Ordinal)
                                || s.IndexOf("::1%", StringComparison.Ordinal) > -1)
                        {
                         // loopback
                        }
                        else
                        {
                            // Addresses with the ISATAP prefix fe80::5efe are skipped, so the next
                            // fe80 address in the list is tried.
                            if (s.StartsWith("fe80::5efe", StringComparison.Ordinal))
                            {
                                // ISATAP
                            }
                            else
                            {
                                return address;
                            }
                        }
                    }
                    i += 1;
                }
            }
            String msg = "Could not find a valid IPv6 link local address.";
            throw new MailException(118, msg);
        }

        protected virtual bool IsReceiveAllowed()
        {
            return true;
        }

        /// <summary>
        /// Broadcast socket?
        /// </summary>
        protected bool IsBroadcastAddress()
        {
            // Compares object references, so the result is true when RemoteAddress holds the
            // IPAddress.Broadcast instance, which SetRemoteHostAsync assigns for the text
            // 255.255.255.255.
            return (object) this.RemoteAddress == (object) IPAddress.Broadcast;
        }

        /// <summary>
        /// Resolves the remote endpoint if it is not known yet.
        /// </summary>
        protected virtual async Task ResetState3()
        {
            // Runs before every send and before connect, and does nothing once RemoteEndPoint
            // exists. With DelayHostResolution it resolves remoteHost now; after an earlier
            // resolution that text is already an address literal, so no DNS lookup follows. It
            // raises error 102 when no address was found and 116 when the port is 0.
            if (this.RemoteEndPoint == null)
            {
                if (this.DelayHostResolution)
                {
                    await this.SetRemoteHostAsync(this.remoteHost);
                }

                if (this.RemoteAddress == null)
                {
                    throw new MailException(102, "The RemoteHost address is invalid.");
                }
                else if (this.remotePort == 0)
                {
                    String msg = "RemotePort can't be zero. Please specify a valid service port number.";
                    throw new MailException(116, msg);
                }

                this.RemoteEndPoint = new IPEndPoint(this.RemoteAddress, this.remotePort);
            }
        }

        /// <summary>
        /// Local host name, empty when IPv6 is used.
        /// </summary>
        protected virtual String GetLocalHostName()
        {
            // OpenSocketAsync passes this result to SetLocalHost. In IPv6 mode the empty result
            // leaves LocalAddress null, so the socket binds to IPv6Any or to the address from
            // Release. In IPv4 mode the machine name is resolved through DNS.
            if (this.UseIPv6)
            {
                return "";
            }
            return System.Net.Dns.GetHostName();
        }

        protected virtual AddressFamily GetAddressFamily()
        {
            // An override of 0 or more wins over UseIPv6. The default Unknown (-1) falls through
            // to the UseIPv6 choice.
            if ((int) this.addressFamilyOverride >= 0)
            {
                return this.addressFamilyOverride;
            }
            else if (this.UseIPv6)
            {
                return AddressFamily.InterNetworkV6;
            }
            else
            {
                return AddressFamily.InterNetwork;
            }
        }

        protected virtual SocketType GetSocketType()
        {
            return SocketType.Dgram;
        }

        protected virtual ProtocolType GetProtocolType()
        {
            return ProtocolType.Udp;
        }

        protected virtual async Task OpenSocketAsync()
        {
            try
            {
                // A socket is built and bound only when none was supplied through SetSocket. The
                // family, type and protocol come from the three overridable getters.
                if (this.NetSocket == null)
                {
                    this.NetSocket = new System.Net.Sockets.Socket(this.GetAddressFamily(), this.GetSocketType(), this.GetProtocolType());
                    if (this.GetAddressFamily() == AddressFamily.InterNetworkV6 &&
                        this.GetProtocolType() == ProtocolType.IcmpV6 &&
                        this.UseIcmp)
                    {
                        // With an IPv6 family, an ICMPv6 protocol and UseIcmp all set, the newly
                        // created socket is replaced by one that uses ProtocolType.IP.
                        this.NetSocket = new System.Net.Sockets.Socket(this.GetAddressFamily(), this.GetSocketType(), ProtocolType.IP);
                    }
                    // ReuseAddress has to be set before Bind to take effect, which is why
                    // shareLocalPort only matters at open time.
                    if (this.shareLocalPort)
                    {
                        this.NetSocket.SetSocketOption(SocketOptionLevel.Socket,
                                                 SocketOptionName.ReuseAddress, 1);
                    }
                    if (this.DontFragment)
                    {
                        this.NetSocket.SetSocketOption(SocketOptionLevel.IP,
                                                 SocketOptionName.DontFragment, 1);
                    }
                    if (this.UseIcmp)
                    {
                        this.NetSocket.SetSocketOption((this.GetAddressFamily() == AddressFamily.InterNetworkV6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP),
                                                 SocketOptionName.AcceptConnection, 1);
                    }
                    if (this.LocalAddress == null && this.localHost.Length == 0)
                    {
                        if (this.remoteHost.Equals("127.0.0.1") || this.remoteHost.Equals("localhost"))
                        {
                            this.SetLocalHost("127.0.0.1");
                        }
                        else if (this.UseIPv6 && (this.remoteHost.Equals("::1") || this.remoteHost.Equals("0:0:0:0:0:0:0:1")))
                        {
                            this.SetLocalHost("::1");
                        }
                        else
                        {
                            this.SetLocalHost(GetLocalHostName());
                        }
                    }

                    // Falls back to the wildcard address of the chosen family. A localPort of 0
                    // lets the system choose the port, which GetLocalPort reports while active.
                    if (this.LocalAddress == null)
                    {
                        if (this.UseIPv6)
                        {
                            if (this.UsesLinkLocalAddress())
                            {
                                this.LocalAddress = this.Release();
                            }
                            else
                            {
                                this.LocalAddress = IPAddress.IPv6Any;
                            }
                        }
                        else
                        {
                            this.LocalAddress = IPAddress.Any;
                        }
                    }
                    this.LocalEndPoint = new System.Net.IPEndPoint(this.LocalAddress, this.localPort);
                    // Binding comes before the options and the optional connect, so the options
                    // apply to the bound socket.
                    this.NetSocket.Bind(this.LocalEndPoint);

                    this.ApplySocketOptions();

                    if (this.connectToRemote)
                    {
                        // Resolves and builds RemoteEndPoint first, because Connect needs it.
                        // Resolution or port errors here land in the catch below and close the
                        // socket.
                        await this.ResetState3();
                        this.NetSocket.Connect(this.RemoteEndPoint);
                    }
                }
                else
                {
                    // A supplied socket keeps its own binding, and its endpoints are copied into
                    // the cached fields.
                    this.LocalEndPoint = this.NetSocket.LocalEndPoint;
                    this.RemoteEndPoint = this.NetSocket.RemoteEndPoint;
                }

                // Non-blocking mode is why a send can fail with would-block (10035), a case
                // SendDatagramAsync handles.
                this.NetSocket.Blocking = false; // non-block i/o

                this.ReceivedEndPoint = null;
                // The buffer is sized here, once per open. MaxPacketSize therefore cannot change
                // while active.
                this.receiveBuffer = new Byte[this.maxPacketSize];
                this.StartReceive();

                // Set last, so a send attempted before the open finishes gets error 135.
                this.readyToSend = true;
            }
            catch (Exception ex)
            {
                // Any failure closes the socket and is rethrown wrapped in MailException. active
                // stays false because SetActiveAsync never reaches its assignment.
                this.CloseSocket();
                throw new MailException(ex);
            }
        }

        protected virtual void CloseSocket()
        {
            // Shutdown and Close each swallow their own errors, so NetSocket is always cleared.
            // Clearing it also ends the receive chain: StartReceive stops when NetSocket is null,
            // and completions whose UserToken no longer matches are dropped.
            if (this.NetSocket != null)
            {
                try
                {
                    this.NetSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }

                try
                {
                    this.NetSocket.Close();
                }
                catch
                {
                }
            }

            this.NetSocket = null;
            this.readyToSend = false;
        }

        /// <summary>
        /// Sets whether the socket is connected to the remote endpoint when opened.
        /// </summary>
        internal void SetConnectToRemote(Boolean value)
        {
            if (this.active)
            {
                // Throws error 117 while active, since the connect choice is only acted on during
                // open.
                throw new MailException(117, "Cannot change the property while control is Active.");
            }
            this.connectToRemote = value;
        }

        internal Boolean GetConnectToRemote()
        {
            return this.connectToRemote;
        }

        internal void SetMaxPacketSize(int value)
        {
            if (this.active)
            {
                throw new MailException(112, "Cannot change the MaxPacketSize while control is Active.");
            }
            this.maxPacketSize = value;
        }

        internal int GetMaxPacketSize()
        {
            return this.maxPacketSize;
        }

        /// <summary>
        /// Sends a range of a buffer to the remote endpoint.
        /// </summary>
        public virtual async Task SendDatagramAsync(byte[] data,
                                                  int offset,
                                                  int length)
        {
            // Null data or a zero length returns without sending and without checking state.
            // readyToSend is checked before active, and it is false before the first open and
            // after CloseSocket, so those cases raise error 135.
            if (data != null && length != 0)
            {
                if (!this.readyToSend)
                {
                    throw new MailException(135, "Operation would block.");
                }
                else if (!active)
                {
                    throw new MailException(109, "Control must be Active for this operation.");
                }

                try
                {
                    // Closing the gate for the whole send makes an overlapping call throw 135
                    // instead of reusing SendEventArgs while it is still busy.
                    this.readyToSend = false;

                    await ResetState3();

                    if (RecreateSendArgs)
                    {
                        // SendEventArgs and SendState are replaced together so the wrapper always
                        // points at the args that are configured below.
                        SendEventArgs = new System.Net.Sockets.SocketAsyncEventArgs();
                        this.SendState = new AcceptAwaitable(SendEventArgs);
                    }

                    SendEventArgs.SetBuffer(data, offset, length);
                    SendEventArgs.SocketFlags = SocketFlags.None;
                    // The destination is set on every send, even for a connected socket, from the
                    // endpoint ResetState3 just ensured.
                    SendEventArgs.RemoteEndPoint = this.RemoteEndPoint;

                    await AcceptOperation.q(NetSocket, SendState);

                    this.RefreshTimer(length);

                    this.readyToSend = true;
                }
                catch (Exception ex)
                {
                    // On would-block (10035) the gate stays closed. A background task polls for
                    // writability and reopens it, and the caller gets error 135. Any other error
                    // reopens the gate at once and is rethrown wrapped.
                    if (ex is SocketException && MailException.GetErrorCode(ex) == 10035)
                    {
                        _ = Task.Run(new Func<Task>(this.WaitSocketWritableAsync));
                        throw new MailException(135, "Operation would block.");
                    }
                    this.readyToSend = true;
                    throw new MailException(ex);
                }
            }
        }

        /// <summary>
        /// Returns at once, and at every later step, if NetSocket is no longer the socket whose
        /// send blocked, so a stale waiter never touches a newer socket. Each round polls for
        /// writability for up to 10000 microseconds (10 ms), then calls PollAsync(1), swallowing
        /// errors. Once writable it reopens the gate and calls OnDisconnected, ignoring any
        /// exception it throws.
        /// </summary>
        private async Task WaitWritableAsync(object expectedSocket)
        {
            if (this.NetSocket == null || expectedSocket != this.NetSocket)
            {
                return;
            }
            while (!this.readyToSend && expectedSocket == this.NetSocket)
            {
                try
                {
                    this.readyToSend = this.NetSocket.Poll(10000, SelectMode.SelectWrite);
                    await base.PollAsync(1);
                }
                catch (Exception)
                {
                }
            }
            if (expectedSocket != this.NetSocket)
            {
                return;
            }
            this.readyToSend = true;
            try
            {
                this.OnDisconnected();
            }
            catch
            {
            }
        }

        public virtual async Task SendIfNotEmptyAsync(byte[] data)
        {
            // Null or empty data is ignored, the same outcome SendDatagramAsync gives for a zero
            // length.
            if (data != null && data.Length != 0)
            {
                await SendDatagramAsync(data, 0, data.Length);
            }
        }

        public bool GetShareLocalPort()
        {
            return this.shareLocalPort;
        }

        public void SetShareLocalPort(bool value)
        {
            // There is no active check. ReuseAddress is only applied when OpenSocketAsync creates
            // a socket, so a change takes effect at the next open.
            this.shareLocalPort = value;
        }

        public override int GetLogLevel()
        {
            return this.LogLevel;
        }

        public override void SetLogLevel(int value)
        {
            this.LogLevel = value;
        }

        internal void SetInBufferSize(int value)
        {
            // While active, values above 2048 are applied to the socket immediately. If that
            // fails, error 700 is thrown and nothing is stored. Values of 2048 or less are stored
            // but not applied.
            if (this.active)
            {
                try
                {
                    if (value > 2048)
                    {
                        this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
                    }
                }
                catch (Exception ex)
                {
                    string message = "Could not set InBufferSize: " + MailException.DescribeError(ex);
                    throw new MailException(700, message);
                }
            }
            this.inBufferSize = value;
        }

        internal int GetInBufferSize()
        {
            return this.inBufferSize;
        }

        internal void SetInputCount(int value)
        {
            // Mirrors SetInBufferSize for the send buffer: while active, values above 2048 are
            // applied first, and a failure throws error 700 before outBufferSize changes.
            if (this.active)
            {
                try
                {
                    if (value > 2048)
                    {
                        this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
                    }
                }
                catch (Exception ex)
                {
                    string message = "Could not set OutBufferSize: " + MailException.DescribeError(ex);
                    throw new MailException(700, message);
                }
            }
            this.outBufferSize = value;
        }

        internal int GetOutBufferSize()
        {
            return this.outBufferSize;
        }

        internal void SetLocalHost(string hostName)
        {
            // Synchronous entry point used by OpenSocketAsync and by the LocalHost option write.
            TaskHelper.a(SetLocalHostAsync(hostName));
        }

        internal async Task SetLocalHostAsync(string hostName)
        {
            // Throws error 107 while active. The previous address and endpoint are cleared first,
            // so an empty name leaves LocalAddress null and OpenSocketAsync falls back to a
            // wildcard or the Release address.
            if (this.active)
            {
                throw new MailException(107, "Cannot change the LocalHost while control is Active.");
            }
            this.hostChangeCount = this.hostChangeCount + 1;
            this.LocalAddress = null;
            this.LocalEndPoint = null;
            this.localHost = hostName != null ? hostName : "";

            if (this.localHost.Length > 0)
            {
                // An IP literal is parsed straight into LocalAddress with no DNS lookup, and in
                // dual mode its family sets UseIPv6. A failed parse writes null through the out
                // argument before the DNS path runs.
                if (IPAddress.TryParse(hostName, out this.LocalAddress))
                {
                    if (this.AddressFamilyPreference == IpModeBoth)
                        this.UseIPv6 = this.LocalAddress.AddressFamily == AddressFamily.InterNetworkV6;
                    return;
                }

                this.ResetSession();
                IPHostEntry entry = await System.Net.Dns.GetHostEntryAsync(this.localHost);
                this.ApplyLocalHostEntry(entry);
            }
        }

        void ApplyLocalHostEntry(IPHostEntry entry)
        {
            this.LocalAddress = entry.AddressList[0];

            for (int i = 0; i < entry.AddressList.Length ; i++)
            {
                if (entry.AddressList[i].AddressFamily == (this.UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                {
                    this.LocalAddress = entry.AddressList[i];
                    break;
                }
            }

            if (this.AddressFamilyPreference == IpModeBoth)
                this.UseIPv6 = this.LocalAddress.AddressFamily == AddressFamily.InterNetworkV6;

            // localHost becomes the address text, so a later SetLocalHostAsync with it parses
            // directly and skips DNS.
            this.localHost = this.LocalAddress.ToString();
        }

        internal String GetLocalHostAddress()
        {
            // While active, returns the address the socket is really bound to. Otherwise it
            // returns GetLocalHostName, not the configured host.
            if (this.active && this.NetSocket != null)
            {
                return ((System.Net.IPEndPoint) this.NetSocket.LocalEndPoint).Address.ToString();
            }
            return this.GetLocalHostName();
        }

        internal void SetLocalPort(int port)
        {
            if (this.active)
            {
                throw new MailException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
            }
            // Clearing the cached endpoint makes the next open build one with the new port.
            this.LocalEndPoint = null;
            this.localPort = port;
        }

        internal int GetLocalPort()
        {
            // While active this reports the real bound port, which differs from localPort when
            // that was 0.
            if (this.active)
            {
                return ((System.Net.IPEndPoint) this.NetSocket.LocalEndPoint).Port;
            }
            else
            {
                return this.localPort;
            }
        }

        /// <summary>
        /// Resolves the address of the remote host.
        /// </summary>
        public async Task ResolveRemoteHostAsync()
        {
            await this.SetRemoteHostAsync(this.remoteHost);
        }

        /// <summary>
        /// Sets the remote host; resolution is deferred when DelayHostResolution is set.
        /// </summary>
        public virtual void SetRemoteHost(string hostName)
        {
            // With delayed resolution, the name is only stored and the cached address and endpoint
            // are cleared, with no active check; ResetState3 resolves it later. Otherwise the full
            // SetRemoteHostAsync path runs, including its checks.
            if (DelayHostResolution)
            {
                this.remoteHost = (hostName == null) ? "" : hostName;
                this.RemoteAddress = null;
                this.RemoteEndPoint = null;
            }
            else
            {
                TaskHelper.a(SetRemoteHostAsync(hostName));
            }
        }

        /// <summary>
        /// Set the IP address of the remote host.
        /// Can be set with a DNS name, or with an IP in dotted form.
        /// </summary>
        public virtual async Task SetRemoteHostAsync(String hostName)
        {
            // Throws error 101 only when active and connected, so an active unconnected socket may
            // be pointed at a new host. The requested name is recorded before any parsing or
            // lookup.
            if (this.active && this.connectToRemote)
            {
                throw new MailException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
            }
            this.hostChangeCount = this.hostChangeCount + 1;
            this.RemoteAddress = null;
            this.RemoteEndPoint = null;
            this.remoteHost = hostName != null ? hostName : "";
            this.requestedRemoteHost = this.remoteHost;

            if (this.remoteHost.Length > 0)
            {
                int oldSetting;

                if (this.NetSocket != null)
                {
                    oldSetting = ((int) this.NetSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast));
                    if (oldSetting != 0)
                        this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 0);
                }

                // hostName cannot be null here, because remoteHost has a nonzero length only when
                // hostName was non-null.
                if (hostName.Equals("255.255.255.255"))
                {
                    this.RemoteAddress = IPAddress.Broadcast;

                    if (this.NetSocket != null)
                    {
                        oldSetting = ((int) this.NetSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast));
                        if (oldSetting != 1)
                            this.NetSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    }
                    return;
                }

                // IP literals skip DNS. A failed parse leaves RemoteAddress null through the out
                // argument, and ApplyRemoteHostEntry relies on that, since it assigns only on a
                // family match.
                if (IPAddress.TryParse(this.remoteHost, out this.RemoteAddress))
                {
                    if (this.AddressFamilyPreference == IpModeBoth)
                    {
                        this.UseIPv6 = this.RemoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
                        // In dual mode a local address of the other family is dropped, so the next
                        // open binds to a compatible wildcard.
                        if (this.LocalAddress != null && this.LocalAddress.AddressFamily != this.RemoteAddress.AddressFamily)
                            this.LocalAddress = null;
                    }
                    return;
                }

                this.heldError = null;
                IPHostEntry entry = await System.Net.Dns.GetHostEntryAsync(this.remoteHost);
                this.ApplyRemoteHostEntry(entry);
            }
        }

        void ApplyRemoteHostEntry(IPHostEntry entry)
        {
            // Unlike the local path, there is no fallback to the first address: only an address of
            // the current family is taken. With UseIPv6 true and a host that resolves only to
            // IPv4, error 102 is raised with "IPv6 address not found for specified host."
            for (int i = 0; i < entry.AddressList.Length; i++)
            {
                if (entry.AddressList[i].AddressFamily == (this.UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                {
                    this.RemoteAddress = entry.AddressList[i];
                    break;
                }
            }

            // In dual mode UseIPv6 is updated only after the address has been picked, so the
            // picking above uses the family chosen by the previous host.
            if (this.AddressFamilyPreference == IpModeBoth && this.RemoteAddress != null)
            {
                this.UseIPv6 = this.RemoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
                if (this.LocalAddress != null && this.LocalAddress.AddressFamily != this.RemoteAddress.AddressFamily)
                    this.LocalAddress = null;
            }

            if (this.RemoteAddress == null)
            {
                String message = "";
                message = message + (this.UseIPv6 ? "IPv6 address" : "Address");
                message = message + " not found for specified host.";
                throw new MailException(102, message);
            }
            // From now on remoteHost holds the address text, so later resolutions by ResetState3
            // or ResolveRemoteHostAsync parse it without DNS. GetRequestedHost still returns the
            // name.
            this.remoteHost = this.RemoteAddress.ToString();
        }

        internal String GetRemoteHostName()
        {
            return this.remoteHost;
        }

        internal String GetRequestedHost()
        {
            return this.requestedRemoteHost;
        }

        /// <summary>
        /// Returns the peer address that last sent a datagram.
        /// </summary>
        public String GetReceivedAddress()
        {
            // Falls back to remoteHost only when ReceivedEndPoint is null, which is the case
            // before the first open and after ResetState.
            return this.ReceivedEndPoint != null ? ((System.Net.IPEndPoint) this.ReceivedEndPoint).Address.ToString() : this.remoteHost;
        }

        internal void SetRemotePort(int port)
        {
            // Throws error 100 only when active and connected. Clearing RemoteEndPoint makes
            // ResetState3 rebuild it with the new port before the next send.
            if (this.active && this.connectToRemote)
            {
                throw new MailException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
            }
            this.RemoteEndPoint = null;
            this.remotePort = port;
        }

        internal int GetRemotePort()
        {
            return this.remotePort;
        }

        /// <summary>
        /// Holds back delivery of received datagrams.
        /// </summary>
        public virtual async Task DisableReceiveAsync()
        {
            // The socket keeps receiving. A datagram that completes while delivery is disabled
            // waits inside OnReceiveCompleted until delivery is enabled again.
            this.SetReceiveEnabled(false);
        }

        /// <summary>
        /// Resumes delivery of received datagrams.
        /// </summary>
        public virtual async Task EnableReceiveAsync()
        {
            this.SetReceiveEnabled(true);
        }

        public virtual void SetReceiveEnabled(bool value)
        {
            this.receiveEnabled = value;
        }

        /// <summary>
        /// Whether received datagrams are delivered.
        /// </summary>
        public virtual async Task<bool> IsReceiveEnabledAsync()
        {
            return this.IsReceiveEnabled();
        }

        public virtual bool IsReceiveEnabled()
        {
            return this.receiveEnabled;
        }

        /// <summary>
        /// Continue receiving data.
        /// </summary>
        internal void StartReceive()
        {
            // Posts one receive on the current socket; the loop body runs at most once because
            // both paths set done. When the receive completes synchronously, the handler runs
            // inline and calls StartReceive itself. An error while posting goes to FireError and
            // ends the chain until the next open.
            bool done = false;
            while (NetSocket != null && !done)
                try
                {
                    // The placeholder endpoint has to match the socket's address family for the
                    // receive call, and UseIPv6 chooses between Any and IPv6Any.
                    if (this.UseIPv6)
                    {
                        this.ReceivedEndPoint = new System.Net.IPEndPoint(IPAddress.IPv6Any, 0);
                    }
                    else
                    {
                        this.ReceivedEndPoint = new System.Net.IPEndPoint(IPAddress.Any, 0);
                    }
                    PrepareReceiveArgs(NetSocket);
                    receiveArgs.SetBuffer(this.receiveBuffer, 0, this.maxPacketSize);
                    receiveArgs.RemoteEndPoint = this.ReceivedEndPoint;
                    // ReceiveMessageFromAsync also returns packet info, which OnReceiveCompleted
                    // uses for destinationAddress. ReceiveFromAsync returns only the sender.
                    if (capturePacketInfo)
                    {
                        if (!NetSocket.ReceiveMessageFromAsync(receiveArgs))
                        {
                            OnReceiveCompleted(NetSocket, receiveArgs); // completed synchronously, execute handler.
                        }
                    }
                    else
                    {
                        if (!NetSocket.ReceiveFromAsync(receiveArgs))
                        {
                            OnReceiveCompleted(NetSocket, receiveArgs); // completed synchronously, execute handler.
                        }
                    }
                    done = true;
                }
                catch (Exception ex)
                {
                    MailException error = new MailException(ex);
                    FireError(error.GetCode(), error.GetMessage());
                    done = true;
                }
        }

        void PrepareReceiveArgs(Object socket)
        {
            // Args are reused while they belong to the same socket. For a new socket, the old args
            // are unhooked and disposed before new ones are made with UserToken set to the socket.
            // A null socket only disposes the old args.
            if (receiveArgs != null && receiveArgs.UserToken == socket) return;

            if (receiveArgs != null)
            {
                receiveArgs.Completed -= OnReceiveCompleted;
                receiveArgs.Dispose();
                receiveArgs = null;
            }

            if (socket != null)
            {
                receiveArgs = new SocketAsyncEventArgs();
                receiveArgs.SocketFlags = SocketFlags.None;
                receiveArgs.Completed += OnReceiveCompleted;
                receiveArgs.UserToken = socket;
            }
        }

        /// <summary>
        /// Reports a receive error.
        /// </summary>
        public virtual void OnError(int code, String description)
        {
            FireError(code, description);
        }

        void OnReceiveCompleted(Object sender, SocketAsyncEventArgs args)
        {
            // Completions from a socket other than the current NetSocket are dropped without
            // posting another receive, which ends that socket's chain.
            if (args.UserToken != NetSocket) return;

            SocketException socketError = null;
            // On a socket error, codes 10035 and 10038 are ignored, 10054 is reported as
            // unreachable, and any other code is reported generically. In every case a new receive
            // is posted.
            if (args.SocketError != SocketError.Success)
            {
                socketError = new SocketException((int) args.SocketError);
                int code = MailException.GetErrorCode(socketError);
                switch (code)
                {
                case 10035: // would block
                    break;
                case 10038: // not a socket
                    break;
                case 10054: // ICMP port unreachable
                    this.OnError(code, "Destination unreachable (service unavailable?).");
                    break;
                default:
                    this.OnError(code, "Winsock error in recv()");
                    break;
                }
                this.StartReceive();
                return;
            }

            try
            {
                if (this.capturePacketInfo)
                {
                    this.destinationAddress = args.ReceiveMessageFromPacketInfo.Address;
                }
                int received = args.BytesTransferred;
                byte[] source = args.Buffer;
                // The datagram is copied out because receiveBuffer is reused by the next receive,
                // which the tail of this method posts.
                byte[] data = new System.Byte[received];
                Array.Copy(source, 0, data, 0, received);

                // While delivery is disabled this thread waits in 100 ms steps with the data held.
                // If the socket is replaced meanwhile, the datagram is dropped and no new receive
                // is posted.
                while (!this.receiveEnabled)
                {
                    ThreadUtil.WaitOrDelay(((Defaults)this).t, 100);
                    if (sender != NetSocket) return; // socket outlived its owner
                }

                this.RefreshTimer(received);

                // After completion, args.RemoteEndPoint holds the real sender rather than the
                // placeholder passed in.
                IPEndPoint from = (IPEndPoint) args.RemoteEndPoint;
                string fromAddress = from.Address.ToString();
                int fromPort = from.Port;

                // the actual source of the datagram, not what the client requested.
                this.ReceivedEndPoint = from;

                // The handler is started but not awaited here, so the next receive is posted
                // without waiting for it. data is a private copy, so that next receive cannot
                // overwrite it.
                TaskHelper.a(this.HandleReceivedDataAsync(data, fromAddress, fromPort));
                if (sender != NetSocket) return; // socket outlived its owner
            }
            catch (Exception ex)
            {
                // Errors while handling a datagram are wrapped and passed to FireAndKeepError, and
                // the chain still continues with the next receive.
                this.FireAndKeepError(new MailException(ex, "DatagramSocket error in HandleReceive()"));
            }

            this.StartReceive();
        }

        /// <summary>
        /// The default discards the data. An override receives the copied bytes together with the
        /// sender's address and port.
        /// </summary>
        public virtual async Task HandleReceivedDataAsync(byte[] data, string remoteAddress, int port)
        {
        }

        /// <summary>
        /// Fires when the socket is writable again after a send would have blocked.
        /// </summary>
        public virtual void OnDisconnected()
        {
        }

        /// <summary>
        /// The default discards errors, so failures reported through StartReceive, OnError and
        /// OnReceiveCompleted stay silent unless a derived class overrides this method.
        /// </summary>
        public override void FireError(int code, string description)
        {
        }

        private async Task WaitSocketWritableAsync()
        {
            // NetSocket is captured when the background task starts, tying the wait to the socket
            // that is current at that moment.
            await this.WaitWritableAsync(this.NetSocket);
        }
    }
}
