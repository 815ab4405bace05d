using System;
using System.Collections;
using System.Threading;

namespace BlobStorage {
/// <summary>
/// A QUIC connection built on ChannelTransport. Most protocol state is rebuilt by
/// InitializeConnection, while the settings, localParameters, state and the action fields keep
/// their values across it.
/// </summary>
internal class QuicConnection2 : ChannelTransport
{
#region Protected Member Variables

    /// <summary>
    /// Null for a client, and IsClient tests exactly this. When it is set, SendPacket hands each
    /// encoded datagram to its HandlePacket instead of writing to the channel.
    /// </summary>
    protected internal QuicPacketRouter router;
    /// <summary>
    /// Set to 1 here and passed to the long-header SetPacketNumber overload when Initial and
    /// Handshake packets are built.
    /// </summary>
    protected internal long version;
    /// <summary>
    /// Created by the first InitializeConnection and afterwards only Reset, so one handler serves
    /// every reconnect. It is passed to packet parsing and WriteBody, and it supplies the
    /// negotiated TLS options.
    /// </summary>
    protected internal TlsHandler tls;
    /// <summary>
    /// Our advertised transport parameters. HandleRequest's IdleTimeout writes MaxIdleTimeout here,
    /// and BuildPacketsForState hands them to StartHandshake with the ClientHello.
    /// </summary>
    protected internal TransportParameters2 localParameters;
    /// <summary>
    /// Null until ApplyPeerTransportParameters copies them from tls. Close checks for null before
    /// it reads MaxAckDelay.
    /// </summary>
    protected internal TransportParameters2 peerParameters;
    /// <summary>
    /// Source of connection IDs: GetCurrentSecret fills source IDs and GetNextSecret fills
    /// destination IDs. Initial and Retry packets pass the peer's IDs to RotateSecret.
    /// </summary>
    protected internal KeySchedule keySchedule;
    protected internal StreamRegistry streams;
    protected internal LossDetector lossDetector;
    protected internal ReceiveManager receiveManager;
    protected internal RttEstimator rttEstimator;
    protected internal CongestionController congestionController;
    protected internal ConnectionFlowController flowController;
    /// <summary>
    /// 0 stops the sender, 1 connecting, 2 after a Retry, 3 after a Handshake packet, 4 connected,
    /// 5 after our close was sent and 7 closed. IsConnected tests for 4.
    /// </summary>
    protected internal int state;
    protected internal System.Threading.Thread senderThread;
    /// <summary>
    /// RequestSenderAction sets it to 1, 2 or 3 to force a send in the Initial, Handshake or 1-RTT
    /// space on the next SenderLoop pass, which then sets it back to 0.
    /// </summary>
    protected internal int senderAction;
    /// <summary>
    /// Cleared by SendPacket when the channel rejects a write with error 135, and set again by
    /// OnCompleted. While it is false, SendPacket waits and GetAvailableSendWindow reports 0.
    /// </summary>
    protected internal bool sendReady;
    /// <summary>
    /// Set by EnterOneRttState. Before that, ReceiveData defers packets whose keys are missing and
    /// SenderLoop sends a lone ACK in place of a built 1-RTT packet.
    /// </summary>
    protected internal bool oneRttAvailable;
    /// <summary>
    /// Set when an ACK arrives in a Handshake packet. It lets IsReadyForData return true for a
    /// client before the 1-RTT keys exist.
    /// </summary>
    protected internal bool handshakeAcked;
    /// <summary>
    /// IDs of the streams currently in pendingStreams, so that ScheduleStream adds each stream at
    /// most once.
    /// </summary>
    protected internal System.Collections.Hashtable scheduledStreamIds;
    /// <summary>
    /// Streams that have data, resets or retransmissions to send. BuildApplicationPacket takes from
    /// the front and re-appends any stream that still has work.
    /// </summary>
    protected internal ObjectList2 pendingStreams;
    /// <summary>
    /// 1-RTT frames waiting for BuildApplicationPacket or ResendAck: ACKs, window updates, blocked
    /// frames and requeued lost frames.
    /// </summary>
    protected internal ObjectList2 pendingFrames;
    /// <summary>
    /// Complete Initial and Handshake packets waiting for the sender thread. FindPacketIndex picks
    /// the first one of a given space.
    /// </summary>
    protected internal ObjectList2 pendingPackets;
    protected internal bool initialKeyDiscarded;
    protected internal bool handshakeKeyDiscarded;
    /// <summary>
    /// -1 until the peer parameters arrive. Then it becomes the smaller of both MaxIdleTimeout
    /// values, or 0 when both are 0. The idle and keep-alive checks act only when it is above 0.
    /// </summary>
    protected internal long idleTimeout;
    /// <summary>
    /// Set together with lastActivityTime on each received packet while idleTimeout is positive.
    /// The first later sent packet whose HasTerminalFrame is true sets it back to 0.
    /// </summary>
    protected internal long lastReceiveTime;
    /// <summary>
    /// Base of the idle check: CheckIdleTimeout fails once idleTimeout plus this value is below
    /// Clock2.J(). SenderLoop sends keep-alive probes when less than 1000 of that span remains.
    /// </summary>
    protected internal long lastActivityTime;
    /// <summary>
    /// Empty until a Retry supplies a token. Every Initial packet built after that carries it.
    /// </summary>
    protected internal byte[] retryToken;
    /// <summary>
    /// Initial and maximum connection receive window. 524288 is 512 × 1024 and 15728640 is 15 ×
    /// 1024 × 1024, and only these two reach ConnectionFlowController.
    /// </summary>
    protected internal long connectionWindow;
    protected internal long maxConnectionWindow;
    /// <summary>
    /// Per-stream window values, 512 × 1024 and 6 × 1024 × 1024. GetInitialWindowSize and
    /// GetMaxStreamWindowSize return them.
    /// </summary>
    protected internal long streamWindow;
    protected internal long maxStreamWindow;
    protected internal bool keepAlive;
    protected internal bool logCongestionControl;
    protected internal bool logFlowControl;
    protected internal bool logRtt;
    protected internal bool logLossDetection;
    protected internal bool logReceivedPackets;
    protected internal bool useBidirectionalStream;
    /// <summary>
    /// Seconds. When positive it takes priority over the ITimeoutSettings value in ConnectTo's
    /// deadline.
    /// </summary>
    protected internal int connectionTimeout;
    /// <summary>
    /// Seconds that cap the wait after a close in Close. A negative value removes the cap.
    /// </summary>
    protected internal int maxCloseDelay;
    /// <summary>
    /// 1500-byte scratch buffer reused by every SendPacket call. It is cleared, then filled with
    /// one packet body.
    /// </summary>
    protected internal VarIntBuffer sendBuffer;
    /// <summary>
    /// Reassemble CRYPTO data by offset, one buffer per level. They are reset when 1-RTT starts and
    /// on every InitializeConnection.
    /// </summary>
    protected internal SegmentedBuffer initialCryptoBuffer;
    protected internal SegmentedBuffer handshakeCryptoBuffer;
    /// <summary>
    /// Raw datagrams that arrived before their Handshake or 1-RTT keys. OnKeysAvailable replays
    /// them and then clears the list.
    /// </summary>
    protected internal ObjectList2 pendingHandshakePackets;
    protected internal ObjectList2 pendingAppPackets;
    /// <summary>
    /// Arguments for RunAction, which reads them under SyncRoot. QueueStreamData and
    /// CloseStreamWithError fill them just before they call it.
    /// </summary>
    protected internal long actionStreamId;
    protected internal byte[] actionData;
    protected internal int actionOffset;
    protected internal int actionLength;
    protected internal bool actionFin;
    /// <summary>
    /// True only during SendStreamDataSynchronously. It makes action 2 write once, without waiting
    /// for acknowledgements.
    /// </summary>
    protected internal bool sendSynchronously;
    protected internal long actionErrorCode;

#endregion // Protected Member Variables

#region Constructors / Destructors
   /**
    * Creates a QuicConnection2 instance with default settings.
    */
   public QuicConnection2(object call, object owner, QuicPacketRouter agent) : base(call, owner)
   { this.router = null;
     this.version = 1L;
     this.tls = null;
     this.localParameters = new TransportParameters2();
     this.peerParameters = null;
     this.keySchedule = new KeySchedule();
     this.streams = null;
     this.lossDetector = null;
     this.receiveManager = null;
     this.rttEstimator = new RttEstimator();
     this.congestionController = null;
     this.flowController = null;
     this.state = 0;
     this.senderThread = null;
     this.senderAction = 0;
     this.sendReady = true;
     this.oneRttAvailable = false;
     this.handshakeAcked = false;
     this.scheduledStreamIds = new System.Collections.Hashtable();
     this.pendingStreams = new ObjectList2();
     this.pendingFrames = new ObjectList2();
     this.pendingPackets = new ObjectList2();
     this.initialKeyDiscarded = false;
     this.handshakeKeyDiscarded = false;
     this.idleTimeout = -1L;
     this.lastReceiveTime = -1L;
     this.lastActivityTime = -1L;
     this.retryToken = ProviderBase.EmptyBytes;
     this.connectionWindow = 524288L;
     this.maxConnectionWindow = 15728640L;
     this.streamWindow = 524288L;
     this.maxStreamWindow = 6291456L;
     this.keepAlive = false;
     this.logCongestionControl = true;
     this.logFlowControl = true;
     this.logRtt = true;
     this.logLossDetection = true;
     this.logReceivedPackets = true;
     this.useBidirectionalStream = true;
     this.connectionTimeout = 0;
     this.maxCloseDelay = 3;
     this.sendBuffer = new VarIntBuffer(new byte[1500]);
     this.initialCryptoBuffer = new SegmentedBuffer();
     this.handshakeCryptoBuffer = new SegmentedBuffer();
     this.pendingHandshakePackets = new ObjectList2();
     this.pendingAppPackets = new ObjectList2();
     this.actionStreamId = 0L;
     this.actionData = null;
     this.actionOffset = 0;
     this.actionLength = 0;
     this.actionFin = false;
     this.sendSynchronously = false;
     this.actionErrorCode = 0L;
     // The router is assigned only after all defaults are set. From then on IsClient is false for
     // any instance given a router.
     this.router = agent;
     // InitializeConnection resets the crypto buffers and deferred-packet lists rather than
     // creating them, so they have to exist by this point.
     this.InitializeConnection();
   }
#endregion // Constructors / Destructors

#region Internal Properties
   public ObjectList2 GetStreams()
   { return this.streams.Snapshot();
   }
   public bool IsConnected()
   { return this.state == 4;
   }
#endregion // Internal Properties

#region Public Methods
   public void SetServerName(string serverName)
   { tls.SetServerName(serverName);
   }
   public int GetAckDelayExponent()
   { return this.localParameters.AckDelayExponent;
   }
   public long GetInitialWindowSize()
   { return this.streamWindow;
   }
   public long GetMaxStreamWindowSize()
   { return this.maxStreamWindow;
   }
   /// <summary>
   /// Puts the three connection settings back to their constructor defaults and rebuilds the
   /// protocol state. The log flags, keepAlive and localParameters keep their values.
   /// </summary>
   public override void ResetState()
   { this.connectionTimeout = 0;
     this.useBidirectionalStream = true;
     this.maxCloseDelay = 3;
     this.InitializeConnection();
   }
   /*
    * Stops the connection to the remote server.
    */
   public void U()
   { if (!this.IsConnected()) return;
     // Action 1 sends CONNECTION_CLOSE and waits out the close delay. Nothing happens unless state
     // is 4.
     this.RunAction(1);
   }
   /*
    * Creates a stream.
    * Returns the stream ID.
    */
   public long OpenBidirectionalStream()
   { QuicStream stream = this.streams.o(this.useBidirectionalStream, this.IsClient());
     // A null result from streams.o is reported as error 202. The stream kind follows
     // useBidirectionalStream, so with that setting off this opens the same kind as
     // OpenUnidirectionalStream.
     if (stream == null) throw new MailProtocolException(202, "The number of streams created exceeded the maximum allowed value");
     return stream.GetStreamId();
   }
   /*
    * Creates a unidirectional stream.
    * Returns the stream ID.
    */
   public long OpenUnidirectionalStream()
   { QuicStream stream = this.streams.o(false, this.IsClient());
     if (stream == null) throw new MailProtocolException(202, "The number of streams created exceeded the maximum allowed value");
     return stream.GetStreamId();
   }
   /*
    * Associates a block of data with a stream.
    */
   public void SendStreamData(long streamId, byte[] data, int offset, int length)
   { if (data == null || data.Length == 0) return; // 0 length of data, no-op
     this.QueueStreamData(streamId, data, offset, length, false);
   }
   /*
    * Associates a block of data with a stream.
    */
   public void QueueStreamData(long streamId, byte[] data, int offset, int length, bool fin)
   { this.actionStreamId = streamId;
     this.actionData = data;
     this.actionOffset = offset;
     this.actionLength = length;
     this.actionFin = fin;
     this.RunAction(2);
   }
   public void SendStreamDataSynchronously(long streamId, byte[] data, int offset, int length, bool fin)
   { sendSynchronously = true;
     // The flag is cleared in finally, so a failed write does not leave later writes synchronous.
     try
     { this.QueueStreamData(streamId, data, offset, length, fin);
     } finally
     { sendSynchronously = false;
     }
   }
   /*
    * Closes the stream.
    */
   public void CloseStreamWithError(long streamId, long errorCode)
   { this.actionStreamId = streamId;
     // Action 4 aborts the stream's write side if it has written, waits until the registry drops
     // the stream, then releases it.
     this.actionErrorCode = errorCode;
     this.RunAction(4);
   }
   /*
    * Connects to the remote server.
    */
   public void ConnectTo(string host, int port)
   { if (this.IsConnected()) return;
     // Returns at once when already connected. Otherwise host and port go to PP and Pj, and action
     // 0 blocks until state 4 or the connect deadline.
     this.PP(host);
     this.Pj(port);
     this.RunAction(0);
   }
   internal override void CheckIdleTimeout(int timeout)
   { base.CheckIdleTimeout(timeout);
     // Skipped while idleTimeout is -1 or 0, or while lastActivityTime is not positive.
     if (idleTimeout > 0L && lastActivityTime > 0L)
     { if (idleTimeout + lastActivityTime < Clock2.J())
       { this.lastActivityTime = 0L;
         throw new MailProtocolException(1005, "Idle timeout");
       }
     }
   }
#endregion // Public Methods

#region Protected Methods
   /// <summary>
   /// Each named setting returns its current value as text when IsFlag() is true. Otherwise it
   /// takes the new value and falls through to return "". Names not handled here go to the base
   /// class.
   /// </summary>
   protected internal override string HandleRequest(ConfigEntry entry)
   { if (entry.NameEquals("ConnectionTimeout"))
     { // Gets or sets the timeout period used for initial stream readiness.
       if (entry.IsFlag()) return this.connectionTimeout.ToString();
       this.connectionTimeout = entry.AsInt();
     }
     else if (entry.NameEquals("IdleTimeout"))
     { // The maximum idle timeout, in seconds, to communicate to the other side of the connection.
       if (entry.IsFlag()) return this.localParameters.MaxIdleTimeout.ToString();
       // Only localParameters changes here. idleTimeout is derived from it only in
       // ApplyPeerTransportParameters.
       this.localParameters.MaxIdleTimeout = entry.AsInt();
     }
     else if (entry.NameEquals("KeepAlive"))
     { // Whether to keep the connection alive by sending PING packets.
       if (entry.IsFlag()) return this.keepAlive ? "True" : "False";
       this.keepAlive = entry.AsBool();
     }
     else if (entry.NameEquals("LogCongestionControl"))
     { // Gets or sets a value that indicates whether logging of congestion control events is enabled.
       if (entry.IsFlag()) return this.logCongestionControl ? "True" : "False";
       this.logCongestionControl = entry.AsBool();
     }
     else if (entry.NameEquals("LogFlowControl"))
     { // Gets or sets a value that indicates whether logging flow control events is enabled.
       if (entry.IsFlag()) return this.logFlowControl ? "True" : "False";
       this.logFlowControl = entry.AsBool();
     }
     else if (entry.NameEquals("LogRTT"))
     { // Gets or sets a value that indicates whether logging of round trip time events is enabled.
       if (entry.IsFlag()) return this.logRtt ? "True" : "False";
       this.logRtt = entry.AsBool();
     }
     else if (entry.NameEquals("LogLossDetection"))
     { // Gets or sets a value that indicates whether logging of loss detection events is enabled.
       if (entry.IsFlag()) return this.logLossDetection ? "True" : "False";
       this.logLossDetection = entry.AsBool(); 
     }
     else if (entry.NameEquals("LogReceivedPackets"))
     { // Logs the received QUIC packets.
       if (entry.IsFlag()) return this.logReceivedPackets ? "True" : "False";
       this.logReceivedPackets = entry.AsBool();
     }
     else if (entry.NameEquals("UseBidirectionalStream"))
     { // Gets or sets a value that indicates whether to use bidirectional stream.
       if (entry.IsFlag()) return this.useBidirectionalStream ? "True" : "False";
       this.useBidirectionalStream = entry.AsBool();
     }
     else if (entry.NameEquals("MaxCloseDelay"))
     { // Gets or sets a value that indicates the maximum close timeout of a QUIC connection (in seconds). -1 means unlimited (Default: 3).
       if (entry.IsFlag()) return this.maxCloseDelay.ToString();
       this.maxCloseDelay = entry.AsInt();
     }
     else if (entry.IsFlag() &&
              (entry.NameEquals("SSLNegotiatedVersion") ||
               entry.NameEquals("SSLNegotiatedCipher") ||
               entry.NameEquals("SSLNegotiatedCipherEncAlg") ||
               entry.NameEquals("SSLNegotiatedCipherSuite") ||
               entry.NameEquals("SSLNegotiatedKeySize") ||
               entry.NameEquals("SSLNegotiatedKeyExchange") ||
               entry.NameEquals("SSLNegotiatedKeyExchangeSize")))
     { System.Collections.Hashtable options = (this.tls == null) ? null : this.tls.GetTlsOptions();
       // Returns an empty string when TLS is not set up or reports no options.
       if (options == null) return "";
       // SSLNegotiatedCipherEncAlg returns the SSLNegotiatedCipher entry when there is one.
       // Otherwise it looks up its own name like the others.
       if (entry.NameEquals("SSLNegotiatedCipherEncAlg") && options.ContainsKey("SSLNegotiatedCipher")) return (string) PlatformUtil.GetDictionaryValue(options, "SSLNegotiatedCipher");
       if (!options.ContainsKey(entry.GetName())) return "";
       return (string) PlatformUtil.GetDictionaryValue(options, entry.GetName());
     }
     else
     { return base.HandleRequest(entry);
     }
     // Every setter branch ends here with an empty string.
     return "";
   }
   /// <summary>
   /// Client and server are told apart only by whether a router was supplied.
   /// </summary>
   protected internal bool IsClient()
   { return this.router == null;
   }
   /// <summary>
   /// Only client instances parse here. One datagram can hold several coalesced packets, so they
   /// are parsed in a loop until the buffer is used up. Any exception is stored through SetError
   /// instead of being thrown.
   /// </summary>
   public override void ReceiveData(byte[] data, string host, int port)
   { try
     { VarIntBuffer buffer = new VarIntBuffer(data);
       this.PP(host);
       this.Pj(port);
       if (this.IsClient())
       { while (buffer.GetRemaining() > 0)
         { if (!this.oneRttAvailable)
           { int headerType = QuicPacket.ReadHeaderType(buffer);
             if (headerType == 224 && !this.tls.HasHandshakeSecrets()) // Handshake packet when we don't have Handshake encryption key
             { this.pendingHandshakePackets.Add(ByteSlicer.H(data));
               this.LogDebug("Queueing handshake packet (" + data.Length + "bytes) for later decryption");
               break;
             }
             else if (headerType == 64 && !this.tls.HasApplicationSecrets()) // One Rtt packet when we don't have application encryption key
             { this.pendingAppPackets.Add(ByteSlicer.H(data));
               this.LogDebug("Queueing app packet (" + data.Length + "bytes) for later decryption");
               break;
             }
           }
           QuicPacket packet = null;
           // A parse failure is reported and ends this datagram. Packets already processed from it
           // stand.
           try
           { packet = QuicPacket.ParsePacket(buffer, this.tls);
           }
           catch (System.Exception ex)
           { this.ReportError(MailProtocolException.ErrorCodeOf(ex), "Failed to parse the received packet: " + MailProtocolException.DescribeError(ex));
             break;
           }
           this.ProcessPacket(packet);
         }
       }
     }
     catch (System.Exception ex)
     { base.SetError(ex);
     }
   }
   /// <summary>
   /// Runs one public action under SyncRoot: 0 connect, 1 disconnect, 2 write stream data, 4 close
   /// stream. Connect, buffered write and close-stream may block by calling Kl until their
   /// condition holds.
   /// </summary>
   private void RunAction(int action)
   { lock (this.SyncRoot)
     { this.Kv();
       switch (action)
       { case 0: // connect
           if (this.IsConnected()) return;
           this.LogInfo("Start to connect to the remote server");
           // Every connect starts from fresh protocol state, so a later ConnectTo does not reuse
           // old streams, keys or queues.
           this.InitializeConnection();
           // try connecting
           long deadline = Clock2.J() + 60000L;
           if (this.connectionTimeout > 0) deadline = Clock2.J() + this.connectionTimeout * 1000;
           else if (((ITimeoutSettings) this).J() > 0) deadline = Clock2.J() + ((ITimeoutSettings) this).J() * 1000;
           // State 1 selects the ClientHello branch of BuildPacketsForState.
           this.state = 1;
           if (!this.W())
           { this.T(true);
             this.StartSenderThread();
           }
           // This only queues the Initial packet in pendingPackets; the sender thread sends it.
           this.BuildPacketsForState(null); // send init packet
           while (!this.IsConnected() && Clock2.J() < deadline) this.Kl();
           if (!this.IsConnected()) throw new MailProtocolException(201, "Connection timeout");
           this.LogInfo("Connected to the remote server successfully");
           break;
         case 2: // write stream data
           if (!this.IsConnected()) throw new MailProtocolException(1006, "Action impossible while not connected.");
           QuicStream stream = this.streams.U(this.actionStreamId);
           if (stream == null) throw new MailProtocolException(202, "invalid stream id");
           // A timeout setting of 0 or less, or a synchronous call, writes once without waiting.
           // Otherwise WriteStreamData blocks until everything is written and acknowledged.
           if (this.sendSynchronously || ((ITimeoutSettings) this).J() <= 0)
           { this.WriteStreamDataNow(stream, this.actionData, this.actionOffset, this.actionLength, this.actionFin);
           }
           else
           { this.WriteStreamData(stream, this.actionData, this.actionOffset, this.actionLength, this.actionFin);
           }
           break;
         case 4: // close stream
           this.LogInfo("Close stream: " + this.actionStreamId + ", Error: " + this.actionErrorCode);
           QuicStream closing = this.streams.U(this.actionStreamId);
           if (closing == null) throw new MailProtocolException(202, "invalid stream id");
           // A stream that has written gets its abort scheduled, so BuildApplicationPacket sends
           // the reset. The loop then waits until the stream leaves the registry.
           if (closing.HasWritten2())
           { closing.AbortWrite(this.actionErrorCode);
             this.ScheduleStream(closing);
             // wait received FIN from server
             while (this.streams.U(closing.GetStreamId()) != null) this.Kl();
           }
           // A stream that never wrote is released directly, and nothing is sent for it.
           this.streams.Release(closing.GetStreamId());
           break;
         case 1: // disconnect
           this.LogInfo("Start to disconnect from the remote server");
           ConnectionCloseFrame closeFrame = new ConnectionCloseFrame(29, 0L, "", 0);
           // Close(true) sends this frame, waits for the close delay and then tears the connection
           // down.
           this.Close(true, closeFrame);
           this.LogInfo("Disconnect from the remote server successfully");
           break;
       }
     }
   }
   /// <summary>
   /// Writes in a loop, because each WriteData call may accept only part of the data, as reported
   /// by GetBytesWritten. Error 135 means the stream lacks send credit, so Kl is called until
   /// HasSendCredit. Once all bytes are written, or a reset was sent, Kl is called until
   /// HasUnackedData is false.
   /// </summary>
   private void WriteStreamData(QuicStream stream, byte[] data, int offset, int length, bool fin)
   { int written = 0;
     while (true)
     { if (written < length && !stream.IsResetSent())
       { try
         { this.ScheduleStream(stream);
           stream.WriteData(data, offset + written, length - written, fin);
         }
         catch (MailProtocolException ex)
         { if (ex.GetErrorCode() != 135) throw ex;
           while (!stream.HasSendCredit()) this.Kl();
         }
         // Example: length 10000 with 4000 accepted leaves written at 4000. The next pass writes
         // 6000 bytes starting at offset + 4000.
         written += stream.GetBytesWritten();
       }
       else if (stream.HasUnackedData())
       { this.Kl();
       }
       else
       { return;
       }
     }
   }
   /// <summary>
   /// Schedules and writes once, without waiting for credit or acknowledgements. Any exception from
   /// WriteData reaches the caller.
   /// </summary>
   private void WriteStreamDataNow(QuicStream stream, byte[] data, int offset, int length, bool fin)
   { this.ScheduleStream(stream);
     stream.WriteData(data, offset, length, fin);
   }
   private void OnFatalError(string message)
   {
   }
   /// <summary>
   /// With sendClose true we close: CONNECTION_CLOSE goes out in a 1-RTT packet, state becomes 5
   /// and the delay is waited out. With false the peer closed, and its error code is thrown if we
   /// were connected. In both cases the finally block releases streams, calls T(false), sets state
   /// 7 and raises OnDisconnected, even after the early return.
   /// </summary>
   private void Close(bool sendClose, ConnectionCloseFrame closeFrame)
   { try
     { this.StopSenderThread();
       if (sendClose)
       { this.SendPacket(this.WrapShortHeaderPacket(closeFrame));
         this.state = 5;
       }
       else
       { if (!this.IsConnected()) // connection is already closed.
         { return;
         }
         throw new MailProtocolException((int) closeFrame.ErrorCode, closeFrame.GetErrorDescription());
       }
       // Wait 3 * PTO
       long delay = 3L * this.rttEstimator.GetProbeTimeout((this.GetPeerTransportParameters() == null) ? 0 : this.GetPeerTransportParameters().MaxAckDelay);
       if (this.maxCloseDelay >= 0 && delay > this.maxCloseDelay * 1000) delay = this.maxCloseDelay * 1000;
       long deadline = delay + Clock2.J();
       while (Clock2.J() < deadline) this.Kl();
     }
     finally
     { try
       { this.streams.ReleaseAll();
       }
       catch (System.Exception)
       {
       }
       try
       { base.T(false);
       }
       catch (System.Exception)
       {
       }
       this.state = 7;
       this.OnDisconnected((int) closeFrame.ErrorCode, ByteSlicer.TJ(closeFrame.ReasonPhrase));
     }
   }
   /*
    * Add a packet received from a remote server
    */
   private void ProcessPacket(QuicPacket packet)
   { if (this.KF() >= 2)
     { this.LogVerbose("<==" + packet.ToString());
     }
     // The packet-type checks first update keys and state, or drop the packet; Retry and Version
     // Negotiation packets never reach the frame loop. Initial packets without frames, or arriving
     // after the Initial key was discarded, are dropped. Each frame is then handled by type code,
     // and finally the packet is recorded with receiveManager and the activity times are
     // refreshed.
     if (packet is InitialPacket) // Initial
     { if (packet.GetFrameCount() == 0)
       { this.LogVerbose("Receive Initial packet without any frames, drop it");
         return;
       }
       if (this.initialKeyDiscarded)
       { this.LogVerbose("Receive Initial packet after the InitialKey has been discarded, drop it");
         return;
       }
       InitialPacket initial = (InitialPacket) packet;
       // Each accepted Initial packet passes the peer's source connection ID to RotateSecret.
       this.keySchedule.RotateSecret(initial.GetSourceConnectionId());
     }
     else if (packet is RetryPacket)
     { RetryPacket retry = (RetryPacket) packet;
       // A Retry is honoured only while state is still 1, so only the first one takes effect.
       if (this.state != 1)
       { // Note: according to rfc-9000, we should ignore the Retry packet if already got one
         this.ReportError(1002, "Ignore duplicated RETRY packet.");
         return;
       }
       // Validate the RETRY packet integrity
       byte[] retryHeader = retry.GetRetryHeader();
       byte[] receivedTag = retry.GetRetryIntegrityTag();
       byte[] originalId = this.keySchedule.GetNextSecret();
       byte[] expectedTag = this.tls.ComputeRetryIntegrityTag(originalId, retryHeader);
       if (!ByteBuffer.BytesEqual(receivedTag, expectedTag))
       { this.OnFatalError("Failed to verify RETRY INTEGRITY TAG. Abort the connection.");
         return;
       }
       // The LossDetector is replaced, so packets recorded before the Retry are no longer tracked.
       this.lossDetector = new LossDetector(this);
       this.keySchedule.RotateSecret(retry.GetSourceConnectionId());
       // The token is kept for CreateInitialPacket. State 2 then makes BuildPacketsForState queue
       // a new ClientHello Initial packet.
       this.retryToken = retry.GetRetryToken();
       this.state = 2; // 2, Initial Key Available
       this.BuildPacketsForState(null);
       return;
     }
     else if (packet is HandshakePacket) // Handshake
     { if (this.handshakeKeyDiscarded)
       { this.LogVerbose("Receive Handshake packet after the HandshakeKey has been discarded, drop it");
         return;
       }
       // State 3 selects the Handshake branch of BuildPacketsForState.
       this.state = 3; // 3, Handshake Key Available
     }
     else if (packet is VersionNegotiationPacket)
     { this.ReportError(0, "Version negotiate is not supported, drop the connect");
       // Version Negotiation ends processing with error 1999 after the report.
       throw new MailProtocolException(1999, "Unsupported QUIC version");
     }
     ObjectList2 frames = packet.GetFrames();
     for (int index = 0; index < frames.Count; index++)
     { Frame frame = (Frame) frames[index];
       switch (frame.GetFrameType())
       { case 0: // Padding
           break;
         case 1: // PING
           break;
         case 2: // ACK
           // Packet type code 1 is the Handshake level, matching the space numbers used elsewhere
           // (0 Initial, 1 Handshake, 2 1-RTT).
           if (packet.GetPacketTypeCode() == 1) // Handshake
           { this.handshakeAcked = true;
           }
           this.lossDetector.OnAckFrameReceived(packet.GetPacketTypeCode(), (AckFrame) frame, Clock2.J());
           break;
         case 3: // ACK_ECN
           this.ReportError(1999, "Receive unsupported frame: ACK_ECN");
           break;
         case 4: // RESET_STREAM
           ResetStreamFrame resetFrame = (ResetStreamFrame) frame;
           QuicStream resetStream = this.streams.U(resetFrame.StreamId);
           if (resetStream == null) this.ReportError(1001, "Received a RESET_STREAM for an unknow stream: " + resetFrame.StreamId);
           else resetStream.OnResetStream(resetFrame);
           break;
         case 5: // STOP_SENDING
           StopSendingFrame stopFrame = (StopSendingFrame) frame;
           // Packets carrying this stream's data are taken from the loss detector and passed to
           // ProcessAckedPackets. The stream is then removed from both scheduling structures.
           ObjectList2 streamPackets = this.lossDetector.TakeApplicationPacketsWithStream(stopFrame.StreamId);
           QuicStream stopStream = this.streams.U(stopFrame.StreamId);
           if (stopStream == null) this.ReportError(1001, "Received a STOP_SENDING for an unknow stream: " + stopFrame.StreamId);
           else
           { this.ProcessAckedPackets(streamPackets);
             stopStream.OnStopSending(stopFrame);
             this.scheduledStreamIds.Remove(stopStream.GetStreamId());
             // Removes only the first match, since ScheduleStream keeps at most one entry per ID.
             for (int q = 0; q < this.pendingStreams.Count; q++) if (((QuicStream) this.pendingStreams[q]).GetStreamId() == stopStream.GetStreamId()) { this.pendingStreams.RemoveAt(q); break; }
           }
           break;
         case 6: // CRYPTO
           CryptoFrame cryptoFrame = (CryptoFrame) frame;
           // CRYPTO data in Initial and Handshake packets goes to separate buffers by level.
           if (packet is InitialPacket || packet is HandshakePacket)
           { SegmentedBuffer cryptoBuffer = (packet is InitialPacket) ? this.initialCryptoBuffer : this.handshakeCryptoBuffer;
             // Insert returns -1 for a duplicate and 1 for data after a gap. Otherwise contiguous
             // data is ready, and GetResult is fed to TLS.
             int result = cryptoBuffer.Insert(cryptoFrame.Offset, cryptoFrame.Data);
             if (result == -1) this.LogVerbose("Duplicated Crypto frame: " + cryptoFrame);
             else if (result == 1) this.LogVerbose("Out of order Crypto frame: " + cryptoFrame);
             else
             { byte[] cryptoData = cryptoBuffer.GetResult();
               this.tls.FeedTlsData(cryptoData);
               // When the Initial buffer's offset equals the bytes just returned,
               // OnKeysAvailable(1) replays the deferred Handshake datagrams.
               if (packet is InitialPacket && this.initialCryptoBuffer.GetOffset() == cryptoData.Length) this.OnKeysAvailable(1);
               // Each in-order Handshake CRYPTO chunk makes the connection read the peer transport
               // parameters from tls again.
               if (packet is HandshakePacket) this.ApplyPeerTransportParameters();
             }
           }
           if (packet is ZeroRttPacket)
           { this.FireError(1001, "Ignore CRYPTO frame in the 0RTT packet.");
           }
           break;
         case 7: // NEW_TOKEN
           if (this.IsClient())
           { this.LogVerbose("Receive NEW_TOKEN frame, ignore it");
           }
           else
           { this.FireError(1001, "Ignore NEW_TOKEN frame sent by the client.");
           }
           break;
         case 8:  // STREAM
         case 9:  // STREAM & FIN
         case 10: // STREAM & LEN
         case 11: // STREAM & LEN & FIN
         case 12: // STREAM & OFFSET
         case 13: // STREAM & OFFSET & FIN
         case 14: // STREAM & OFFSET & LEN
         case 15: // STREAM & OFFSET & LEN & FIN
           StreamFrame streamFrame = (StreamFrame) frame;
           QuicStream stream = this.streams.U(streamFrame.StreamId);
           // An unknown ID belongs either to a stream already freed, whose frame is ignored, or to
           // a new peer-opened stream, which is created here.
           if (stream == null)
           { if (this.streams.IsFree(streamFrame.StreamId))
             { this.LogVerbose("Recv STREAM frame for an old stream: " + streamFrame.StreamId + ", ignore it");
               break;
             }
             else
             { this.LogVerbose("Open stream: " + streamFrame.StreamId);
               stream = this.streams.o(streamFrame.StreamId);
               if (stream == null) { this.LogVerbose("Cannot create the stream for '" + streamFrame.StreamId + "'"); break; }
             }
           }
           // OnStreamFinished is raised for a frame with no offset or offset 0, which is the start
           // of the stream's data.
           if (!streamFrame.HasOffset() || streamFrame.Offset == 0)
           { this.OnStreamFinished(streamFrame.StreamId);
           }
           if (streamFrame.Data.Length != 0)
           { byte[] received = stream.ReceiveStreamFrame(streamFrame);
             if (received != null)
             { this.OnStreamDataReceived(streamFrame.StreamId, received, 0, received.Length);
             }
             stream.GetFlowController().AddBytesRead(streamFrame.Data.Length);
           }
           if (streamFrame.IsFinished())
           { // FIN
             // Only streams of type 3 are closed and released on FIN; other streams stay
             // registered.
             if (stream.GetStreamType() == 3)
             { this.OnStreamClosed(streamFrame.StreamId);
               this.streams.Release(streamFrame.StreamId);
             }
           }
           break;
         case 16: // MAX_DATA
           MaxDataFrame maxDataFrame = (MaxDataFrame) frame;
           this.flowController.RaiseSendWindow(maxDataFrame.MaxData);
           break;
         case 17: // MAX_STREAM_DATA
           MaxStreamDataFrame maxStreamDataFrame = (MaxStreamDataFrame) frame;
           QuicStream limitedStream = this.streams.U(maxStreamDataFrame.StreamId);
           if (limitedStream != null) limitedStream.GetFlowController().RaiseSendWindow(maxStreamDataFrame.MaxStreamData);
           break;
         case 18: // MAX_STREAMS (bi-di)
           MaxStreamsFrame maxBidiFrame = (MaxStreamsFrame) frame;
           // Limits only grow: a MAX_STREAMS value not above f() (bidirectional) or Q()
           // (unidirectional) is ignored. Example: current 100 and a frame value of 80 is ignored,
           // while 150 calls W(150).
           if (maxBidiFrame.MaxStreams > this.streams.f()) this.streams.W(maxBidiFrame.MaxStreams);
           else this.LogVerbose("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
           break;
         case 19: // MAX_STREAMS (uni-di)
           MaxStreamsFrame maxUniFrame = (MaxStreamsFrame) frame;
           if (maxUniFrame.MaxStreams > this.streams.Q()) this.streams.r(maxUniFrame.MaxStreams);
           else this.LogVerbose("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
           break;
         case 20: // DATA_BLOCKED
           // A DATA_BLOCKED frame from the peer queues a MAX_DATA update only when
           // ShouldUpdateWindow is true.
           if (this.flowController.ShouldUpdateWindow())
           { this.SendBlockedFrame(false, -1L);
           }
           else
           { this.LogVerbose("Received a DATA_BLOCKED frame, but the receive window is large enough, ignore it");
           }
           break;
         case 21: // STREAM_DATA_BLOCKED
           StreamDataBlockedFrame blockedFrame = (StreamDataBlockedFrame) frame;
           QuicStream blockedStream = this.streams.U(blockedFrame.StreamId);
           if (blockedStream == null)
           { this.ReportError(1001, "Received a STREAM_DATA_BLOCKED for an unknow stream: " + blockedFrame.StreamId);
           }
           else if (blockedStream.GetFlowController().T())
           { this.SendBlockedFrame(true, blockedFrame.StreamId);
           }
           else
           { this.LogVerbose("Received a STREAM_DATA_BLOCKED frame for stream: " + blockedFrame.StreamId + ", but the receive window is large enough, ignore it");
           }
           break;
         case 22: // STREAMS_BLOCKED (bi-di)
           this.FireError(1999, "Received STREAMS_BLOCKED frame");
           break;
         case 23: // STREAMS_BLOCKED (uni-di)
           this.FireError(1999, "Received STREAMS_BLOCKED frame");
           break;
         case 24: // NEW_CONNECTION_ID
           NewConnectionIdFrame newIdFrame = (NewConnectionIdFrame) frame;
           // New connection IDs go to the key schedule together with their sequence numbers.
           this.keySchedule.InsertPendingSecret(newIdFrame.ConnectionId, newIdFrame.SequenceNumber);
           break;
         case 25: // RETIRE_CONNECTION_ID
           this.ReportError(1999, "Receive unsupported frame: RETIRE_CONN_ID");
           break;
         case 26: // PATH_CHALLENGE
           this.ReportError(1999, "Receive unsupported frame: PATH_CHALLENGE");
           break;
         case 27: // PATH_RESPONSE
           this.ReportError(1999, "Receive unsupported frame: PATH_RESPONSE");
           break;
         case 29: // CONNECTION_CLOSE (0x1d)
         case 28: // CONNECTION_CLOSE (0x1c)
           ConnectionCloseFrame closeFrame = (ConnectionCloseFrame) frame;
           // The peer's close runs Close(false), which throws the peer's error code when
           // connected, so later frames in this packet are not handled.
           this.Close(false, closeFrame);
           break;
         case 30: // HANDSHAKE_DONE
           // Only a client accepts HANDSHAKE_DONE. It enters 1-RTT, sets state 4, which ends
           // ConnectTo's wait, and raises OnCloseCompleted with 0 and "OK".
           if (this.IsClient())
           { this.EnterOneRttState();
             this.state = 4;
             this.OnCloseCompleted(0, "OK");
           }
           else
           { this.FireError(1001, "Ignore HANDSHAKE_DONE frame sent by the client.");
           }
           break;
       }
     }
     // Recorded after all frames, so ACKs built later cover this packet.
     this.receiveManager.OnPacketReceived(packet);
     // Activity times are tracked only while an idle timeout is in force.
     if (this.idleTimeout > 0L)
     { this.lastActivityTime = Clock2.J();
       this.lastReceiveTime = this.lastActivityTime;
     }
   }
   /// <summary>
   /// FireError is empty in this class, so only a subclass sees the error. The log line appears
   /// whenever KF() is at least 1.
   /// </summary>
   public void ReportError(int code, string message)
   { this.FireError(code, message);
     this.LogInfo("ERROR: " + message);
   }
   /// <summary>
   /// Log levels: debug needs KF() at least 3, verbose at least 2 and info at least 1. OnLog gets
   /// the level number and a tag.
   /// </summary>
   public void LogDebug(string message)
   { if (this.KF() < 3) return;
     this.OnLog(3, message, "DEBUG");
   }
   public void LogVerbose(string message)
   { if (this.KF() < 2) return;
     this.OnLog(2, message, "VERB");
   }
   public void LogInfo(string message)
   { if (this.KF() < 1) return;
     this.OnLog(1, message, "INFO");
   }
   /*
    * Gets a boolean value that indicates whether logging of congestion control events is enabled.
    */
   public bool ShouldLogCongestionControl()
   { return (this.qxf >= 3) && this.logCongestionControl;
   }
   /*
    * Gets a boolean value that indicates whether logging of flow control events is enabled.
    */
   public bool ShouldLogFlowControl()
   { return (this.qxf >= 3) && this.logFlowControl;
   }
   /*
    * Gets a boolean value that indicates whether logging of round trip time events is enabled.
    */
   public bool ShouldLogRtt()
   { return (this.qxf >= 3) && this.logRtt;
   }
   /*
    * Gets a boolean value that indicates whether logging of loss detection events is enabled.
    */
   public bool ShouldLogLossDetection()
   { return (this.qxf >= 3) && this.logLossDetection;
   }
   /*
    * Gets a boolean value that indicates whether logging of received QUIC packets is enabled.
    */
   public bool ShouldLogReceivedPackets()
   { return (this.qxf >= 3) && this.logReceivedPackets;
   }
   /// <summary>
   /// The thread is a background thread only if base.i is true. It runs SenderLoop until state
   /// becomes 0.
   /// </summary>
   private void StartSenderThread()
   { this.senderThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.SenderLoop));
     this.senderThread.IsBackground = base.i;
     this.senderThread.Name = "QUIC-Sender-Thread";
     this.senderThread.Start();
   }
   private void StopSenderThread()
   { this.state = 0;
     lock (this.SyncRoot)
     { while (this.senderThread != null) this.Kl();
     }
   }
   /// <summary>
   /// Each pass under SyncRoot first queues blocked frames and ACKs and checks the loss timer, so
   /// frames produced now can leave in this pass. It then makes at most one send. With no forced
   /// action it tries Initial, then Handshake, then 1-RTT, or a lone ACK before 1-RTT, and stops at
   /// the first that sends. If nothing went out it waits on SyncRoot.
   /// </summary>
   private void SenderLoop()
   { while (this.state != 0)
     { lock (this.SyncRoot)
       { this.QueueBlockedFrames();
         this.QueueAcks();
         this.CheckLossDetectionTimer();
         bool sent = false;
         switch (this.senderAction)
         { case 0:
             sent = this.SendPending(0, false);
             sent = sent || this.SendPending(1, false);
             if (this.oneRttAvailable)
             { sent = sent || this.SendPending(2, false);
             }
             else
             { sent = sent || this.ResendAck();
             }
             break;
           case 1:
             sent = this.SendPending(0, true);
             break;
           case 2:
             sent = this.SendPending(1, true);
             break;
           case 3:
             sent = this.SendPending(2, true);
             break;
         }
         // A forced action lasts for a single pass.
         this.senderAction = 0;
         // Keep-alive: when less than 1000 remains before the idle deadline, a forced 1-RTT send
         // goes out, and it becomes a PING probe when no frames are pending. Example: idleTimeout
         // 30000 and lastActivityTime L give 700 remaining when Clock2.J() is L + 29300.
         if (!sent && this.idleTimeout > 0L && this.lastActivityTime > 0L && this.keepAlive)
         { long remaining = this.idleTimeout + this.lastActivityTime - Clock2.J();
           if (remaining > 0L && remaining < 1000L) // 1 second
           { sent = this.SendPending(2, true); // Send PING
           }
         }
         if (!sent)
         { int wait = this.GetSenderWaitTime();
           if (wait > 0) PlatformUtil.WaitOnMonitor(this.SyncRoot, wait);
         }
       }
     }
     this.LogDebug("Sender thread exited.");
     this.senderThread = null;
   }
   /// <summary>
   /// Waits at most 20 before the next pass, and less when the next ACK deadline is nearer. A
   /// deadline minus Clock2.J() of 7 gives 7, and a deadline of 0 means none and gives 20.
   /// </summary>
   private int GetSenderWaitTime()
   { if (!this.oneRttAvailable) return 0;
     long deadline = this.receiveManager.GetNextAckDeadline();
     if (deadline == 0L) return 20;
     return System.Math.Min(20, (int) (deadline - Clock2.J()));
   }
   /*
    * Returns true if sent packet
    */
   private bool SendPending(int space, bool force)
   { bool sent = false;
     // Space 0 or 1 sends a queued long-header packet, or a rebuilt one when forced; space 2
     // builds a 1-RTT packet. When nothing was sent but force is set, a PING probe goes out and
     // true is returned.
     if (space == 0 || space == 1)
     { sent = this.SendHandshakePacket(space, force);
     }
     else if (space == 2)
     { sent = this.SendApplicationPacket();
     }
     if (sent) return true; // sent packet
     if (!force) return false;
     this.SendProbe(space);
     return true;
   }
   /*
    * Sends a pending ACK frame in a 1-RTT packet.
    */
   private bool ResendAck()
   { AckFrame ack = null;
     QuicPacket packet;
     // Scans from the end, so the most recently queued ACK is sent in a short-header packet.
     // CreateShortHeaderPacket may add another ACK from the receive manager, and older queued ACKs
     // stay queued.
     for (int index = this.pendingFrames.Count - 1; index >= 0; index--)
     { Frame frame = (Frame) this.pendingFrames[index];
       if (frame is AckFrame)
       { ack = (AckFrame) frame;
         this.pendingFrames.RemoveAt(index);
         break;
       }
     }
     if (ack == null) return false;
     packet = this.WrapShortHeaderPacket(ack);
     this.SendPacket(packet);
     return true;
   }
   /*
    * Retransmit or send new packets during the handshake stage.
    */
   private bool SendHandshakePacket(int space, bool force)
   { int index = this.FindPacketIndex(this.pendingPackets, space);
     QuicPacket packet;
     if (index < 0)
     { if (!force) return false;
       SentPacketInfo unacked = this.lossDetector.GetFirstInFlightPacket(space);
       if (unacked == null) return false;
       // index is the slot the rebuilt packet takes at the end of pendingPackets.
       index = this.pendingPackets.Count;
       ObjectList2 frames = unacked.GetPacket().GetFrames();
       for (int i = frames.Count - 1; i >= 0; i--)
       { if (frames[i] is AckFrame)
         { frames.RemoveAt(i);
           break;
         }
       }
       QuicPacket resent;
       // Space 0 rebuilds an Initial packet; any other space here rebuilds a Handshake packet.
       if (space != 0) resent = this.CreateHandshakePacket(frames);
       else resent = this.CreateInitialPacket(frames);
       if (this.ShouldLogLossDetection())
       { this.LogDebug("PTO timeout during handshake, resent an unacked packet: " + unacked.GetPacket().ToString());
       }
       this.pendingPackets.Add(resent);
     }
     packet = (QuicPacket) this.pendingPackets[index];
     this.pendingPackets.RemoveAt(index);
     this.SendPacket(packet);
     return true;
   }
   /*
    * Sends pending 1-RTT frames.
    */
   private bool SendApplicationPacket()
   { ShortHeaderPacket packet = this.BuildApplicationPacket();
     if (packet == null) return false;
     this.SendPacket(packet);
     return true;
   }
   private ShortHeaderPacket BuildApplicationPacket()
   { int maxSize = 1200;
     int size = 0;
     ObjectList2 frames = new ObjectList2();
     bool ackOnly = false;
     long available = this.congestionController.GetAvailableWindow(); // available size from congestion controller
     if (available <= 0)
     { ackOnly = true;
     }
     else if (available < maxSize)
     { maxSize = (int) available;
     }
     for (int index = this.pendingFrames.Count - 1; index >= 0; index--)
     { Frame frame = (Frame) this.pendingFrames[index];
       if (ackOnly && !(frame is AckFrame)) continue;
       int length = frame.GetPayloadLength();
       // Stops at the first frame that does not fit, leaving it and the older frames queued for
       // later packets.
       if (size + length > maxSize)
       { break;
       }
       frames.Add(frame);
       size += length;
       this.pendingFrames.RemoveAt(index);
       if (ackOnly) break;
     }
     // Then write pending streams data
     if (this.flowController.GetSendAllowance() > 0L && !ackOnly && this.pendingStreams.Count > 0)
     { while (this.pendingStreams.Count > 0)
       { if (128 > maxSize - size) break;
         int streamIndex = 0;
         QuicStream stream = (QuicStream) this.pendingStreams[streamIndex];
         // Streams with no send allowance of their own are skipped. If every queued stream is
         // blocked, packing stops.
         if (stream.GetFlowController().GetSendAllowance() == 0L)
         { while (stream.GetFlowController().GetSendAllowance() == 0L)
           { streamIndex++;
             if (streamIndex >= this.pendingStreams.Count) break;
             stream = (QuicStream) this.pendingStreams[streamIndex];
           }
           if (streamIndex >= this.pendingStreams.Count) break;
         }
         // The chosen stream is removed here and re-appended below if it still has work, so
         // streams take turns.
         this.pendingStreams.RemoveAt(streamIndex);
         int room = maxSize - size;
         StreamFrame streamFrame = stream.BuildStreamFrame(room);
         if (streamFrame != null)
         { frames.Add(streamFrame);
           size += streamFrame.GetPayloadLength();
         }
         else if (stream.IsResetSent()) // Reset stream is sent before all data are sent
         { // Once a RESET_STREAM frame is sent, the endpoint will not deliver retransmissions of the remaining bytes
           // So discard sending buffer
           ObjectList2 controlFrames = stream.GetPendingControlFrames();
           for (int i = 0; i < controlFrames.Count; i++)
           { Frame controlFrame = (Frame) controlFrames[i];
             frames.Add(controlFrame);
             size += controlFrame.GetPayloadLength();
           }
           this.OnStreamClosed(stream.GetStreamId());
           this.streams.Release(stream.GetStreamId());
         }
         // The stream is re-queued when it has more data, or when it was reset and still produced
         // a frame. Otherwise its ID leaves scheduledStreamIds, so ScheduleStream can add it
         // again.
         if ((!stream.IsResetSent() && stream.HasDataToSend()) || (stream.IsResetSent() && streamFrame != null))
         { this.pendingStreams.Add(stream);
         }
         else
         { this.scheduledStreamIds.Remove(stream.GetStreamId());
         }
       }
     }
     if (frames.Count == 0) return null;
     return this.CreateShortHeaderPacket(frames);
   }
   private void SendProbe(int space)
   { ObjectList2 frames = new ObjectList2();
     frames.Add(new PingFrame());
     QuicPacket packet = null;
     switch (space)
     { case 0:
         frames.Add(new PaddingFrame(1199));
         packet = this.CreateInitialPacket(frames);
         break;
       case 1:
         frames.Add(new PaddingFrame(3));
         packet = this.CreateHandshakePacket(frames);
         break;
       case 2:
         frames.Add(new PaddingFrame(3));
         packet = this.CreateShortHeaderPacket(frames);
         break;
     }
     this.SendPacket(packet);
   }
   private void QueueBlockedFrames()
   { if (this.flowController.TryUpdateBlockedOffset())
     { Frame blocked = new DataBlockedFrame(this.flowController.GetBlockedOffset());
       this.EnqueueFrame(blocked);
     }
     for (int index = 0; index < this.pendingStreams.Count; index++)
     { QuicStream stream = (QuicStream) this.pendingStreams[index];
       if (stream.GetFlowController().TryUpdateBlockedOffset())
       { Frame blocked = new StreamDataBlockedFrame(stream.GetStreamId(), stream.GetFlowController().GetBlockedOffset());
         this.EnqueueFrame(blocked);
       }
     }
   }
   private void QueueAcks()
   { if (!this.oneRttAvailable) // Only have Initial and Handshake stage
     { AckFrame initialAck = this.receiveManager.BuildAck(0, true);
       if (initialAck != null)
       { this.pendingPackets.Add(this.WrapInitialPacket(initialAck));
       }
       AckFrame handshakeAck = this.receiveManager.BuildAck(1, true);
       if (handshakeAck != null)
       { this.pendingPackets.Add(this.WrapHandshakePacket(handshakeAck));
       }
     }
     AckFrame appAck = this.receiveManager.BuildAck(2, true);
     // Always send 1 rtt ACK
     if (appAck != null) this.EnqueueFrame(appAck);
   }
   private void CheckLossDetectionTimer()
   { long deadline = this.lossDetector.LossDetectionTimer;
     // Runs the loss detector's timeout handler once LossDetectionTimer is positive and smaller
     // than Clock2.J().
     if (deadline > 0L && Clock2.J() > deadline)
     { this.lossDetector.OnLossDetectionTimeout();
     }
   }
   public void BuildPacketsForState(byte[] cryptoData)
   { switch (this.state)
     {
       case 1: // init
       case 2: // Initial Key Available
         ObjectList2 initialFrames = new ObjectList2();
         // Our current connection ID goes into the transport parameters before the ClientHello is
         // built from them.
         this.localParameters.InitialSourceConnectionId = this.keySchedule.GetCurrentSecret();
         this.LogVerbose("Transport Parameter: " + this.localParameters.ToString());
         byte[] clientHello = this.tls.StartHandshake(this.localParameters);
         CryptoFrame helloFrame = new CryptoFrame(0L, clientHello);
         initialFrames.Add(helloFrame);
         AckFrame initialAck = this.receiveManager.BuildAck(0, true);
         if (initialAck != null)
         { initialFrames.Add(initialAck);
         }
         // Padding brings the payload to 1200: a 250-byte ClientHello and a 20-byte ACK get 930
         // bytes of padding.
         initialFrames.Add(new PaddingFrame(1200 - clientHello.Length - ((initialAck == null) ? 0 : initialAck.GetPayloadLength())));
         InitialPacket initial = this.CreateInitialPacket(initialFrames);
         // Initial keys are derived from this packet's destination connection ID before the sender
         // thread encodes it.
         this.tls.DeriveInitialKeys(initial.GetDestinationConnectionId());
         this.pendingPackets.Add(initial);
         return;
       case 3:
         ObjectList2 handshakeFrames = new ObjectList2();
         CryptoFrame finishedFrame = new CryptoFrame(0L, cryptoData);
         handshakeFrames.Add(finishedFrame);
         AckFrame handshakeAck = this.receiveManager.BuildAck(1, true);
         if (handshakeAck != null)
         { handshakeFrames.Add(handshakeAck);
         }
         handshakeFrames.Add(new PaddingFrame(1200 - cryptoData.Length - ((handshakeAck == null) ? 0 : handshakeAck.GetPayloadLength())));
         HandshakePacket handshake = this.CreateHandshakePacket(handshakeFrames);
         this.pendingPackets.Add(handshake);
         // Only a client drops the Initial space once its Handshake packet is queued, and later
         // Initial packets are then ignored.
         if (this.IsClient()) this.DiscardKeys(0);
         return;
       case 4: // connected
         ShortHeaderPacket packet = new ShortHeaderPacket();
         packet.SetDestinationConnectionId(this.keySchedule.GetNextSecret());
         packet.SetPacketNumber(this.lossDetector.BytesLost++);
         packet.SetDestinationConnectionId(this.keySchedule.GetNextSecret());
         this.SendPacket(packet);
         break;
     }
   }
   /// <summary>
   /// Encodes the packet into sendBuffer and registers it with the loss detector. The bytes then go
   /// to the router on a server or to the channel on a client. A channel error 135 clears
   /// sendReady, and Kl is called until OnCompleted sets it again before the write is retried. Any
   /// other failure is reported as error 508 and not rethrown.
   /// </summary>
   private void SendPacket(QuicPacket packet)
   { try
     { this.sendBuffer.ClearBuffer();
       packet.WriteBody(this.sendBuffer, this.tls);
       this.lossDetector.OnPacketSent(packet);
       if (this.KF() >= 2)
       { this.LogVerbose("==>" + packet.ToString());
       }
       if (this.router != null)
       { byte[] data = this.sendBuffer.ToArray();
         this.router.HandlePacket(data, this.aO(), this.aQ());
       }
       else
       { while (true)
         { try
           { while (!this.sendReady)
             { this.Kl();
             }
             this.a(this.sendBuffer.GetRawBuffer(), 0, ((PacketBuffer) this.sendBuffer).GetLength());
             break;
           }
           catch (MailProtocolException ex)
           { if (ex.GetErrorCode() == 135)
             { this.sendReady = false;
             }
             else
             { throw ex;
             }
           }
         }
       }
       // The first sent packet with HasTerminalFrame after a receive refreshes lastActivityTime.
       // Clearing lastReceiveTime stops later sends from doing so until another packet arrives.
       if (this.lastReceiveTime > 0L && packet.HasTerminalFrame())
       { this.lastActivityTime = Clock2.J();
         this.lastReceiveTime = 0L;
       }
     }
     catch (System.Exception)
     { this.FireError(508, "Failed to send packet.");
     }
   }
   private int FindPacketIndex(ObjectList2 packets, int space)
   { if (packets == null || packets.Count == 0) return -1;
     int index = 0;
     for (index = 0; index < packets.Count; index++)
     { QuicPacket packet = (QuicPacket) packets[index];
       if (space == 0)
       { if (packet is InitialPacket) // Initial
         { break;
         }
       }
       else if (space == 1)
       { if (packet is HandshakePacket) // Handshake
         { break;
         }
       }
       else if (space == 2)
       { if (packet is ShortHeaderPacket) // 1-RTT
         { break;
         }
       }
       else
       { break;
       }
     }
     return index >= packets.Count ? -1 : index;
   }
   private InitialPacket WrapInitialPacket(Frame frame)
   { ObjectList2 frames = new ObjectList2();
     frames.Add(frame);
     frames.Add(new PaddingFrame(1200 - frame.GetPayloadLength()));
     return this.CreateInitialPacket(frames);
   }
   private InitialPacket CreateInitialPacket(ObjectList2 frames)
   { InitialPacket packet = new InitialPacket();
     ((LongHeaderPacket) packet).SetPacketNumber(this.version);
     packet.SetSourceConnectionId(this.keySchedule.GetCurrentSecret());
     packet.SetDestinationConnectionId(this.keySchedule.GetNextSecret());
     ((QuicPacket) packet).SetPacketNumber(this.lossDetector.BytesSent++);
     packet.SetToken(this.retryToken);
     for (int index = 0; index < frames.Count; index++)
     { ((QuicPacket) packet).AddFrame((Frame) frames[index]);
     }
     return packet;
   }
   private HandshakePacket WrapHandshakePacket(Frame frame)
   { ObjectList2 frames = new ObjectList2();
     frames.Add(frame);
     return this.CreateHandshakePacket(frames);
   }
   private HandshakePacket CreateHandshakePacket(ObjectList2 frames)
   { HandshakePacket packet = new HandshakePacket();
     packet.SetPacketNumber(this.version);
     packet.SetSourceConnectionId(this.keySchedule.GetCurrentSecret());
     packet.SetDestinationConnectionId(this.keySchedule.GetNextSecret());
     ((QuicPacket) packet).SetPacketNumber(this.lossDetector.BytesAcked++);
     packet.SetSourceConnectionId(this.keySchedule.GetCurrentSecret());
     packet.SetDestinationConnectionId(this.keySchedule.GetNextSecret());
     for (int index = 0; index < frames.Count; index++)
     { ((QuicPacket) packet).AddFrame((Frame) frames[index]);
     }
     return packet;
   }
   private ShortHeaderPacket WrapShortHeaderPacket(Frame frame)
   { ObjectList2 frames = new ObjectList2();
     frames.Add(frame);
     return this.CreateShortHeaderPacket(frames);
   }
   private ShortHeaderPacket CreateShortHeaderPacket(ObjectList2 frames)
   { // Piggyback ACK
     AckFrame ack = this.receiveManager.BuildAck(2, true);
     if (ack != null)
     { frames.Add(ack);
     }
     ShortHeaderPacket packet = new ShortHeaderPacket();
     packet.SetDestinationConnectionId(this.keySchedule.GetNextSecret());
     packet.SetPacketNumber(this.lossDetector.BytesLost++);
     packet.SetDestinationConnectionId(this.keySchedule.GetNextSecret());
     for (int index = 0; index < frames.Count; index++)
     { packet.AddFrame((Frame) frames[index]);
     }
     return packet;
   }
   public bool IsReadyForData()
   { if (this.IsClient())
     { return this.oneRttAvailable || this.handshakeAcked;
     }
     return true;
   }
   public bool IsOneRttAvailable()
   { return this.oneRttAvailable;
   }
   public bool IsSendEnabled()
   { return this.sendReady;
   }
   public TlsHandler GetTlsSession()
   { return this.tls;
   }
   public RttEstimator GetRttEstimator()
   { return this.rttEstimator;
   }
   public ConnectionFlowController GetFlowController()
   { return this.flowController;
   }
   public TransportParameters2 GetPeerTransportParameters()
   { return this.peerParameters;
   }
   /*
    * Gets the available send size from congestion control and flow control.
    */
   public long GetAvailableSendWindow()
   { if (!this.IsSendEnabled()) return 0L;
     // Example: a congestion window of 12000 and a flow allowance of 5000 give 5000. The result is
     // 0 whenever sendReady is false.
     return System.Math.Min(this.congestionController.GetAvailableWindow(), this.flowController.GetSendAllowance());
   }
   public void ApplyCongestionWindow(SentPacketInfo info)
   { this.congestionController.OnPacketSent(info.PacketSize);
   }
   public void ProcessAckedPackets(ObjectList2 ackedPackets)
   { this.congestionController.OnPacketsAcked(ackedPackets);
     for (int i = 0; i < ackedPackets.Count; i++)
     { SentPacketInfo info = (SentPacketInfo) ackedPackets[i];
       QuicPacket packet = info.GetPacket();
       if (packet is ShortHeaderPacket)
       { ObjectList2 frames = packet.GetFrames();
         for (int j = 0; j < frames.Count; j++)
         { Frame frame = (Frame) frames[j];
           if (frame is StreamFrame) // Acked stream data
           { StreamFrame streamFrame = (StreamFrame) frame;
             QuicStream stream = this.streams.U(streamFrame.StreamId);
             if (stream != null)
             { stream.OnAcknowledged(streamFrame);
             }
             else
             { this.LogVerbose("Discard Ack Frames: " + streamFrame.ToString());
             }
           }
           else if (frame is AckFrame)
           { this.receiveManager.ProcessAckRanges(packet.GetPacketTypeCode(), (AckFrame) frame);
           }
         }
       }
     }
   }
   public void ProcessLostPackets(ObjectList2 lostPackets)
   { this.congestionController.OnPacketsLost(lostPackets);
     for (int i = 0; i < lostPackets.Count; i++)
     { SentPacketInfo info = (SentPacketInfo) lostPackets[i];
       QuicPacket packet = info.GetPacket();
       long oldNumber = packet.GetPacketNumber();
       if (packet is InitialPacket)
       { LossDetector detector = this.lossDetector;
         packet.SetPacketNumber(detector.BytesSent++);
         this.pendingPackets.Add(packet);
         this.LogVerbose("Retransmit packet: OldPkNum(" + oldNumber + "), NewPkNum(" + packet.GetPacketNumber() + ")");
       }
       else if (packet is HandshakePacket)
       { LossDetector detector = this.lossDetector;
         packet.SetPacketNumber(detector.BytesAcked++);
         this.pendingPackets.Add(packet);
         this.LogVerbose("Retransmit packet: OldPkNum(" + oldNumber + "), NewPkNum(" + packet.GetPacketNumber() + ")");
       }
       else if (packet is ShortHeaderPacket)
       { ObjectList2 frames = packet.GetFrames();
         for (int j = 0; j < frames.Count; j++)
         { Frame frame = (Frame) frames[j];
           if (frame is StreamFrame) // Lost stream data
           { StreamFrame streamFrame = (StreamFrame) frame;
             QuicStream stream = this.streams.U(streamFrame.StreamId);
             if (stream != null)
             { stream.OnLost(streamFrame);
               this.ScheduleStream(stream);
             }
           }
           else
           { this.pendingFrames.Add(frame);
           }
         }
       }
       else
       { this.ReportError(-1, "Unhandled loss packet for: " + packet.GetHeaderFlags());
       }
     }
   }
   /*
    * Set to send an ACK eliciting packets
    * Parameter 1: Packet type (0: Initial, 1: Handshake, 2: 1RTT)
    * Parameter 2: force or not
    */
   public void RequestSenderAction(int space, bool force)
   { lock (this.SyncRoot)
     { if (!force && space == 2)
       { this.ReportError(-1, "Error: Required to sending APP ack eliciting packet when it's not PTO timeout");
         return;
       }
       switch (space)
       { case 0:
           this.senderAction = 1;
           break;
         case 1:
           this.senderAction = 2;
           break;
         case 2:
           this.senderAction = 3;
           break;
       }
     }
   }
   public void NotifySenderIdle()
   {
   }
   /*
    * Discard unacked packets (Handshake, Initial packets)
    */
   public void DiscardKeys(int space)
   { ObjectList2 discarded = this.lossDetector.DiscardSpace(space);
     this.congestionController.OnPacketsDiscarded(discarded);
     for (int index = this.pendingPackets.Count - 1; index >= 0; index--)
     { QuicPacket packet = (QuicPacket) this.pendingPackets[index];
       if (packet.GetPacketTypeCode() == space) this.pendingPackets.RemoveAt(index);
     }
     if (space == 0)
     { this.initialKeyDiscarded = true;
       this.LogVerbose("Discard Initial Key");
     }
     else if (space == 1)
     { this.handshakeKeyDiscarded = true;
       this.LogVerbose("Discard Handshake Key");
     }
   }
   public bool IsMigrationPending()
   { return false;
   }
   public void SendBlockedFrame(bool forStream, long streamId)
   { if (!forStream)
     { // Flow Control: connection window update
       MaxDataFrame maxData = new MaxDataFrame(this.flowController.GetWindowUpdate());
       this.EnqueueFrame(maxData);
     }
     else
     { // Flow Control: stream window update
       QuicStream stream = this.streams.U(streamId);
       MaxStreamDataFrame maxStreamData = new MaxStreamDataFrame(streamId, stream.GetFlowController().GetWindowUpdate());
       this.EnqueueFrame(maxStreamData);
     }
   }
   public void ApplyPeerTransportParameters()
   { this.peerParameters = this.tls.GetTransportParameters();
     this.LogVerbose("Transport Parameter (Peer): " + this.peerParameters.ToString());
     this.flowController.RaiseSendWindow(this.peerParameters.InitialMaxData);
     if (this.peerParameters.MaxIdleTimeout != 0 || this.localParameters.MaxIdleTimeout != 0)
     { this.idleTimeout = System.Math.Min(this.peerParameters.MaxIdleTimeout, this.localParameters.MaxIdleTimeout);
     }
     else
     { this.idleTimeout = 0L;
     }
     // Our limits go to e and y. The peer's go to W and r, the same calls MAX_STREAMS frames use
     // for bidirectional and unidirectional limits.
     this.streams.e(this.localParameters.InitialMaxStreamsBidi);
     this.streams.y(this.localParameters.InitialMaxStreamsUni);
     this.streams.W(this.peerParameters.InitialMaxStreamsBidi);
     this.streams.r(this.peerParameters.InitialMaxStreamsUni);
   }
   public void OnHandshakeConfirmed()
   { this.OnKeysAvailable(2);
     if (!this.IsClient())
     { this.EnterOneRttState();
     }
   }
   public void EnterOneRttState()
   { this.oneRttAvailable = true;
     this.initialCryptoBuffer.Reset();
     this.handshakeCryptoBuffer.Reset();
     this.DiscardKeys(1);
   }
   public void EnqueueFrame(Frame frame)
   { this.pendingFrames.Add(frame);
   }
   /*
    * Keys became available, send pending packets to decode.
    */
   public void OnKeysAvailable(int level)
   { if (level == 0)
     { }
     else if (level == 1) // Handshake keys are available.
     { this.LogDebug("Handshake key is available");
       if (this.pendingHandshakePackets.Count > 0)
       { this.LogDebug("Pending Handshake packets count: " + this.pendingHandshakePackets.Count + ", try to decrypt them");
         for (int index = 0; index < this.pendingHandshakePackets.Count; index++)
         { try
           { // processs pending packet
             this.ReceiveData((byte[]) this.pendingHandshakePackets[index], this.aN(), this.ax());
             this.ThrowPendingErrors();
           }
           catch (System.Exception ex)
           { this.ReportError(MailProtocolException.ErrorCodeOf(ex), "Failed to parse the queued handshake packet: " + MailProtocolException.DescribeError(ex));
           }
         }
         this.pendingHandshakePackets.Clear();
       }
     }
     else if (level == 2) // App keys are available.
     { this.LogDebug("App key is available");
       if (this.pendingAppPackets.Count > 0)
       { this.LogDebug("Pending App packets count: " + this.pendingAppPackets.Count + ", try to decrypt them");
         for (int index = 0; index < this.pendingAppPackets.Count; index++)
         { try
           { // processs pending packet
             this.ReceiveData((byte[]) this.pendingAppPackets[index], this.aN(), this.ax());
             this.ThrowPendingErrors();
           }
           catch (System.Exception ex)
           { this.ReportError(MailProtocolException.ErrorCodeOf(ex), "Failed to parse the queued App packet: " + MailProtocolException.DescribeError(ex));
           }
         }
         this.pendingAppPackets.Clear();
       }
     }
   }
   private void ScheduleStream(QuicStream stream)
   { if (PlatformUtil.GetDictionaryValue(this.scheduledStreamIds, (object) stream.GetStreamId()) == null)
     { PlatformUtil.SetDictionaryValue(this.scheduledStreamIds, (object) stream.GetStreamId(), (object) stream.GetStreamId());
       this.pendingStreams.Add(stream);
     }
   }
   private void InitializeConnection()
   { if (this.tls == null)
     { this.tls = new TlsHandler(this);
     }
     else
     { this.tls.Reset();
     }
     this.peerParameters = null;
     this.keySchedule = new KeySchedule();
     this.streams = new StreamRegistry(this);
     this.lossDetector = new LossDetector(this);
     this.receiveManager = new ReceiveManager(this);
     this.rttEstimator = new RttEstimator();
     this.congestionController = new CongestionController(this);
     this.flowController = new ConnectionFlowController(this, this.connectionWindow, this.maxConnectionWindow);
     this.senderAction = 0;
     this.oneRttAvailable = false;
     this.handshakeAcked = false;
     this.scheduledStreamIds = new System.Collections.Hashtable();
     this.pendingStreams = new ObjectList2();
     this.pendingFrames = new ObjectList2();
     this.pendingPackets = new ObjectList2();
     this.initialKeyDiscarded = false;
     this.handshakeKeyDiscarded = false;
     this.idleTimeout = -1L;
     this.lastReceiveTime = -1L;
     this.lastActivityTime = -1L;
     this.retryToken = ProviderBase.EmptyBytes;
     this.initialCryptoBuffer.Reset();
     this.handshakeCryptoBuffer.Reset();
     this.pendingHandshakePackets.Clear();
     this.pendingAppPackets.Clear();
   }
   /// <summary>
   /// Empty event hooks for subclasses to override. OnCloseCompleted is raised with 0 and "OK" when
   /// a client receives HANDSHAKE_DONE.
   /// </summary>
   public virtual void OnCloseCompleted(int code, string description)
   { }
   public virtual void OnSettingChanged(string name, int code, string value)
   { }
   public virtual void OnDisconnected(int code, string description)
   { }
   /// <summary>
   /// Empty here, so FireError and ReportError reach only a subclass that overrides it.
   /// </summary>
   public override void FireError(int code, string description)
   { }
   /// <summary>
   /// Re-enables sending after a channel write failed with error 135. SendPacket waits for this.
   /// </summary>
   public override void OnCompleted()
   {
     this.sendReady = true;
   }
   public virtual void OnLog(int level, string message, string logType)
   { }
   public virtual void OnStreamOpened(long streamId)
   { }
   /// <summary>
   /// Raised for the first STREAM frame of a stream, one with offset 0 or no offset.
   /// </summary>
   public virtual void OnStreamFinished(long streamId)
   { }
   public virtual void OnStreamDataReceived(long streamId, byte[] data, int offset, int length)
   { }
   public virtual void OnStreamClosed(long streamId)
   { }
   public virtual void OnProtocolNegotiated(string protocol)
   { }
   public virtual void OnTlsMessage(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
   { }
   public virtual void OnHandshakeMessage(string name, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
   { }
   public virtual void OnCertificateInfo(string name, string value)
   { }
   public virtual void OnExtensionReceived(string name, string value, string type, int[] codes, string[] names, string[] values, string[] types)
   { }
#endregion // Protected Methods
}
}
