/*
 * Runs a QUIC connection over datagrams, mostly on the client side, carrying stream data,
 * flow-control credit and TLS handshake bytes. Connecting resets all per-connection helpers,
 * starts a background sender loop and queues an Initial packet holding the TLS hello. It then
 * polls until a HANDSHAKE_DONE frame moves the state to 4. Each incoming datagram is split into
 * packets by HandleReceivedDataAsync, and ProcessPacketAsync sends each frame on to the streams,
 * the recovery and ACK managers, the flow controllers or the TLS session. Outgoing work is parked
 * in pendingPackets, pendingFrames and pendingStreams by both paths and by public write calls, and
 * the sender loop drains these into packets that go out through TransmitPacketAsync. Closing stops
 * the sender loop first and then sends the CONNECTION_CLOSE directly.
 */
namespace BlobStorage {
internal class QuicConnection:ConnectionBase {

    /// <summary>
    /// Null when this is the client side: IsClient tests for null, and when set,
    /// TransmitPacketAsync passes encoded bytes to the endpoint instead of the socket.
    /// </summary>
    private QuicEndpoint endpoint;
    /// <summary>
    /// Passed to UpdatePacketNumber on every long-header packet built here; it stays 1 throughout.
    /// </summary>
    private long version;
    /// <summary>
    /// TLS handshake helper. It is created once by ResetConnectionState and later reset in place
    /// rather than replaced, and it also protects and unprotects every packet.
    /// </summary>
    private QuicConnection4 tls;
    private TransportParameters localParameters;
    /// <summary>
    /// Stays null until ApplyPeerTransportParameters runs on handshake-level crypto data, so code
    /// reading it before then must check for null, as SendCloseFrameAsync does.
    /// </summary>
    private TransportParameters peerParameters;
    /// <summary>
    /// Holds the local source connection id and the current remote id used as the destination on
    /// every packet, plus ids added by NEW_CONNECTION_ID frames.
    /// </summary>
    private PathChallengeState pathState;
    private StreamRegistry2 streams;
    private RecoveryManager recovery;
    private AckManager ackManager;
    private RttEstimator2 rtt;
    private CongestionController2 congestion;
    private ConnectionFlow connectionFlow;
    /// <summary>
    /// The values this class uses: 0 stops the sender loop, 1 means the connect has started, 2
    /// follows an accepted Retry, 3 follows a Handshake packet, 4 is connected, 5 is locally
    /// closing and 7 is closed.
    /// </summary>
    private int state;
    private object senderTask;
    /// <summary>
    /// Holds 0 for normal sending. Values 1, 2 and 3 ask the next sender pass for a forced probe in
    /// the Initial, Handshake or application space. SetPtoCount sets it, and every pass resets it
    /// to 0.
    /// </summary>
    private int ptoSpace;
    /// <summary>
    /// Cleared when a datagram send fails with code 135. TransmitPacketAsync then waits until
    /// OnDisconnected sets it again, and GetAvailableSendWindow reports 0 meanwhile.
    /// </summary>
    private bool canSend;
    /// <summary>
    /// Set only by EnterClosingState. Until it is set, the sender keeps serving Initial and
    /// Handshake packets and sleeps no time between passes.
    /// </summary>
    private bool handshakeConfirmed;
    /// <summary>
    /// Set when an ACK arrives in the Handshake space (space 1); IsReadyToSend lets a client send
    /// once this or handshakeConfirmed is true.
    /// </summary>
    private bool handshakeAcked;
    /// <summary>
    /// Mirrors the ids of streams currently in pendingStreams, so ScheduleStream adds a stream at
    /// most once; both collections change together under streamLock.
    /// </summary>
    private System.Collections.Hashtable scheduledStreamIds;
    /// <summary>
    /// Round-robin queue of streams with data or control frames to send, consumed by
    /// BuildShortPacket.
    /// </summary>
    private ObjectList pendingStreams;
    /// <summary>
    /// Application-space frames, such as ACK, blocked and window updates, waiting to be packed into
    /// short-header packets.
    /// </summary>
    private ObjectList pendingFrames;
    /// <summary>
    /// Fully built Initial and Handshake packets waiting to be sent; SendProbeAsync takes the first
    /// one of the space being served.
    /// </summary>
    private ObjectList pendingPackets;
    private bool initialKeyDiscarded;
    private bool handshakeKeyDiscarded;
    /// <summary>
    /// Negotiated idle timeout in the same units as Clock.a(). It is -1 before negotiation and 0
    /// when both sides disabled it; only a positive value enables the idle checks.
    /// </summary>
    private long idleTimeout;
    /// <summary>
    /// Time of the last received packet, while the idle timer is enabled. TransmitPacketAsync
    /// zeroes it after the next ack-eliciting send, so only the first such send after a receive
    /// moves lastActivityTime.
    /// </summary>
    private long lastReceiveTime;
    /// <summary>
    /// Start of the current idle period. PollAsync throws once idleTimeout has elapsed since this
    /// value, and the sender's keep-alive measures from it too.
    /// </summary>
    private long lastActivityTime;
    /// <summary>
    /// Address-validation token written into every Initial packet; an accepted Retry replaces it
    /// with the server's token.
    /// </summary>
    private byte[] token;
    /// <summary>
    /// Initial receive window for connection flow control: 524288 bytes (512 KiB), allowed to grow
    /// up to maxReceiveWindow, 15728640 bytes (15 MiB).
    /// </summary>
    private long receiveWindow;
    private long maxReceiveWindow;
    /// <summary>
    /// initialWindowSize and connectionWindowSize are only read back through their getters in this
    /// class.
    /// </summary>
    private long initialWindowSize;
    private long connectionWindowSize;
    private bool keepAlive;
    private bool logCongestionControl;
    private bool logFlowControl;
    private bool logRtt;
    private bool logLossDetection;
    private bool logReceivedPackets;
    private bool useBidirectionalStream;
    /// <summary>
    /// Connect timeout in seconds; 0 falls back to GetTimeout(), and then to 60 seconds.
    /// </summary>
    private int connectionTimeout;
    /// <summary>
    /// Upper bound in seconds on the wait after sending a local CONNECTION_CLOSE; a negative value
    /// removes the cap.
    /// </summary>
    private int maxCloseDelay;
    /// <summary>
    /// One 1500-byte encode buffer shared by every outgoing packet. TransmitPacketAsync resets it
    /// before each encode, so a packet must be fully sent before the next one is encoded.
    /// </summary>
    private VarIntBuffer2 sendBuffer;
    /// <summary>
    /// Reassembly buffers for CRYPTO frame data received at the Initial and Handshake levels,
    /// indexed by offset.
    /// </summary>
    private SparseBuffer initialCrypto;
    private SparseBuffer handshakeCrypto;
    /// <summary>
    /// Raw copies of datagrams that arrived before the keys to decrypt them existed.
    /// ProcessPendingPacketsAsync replays and clears them once the keys appear.
    /// </summary>
    private ObjectList pendingHandshakePackets;
    private ObjectList pendingAppPackets;
    /// <summary>
    /// Arguments for the stream write and reset actions. RunActionAsync takes only an action code,
    /// so callers store their inputs here first.
    /// </summary>
    private long pendingStreamId;
    private byte[] pendingData;
    private int pendingOffset;
    private int pendingLength;
    private bool pendingFin;
    /// <summary>
    /// True only inside WriteStreamFrameAsync; it makes the write action hand data to the stream
    /// without waiting for it to drain.
    /// </summary>
    private bool writeInProgress;
    private long pendingErrorCode;
    /// <summary>
    /// Set before the sender task is started and cleared as it exits; WaitSenderExitAsync polls it.
    /// </summary>
    private bool senderRunning;
    /// <summary>
    /// Guards pendingStreams and scheduledStreamIds between ScheduleStream on caller threads and
    /// BuildShortPacket on the sender task.
    /// </summary>
    private readonly object streamLock = new object();

    // Construct an instance of QuicConnection
    public QuicConnection(object parent, object group, QuicEndpoint endpoint) :
        base(parent, group) {
        // The nulls assigned here are replaced by ResetConnectionState at the end of the
        // constructor, so every helper exists before any other method runs.
        this.endpoint = null;
        version = 1L;
        tls = null;
        localParameters = new TransportParameters();
        peerParameters = null;
        pathState = new PathChallengeState();
        streams = null;
        recovery = null;
        ackManager = null;
        rtt = new RttEstimator2();
        congestion = null;
        connectionFlow = null;
        state = 0;
        senderTask = null;
        ptoSpace = 0;
        canSend = true;
        handshakeConfirmed = false;
        handshakeAcked = false;
        scheduledStreamIds = new System.Collections.Hashtable();
        pendingStreams = new ObjectList();
        pendingFrames = new ObjectList();
        pendingPackets = new ObjectList();
        initialKeyDiscarded = false;
        handshakeKeyDiscarded = false;
        idleTimeout = -1L;
        lastReceiveTime = -1L;
        lastActivityTime = -1L;
        // Defaults.bbw is also what ResetConnectionState restores, so a new connection never
        // reuses an earlier Retry token.
        token = Defaults.bbw;
        receiveWindow = 524288L;
        maxReceiveWindow = 15728640L;
        initialWindowSize = 524288L;
        connectionWindowSize = 6291456L;
        keepAlive = false;
        logCongestionControl = true;
        logFlowControl = true;
        logRtt = true;
        logLossDetection = true;
        logReceivedPackets = true;
        useBidirectionalStream = true;
        connectionTimeout = 0;
        maxCloseDelay = 3;
        // 1500 bytes leaves headroom over the 1200-byte packets this class builds after headers
        // and protection are added.
        sendBuffer = new VarIntBuffer2(new byte[1500]);
        initialCrypto = new SparseBuffer();
        handshakeCrypto = new SparseBuffer();
        pendingHandshakePackets = new ObjectList();
        pendingAppPackets = new ObjectList();
        pendingStreamId = 0L;
        pendingData = null;
        pendingOffset = 0;
        pendingLength = 0;
        pendingFin = false;
        writeInProgress = false;
        pendingErrorCode = 0L;
        senderRunning = false;
        this.endpoint = endpoint;
        // Builds the TLS session, stream registry, recovery, ACK, RTT, congestion and flow
        // objects; runs after the endpoint is assigned so IsClient answers correctly inside those
        // helpers.
        ResetConnectionState();
    }

    /// <summary>
    /// Returns the stream registry's snapshot of its streams; the pending frame and stream queues
    /// are left untouched.
    /// </summary>
    public ObjectList TakeQueuedFrames() {
        return streams.SnapshotStreams();
    }

    /// <summary>
    /// True runs the connect action against the remote host and port already configured; false runs
    /// the close action, which only acts when connected.
    /// </summary>
    public async System.Threading.Tasks.Task FlushQueueAsync(bool connect) {
        if (connect)
            await CloseWithReasonAsync(GetRequestedHost(), GetRemotePort());
        else
            await SendHandshakeDoneAsync();
    }

    // Whether the connection is connected.
    public bool IsConnected() {
        // State 4 is set only when a client receives HANDSHAKE_DONE, so this stays false through
        // the whole handshake.
        return state == 4;
    }

    public void ForwardLog(string value) {
        // Hands the value to the TLS session as its server name; call it before connecting so the
        // hello carries it.
        tls.SetServerName(value);
    }

    public int GetInitialMaxStreams() {
        return localParameters.AckDelayExponent;
    }

    public long GetInitialWindowSize() {
        return initialWindowSize;
    }

    public long GetConnectionWindowSize() {
        return connectionWindowSize;
    }

    /// <summary>
    /// Restores the three option defaults and rebuilds the per-connection helpers. It leaves state,
    /// the sender loop and the log flags alone.
    /// </summary>
    public override async System.Threading.Tasks.Task ResetStateAsync() {
        connectionTimeout = 0;
        useBidirectionalStream = true;
        maxCloseDelay = 3;
        ResetConnectionState();
    }

    // Close the connection.
    public async System.Threading.Tasks.Task SendHandshakeDoneAsync() {
        // Runs the close action only when connected; otherwise it does nothing and does not throw.
        if (IsConnected()) {
            await RunActionAsync(1);
        }
    }

    public long OpenBidiStreamId() {
        // The UseBidirectionalStream option decides the kind of stream this opens. A null result
        // means the registry's stream limit is reached and is turned into error 202.
        QuicStream2 stream = streams.OpenStream(useBidirectionalStream, IsClient());
        if (null == stream)
            throw new MailException(202, "The number of streams created exceeded the maximum allowed value");
        return stream.GetStreamId();
    }

    public long OpenUniStreamId() {
        // Always requests a unidirectional stream, whatever the UseBidirectionalStream option
        // says.
        QuicStream2 stream = streams.OpenStream(false, IsClient());
        if (null == stream)
            throw new MailException(202, "The number of streams created exceeded the maximum allowed value");
        return stream.GetStreamId();
    }

    public async System.Threading.Tasks.Task WriteStringAsync(long streamId, string text) {
        if (StringUtil.PU(text))
            return;
        byte[] data = bcj.e(text);
        // Sent without FIN, so the stream stays open for further writes.
        await WriteStreamAsync(streamId, data, 0, data.Length);
    }

    public async System.Threading.Tasks.Task WriteStreamAsync(long streamId, byte[] data, int offset, int length) {
        // A null or empty buffer returns before the stream is touched, so this path can never
        // carry a bare FIN; SendStreamAsync with fin set does that.
        if (null == data || data.Length == 0)
            return;
        await SendStreamAsync(streamId, data, offset, length, false);
    }

    public async System.Threading.Tasks.Task SendStreamAsync(long streamId, byte[] data, int offset, int length, bool fin) {
        // Stored in fields because the write action reads them back inside RunActionAsync case 2.
        pendingStreamId = streamId;
        pendingData = data;
        pendingOffset = offset;
        pendingLength = length;
        pendingFin = fin;
        await RunActionAsync(2);
    }

    public async System.Threading.Tasks.Task WriteStreamFrameAsync(long streamId, byte[] data, int offset, int length, bool fin) {
        // The flag selects WriteStreamDataNow in the write action, and the finally block clears it
        // even when the write throws.
        writeInProgress = true;
        try {
            await SendStreamAsync(streamId, data, offset, length, fin);
        } finally {
            writeInProgress = false;
        }
    }

    public async System.Threading.Tasks.Task ResetStreamAsync(long streamId, long errorCode) {
        // Read back by RunActionAsync case 4, which aborts the stream with this error code.
        pendingStreamId = streamId;
        pendingErrorCode = errorCode;
        await RunActionAsync(4);
    }

    /// <summary>
    /// Despite the name, this runs the connect action: it records host and port, then connects, and
    /// does nothing when already connected.
    /// </summary>
    public async System.Threading.Tasks.Task CloseWithReasonAsync(string host, int port) {
        if (IsConnected())
            return;
        SetRemoteHost(host);
        SetRemotePort(port);
        await RunActionAsync(0);
    }

    /// <summary>
    /// Adds an idle check after each base poll. lastActivityTime is zeroed before the throw, so the
    /// timeout fires once and stays off until activity is recorded again. Example: idleTimeout
    /// 30000, last activity at 100000, clock at 130001 gives 130000 &lt; 130001 and error 1005.
    /// </summary>
    internal override async System.Threading.Tasks.Task PollAsync(int timeout) {
        await base.PollAsync(timeout);
        if (idleTimeout > 0L && lastActivityTime > 0L) {
            if (idleTimeout + lastActivityTime < Clock.a()) {
                lastActivityTime = 0L;
                throw new MailException(1005, "Idle timeout");
            }
        }
    }

    /// <summary>
    /// Each known key works both ways: a key-only entry returns the current value as text, and a
    /// key with a value parses and stores it and returns an empty string. Unknown keys go to the
    /// base class.
    /// </summary>
    protected internal override async System.Threading.Tasks.Task<string> HandleOptionAsync(ConfigEntry2 entry) {
        if (entry.MatchesKey("ConnectionTimeout")) {
            if (entry.IsKeyOnly())
                return connectionTimeout.ToString() ?? "";
            connectionTimeout = entry.AsInt();
            return "";
        }
        if (entry.MatchesKey("IdleTimeout")) {
            if (entry.IsKeyOnly())
                return localParameters.MaxIdleTimeout.ToString() ?? "";
            // Only the local proposal changes; the effective idleTimeout is set later by
            // ApplyPeerTransportParameters, so this matters only before the next connect.
            localParameters.MaxIdleTimeout = entry.AsInt();
            return "";
        }
        if (entry.MatchesKey("KeepAlive")) {
            if (entry.IsKeyOnly())
                return keepAlive ? "True" : "False";
            keepAlive = entry.AsBool();
            return "";
        }
        if (entry.MatchesKey("LogCongestionControl")) {
            if (entry.IsKeyOnly())
                return logCongestionControl ? "True" : "False";
            logCongestionControl = entry.AsBool();
            return "";
        }
        if (entry.MatchesKey("LogFlowControl")) {
            if (entry.IsKeyOnly())
                return logFlowControl ? "True" : "False";
            logFlowControl = entry.AsBool();
            return "";
        }
        if (entry.MatchesKey("LogRTT")) {
            if (entry.IsKeyOnly())
                return logRtt ? "True" : "False";
            logRtt = entry.AsBool();
            return "";
        }
        if (entry.MatchesKey("LogLossDetection")) {
            if (entry.IsKeyOnly())
                return logLossDetection ? "True" : "False";
            logLossDetection = entry.AsBool();
            return "";
        }
        if (entry.MatchesKey("LogReceivedPackets")) {
            if (entry.IsKeyOnly())
                return logReceivedPackets ? "True" : "False";
            logReceivedPackets = entry.AsBool();
            return "";
        }
        if (entry.MatchesKey("UseBidirectionalStream")) {
            if (entry.IsKeyOnly())
                return useBidirectionalStream ? "True" : "False";
            useBidirectionalStream = entry.AsBool();
            return "";
        }
        if (entry.MatchesKey("MaxCloseDelay")) {
            if (entry.IsKeyOnly())
                return maxCloseDelay.ToString() ?? "";
            maxCloseDelay = entry.AsInt();
            return "";
        }
        // These negotiated TLS values can only be read. They come from the TLS session's table,
        // and an empty string is returned before a session exists or when the key is absent.
        if (entry.IsKeyOnly() && (entry.MatchesKey("SSLNegotiatedVersion") || entry.MatchesKey("SSLNegotiatedCipher") ||
            entry.MatchesKey("SSLNegotiatedCipherEncAlg") || entry.MatchesKey("SSLNegotiatedCipherSuite") ||
            entry.MatchesKey("SSLNegotiatedKeySize") || entry.MatchesKey("SSLNegotiatedKeyExchange") ||
            entry.MatchesKey("SSLNegotiatedKeyExchangeSize"))) {
            System.Collections.Hashtable info = null;
            if (tls != null)
                info = tls.GetTransportParameters();
            if (info == null)
                return "";
            // SSLNegotiatedCipherEncAlg has no entry of its own and is answered from the
            // SSLNegotiatedCipher entry.
            if (entry.MatchesKey("SSLNegotiatedCipherEncAlg") && info.ContainsKey("SSLNegotiatedCipher"))
                return (string) ThreadUtil.m(info, "SSLNegotiatedCipher");
            if (!info.ContainsKey(entry.Key()))
                return "";
            return (string) ThreadUtil.m(info, entry.Key());
        }
        return await base.HandleOptionAsync(entry);
    }

    protected internal bool IsClient() {
        return endpoint == null;
    }

    public override async System.Threading.Tasks.Task HandleReceivedDataAsync(byte[] data, string host, int port) {
        try {
            // One datagram may carry several coalesced packets; each ParsePacket call consumes one
            // from this buffer, and the loop runs until no bytes remain.
            VarIntBuffer2 buffer = new VarIntBuffer2(data);
            SetRemoteHost(host);
            SetRemotePort(port);
            // The remote address is recorded first. For a connection with an endpoint nothing
            // further is done here.
            if (!IsClient())
                return;
            while (buffer.c() > 0) {
                if (!handshakeConfirmed) {
                    // Before the handshake is confirmed, the header type is peeked so packets
                    // whose keys are not ready are parked instead of failing to decrypt.
                    int headerType = QuicPacket2.ReadHeaderType(buffer);
                    if (headerType == 224 && !tls.HasClientTrafficSecrets()) {
                        // The whole original datagram is copied and the loop stops. The copy waits
                        // for ProcessPendingPacketsAsync(1) once the Initial crypto data
                        // completes.
                        pendingHandshakePackets.Add(StringUtil.o(data));
                        LogDebug("Queueing handshake packet (" + data.Length.ToString() + "bytes) for later decryption");
                        break;
                    }
                    if (headerType == 64 && !tls.HasUpdateSecrets()) {
                        // Parked the same way until CompleteHandshakeAsync replays the app
                        // packets.
                        pendingAppPackets.Add(StringUtil.o(data));
                        LogDebug("Queueing app packet (" + data.Length.ToString() + "bytes) for later decryption");
                        break;
                    }
                }
                QuicPacket2 packet = null;
                try {
                    packet = QuicPacket2.ParsePacket(buffer, tls);
                } catch (System.Exception ex) {
                    // A parse failure is reported as an error and drops the rest of the datagram,
                    // since packet boundaries can't be found past a bad packet.
                    RaiseError(MailException.GetErrorCode(ex), "Failed to parse the received packet: " + MailException.DescribeError(ex));
                    break;
                }
                await ProcessPacketAsync(packet);
            }
        } catch (System.Exception ex) {
            V(ex);
        }
    }

    private async System.Threading.Tasks.Task RunActionAsync(int action) {
        ResetSession();
        // Action codes: 0 connects, 1 sends CONNECTION_CLOSE, 2 writes stream data from the
        // pending fields, 4 resets a stream.
        switch (action) {
        case 0: {
            if (IsConnected())
                return;
            LogInfo("Start to connect to the remote server");
            ResetConnectionState();
            // Picks the connect deadline. Example: connectionTimeout 10 gives now + 10000; with
            // connectionTimeout 0 and GetTimeout() 0 the default now + 60000 applies.
            long deadline = Clock.a() + 60000L;
            if (connectionTimeout > 0)
                deadline = Clock.a() + connectionTimeout * 1000;
            else if (GetTimeout() > 0)
                deadline = Clock.a() + GetTimeout() * 1000;
            // State 1 must be set before SendClientHelloAsync, which builds an Initial packet only
            // in states 1 and 2.
            state = 1;
            // The sender loop starts only when the socket is not yet active, so a reconnect over
            // an active socket reuses the loop already running.
            if (!((DatagramSocket) this).IsActive()) {
                await SetActiveAsync(true);
                StartSenderThread();
            }
            // The hello is only queued in pendingPackets; the sender loop transmits it while this
            // loop polls until HANDSHAKE_DONE sets state 4.
            await SendClientHelloAsync(null);
            while (!IsConnected() && Clock.a() < deadline)
                await WaitForTimeoutAsync();
            if (!IsConnected())
                throw new MailException(201, "Connection timeout");
            LogInfo("Connected to the remote server successfully");
            break;
        }
        case 2: {
            if (!IsConnected())
                throw new MailException(1006, "Action impossible while not connected.");
            QuicStream2 stream = streams.GetStream(pendingStreamId);
            if (stream == null)
                throw new MailException(202, "invalid stream id");
            // Without a timeout, or inside WriteStreamFrameAsync, the data is handed to the stream
            // at once; otherwise WriteStreamDataAsync waits for buffer space and for the stream to
            // drain.
            if (writeInProgress || !(GetTimeout() > 0))
                WriteStreamDataNow(stream, pendingData, pendingOffset, pendingLength, pendingFin);
            else
                await WriteStreamDataAsync(stream, pendingData, pendingOffset, pendingLength, pendingFin);
            break;
        }
        case 4: {
            LogInfo("Close stream: " + pendingStreamId.ToString() + ", Error: " + pendingErrorCode.ToString());
            QuicStream2 stream = streams.GetStream(pendingStreamId);
            if (stream == null)
                throw new MailException(202, "invalid stream id");
            // A stream that has sent data is aborted and scheduled, so BuildShortPacket emits its
            // closing control frames and removes it; the loop waits for that removal before the
            // final RemoveStream.
            if (stream.HasWritten()) {
                stream.Abort(pendingErrorCode);
                ScheduleStream(stream);
                while (streams.GetStream(stream.GetStreamId()) != null)
                    await WaitForTimeoutAsync();
            }
            streams.RemoveStream(stream.GetStreamId());
            break;
        }
        case 1: {
            LogInfo("Start to disconnect from the remote server");
            // Built with error code 0 and an empty reason, then sent through the local close path,
            // which stops the sender first.
            ConnectionCloseFrame2 close = new ConnectionCloseFrame2(29, 0L, "", 0);
            await SendCloseFrameAsync(true, close);
            LogInfo("Disconnect from the remote server successfully");
            break;
        }
        }
    }

    /// <summary>
    /// Pushes data into the stream in pieces. Code 135 means the stream's buffer is full, so it
    /// waits until CanSendMore, and other errors propagate. Progress advances by the count the
    /// stream reports through GetFrameworkName, so with length 100000 and 40000 accepted, the next
    /// Write starts at offset + 40000 for 60000 bytes. Once everything is accepted it waits while
    /// the stream still buffers data, and an aborted stream stops the writing.
    /// </summary>
    private async System.Threading.Tasks.Task WriteStreamDataAsync(QuicStream2 stream, byte[] data, int offset, int length, bool fin) {
        int written = 0;
        while (true) {
            if (written < length && !stream.IsAborted()) {
                bool blocked = false;
                try {
                    // Scheduling comes before each Write so the sender loop serves the stream as
                    // soon as data lands in its buffer.
                    ScheduleStream(stream);
                    stream.Write(data, offset + written, length - written, fin);
                } catch (MailException ex) {
                    if (ex.GetCode() != 135)
                        throw;
                    blocked = true;
                }
                if (blocked) {
                    while (!stream.CanSendMore())
                        await WaitForTimeoutAsync();
                }
                written += stream.GetFrameworkName();
            } else if (stream.HasBufferedData()) {
                await WaitForTimeoutAsync();
            } else
                break;
        }
    }

    /// <summary>
    /// Schedules and writes once without catching, so a full stream buffer's code 135 reaches the
    /// caller.
    /// </summary>
    private void WriteStreamDataNow(QuicStream2 stream, byte[] data, int offset, int length, bool fin) {
        ScheduleStream(stream);
        stream.Write(data, offset, length, fin);
    }

    private void TraceMessage(string message) {
    }

    private async System.Threading.Tasks.Task SendCloseFrameAsync(bool local, ConnectionCloseFrame2 frame) {
        System.Exception failure = null;
        try {
            // Sets state 0 and waits for the sender loop to exit, so it can no longer send or
            // reuse sendBuffer while the close goes out. This happens for a close from either
            // side.
            await WaitSenderExitAsync();
            if (local) {
                await TransmitPacketAsync(CreateShortPacketFromFrame(frame));
                state = 5;
                // Waits three PTO periods for the peer. Example: a PTO of 400 gives 1200, under
                // the cap of 3 × 1000 = 3000; a PTO of 2000 gives 6000, which the cap cuts to
                // 3000.
                long delay = 3L * rtt.GetPtoDuration((long) (GetPeerTransportParameters() == null ? 0 : GetPeerTransportParameters().MaxAckDelay));
                if (maxCloseDelay >= 0 && delay > maxCloseDelay * 1000)
                    delay = maxCloseDelay * 1000;
                long deadline = delay + Clock.a();
                while (Clock.a() < deadline)
                    await WaitForTimeoutAsync();
            } else if (IsConnected()) {
                throw new MailException((int) frame.ErrorCode, frame.GetErrorDescription());
            }
        } catch (System.Exception ex) {
            failure = ex;
        }
        // Cleanup errors are swallowed so that retiring streams, deactivating the socket, the
        // state-7 change and the close notification all run before the first failure is rethrown.
        try {
            streams.RetireAllStreams();
        } catch (System.Exception) {
        }
        try {
            await base.SetActiveAsync(false);
        } catch (System.Exception) {
        }
        state = 7;
        await NotifyCloseAsync((int) frame.ErrorCode, StringUtil.Pe(frame.ReasonPhrase));
        if (failure != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
    }

    private async System.Threading.Tasks.Task ProcessPacketAsync(QuicPacket2 packet) {
        // ProcessPacketAsync first checks the packet type and may drop it or change connection
        // state, then handles each frame in order, and finally records the packet for
        // acknowledgement and restarts the idle timer.
        if (!(GetLogLevel() < 2))
            LogVerbose("<==" + packet.ToString());
        if (packet is InitialPacket2) {
            if (packet.GetFrameCount() == 0) {
                LogVerbose("Receive Initial packet without any frames, drop it");
                return;
            }
            // After Initial keys are discarded, late Initial packets are dropped before any frame
            // handling or ACK recording.
            if (initialKeyDiscarded) {
                LogVerbose("Receive Initial packet after the InitialKey has been discarded, drop it");
                return;
            }
            InitialPacket2 initial = (InitialPacket2) packet;
            // The server's chosen source id becomes the destination for all later packets.
            pathState.SetRemote(initial.GetSrcConnectionId());
        } else if (packet is RetryPacket2) {
            RetryPacket2 retry = (RetryPacket2) packet;
            // A Retry is honoured only in state 1; after one is accepted the state is 2, so a
            // second Retry is reported and ignored.
            if (!(state == 1)) {
                RaiseError(1002, "Ignore duplicated RETRY packet.");
                return;
            }
            byte[] pseudoHeader = retry.GetPseudoHeader();
            // The integrity tag is read through HasAckElicitingFrame, and the expected tag is
            // computed by the TLS session from the original remote id and the pseudo header.
            byte[] integrityTag = retry.HasAckElicitingFrame();
            byte[] originalId = pathState.GetCurrentRemote();
            byte[] expectedTag = tls.ProtectSessionData(originalId, pseudoHeader);
            if (!ByteBuffer2.ContentEquals(integrityTag, expectedTag)) {
                TraceMessage("Failed to verify RETRY INTEGRITY TAG. Abort the connection.");
                return;
            }
            // A new recovery manager restarts packet numbering and forgets the packets sent before
            // the Retry; the hello is then rebuilt with the new remote id and token.
            recovery = new RecoveryManager(this);
            pathState.SetRemote(retry.GetSrcConnectionId());
            token = retry.GetToken();
            state = 2;
            await SendClientHelloAsync(null);
            return;
        } else if (packet is HandshakePacket2) {
            if (handshakeKeyDiscarded) {
                LogVerbose("Receive Handshake packet after the HandshakeKey has been discarded, drop it");
                return;
            }
            // State 3 makes a later SendClientHelloAsync call build Handshake packets instead of
            // Initial ones.
            state = 3;
        } else if (packet is VersionNegotiationPacket2) {
            RaiseError(0, "Version negotiate is not supported, drop the connect");
            throw new MailException(1999, "Unsupported QUIC version");
        }

        ObjectList frames = packet.GetFrames();
        for (int index = 0; index < frames.Count; index++) {
            Frame2 frame = (Frame2) frames[index];
            switch (frame.GetFrameType()) {
            case 0:
            case 1:
                break;
            case 2:
                // An ACK arriving in the Handshake space (space 1) lets a client start application
                // sending via IsReadyToSend.
                if (packet.GetSpaceId() == 1) {
                    handshakeAcked = true;
                }
                recovery.OnAckReceived(packet.GetSpaceId(), (AckFrame2) frame, Clock.a());
                break;
            case 3:
                RaiseError(1999, "Receive unsupported frame: ACK_ECN");
                break;
            case 4: {
                ResetStreamFrame2 reset = (ResetStreamFrame2) frame;
                QuicStream2 stream = streams.GetStream(reset.StreamId);
                if (stream == null) {
                    RaiseError(1001, "Received a RESET_STREAM for an unknow stream: " + reset.StreamId.ToString());
                } else {
                    stream.HandleResetStream(reset);
                }
                break;
            }
            case 5: {
                StopSendingFrame2 stop = (StopSendingFrame2) frame;
                // Packets recovery was tracking for this stream are taken and handled as
                // acknowledged, so their bytes leave the congestion window before the stream stops
                // sending.
                ObjectList acked = recovery.TakeAppStreamPackets(stop.StreamId);
                QuicStream2 stream = streams.GetStream(stop.StreamId);
                if (stream == null) {
                    RaiseError(1001, "Received a STOP_SENDING for an unknow stream: " + stop.StreamId.ToString());
                } else {
                    ProcessAckFrames(acked);
                    stream.HandleStopSending(stop);
                    // The stream is taken off both scheduling structures so BuildShortPacket no
                    // longer serves it.
                    scheduledStreamIds.Remove(stream.GetStreamId());
                    for (int i = 0; i < pendingStreams.Count; i++) {
                        QuicStream2 pending = (QuicStream2) pendingStreams[i];
                        if (pending.GetStreamId() == stream.GetStreamId()) {
                            pendingStreams.RemoveAt(i);
                            break;
                        }
                    }
                }
                break;
            }
            case 6: {
                CryptoFrame2 crypto = (CryptoFrame2) frame;
                if (packet is InitialPacket2 || packet is HandshakePacket2) {
                    SparseBuffer buffer = packet is InitialPacket2 ? initialCrypto : handshakeCrypto;
                    // SparseBuffer.Write returns -1 for data already seen and 1 for data past a
                    // gap; any other result means new contiguous bytes are available.
                    int result = buffer.Write(crypto.Offset, crypto.Data);
                    if (result == -1) {
                        LogVerbose("Duplicated Crypto frame: " + crypto.ToString());
                    } else if (result == 1) {
                        LogVerbose("Out of order Crypto frame: " + crypto.ToString());
                    } else {
                        byte[] data = buffer.GetData();
                        await tls.WriteRecordAsync(data);
                        // When this call delivered all Initial crypto bytes received, the
                        // handshake keys exist, so parked Handshake datagrams are replayed.
                        if (packet is InitialPacket2 && initialCrypto.GetLength() == data.Length)
                            await ProcessPendingPacketsAsync(1);
                        // Handshake-level crypto data carries the server's transport parameters,
                        // so they are applied after every such delivery.
                        if (packet is HandshakePacket2)
                            ApplyPeerTransportParameters();
                    }
                }
                if (packet is ZeroRttPacket2)
                    FireError(1001, "Ignore CRYPTO frame in the 0RTT packet.");
                break;
            }
            case 7:
                if (IsClient()) {
                    LogVerbose("Receive NEW_TOKEN frame, ignore it");
                } else {
                    FireError(1001, "Ignore NEW_TOKEN frame sent by the client.");
                }
                break;
            case 8:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15: {
                StreamFrame2 streamFrame = (StreamFrame2) frame;
                QuicStream2 stream = streams.GetStream(streamFrame.StreamId);
                if (stream == null) {
                    // Frames for a stream that is already retired are ignored instead of reopening
                    // it. A null from CreateStream, such as past the stream limit, also drops the
                    // frame.
                    if (streams.IsRetired(streamFrame.StreamId)) {
                        LogVerbose("Recv STREAM frame for an old stream: " + streamFrame.StreamId.ToString() + ", ignore it");
                        break;
                    }
                    LogVerbose("Open stream: " + streamFrame.StreamId.ToString());
                    stream = streams.CreateStream(streamFrame.StreamId);
                    if (stream == null) {
                        LogVerbose("Cannot create the stream for '" + streamFrame.StreamId.ToString() + "'");
                        break;
                    }
                }
                // A frame without an offset, or at offset 0, marks the start of a stream's data
                // and triggers OnStreamDataReceived.
                if (!streamFrame.HasOffset() || streamFrame.Offset == 0L) {
                    OnStreamDataReceived(streamFrame.StreamId);
                }
                if (streamFrame.Data.Length != 0) {
                    // The stream returns bytes only when they are ready in order, so an
                    // out-of-order frame can return null. Flow-control credit is still counted
                    // from the frame's own length.
                    byte[] received = stream.ProcessStreamFrame(streamFrame);
                    if (received != null)
                        await SendStreamChunkAsync(streamFrame.StreamId, received, 0, received.Length);
                    stream.GetFlowController().AddBytesRead(streamFrame.Data.Length);
                }
                if (streamFrame.IsFinished()) {
                    // Only streams whose type is 3 are closed and removed when FIN arrives; other
                    // streams stay registered.
                    if (stream.GetStreamType() == 3) {
                        OnStreamClosed(streamFrame.StreamId);
                        streams.RemoveStream(streamFrame.StreamId);
                    }
                }
                break;
            }
            case 16: {
                MaxDataFrame2 maxData = (MaxDataFrame2) frame;
                ((ConnectionFlowController2) connectionFlow).UpdateSendWindow(maxData.MaxData);
                break;
            }
            case 17: {
                MaxStreamDataFrame2 maxStreamData = (MaxStreamDataFrame2) frame;
                QuicStream2 stream = streams.GetStream(maxStreamData.StreamId);
                if (stream == null) {
                    RaiseError(1001, "Received a MAX_STREAM_DATA for an unknow stream: " + maxStreamData.StreamId.ToString());
                } else {
                    stream.GetFlowController().UpdateSendWindow(maxStreamData.MaxStreamData);
                }
                break;
            }
            case 18: {
                MaxStreamsFrame2 maxStreams = (MaxStreamsFrame2) frame;
                // MAX_STREAMS frames only ever raise the limits; a value at or below the current
                // one is ignored.
                if (maxStreams.MaxStreams > streams.GetUniLocalLimit()) {
                    streams.SetUniLocalLimit(maxStreams.MaxStreams);
                } else {
                    LogVerbose("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
                }
                break;
            }
            case 19: {
                MaxStreamsFrame2 maxStreams = (MaxStreamsFrame2) frame;
                if (maxStreams.MaxStreams > streams.GetUniRemoteLimit()) {
                    streams.SetUniRemoteLimit(maxStreams.MaxStreams);
                } else {
                    LogVerbose("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
                }
                break;
            }
            case 20:
                // DATA_BLOCKED from the peer is answered with a MAX_DATA update only when the
                // connection flow controller says one is due.
                if (connectionFlow.ShouldSendWindowUpdate()) {
                    SendBlockedFrame(false, -1L);
                } else {
                    LogVerbose("Received a DATA_BLOCKED frame, but the receive window is large enough, ignore it");
                }
                break;
            case 21: {
                StreamDataBlockedFrame2 blocked = (StreamDataBlockedFrame2) frame;
                QuicStream2 stream = streams.GetStream(blocked.StreamId);
                if (stream == null) {
                    RaiseError(1001, "Received a STREAM_DATA_BLOCKED for an unknow stream: " + blocked.StreamId.ToString());
                } else if (stream.GetFlowController().S()) {
                    SendBlockedFrame(true, blocked.StreamId);
                } else {
                    LogVerbose("Received a STREAM_DATA_BLOCKED frame for stream: " + blocked.StreamId.ToString() + ", but the receive window is large enough, ignore it");
                }
                break;
            }
            case 22:
                FireError(1999, "Received STREAMS_BLOCKED frame");
                break;
            case 23:
                FireError(1999, "Received STREAMS_BLOCKED frame");
                break;
            case 24: {
                NewConnectionIdFrame2 newId = (NewConnectionIdFrame2) frame;
                // New connection ids are stored with their sequence numbers; the current remote id
                // is left unchanged.
                pathState.AddEntry(newId.ConnectionId, newId.SequenceNumber);
                break;
            }
            case 25:
                RaiseError(1999, "Receive unsupported frame: RETIRE_CONN_ID");
                break;
            case 26:
                RaiseError(1999, "Receive unsupported frame: PATH_CHALLENGE");
                break;
            case 27:
                RaiseError(1999, "Receive unsupported frame: PATH_RESPONSE");
                break;
            case 28:
            case 29: {
                ConnectionCloseFrame2 close = (ConnectionCloseFrame2) frame;
                // A peer close goes through the non-local close path, which tears the connection
                // down and throws when the connection was up.
                await SendCloseFrameAsync(false, close);
                break;
            }
            case 30:
                if (IsClient()) {
                    // HANDSHAKE_DONE confirms the handshake for a client: keys are discarded,
                    // state 4 releases the connect wait, and CloseConnectionAsync is the subclass
                    // hook, called with code 0 and "OK".
                    EnterClosingState();
                    state = 4;
                    await CloseConnectionAsync(0, "OK");
                } else {
                    FireError(1001, "Ignore HANDSHAKE_DONE frame sent by the client.");
                }
                break;
            default:
                break;
            }
        }
        // Every packet that gets this far is recorded for acknowledgement, even when one of its
        // frames raised an error.
        ackManager.OnPacketReceived(packet);
        // Any packet received restarts the idle period, and lastReceiveTime marks that the next
        // ack-eliciting send should restart it again.
        if (idleTimeout > 0L) {
            lastActivityTime = Clock.a();
            lastReceiveTime = lastActivityTime;
        }
    }

    public void RaiseError(int code, string message) {
        // FireError is empty in this class, so by default an error is only logged unless a
        // subclass overrides it.
        FireError(code, message);
        LogInfo("ERROR: " + message);
    }

    public void LogDebug(string message) {
        // Log levels: 1 is INFO, 2 is VERB and 3 is DEBUG; a message is written when the
        // configured level is at least its own.
        if (!(GetLogLevel() < 3))
            WriteLog(3, message, "DEBUG");
    }

    public void LogVerbose(string message) {
        if (!(GetLogLevel() < 2))
            WriteLog(2, message, "VERB");
    }

    public void LogInfo(string message) {
        if (!(GetLogLevel() < 1))
            WriteLog(1, message, "INFO");
    }

    public bool ShouldLogCongestion() {
        // These five checks all need log level 3 and the matching option, which defaults to true.
        return LogLevel >= 3 && logCongestionControl;
    }

    public bool ShouldLogFlowControl() {
        return LogLevel >= 3 && logFlowControl;
    }

    public bool ShouldLogRtt() {
        return LogLevel >= 3 && logRtt;
    }

    public bool ShouldLogLossDetection() {
        return LogLevel >= 3 && logLossDetection;
    }

    public bool ShouldLogReceivedPackets() {
        return LogLevel >= 3 && logReceivedPackets;
    }

    // start the sender used by this instance
    private void StartSenderThread() {
        // The flag is set before the task starts, so WaitSenderExitAsync can't see false between
        // start-up and the first pass.
        this.senderRunning = true;
        System.Threading.Tasks.Task.Run(async () => await SenderLoopAsync());
    }

    private async System.Threading.Tasks.Task WaitSenderExitAsync() {
        // State 0 makes SenderLoopAsync leave after its current pass, which clears senderRunning.
        state = 0;
        while (senderTask != null)
            await WaitForTimeoutAsync();
        while (senderRunning)
            await WaitForTimeoutAsync();
    }

    private async System.Threading.Tasks.Task SenderLoopAsync() {
        // Each pass refreshes ACK and blocked frames and runs the loss timer. It then sends at
        // most one packet, because || stops at the first send. Normal order is Initial, then
        // Handshake, then application data once the handshake is confirmed, or an ACK-only packet
        // before that. Probe modes force a packet in one space.
        while (state != 0) {
            QueueBlockedFrames();
            QueueAckFrames();
            CheckLossDetectionTimer();
            bool sent = false;
            switch (ptoSpace) {
            case 0:
                sent = await TrySendPacketAsync(0, false) || await TrySendPacketAsync(1, false);
                if (handshakeConfirmed)
                    sent = sent || await TrySendPacketAsync(2, false);
                else
                    sent = sent || await SendControlFrameAsync();
                break;
            case 1:
                sent = await TrySendPacketAsync(0, true);
                break;
            case 2:
                sent = await TrySendPacketAsync(1, true);
                break;
            case 3:
                sent = await TrySendPacketAsync(2, true);
                break;
            }
            // A probe request lasts one pass; a later SetPtoCount is needed for another.
            ptoSpace = 0;
            // Keep-alive: with nothing sent and under a second of idle time left, a forced
            // application packet goes out, a PING if no data is waiting. Example: idleTimeout
            // 30000, activity at 100000, clock 129500 leaves 500.
            if (!sent && idleTimeout > 0L && lastActivityTime > 0L && keepAlive) {
                long remaining = idleTimeout + lastActivityTime - Clock.a();
                if (remaining > 0L && remaining < 1000L)
                    sent = await TrySendPacketAsync(2, true);
            }
            if (!sent) {
                int sleep = GetSleepInterval();
                if (sleep > 0)
                    await ThreadUtil.q(((Defaults) this).t, sleep);
            }
        }
        LogDebug("Sender thread exited.");
        senderTask = null;
        senderRunning = false;
    }

    private int GetSleepInterval() {
        // No sleep before the handshake is confirmed, so handshake packets and ACKs go out without
        // delay.
        if (!handshakeConfirmed)
            return 0;
        long nextAck = ackManager.GetNextAckTime();
        // With no pending ACK deadline the loop sleeps 20. Otherwise it sleeps until the deadline,
        // at most 20; a deadline already passed gives a value of 0 or less, and no sleep.
        if (nextAck == 0L)
            return 20;
        return System.Math.Min(20, (int) (nextAck - Clock.a()));
    }

    private async System.Threading.Tasks.Task<bool> TrySendPacketAsync(int space, bool probe) {
        bool sent = false;
        // Initial and Handshake (spaces 0 and 1) send queued packets, while the application space
        // (2) builds one from pending frames and streams.
        if (space == 0 || space == 1)
            sent = await SendProbeAsync(space, probe);
        else if (space == 2)
            sent = await SendNextPacketAsync();
        if (sent)
            return true;
        if (!probe)
            return false;
        // In probe mode a PING packet is sent when nothing else was, so a PTO always puts
        // something on the wire.
        await SendPacketOfTypeAsync(space);
        return true;
    }

    private async System.Threading.Tasks.Task<bool> SendControlFrameAsync() {
        AckFrame2 ack = null;
        // Takes the newest ACK in pendingFrames by scanning from the end, and sends it alone; this
        // lets application ACKs flow before the handshake is confirmed.
        for (int i = pendingFrames.Count - 1; i >= 0; i--) {
            Frame2 frame = (Frame2) pendingFrames[i];
            if (frame is AckFrame2) {
                ack = (AckFrame2) frame;
                pendingFrames.RemoveAt(i);
                break;
            }
        }
        if (ack == null)
            return false;
        ShortHeaderPacket2 packet = CreateShortPacketFromFrame(ack);
        await TransmitPacketAsync(packet);
        return true;
    }

    private async System.Threading.Tasks.Task<bool> SendProbeAsync(int space, bool probe) {
        // Sends the first queued packet of the space. With none queued, only a probe resends data
        // that recovery still considers retransmittable.
        int index = FindPacketIndex(pendingPackets, space);
        if (index < 0) {
            if (!probe)
                return false;
            PacketInfo info = recovery.DequeueRetransmittable(space);
            if (info == null)
                return false;
            // The index is taken before the Add, so it points at the rebuilt packet once appended.
            index = pendingPackets.Count;
            ObjectList frames = info.GetHeader().GetFrames();
            // Only the last ACK frame of the old packet is removed, since a stale ACK is not worth
            // resending; the other frames get a fresh packet and number.
            for (int i = frames.Count - 1; i >= 0; i--) {
                if (frames[i] is AckFrame2) {
                    frames.RemoveAt(i);
                    break;
                }
            }
            QuicPacket2 resent;
            if (space != 0)
                resent = CreateHandshakePacket(frames);
            else
                resent = CreateInitialPacket(frames);
            if (ShouldLogLossDetection()) {
                LogDebug("PTO timeout during handshake, resent an unacked packet: " + info.GetHeader().ToString());
            }
            pendingPackets.Add(resent);
        }
        QuicPacket2 packet = (QuicPacket2) pendingPackets[index];
        pendingPackets.RemoveAt(index);
        await TransmitPacketAsync(packet);
        return true;
    }

    private async System.Threading.Tasks.Task<bool> SendNextPacketAsync() {
        ShortHeaderPacket2 packet = BuildShortPacket();
        if (packet == null)
            return false;
        await TransmitPacketAsync(packet);
        return true;
    }

    private ShortHeaderPacket2 BuildShortPacket() {
        // The packet is capped at 1200 bytes or the congestion window, whichever is smaller. With
        // no window left, only a single ACK may go. Example: a window of 800 makes the limit 800.
        int limit = 1200;
        int size = 0;
        ObjectList frames = new ObjectList();
        bool ackOnly = false;
        long window = congestion.GetAvailableWindow();
        if (!(window > 0L)) {
            ackOnly = true;
        } else if (window < limit) {
            limit = (int) window;
        }
        // Frames are taken newest first, and filling stops at the first one that doesn't fit, even
        // if older smaller frames would.
        for (int i = pendingFrames.Count - 1; i >= 0; i--) {
            Frame2 frame = (Frame2) pendingFrames[i];
            if (ackOnly && !(frame is AckFrame2))
                continue;
            int frameSize = frame.GetEncodedSize();
            if (size + frameSize > limit)
                break;
            frames.Add(frame);
            size += frameSize;
            pendingFrames.RemoveAt(i);
            if (ackOnly)
                break;
        }
        lock (streamLock) {
        // Stream data is added only with connection credit left, outside ACK-only mode, and while
        // at least 128 bytes of room remain. Example: a 20-byte ACK under a limit of 800 leaves
        // 780 for the stream frame.
        if (connectionFlow.GetAvailableWindow() > 0L && !ackOnly && pendingStreams.Count > 0) {
            while (pendingStreams.Count > 0) {
                if (128 + size > limit)
                    break;
                int index = 0;
                QuicStream2 stream = (QuicStream2) pendingStreams[index];
                // Streams whose own flow window is zero are skipped. If every queued stream is
                // blocked, the loop stops and they all stay queued.
                if (stream.GetFlowController().GetAvailableWindow() == 0L) {
                    while (stream.GetFlowController().GetAvailableWindow() == 0L) {
                        index++;
                        if (!(index < pendingStreams.Count))
                            break;
                        stream = (QuicStream2) pendingStreams[index];
                    }
                    if (!(index < pendingStreams.Count))
                        break;
                }
                pendingStreams.RemoveAt(index);
                int remaining = limit - size;
                StreamFrame2 streamFrame = stream.CreateStreamFrame(remaining);
                if (streamFrame != null) {
                    frames.Add(streamFrame);
                    size += streamFrame.GetEncodedSize();
                } else if (stream.IsAborted()) {
                    ObjectList controlFrames = stream.BuildControlFrames();
                    for (int k = 0; k < controlFrames.Count; k++) {
                        Frame2 control = (Frame2) controlFrames[k];
                        frames.Add(control);
                        size += control.GetEncodedSize();
                    }
                    OnStreamClosed(stream.GetStreamId());
                    streams.RemoveStream(stream.GetStreamId());
                }
                // A served stream goes to the back of the queue, giving round-robin order, while
                // it still has data or, once aborted, produced a frame. Otherwise it is
                // unscheduled.
                if ((!stream.IsAborted() && stream.HasDataToSend()) || (stream.IsAborted() && streamFrame != null)) {
                    pendingStreams.Add(stream);
                } else {
                    scheduledStreamIds.Remove(stream.GetStreamId());
                }
            }
        }
        }
        if (frames.Count == 0)
            return null;
        return CreateShortPacket(frames);
    }

    private async System.Threading.Tasks.Task SendPacketOfTypeAsync(int packetType) {
        ObjectList frames = new ObjectList();
        frames.Add(new PingFrame2());
        QuicPacket2 packet = null;
        switch (packetType) {
        case 0:
            // PING plus 1199 padding bytes makes 1200 bytes of frames, the same size every other
            // Initial built here reaches. Handshake and short probes get only 3 bytes of padding.
            frames.Add(new PaddingFrame2(1199));
            packet = CreateInitialPacket(frames);
            break;
        case 1:
            frames.Add(new PaddingFrame2(3));
            packet = CreateHandshakePacket(frames);
            break;
        case 2:
            frames.Add(new PaddingFrame2(3));
            packet = CreateShortPacket(frames);
            break;
        }
        await TransmitPacketAsync(packet);
    }

    private void QueueBlockedFrames() {
        // When a flow controller reports being blocked, a DATA_BLOCKED or STREAM_DATA_BLOCKED
        // frame carrying the blocked offset is queued.
        if (connectionFlow.MarkBlocked()) {
            QueueFrame(new DataBlockedFrame2(connectionFlow.GetBlockedOffset()));
        }
        for (int i = 0; i < pendingStreams.Count; i++) {
            QuicStream2 stream = (QuicStream2) pendingStreams[i];
            if (stream.GetFlowController().MarkBlocked()) {
                QueueFrame(new StreamDataBlockedFrame2(stream.GetStreamId(), stream.GetFlowController().GetBlockedOffset()));
            }
        }
    }

    private void QueueAckFrames() {
        // Before confirmation, Initial and Handshake ACKs travel in their own packets, the Initial
        // one padded to 1200 bytes. Application ACKs always go through pendingFrames.
        if (!handshakeConfirmed) {
            AckFrame2 initialAck = ackManager.GenerateAck(0, true);
            if (initialAck != null)
                pendingPackets.Add(CreatePaddedInitialPacket(initialAck));
            AckFrame2 handshakeAck = ackManager.GenerateAck(1, true);
            if (handshakeAck != null)
                pendingPackets.Add(CreateHandshakePacketFromFrame(handshakeAck));
        }
        AckFrame2 appAck = ackManager.GenerateAck(2, true);
        if (appAck != null)
            QueueFrame(appAck);
    }

    private void CheckLossDetectionTimer() {
        // A loss time of 0 means the timer is off; otherwise recovery handles the timeout once the
        // clock passes it.
        long lossTime = recovery.LossDetectionTime;
        if (lossTime > 0L && Clock.a() > lossTime) {
            recovery.OnLossDetectionTimeout();
        }
    }

    private async System.Threading.Tasks.Task SendRetryAsync() {
        // Returns at once for a client, which has no endpoint.
        if (endpoint == null)
            return;
        RetryPacket2 retry = new RetryPacket2();
        retry.UpdatePacketNumber(version);
        retry.SetDestConnectionId(pathState.GetCurrentRemote());
        ((LongHeaderPacket2) retry).SetSrcConnectionId(pathState.GetLocalToken());
        byte[] retryToken = TokenUtil.BuildSignedBlob(true, GetReceivedAddress(), pathState.GetLocalValue(), pathState.GetLocalToken());
        retry.SetSrcConnectionId(retryToken);
        await SendClientHelloAsync(null);
    }

    public async System.Threading.Tasks.Task SendClientHelloAsync(byte[] data) {
        ShortHeaderPacket2 packet = null;
        // The packet kind follows the state. States 1 and 2 queue an Initial holding the TLS
        // hello. State 3 queues a Handshake packet holding the given crypto data. State 4 sends an
        // empty short packet straight away.
        switch (state) {
        case 1:
        case 2: {
            ObjectList frames = new ObjectList();
            // The local source id is written into the transport parameters before the TLS session
            // encodes them into the hello.
            localParameters.InitialSourceConnectionId = pathState.GetLocalToken();
            LogVerbose("Transport Parameter: " + localParameters.ToString());
            byte[] hello = await tls.HandshakeAsync(localParameters);
            CryptoFrame2 crypto = new CryptoFrame2(0L, hello);
            frames.Add(crypto);
            AckFrame2 ack = ackManager.GenerateAck(0, true);
            if (ack != null)
                frames.Add(ack);
            // Padding fills the packet's frames to 1200 bytes. Example: a 280-byte hello plus a
            // 10-byte ACK gets 910 bytes of padding.
            frames.Add(new PaddingFrame2(1200 - hello.Length - (ack == null ? 0 : ack.GetEncodedSize())));
            InitialPacket2 initial = CreateInitialPacket(frames);
            // Initial keys are derived from this packet's destination id. The packet is only
            // queued, so the keys exist before the sender encodes it.
            tls.DeriveInitialKeys(initial.GetDestConnectionId());
            pendingPackets.Add(initial);
            break;
        }
        case 3: {
            ObjectList frames = new ObjectList();
            CryptoFrame2 crypto = new CryptoFrame2(0L, data);
            frames.Add(crypto);
            AckFrame2 ack = ackManager.GenerateAck(1, true);
            if (ack != null)
                frames.Add(ack);
            frames.Add(new PaddingFrame2(1200 - data.Length - (ack == null ? 0 : ack.GetEncodedSize())));
            HandshakePacket2 handshake = CreateHandshakePacket(frames);
            pendingPackets.Add(handshake);
            // Once the client queues Handshake-level data, Initial keys and any queued Initial
            // packets are discarded.
            if (IsClient())
                DiscardKeys(0);
            break;
        }
        case 4: {
            ShortHeaderPacket2 shortPacket = new ShortHeaderPacket2();
            shortPacket.SetDestConnectionId(pathState.GetCurrentRemote());
            shortPacket.SetPacketNumber(recovery.LastRetransmitTime++);
            shortPacket.SetDestConnectionId(pathState.GetCurrentRemote());
            packet = shortPacket;
            await TransmitPacketAsync(packet);
            break;
        }
        }
    }

    private async System.Threading.Tasks.Task TransmitPacketAsync(QuicPacket2 packet) {
        try {
            // The packet is encoded with TLS protection into the shared buffer and registered with
            // recovery before it is sent, so loss detection tracks it even if sending then fails.
            sendBuffer.Reset();
            packet.WriteTo(sendBuffer, tls);
            recovery.OnPacketSent(packet);
            if (!(GetLogLevel() < 2))
                LogVerbose("==>" + packet.ToString());
            if (endpoint != null) {
                byte[] data = sendBuffer.e();
                await endpoint.SetupConnectionAsync(data, GetRemoteHostName(), GetLocalPort());
            } else {
                // Code 135 parks the sender until OnDisconnected sets canSend again, and then the
                // same bytes are retried; any other error leaves the loop.
                while (true) {
                    try {
                        while (!canSend)
                            await WaitForTimeoutAsync();
                        await SendDatagramAsync(sendBuffer.y(), 0, sendBuffer.o());
                        break;
                    } catch (MailException ex) {
                        if (ex.GetCode() == 135)
                            canSend = false;
                        else
                            throw;
                    }
                }
            }
            // Only the first ack-eliciting send after a receive restarts the idle period; later
            // sends leave it alone.
            if (lastReceiveTime > 0L && packet.HasAckElicitingFrame()) {
                lastActivityTime = Clock.a();
                lastReceiveTime = 0L;
            }
        } catch (System.Exception) {
            FireError(508, "Failed to send packet.");
        }
    }

    /// <summary>
    /// Returns the index of the first packet of the space: Initial for 0, Handshake for 1, short
    /// header for 2. Any other space matches the first packet, and an empty or null list gives -1.
    /// Example: [Handshake, Initial] with space 0 gives 1.
    /// </summary>
    private int FindPacketIndex(ObjectList packets, int space) {
        if (packets == null || packets.Count == 0)
            return -1;
        int index = 0;
        while (index < packets.Count) {
            QuicPacket2 packet = (QuicPacket2) packets[index];
            if (space == 0) {
                if (packet is InitialPacket2)
                    break;
            } else if (space == 1) {
                if (packet is HandshakePacket2)
                    break;
            } else if (space == 2) {
                if (packet is ShortHeaderPacket2)
                    break;
            } else {
                break;
            }
            index++;
        }
        return index >= packets.Count ? -1 : index;
    }

    private InitialPacket2 CreatePaddedInitialPacket(Frame2 frame) {
        ObjectList frames = new ObjectList();
        frames.Add(frame);
        // Pads a single frame to 1200 bytes, as used for Initial ACK packets.
        frames.Add(new PaddingFrame2(1200 - frame.GetEncodedSize()));
        return CreateInitialPacket(frames);
    }

    private InitialPacket2 CreateInitialPacket(ObjectList frames) {
        InitialPacket2 packet = new InitialPacket2();
        packet.UpdatePacketNumber(version);
        packet.SetSrcConnectionId(pathState.GetLocalToken());
        packet.SetDestConnectionId(pathState.GetCurrentRemote());
        // Initial-space packet numbers come from recovery.HandshakeStartTime, increased once for
        // each packet built.
        packet.SetPacketNumber(recovery.HandshakeStartTime++);
        packet.SetToken(token);
        for (int i = 0; i < frames.Count; i++) {
            Frame2 frame = (Frame2) frames[i];
            packet.AddFrame(frame);
        }
        return packet;
    }

    private HandshakePacket2 CreateHandshakePacketFromFrame(Frame2 frame) {
        ObjectList frames = new ObjectList();
        frames.Add(frame);
        return CreateHandshakePacket(frames);
    }

    private HandshakePacket2 CreateHandshakePacket(ObjectList frames) {
        HandshakePacket2 packet = new HandshakePacket2();
        packet.UpdatePacketNumber(version);
        packet.SetSrcConnectionId(pathState.GetLocalToken());
        packet.SetDestConnectionId(pathState.GetCurrentRemote());
        // Handshake-space packet numbers come from recovery.LastActivityTime, increased once for
        // each packet built.
        packet.SetPacketNumber(recovery.LastActivityTime++);
        packet.SetSrcConnectionId(pathState.GetLocalToken());
        packet.SetDestConnectionId(pathState.GetCurrentRemote());
        for (int i = 0; i < frames.Count; i++) {
            Frame2 frame = (Frame2) frames[i];
            packet.AddFrame(frame);
        }
        return packet;
    }

    private ShortHeaderPacket2 CreateShortPacketFromFrame(Frame2 frame) {
        ObjectList frames = new ObjectList();
        frames.Add(frame);
        return CreateShortPacket(frames);
    }

    private ShortHeaderPacket2 CreateShortPacket(ObjectList frames) {
        // Every short packet also carries a fresh application ACK when one is due, so ACKs ride
        // along with data.
        AckFrame2 ack = ackManager.GenerateAck(2, true);
        if (ack != null) {
            frames.Add(ack);
        }
        ShortHeaderPacket2 packet = new ShortHeaderPacket2();
        packet.SetDestConnectionId(pathState.GetCurrentRemote());
        // Application-space packet numbers come from recovery.LastRetransmitTime, increased once
        // for each packet built.
        packet.SetPacketNumber(recovery.LastRetransmitTime++);
        packet.SetDestConnectionId(pathState.GetCurrentRemote());
        for (int i = 0; i < frames.Count; i++) {
            packet.AddFrame((Frame2) frames[i]);
        }
        return packet;
    }

    public bool IsReadyToSend() {
        // A client may send application data once the handshake is confirmed or a Handshake-space
        // ACK has arrived; a server always may.
        if (IsClient())
            return handshakeConfirmed || handshakeAcked;
        return true;
    }

    public bool IsClosing() {
        // True from the moment EnterClosingState runs.
        return handshakeConfirmed;
    }

    public bool IsActive() {
        return canSend;
    }

    public QuicConnection4 GetTlsSession() {
        return tls;
    }

    public RttEstimator2 GetFlowLimiter() {
        return rtt;
    }

    public ConnectionFlow GetConnectionFlow() {
        return connectionFlow;
    }

    public TransportParameters GetPeerTransportParameters() {
        return peerParameters;
    }

    public long GetAvailableSendWindow() {
        if (!IsActive())
            return 0L;
        // The smaller of the congestion and connection flow windows, or 0 while sending is
        // suspended. Example: congestion 12000 and flow 5000 give 5000.
        return System.Math.Min(congestion.GetAvailableWindow(), connectionFlow.GetAvailableWindow());
    }

    public void OnPacketAcked(PacketInfo info) {
        congestion.OnPacketSent(info.Version);
    }

    public void ProcessAckFrames(ObjectList packets) {
        // Congestion control sees every acked packet. Only short packets are opened: their stream
        // frames are confirmed to their streams, with frames of vanished streams dropped, and
        // their ACK frames go to the ACK manager.
        congestion.OnPacketsAcked(packets);
        for (int i = 0; i < packets.Count; i++) {
            PacketInfo info = (PacketInfo) packets[i];
            QuicPacket2 packet = info.GetHeader();
            if (packet is ShortHeaderPacket2) {
                ObjectList frames = packet.GetFrames();
                for (int k = 0; k < frames.Count; k++) {
                    Frame2 frame = (Frame2) frames[k];
                    if (frame is StreamFrame2) {
                        StreamFrame2 streamFrame = (StreamFrame2) frame;
                        QuicStream2 stream = streams.GetStream(streamFrame.StreamId);
                        if (stream != null) {
                            stream.OnFrameAcked(streamFrame);
                        } else {
                            LogVerbose("Discard Ack Frames: " + streamFrame.ToString());
                        }
                    } else if (frame is AckFrame2) {
                        ackManager.LogAckedRanges(packet.GetSpaceId(), (AckFrame2) frame);
                    }
                }
            }
        }
    }

    public void RetransmitLostPackets(ObjectList packets) {
        // Lost Initial and Handshake packets are resent whole under a new number in their own
        // space. Lost short packets are split: stream data goes back to its stream to be reframed,
        // and every other frame is requeued unchanged.
        congestion.OnPacketsLost(packets);
        for (int i = 0; i < packets.Count; i++) {
            PacketInfo info = (PacketInfo) packets[i];
            QuicPacket2 packet = info.GetHeader();
            long oldNumber = packet.GetPacketNumber();
            if (packet is InitialPacket2) {
                packet.SetPacketNumber(recovery.HandshakeStartTime++);
                pendingPackets.Add(packet);
                LogVerbose("Retransmit packet: OldPkNum(" + oldNumber.ToString() + "), NewPkNum(" + packet.GetPacketNumber().ToString() + ")");
            } else if (packet is HandshakePacket2) {
                packet.SetPacketNumber(recovery.LastActivityTime++);
                pendingPackets.Add(packet);
                LogVerbose("Retransmit packet: OldPkNum(" + oldNumber.ToString() + "), NewPkNum(" + packet.GetPacketNumber().ToString() + ")");
            } else if (packet is ShortHeaderPacket2) {
                ObjectList frames = packet.GetFrames();
                for (int k = 0; k < frames.Count; k++) {
                    Frame2 frame = (Frame2) frames[k];
                    if (frame is StreamFrame2) {
                        StreamFrame2 streamFrame = (StreamFrame2) frame;
                        QuicStream2 stream = streams.GetStream(streamFrame.StreamId);
                        if (stream != null) {
                            stream.OnFrameLost(streamFrame);
                            // Rescheduling makes the sender loop pick up the stream's lost ranges
                            // again.
                            ScheduleStream(stream);
                        }
                    } else {
                        pendingFrames.Add(frame);
                    }
                }
            } else {
                RaiseError(-1, "Unhandled loss packet for: " + packet.GetFlags().ToString());
            }
        }
    }

    public void SetPtoCount(int space, bool pto) {
        // Maps a PTO in space 0, 1 or 2 to probe mode 1, 2 or 3. A request for the application
        // space outside a PTO is reported instead. Only the last call before a sender pass takes
        // effect.
        if (!pto && space == 2) {
            RaiseError(-1, "Error: Required to sending APP ack eliciting packet when it's not PTO timeout");
        } else {
            switch (space) {
            case 0:
                ptoSpace = 1;
                break;
            case 1:
                ptoSpace = 2;
                break;
            case 2:
                ptoSpace = 3;
                break;
            }
        }
    }

    public void ResetIdleState() {
    }

    public void DiscardKeys(int space) {
        // Recovery drops the in-flight packets of the space and congestion control is told, then
        // any queued packets of that space are removed.
        ObjectList discarded = recovery.DiscardPacketSpace(space);
        congestion.OnPacketsDiscarded(discarded);
        for (int i = pendingPackets.Count - 1; i >= 0; i--) {
            QuicPacket2 packet = (QuicPacket2) pendingPackets[i];
            if (packet.GetSpaceId() == space)
                pendingPackets.RemoveAt(i);
        }
        // The flags make ProcessPacketAsync drop late packets of spaces 0 and 1; other spaces set
        // no flag.
        if (space == 0) {
            initialKeyDiscarded = true;
            LogVerbose("Discard Initial Key");
        } else if (space == 1) {
            handshakeKeyDiscarded = true;
            LogVerbose("Discard Handshake Key");
        }
    }

    public bool SupportsMigration() {
        return false;
    }

    public void SendBlockedFrame(bool forStream, long streamId) {
        if (!forStream) {
            // Answers a peer's blocked frame with MAX_DATA, or MAX_STREAM_DATA for a stream,
            // carrying the flow controller's new window. The stream case needs an existing stream,
            // which the caller has checked.
            QueueFrame(new MaxDataFrame2(connectionFlow.GetReceiveWindowUpdate()));
        } else {
            QuicStream2 stream = streams.GetStream(streamId);
            QueueFrame(new MaxStreamDataFrame2(streamId, stream.GetFlowController().GetReceiveWindowUpdate()));
        }
    }

    public void ApplyPeerTransportParameters() {
        // The peer's parameters are read through GetSessionTicket; their initial max data sets the
        // connection send window.
        peerParameters = tls.GetSessionTicket();
        LogVerbose("Transport Parameter (Peer): " + peerParameters.ToString());
        ((ConnectionFlowController2) connectionFlow).UpdateSendWindow((long) peerParameters.InitialMaxData);
        // Idle timeout is the smaller non-zero value of the two sides, or the only non-zero one,
        // or 0 when both are 0. Example: peer 30000 and local 10000 give 10000; peer 0 and local
        // 10000 give 10000.
        if (peerParameters.MaxIdleTimeout != 0 || localParameters.MaxIdleTimeout != 0) {
            if (peerParameters.MaxIdleTimeout == 0)
                idleTimeout = localParameters.MaxIdleTimeout;
            else if (localParameters.MaxIdleTimeout == 0)
                idleTimeout = peerParameters.MaxIdleTimeout;
            else
                idleTimeout = peerParameters.MaxIdleTimeout < localParameters.MaxIdleTimeout ? peerParameters.MaxIdleTimeout : localParameters.MaxIdleTimeout;
        } else {
            idleTimeout = 0L;
        }
        streams.SetBidiLocalLimit(localParameters.InitialMaxStreamsBidi);
        streams.SetBidiRemoteLimit(localParameters.InitialMaxStreamsUni);
        streams.SetUniLocalLimit(peerParameters.InitialMaxStreamsBidi);
        streams.SetUniRemoteLimit(peerParameters.InitialMaxStreamsUni);
    }

    public async System.Threading.Tasks.Task CompleteHandshakeAsync() {
        // Replays the application datagrams parked before the application keys existed; a server
        // also confirms its handshake here.
        await ProcessPendingPacketsAsync(2);
        if (!IsClient()) {
            EnterClosingState();
        }
    }

    public void EnterClosingState() {
        // Confirms the handshake, frees both crypto reassembly buffers and drops the Handshake
        // keys along with their queued packets.
        handshakeConfirmed = true;
        initialCrypto.Reset();
        handshakeCrypto.Reset();
        DiscardKeys(1);
    }

    public void QueueFrame(Frame2 frame) {
        pendingFrames.Add(frame);
    }

    public async System.Threading.Tasks.Task ProcessPendingPacketsAsync(int level) {
        // Level 1 replays parked Handshake datagrams and level 2 replays parked application
        // datagrams, each through HandleReceivedDataAsync. A failing datagram is reported and the
        // rest still run, and the list is cleared afterwards.
        if (level == 1) {
            LogDebug("Handshake key is available");
            if (pendingHandshakePackets.Count > 0) {
                LogDebug("Pending Handshake packets count: " + pendingHandshakePackets.Count.ToString() + ", try to decrypt them");
                for (int i = 0; i < pendingHandshakePackets.Count; i++) {
                    try {
                        await HandleReceivedDataAsync((byte[]) pendingHandshakePackets[i], GetReceivedAddress(), GetRemotePort());
                        ((Defaults) this).i();
                    } catch (System.Exception ex) {
                        RaiseError(MailException.GetErrorCode(ex), "Failed to parse the queued handshake packet: " + MailException.DescribeError(ex));
                    }
                }
                pendingHandshakePackets.Clear();
            }
        } else if (level == 2) {
            LogDebug("App key is available");
            if (pendingAppPackets.Count > 0) {
                LogDebug("Pending App packets count: " + pendingAppPackets.Count.ToString() + ", try to decrypt them");
                for (int i = 0; i < pendingAppPackets.Count; i++) {
                    try {
                        await HandleReceivedDataAsync((byte[]) pendingAppPackets[i], GetReceivedAddress(), GetRemotePort());
                        ((Defaults) this).i();
                    } catch (System.Exception ex) {
                        RaiseError(MailException.GetErrorCode(ex), "Failed to parse the queued App packet: " + MailException.DescribeError(ex));
                    }
                }
                pendingAppPackets.Clear();
            }
        }
    }

    private void ScheduleStream(QuicStream2 stream) {
        lock (streamLock) {
            // The id table makes this safe to call repeatedly: a stream joins pendingStreams once
            // until BuildShortPacket or STOP_SENDING unschedules it.
            if (ThreadUtil.m(scheduledStreamIds, stream.GetStreamId()) == null) {
                ThreadUtil.i((System.Collections.IDictionary) scheduledStreamIds, stream.GetStreamId(), stream.GetStreamId());
                pendingStreams.Add(stream);
            }
        }
    }

    private void ResetConnectionState() {
        // The TLS session is reset in place, while every other helper and queue is built fresh.
        // state, canSend and the option fields are not touched here.
        if (tls == null) {
            tls = new QuicConnection4(this);
        } else {
            tls.ResetState();
        }
        peerParameters = null;
        pathState = new PathChallengeState();
        streams = new StreamRegistry2(this);
        recovery = new RecoveryManager(this);
        ackManager = new AckManager(this);
        rtt = new RttEstimator2();
        congestion = new CongestionController2(this);
        // Connection flow starts with the configured receive window and its growth limit.
        connectionFlow = new ConnectionFlow(this, receiveWindow, maxReceiveWindow);
        ptoSpace = 0;
        handshakeConfirmed = false;
        handshakeAcked = false;
        scheduledStreamIds = new System.Collections.Hashtable();
        pendingStreams = new ObjectList();
        pendingFrames = new ObjectList();
        pendingPackets = new ObjectList();
        initialKeyDiscarded = false;
        handshakeKeyDiscarded = false;
        idleTimeout = -1L;
        lastReceiveTime = -1L;
        lastActivityTime = -1L;
        token = Defaults.bbw;
        initialCrypto.Reset();
        handshakeCrypto.Reset();
        pendingHandshakePackets.Clear();
        pendingAppPackets.Clear();
    }

    /// <summary>
    /// The virtual methods from here on are empty hooks; a subclass overrides them to get
    /// notifications and data.
    /// </summary>
    public virtual async System.Threading.Tasks.Task CloseConnectionAsync(int code, string reason) {
    }

    public virtual void OnCloseReceived(string host, int code, string reason) {
    }

    public virtual async System.Threading.Tasks.Task NotifyCloseAsync(int code, string reason) {
    }

    public override void FireError(int code, string message) {
    }

    public override void OnDisconnected() {
        // Setting canSend again releases TransmitPacketAsync from its wait after a code-135 send
        // failure.
        canSend = true;
    }

    public virtual void WriteLog(int level, string message, string levelName) {
    }

    public virtual void OnMaxDataUpdated(long value) {
    }

    /// <summary>
    /// Called when the first frame of a stream arrives, that is a frame at offset 0 or without an
    /// offset.
    /// </summary>
    public virtual void OnStreamDataReceived(long streamId) {
    }

    /// <summary>
    /// Receives stream bytes as soon as the stream releases them in order.
    /// </summary>
    public virtual async System.Threading.Tasks.Task SendStreamChunkAsync(long streamId, byte[] data, int offset, int length) {
    }

    /// <summary>
    /// Called when a type-3 stream receives FIN, or when an aborted stream's control frames are
    /// sent.
    /// </summary>
    public virtual void OnStreamClosed(long streamId) {
    }

    public virtual void OnPeerSettingReceived(string value) {
    }

    public virtual void OnHandshakeMessage(byte[] data, string name, string value, string detail, bool[] accept) {
    }

    public virtual void OnServerCertificate(string host, byte[] certificate, string subject, string issuer, string status, bool[] accept) {
    }

    public virtual void OnAlpnSelected(string protocol, string value) {
    }

    public virtual void OnTransportParametersReceived(string host, string name, string value, int[] codes, string[] names, string[] values, string[] details) {
    }
}
}
