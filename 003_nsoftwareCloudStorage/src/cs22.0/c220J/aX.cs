/*
 * Runs one QUIC connection endpoint: a state field moves from 1 (Initial sent) through 2 (after a
 * RETRY), 3 (Handshake received) and 4 (connected) to 5 and 7 while closing. Public calls store
 * their arguments in the action fields and run RunActionAsync, which queues work and polls q()
 * until it completes. Incoming datagrams enter through o(), are split into packets and handed to
 * ProcessPacketAsync, which dispatches each frame by QUIC frame type. A background loop started by
 * StartSender drains pendingPackets, pendingFrames and scheduledStreams into outgoing packets
 * until state becomes 0.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
namespace cs220J
{
	internal class aX : Xa
	{
		private rm server;
		/// <summary>
		/// Written into every rs and rU packet built here.
		/// </summary>
		private long quicVersion;
		private bool reservedFlagA;
		private jE tlsHandler;
		private aY localParams;
		private aY peerParams;
		private ap connectionIds;
		private rz streams;
		private al recovery;
		private aC ackManager;
		private rj rttStats;
		private rr congestion;
		private rV connectionFlowControl;
		private bool reservedFlagB;
		/// <summary>
		/// Values used here: 0 stops the send loop, 1 and 2 let r() build the first rs packet, 3
		/// makes r() build rU packets, 4 means connected (X()), 5 is set after a local close frame
		/// is sent, 7 after cleanup.
		/// </summary>
		private int state;
		private object senderTask;
		/// <summary>
		/// Set by d() to level + 1 (1, 2 or 3) and read by the next SendLoopAsync pass, which
		/// clears it back to 0 after one attempt.
		/// </summary>
		private int probeLevel;
		private bool socketWritable;
		private bool handshakeConfirmed;
		private bool handshakeAcked;
		/// <summary>
		/// Keyed by stream id and kept in step with scheduledStreams, so ScheduleStream adds a
		/// stream at most once and BuildAppPacket removes the id when it drops the stream.
		/// </summary>
		private Hashtable scheduledStreamIds;
		private XYn scheduledStreams;
		/// <summary>
		/// Guards the scheduledStreamIds / scheduledStreams pair against ScheduleStream running on
		/// a caller's task while BuildAppPacket runs on the sender task.
		/// </summary>
		private readonly object streamLock = new object();
		/// <summary>
		/// Frames waiting to go into ri (level 2) packets; BuildAppPacket and SendPendingAckAsync
		/// take them from the end of the list first.
		/// </summary>
		private XYn pendingFrames;
		/// <summary>
		/// Fully built rs and rU packets waiting for the send loop; FindPacketIndex picks the first
		/// one of a level.
		/// </summary>
		private XYn pendingPackets;
		private bool initialKeyDiscarded;
		private bool handshakeKeyDiscarded;
		/// <summary>
		/// -1 until XZ() negotiates a value; 0 means no idle limit. lastReceiveTime and
		/// idleTimerStart also start at -1, which keeps the idle checks in q() and SendLoopAsync
		/// off.
		/// </summary>
		private long idleTimeout;
		private long lastReceiveTime;
		private long idleTimerStart;
		private byte[] retryToken;
		/// <summary>
		/// 524288 bytes is 512 KiB; maxWindow 15728640 is 15 MiB and maxStreamWindow 6291456 is 6
		/// MiB. ResetState passes the connection pair to rV.
		/// </summary>
		private long initialWindow;
		private long maxWindow;
		private long initialStreamWindow;
		private long maxStreamWindow;
		private bool keepAlive;
		private bool logCongestionControl;
		private bool logFlowControl;
		private bool logRtt;
		private bool logLossDetection;
		private bool logReceivedPackets;
		private bool useBidirectionalStream;
		private int connectionTimeout;
		/// <summary>
		/// In seconds: CloseConnectionAsync multiplies it by 1000 before comparing it with its
		/// drain delay. A negative value removes the cap.
		/// </summary>
		private int maxCloseDelay;
		/// <summary>
		/// One 1500-byte buffer reused by every SendPacketAsync call, which resets it before
		/// serializing the next packet.
		/// </summary>
		private @as sendBuffer;
		private jg initialCrypto;
		private jg handshakeCrypto;
		/// <summary>
		/// Copies of whole datagrams that arrived before the keys for their packet type were ready;
		/// pM(1) and pM(2) replay them through o().
		/// </summary>
		private XYn pendingHandshakePackets;
		private XYn pendingAppPackets;
		/// <summary>
		/// Parameters for RunActionAsync passed through fields instead of arguments; each public
		/// entry point sets them just before starting the action, so two actions must not overlap
		/// or one overwrites the other's values.
		/// </summary>
		private long actionStreamId;
		private byte[] actionBuffer;
		private int actionOffset;
		private int actionCount;
		private bool actionEndOfData;
		private bool writeNonBlocking;
		private long actionErrorCode;
		private bool senderRunning;

		/// <summary>
		/// Sets field defaults, stores serverContext (non-null makes O() false and sends through
		/// server.Q), then calls ResetState to build the per-connection helpers that start as null.
		/// </summary>
		public aX(object parent, object context, rm serverContext) : base(parent, context)
		{
			server = null;
			quicVersion = 1L;
			reservedFlagA = false;
			tlsHandler = null;
			localParams = new aY();
			peerParams = null;
			connectionIds = new ap();
			streams = null;
			recovery = null;
			ackManager = null;
			rttStats = new rj();
			congestion = null;
			connectionFlowControl = null;
			reservedFlagB = false;
			state = 0;
			senderTask = null;
			probeLevel = 0;
			socketWritable = true;
			handshakeConfirmed = false;
			handshakeAcked = false;
			scheduledStreamIds = new Hashtable();
			scheduledStreams = new XYn();
			pendingFrames = new XYn();
			pendingPackets = new XYn();
			initialKeyDiscarded = false;
			handshakeKeyDiscarded = false;
			idleTimeout = -1L;
			lastReceiveTime = -1L;
			idleTimerStart = -1L;
			retryToken = Xh.ayn;
			initialWindow = 524288L;
			maxWindow = 15728640L;
			initialStreamWindow = 524288L;
			maxStreamWindow = 6291456L;
			keepAlive = false;
			logCongestionControl = true;
			logFlowControl = true;
			logRtt = true;
			logLossDetection = true;
			logReceivedPackets = true;
			useBidirectionalStream = true;
			connectionTimeout = 0;
			maxCloseDelay = 3;
			sendBuffer = new @as(new byte[1500]);
			initialCrypto = new jg();
			handshakeCrypto = new jg();
			pendingHandshakePackets = new XYn();
			pendingAppPackets = new XYn();
			actionStreamId = 0L;
			actionBuffer = null;
			actionOffset = 0;
			actionCount = 0;
			actionEndOfData = false;
			writeNonBlocking = false;
			actionErrorCode = 0L;
			senderRunning = false;
			server = serverContext;
			ResetState();
		}

		public XYn f()
		{
			return streams.d();
		}

		/// <summary>
		/// With connect true this opens a connection to the stored host and port; otherwise it
		/// disconnects, which does nothing unless the state is connected.
		/// </summary>
		public async Task p(bool connect)
		{
			if (connect)
				await V(iU(), ig());
			else
				await i();
		}

		public bool X()
		{
			return state == 4;
		}

		public void i(string value)
		{
			tlsHandler.H(value);
		}

		public int d()
		{
			return localParams.t;
		}

		public long V()
		{
			return initialStreamWindow;
		}

		public long p()
		{
			return maxStreamWindow;
		}

		/// <summary>
		/// Restores the three user settings to their defaults and rebuilds all connection state;
		/// window sizes and log flags are left as they are.
		/// </summary>
		public override async Task w()
		{
			connectionTimeout = 0;
			useBidirectionalStream = true;
			maxCloseDelay = 3;
			ResetState();
		}

		public async Task i()
		{
			if (X())
				await RunActionAsync(1);
		}

		/// <summary>
		/// The stream's direction follows useBidirectionalStream. A null result from streams.W
		/// means the stream limit is reached, reported as error 202.
		/// </summary>
		public long k()
		{
			rq stream = streams.W(useBidirectionalStream, O());
			if (stream == null)
				throw new XXq(202, "The number of streams created exceeded the maximum allowed value");
			return stream.e();
		}

		/// <summary>
		/// Same as k() but always asks streams.W for a unidirectional stream.
		/// </summary>
		public long H()
		{
			rq stream = streams.W(false, O());
			if (stream == null)
				throw new XXq(202, "The number of streams created exceeded the maximum allowed value");
			return stream.e();
		}

		public async Task T(long streamId, string text)
		{
			if (XXm.Xp(text))
				return;
			var data = ayv.Ft(text);
			await U(streamId, data, 0, data.Length);
		}

		/// <summary>
		/// A null or empty buffer returns without sending anything; offset and count are passed on
		/// unchecked.
		/// </summary>
		public async Task U(long streamId, byte[] buffer, int offset, int count)
		{
			if (buffer == null || buffer.Length == 0)
				return;
			await c(streamId, buffer, offset, count, false);
		}

		/// <summary>
		/// Parks the write parameters in the action fields and runs action 2, which needs a
		/// connected state and a known stream id.
		/// </summary>
		public async Task c(long streamId, byte[] buffer, int offset, int count, bool endOfData)
		{
			actionStreamId = streamId;
			actionBuffer = buffer;
			actionOffset = offset;
			actionCount = count;
			actionEndOfData = endOfData;
			await RunActionAsync(2);
		}

		/// <summary>
		/// writeNonBlocking makes action 2 take the single-call WriteStreamDirect path. The finally
		/// block clears it even when the write throws, so later writes use the normal path again.
		/// </summary>
		public async Task W(long streamId, byte[] buffer, int offset, int count, bool endOfData)
		{
			writeNonBlocking = true;
			try
			{
				await c(streamId, buffer, offset, count, endOfData);
			}
			finally
			{
				writeNonBlocking = false;
			}
		}

		public async Task X(long streamId, long errorCode)
		{
			actionStreamId = streamId;
			actionErrorCode = errorCode;
			await RunActionAsync(4);
		}

		/// <summary>
		/// Already connected: returns at once. Otherwise the host and port are stored and action 0
		/// blocks until the connection succeeds or times out.
		/// </summary>
		public async Task V(string host, int port)
		{
			if (X())
				return;
			a(host);
			JU(port);
			await RunActionAsync(0);
		}

		/// <summary>
		/// Each wait also checks the negotiated idle deadline. Example: idleTimeout 30000 and
		/// idleTimerStart 1000 throw error 1005 once the clock passes 31000. Zeroing idleTimerStart
		/// first keeps later waits from throwing again until a packet arrives and restarts the
		/// timer.
		/// </summary>
		internal override async Task q(int timeout)
		{
			await base.q(timeout);
			if (idleTimeout > 0L && idleTimerStart > 0L)
			{
				if (idleTimeout + idleTimerStart < XYK.b())
				{
					idleTimerStart = 0L;
					throw new XXq(1005, "Idle timeout");
				}
			}
		}

		/// <summary>
		/// setting.V() true means a read that returns the value as text; otherwise the value is
		/// stored and "" is returned. The SSLNegotiated* names are read-only and come from the
		/// dictionary tlsHandler.k() returns; SSLNegotiatedCipherEncAlg returns the
		/// SSLNegotiatedCipher entry. Unmatched names go to the base class.
		/// </summary>
		protected internal override async Task<string> K(XXr setting)
		{
			if (setting.f("ConnectionTimeout"))
			{
				if (setting.V())
					return connectionTimeout.ToString();
				connectionTimeout = setting.b();
				return "";
			}
			if (setting.f("IdleTimeout"))
			{
				if (setting.V())
					return localParams.U.ToString();
				localParams.U = setting.b();
				return "";
			}
			if (setting.f("KeepAlive"))
			{
				if (setting.V())
					return keepAlive ? "True" : "False";
				keepAlive = setting.l();
				return "";
			}
			if (setting.f("LogCongestionControl"))
			{
				if (setting.V())
					return logCongestionControl ? "True" : "False";
				logCongestionControl = setting.l();
				return "";
			}
			if (setting.f("LogFlowControl"))
			{
				if (setting.V())
					return logFlowControl ? "True" : "False";
				logFlowControl = setting.l();
				return "";
			}
			if (setting.f("LogRTT"))
			{
				if (setting.V())
					return logRtt ? "True" : "False";
				logRtt = setting.l();
				return "";
			}
			if (setting.f("LogLossDetection"))
			{
				if (setting.V())
					return logLossDetection ? "True" : "False";
				logLossDetection = setting.l();
				return "";
			}
			if (setting.f("LogReceivedPackets"))
			{
				if (setting.V())
					return logReceivedPackets ? "True" : "False";
				logReceivedPackets = setting.l();
				return "";
			}
			if (setting.f("UseBidirectionalStream"))
			{
				if (setting.V())
					return useBidirectionalStream ? "True" : "False";
				useBidirectionalStream = setting.l();
				return "";
			}
			if (setting.f("MaxCloseDelay"))
			{
				if (setting.V())
					return maxCloseDelay.ToString();
				maxCloseDelay = setting.b();
				return "";
			}
			if (setting.V() && (setting.f("SSLNegotiatedVersion") || setting.f("SSLNegotiatedCipher") || setting.f("SSLNegotiatedCipherEncAlg") || setting.f("SSLNegotiatedCipherSuite") || setting.f("SSLNegotiatedKeySize") || setting.f("SSLNegotiatedKeyExchange") || setting.f("SSLNegotiatedKeyExchangeSize")))
			{
				var status = tlsHandler != null ? tlsHandler.k() : null;
				if (status == null)
					return "";
				if (setting.f("SSLNegotiatedCipherEncAlg") && status.ContainsKey("SSLNegotiatedCipher"))
					return (string)cs220J.Xi.R(status, "SSLNegotiatedCipher");
				if (!status.ContainsKey(setting.c()))
					return "";
				return (string)cs220J.Xi.R(status, setting.c());
			}
			return await base.K(setting);
		}

		protected internal bool O()
		{
			return server == null;
		}

		/// <summary>
		/// Parses every packet in one datagram. Packets are only processed when O() is true; any
		/// exception is passed to r(ex) and not rethrown.
		/// </summary>
		public override async Task o(byte[] data, string host, int port)
		{
			try
			{
				var reader = new @as(data);
				a(host);
				JU(port);
				if (O())
				{
					// A datagram can carry several packets back to back, so parsing repeats while
					// the reader still has bytes.
					while (((hV)reader).i() > 0)
					{
						// Before the handshake is confirmed, the packet type is read first. A type
						// whose keys the TLS handler does not yet report ready makes the whole
						// datagram be copied into a pending queue, and the loop stops, since the
						// rest cannot be decrypted yet.
						if (!handshakeConfirmed)
						{
							int packetType = rl.Q(reader);
							if (packetType == 224 && !tlsHandler.r())
							{
								pendingHandshakePackets.Add(XXm.c(data));
								M("Queueing handshake packet (" + data.Length.ToString() + "bytes) for later decryption");
								break;
							}
							if (packetType == 64 && !tlsHandler.z())
							{
								pendingAppPackets.Add(XXm.c(data));
								M("Queueing app packet (" + data.Length.ToString() + "bytes) for later decryption");
								break;
							}
						}
						rl packet = null;
						// A packet that fails to parse is reported, and the remaining bytes of the
						// datagram are dropped.
						try
						{
							packet = rl.M(reader, tlsHandler);
						}
						catch (Exception ex)
						{
							f(XXq.k(ex), "Failed to parse the received packet: " + XXq.Y(ex));
							break;
						}
						await ProcessPacketAsync(packet);
					}
				}
			}
			catch (Exception ex)
			{
				((Xh)this).r(ex);
			}
		}

		/// <summary>
		/// Action 0 connects, 1 disconnects, 2 writes to a stream and 4 closes a stream. Other
		/// values do nothing after the initial K() call.
		/// </summary>
		private async Task RunActionAsync(int action)
		{
			K();
			switch (action)
			{
				case 0:
					{
						if (X())
							return;
						V("Start to connect to the remote server");
						ResetState();
						// The deadline defaults to 60 s. A positive connectionTimeout wins over
						// ((B)this).i(). Example: connectionTimeout 5 gives now + 5000.
						long deadline = XYK.b() + 60000L;
						if (connectionTimeout > 0)
							deadline = XYK.b() + connectionTimeout * 1000;
						else if (((B)this).i() > 0)
							deadline = XYK.b() + ((B)this).i() * 1000;
						state = 1;
						if (!((Xr)this).k())
						{
							await y(true);
							StartSender();
						}
						// With state 1, r() builds the first rs packet carrying the TLS hello and
						// queues it for the sender.
						await r((byte[])null);
						// Polls q() until HANDSHAKE_DONE sets state 4 or the deadline passes. Each
						// q() also runs the idle timeout check.
						while (!X() && XYK.b() < deadline)
						{
							await q();
						}
						if (!X())
							throw new XXq(201, "Connection timeout");
						V("Connected to the remote server successfully");
						break;
					}
				case 2:
					{
						if (!X())
							throw new XXq(1006, "Action impossible while not connected.");
						rq stream = streams.i(actionStreamId);
						if (stream == null)
							throw new XXq(202, "invalid stream id");
						// writeNonBlocking or a non-positive ((B)this).i() picks the single-call
						// write. Otherwise the looping write runs, which can wait inside q() for
						// the stream to accept more.
						if (writeNonBlocking || !(((B)this).i() > 0))
							WriteStreamDirect(stream, actionBuffer, actionOffset, actionCount, actionEndOfData);
						else
							await WriteStreamWithFlowControlAsync(stream, actionBuffer, actionOffset, actionCount, actionEndOfData);
						break;
					}
				case 4:
					{
						V("Close stream: " + actionStreamId.ToString() + ", Error: " + actionErrorCode.ToString());
						rq stream = streams.i(actionStreamId);
						if (stream == null)
							throw new XXq(202, "invalid stream id");
						// When stream.bb() holds, the error code is stored and the stream
						// scheduled. The wait ends once BuildAppPacket has sent the stream's
						// closing frames and removed it from the table. The final H() call removes
						// the stream in both cases.
						if (stream.bb())
						{
							stream.d(actionErrorCode);
							ScheduleStream(stream);
							while (streams.i(stream.e()) != null)
							{
								await q();
							}
						}
						streams.H(stream.e());
						break;
					}
				case 1:
					{
						V("Start to disconnect from the remote server");
						// Frame type 29 is the close frame also handled in the receive switch;
						// error code 0 and an empty reason.
						rw closeFrame = new rw(29, 0L, "", 0);
						await CloseConnectionAsync(true, closeFrame);
						V("Disconnect from the remote server successfully");
						break;
					}
			}
		}

		/// <summary>
		/// Repeats stream.c on the unwritten remainder, moving 'written' forward by stream.d()
		/// after each attempt. An XXq with code 135 makes it wait in q() until stream.bu() is true.
		/// Other exceptions propagate. Once stream.z() holds or everything is written, it keeps
		/// polling while stream.bC() is true and then returns.
		/// </summary>
		private async Task WriteStreamWithFlowControlAsync(rq stream, byte[] buffer, int offset, int count, bool endOfData)
		{
			int written = 0;
			while (true)
			{
				if (written < count && !stream.z())
				{
					try
					{
						ScheduleStream(stream);
						stream.c(buffer, offset + written, count - written, endOfData);
					}
					catch (XXq ex)
					{
						if (ex.X() != 135)
							throw;
						while (!stream.bu())
						{
							await q();
						}
					}
					written += stream.d();
				}
				else if (stream.bC())
				{
					await q();
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// Scheduling comes before the data is added, so the sender finds the stream on its next
		/// pass.
		/// </summary>
		private void WriteStreamDirect(rq stream, byte[] buffer, int offset, int count, bool endOfData)
		{
			ScheduleStream(stream);
			stream.c(buffer, offset, count, endOfData);
		}

		private void AbortConnection(string reason)
		{
		}

		/// <summary>
		/// Stops the sender first so the close packet is not interleaved with its output. A local
		/// close sends the frame and enters state 5. A peer close while connected throws the peer's
		/// code and reason. A peer close when not connected skips the drain wait, though the
		/// finally block still runs.
		/// </summary>
		private async Task CloseConnectionAsync(bool local, rw closeFrame)
		{
			try
			{
				await WaitSenderStoppedAsync();
				if (local)
				{
					await SendPacketAsync(CreateShortPacket(closeFrame));
					state = 5;
				}
				else if (X())
				{
					throw new XXq((int)closeFrame.g, closeFrame.G());
				}
				else
				{
					return;
				}
				// Drain time is three times rttStats.T(...) in ms, capped at maxCloseDelay
				// seconds. Example: T returns 1500 → 4500, capped to 3000 when maxCloseDelay is 3.
				long delay = 3L * rttStats.T(XR() == null ? 0 : XR().H);
				if (maxCloseDelay >= 0 && delay > maxCloseDelay * 1000)
					delay = maxCloseDelay * 1000;
				long until = delay + XYK.b();
				while (XYK.b() < until)
				{
					await q();
				}
			}
			finally
			{
				try
				{
					streams.T();
				}
				catch (Exception)
				{
				}
				try
				{
					await base.y(false);
				}
				catch (Exception)
				{
				}
				state = 7;
				await so((int)closeFrame.g, XXm.Xq(closeFrame.q));
			}
		}

		/// <summary>
		/// The packet type decides whether to drop it, verify it or change state; then each frame
		/// is dispatched by QUIC frame type number. Afterwards the packet is recorded with
		/// ackManager and the idle timer restarts.
		/// </summary>
		private async Task ProcessPacketAsync(rl packet)
		{
			if (!(o() < 2))
			{
				n("<==" + packet.ToString());
			}
			// rs packets (level 0 in FindPacketIndex) with no frames, or arriving after pb(0)
			// discarded the level-0 key, are dropped. Otherwise the peer's id from b() is
			// recorded.
			if (packet is rs)
			{
				if (packet.p() == 0)
				{
					n("Receive Initial packet without any frames, drop it");
					return;
				}
				if (initialKeyDiscarded)
				{
					n("Receive Initial packet after the InitialKey has been discarded, drop it");
					return;
				}
				rs initialPacket = (rs)packet;
				connectionIds.i(initialPacket.b());
			}
			else if (packet is rK)
			{
				rK retryPacket = (rK)packet;
				// Only accepted in state 1, so a second RETRY after one is processed (state 2) is
				// ignored.
				if (state != 1)
				{
					f(1002, "Ignore duplicated RETRY packet.");
					return;
				}
				var token = retryPacket.f();
				var integrityTag = retryPacket.d();
				var originalId = connectionIds.ED();
				// The expected integrity tag is computed by the TLS handler from the connection id
				// from connectionIds.ED() and the retry token; XYY.G compares it with the tag in
				// the packet.
				var expectedTag = tlsHandler.e(originalId, token);
				if (!XYY.G(integrityTag, expectedTag))
				{
					f(1002, "Failed to verify RETRY INTEGRITY TAG, drop the RETRY packet.");
					return;
				}
				// A fresh recovery restarts packet numbering and loss state. The new id and token
				// are stored, then r() rebuilds the first packet with the token, because state is
				// now 2.
				recovery = new al(this);
				connectionIds.i(retryPacket.b());
				retryToken = retryPacket.X();
				state = 2;
				await r((byte[])null);
				return;
			}
			else if (packet is rU)
			{
				if (handshakeKeyDiscarded)
				{
					n("Receive Handshake packet after the HandshakeKey has been discarded, drop it");
					return;
				}
				state = 3;
			}
			else if (packet is rC)
			{
				f(0, "Version negotiate is not supported, drop the connect");
				throw new XXq(1999, "Unsupported QUIC version");
			}
			XYn frames = packet.i();
			for (int index = 0; index < frames.Count; index++)
			{
				aU frame = (aU)frames[index];
				// Case values follow the QUIC frame type numbers, as the log texts show: 0–1 need
				// no action, 2 is ACK and 3 ACK_ECN.
				switch (frame.G())
				{
					case 0:
					case 1:
						break;
					case 2:
						// An ACK inside a packet whose EB() is 1 sets handshakeAcked, which XH()
						// counts as handshake progress.
						if (packet.EB() == 1)
						{
							handshakeAcked = true;
						}
						recovery.M(packet.EB(), (an)frame, XYK.b());
						break;
					case 3:
						f(1999, "Receive unsupported frame: ACK_ECN");
						break;
					case 4:
						{
							aV resetFrame = (aV)frame;
							rq stream = streams.i(resetFrame.T);
							if (stream == null)
								f(1001, "Received a RESET_STREAM for an unknow stream: " + resetFrame.T.ToString());
							else
								stream.p(resetFrame);
							break;
						}
					case 5:
						{
							aa stopFrame = (aa)frame;
							// recovery.H is asked about the stopped stream id, and its result is
							// fed to pH as acknowledged packets before the stream is removed from
							// both scheduling collections.
							XYn acked = recovery.H(stopFrame.g);
							rq stream = streams.i(stopFrame.g);
							if (stream == null)
							{
								f(1001, "Received a STOP_SENDING for an unknow stream: " + stopFrame.g.ToString());
							}
							else
							{
								pH(acked);
								stream.Y(stopFrame);
								scheduledStreamIds.Remove(stream.e());
								for (int i = 0; i < scheduledStreams.Count; i++)
								{
									rq scheduled = (rq)scheduledStreams[i];
									if (scheduled.e() == stream.e())
									{
										scheduledStreams.O(i);
										break;
									}
								}
							}
							break;
						}
					case 6:
						{
							ar cryptoFrame = (ar)frame;
							if (packet is rs || packet is rU)
							{
								// CRYPTO data is reassembled in a separate buffer per level. l()
								// returns -1 for duplicates and 1 for a gap; any other result
								// means contiguous bytes are ready to pass to TLS.
								jg cryptoBuffer = packet is rs ? initialCrypto : handshakeCrypto;
								int result = cryptoBuffer.l(cryptoFrame.f, cryptoFrame.v);
								if (result == -1)
								{
									n("Duplicated Crypto frame: " + cryptoFrame.ToString());
								}
								else if (result == 1)
								{
									n("Out of order Crypto frame: " + cryptoFrame.ToString());
								}
								else
								{
									var cryptoData = cryptoBuffer.W();
									await tlsHandler.d(cryptoData);
									// Once the level-0 buffer's b() equals the bytes just handed
									// to TLS, pM(1) replays queued datagrams that were waiting for
									// handshake keys. Handshake-level CRYPTO data also re-reads
									// the peer transport parameters through XZ().
									if (packet is rs && initialCrypto.b() == cryptoData.Length)
									{
										await pM(1);
									}
									if (packet is rU)
										XZ();
								}
							}
							if (packet is rh)
								FireError(1001, "Ignore CRYPTO frame in the 0RTT packet.");
							break;
						}
					case 7:
						if (O())
							n("Receive NEW_TOKEN frame, ignore it");
						else
							FireError(1001, "Ignore NEW_TOKEN frame sent by the client.");
						break;
					// Types 8–15 are the STREAM frame variants. Ids that streams.b() reports as
					// old are ignored; other unknown ids open a new stream.
					case 8:
					case 9:
					case 10:
					case 11:
					case 12:
					case 13:
					case 14:
					case 15:
						{
							am dataFrame = (am)frame;
							rq stream = streams.i(dataFrame.Q);
							if (stream == null)
							{
								if (streams.b(dataFrame.Q))
								{
									n("Recv STREAM frame for an old stream: " + dataFrame.Q.ToString() + ", ignore it");
									break;
								}
								n("Open stream: " + dataFrame.Q.ToString());
								stream = streams.p(dataFrame.Q);
								if (stream == null)
								{
									n("Cannot create the stream for '" + dataFrame.Q.ToString() + "'");
									break;
								}
							}
							if (!dataFrame.e() || dataFrame.M == 0L)
							{
								EF(dataFrame.Q);
							}
							// Received data goes to the g() hook, and stream.i() is credited with
							// the full frame length whether or not X() returned bytes.
							if (dataFrame.g.Length != 0)
							{
								var received = stream.X(dataFrame);
								if (received != null)
								{
									await g(dataFrame.Q, received, 0, received.Length);
								}
								stream.i().EJ(dataFrame.g.Length);
							}
							// n() on a stream whose M() is 3 fires Et() and removes the stream.
							if (dataFrame.n())
							{
								if (stream.M() == 3)
								{
									Et(dataFrame.Q);
									streams.H(dataFrame.Q);
								}
							}
							break;
						}
					case 16:
						{
							aF maxDataFrame = (aF)frame;
							connectionFlowControl.V(maxDataFrame.F);
							break;
						}
					case 17:
						{
							aq maxStreamDataFrame = (aq)frame;
							rq stream = streams.i(maxStreamDataFrame.f);
							if (stream == null)
								f(1001, "Received a MAX_STREAM_DATA for an unknow stream: " + maxStreamDataFrame.f.ToString());
							else
								stream.i().V(maxStreamDataFrame.X);
							break;
						}
					case 18:
						{
							az maxStreamsFrame = (az)frame;
							// Types 18 and 19 only ever raise the two stream limits; a frame that
							// would keep or lower a limit is logged and ignored.
							if (maxStreamsFrame.Q > streams.X())
								streams.n(maxStreamsFrame.Q);
							else
								n("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
							break;
						}
					case 19:
						{
							az maxStreamsFrame = (az)frame;
							if (maxStreamsFrame.Q > streams.S())
								streams.V(maxStreamsFrame.Q);
							else
								n("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
							break;
						}
					case 20:
						// The peer reports being blocked. A MAX_DATA update is queued only when
						// connectionFlowControl.i() says one is due; case 21 does the same per
						// stream.
						if (connectionFlowControl.i())
							k(false, -1L);
						else
							n("Received a DATA_BLOCKED frame, but the receive window is large enough, ignore it");
						break;
					case 21:
						{
							rX blockedFrame = (rX)frame;
							rq stream = streams.i(blockedFrame.q);
							if (stream == null)
							{
								f(1001, "Received a STREAM_DATA_BLOCKED for an unknow stream: " + blockedFrame.q.ToString());
							}
							else if (stream.i().f())
							{
								k(true, blockedFrame.q);
							}
							else
							{
								n("Received a STREAM_DATA_BLOCKED frame for stream: " + blockedFrame.q.ToString() + ", but the receive window is large enough, ignore it");
							}
							break;
						}
					case 22:
						FireError(1999, "Received STREAMS_BLOCKED frame");
						break;
					case 23:
						FireError(1999, "Received STREAMS_BLOCKED frame");
						break;
					case 24:
						{
							rp newIdFrame = (rp)frame;
							connectionIds.U(newIdFrame.R, newIdFrame.T);
							break;
						}
					case 25:
						f(1999, "Receive unsupported frame: RETIRE_CONN_ID");
						break;
					case 26:
						f(1999, "Receive unsupported frame: PATH_CHALLENGE");
						break;
					case 27:
						f(1999, "Receive unsupported frame: PATH_RESPONSE");
						break;
					case 28:
					case 29:
						{
							rw closeFrame = (rw)frame;
							await CloseConnectionAsync(false, closeFrame);
							break;
						}
					// HANDSHAKE_DONE is only acted on when O() is true: it confirms the handshake,
					// moves to state 4 (which ends the connect wait in RunActionAsync) and calls
					// ss(0, "OK").
					case 30:
						if (O())
						{
							BX();
							state = 4;
							await ss(0, "OK");
						}
						else
						{
							FireError(1001, "Ignore HANDSHAKE_DONE frame sent by the client.");
						}
						break;
					default:
						break;
				}
			}
			ackManager.f(packet);
			// Only with a negotiated idle limit; lastReceiveTime set here lets the next
			// ack-eliciting send restart the timer as well.
			if (idleTimeout > 0L)
			{
				idleTimerStart = XYK.b();
				lastReceiveTime = idleTimerStart;
			}
		}

		/// <summary>
		/// Raises the error hook and also writes the message to the INFO log.
		/// </summary>
		public void f(int code, string message)
		{
			FireError(code, message);
			V("ERROR: " + message);
		}

		/// <summary>
		/// The three log helpers pass to sq with levels 3, 2 and 1, and only when o() is at least
		/// that level.
		/// </summary>
		public void M(string message)
		{
			if (!(o() < 3))
			{
				this.sq(3, message, "DEBUG");
			}
		}

		public void n(string message)
		{
			if (!(o() < 2))
			{
				this.sq(2, message, "VERB");
			}
		}

		public void V(string message)
		{
			if (!(o() < 1))
			{
				this.sq(1, message, "INFO");
			}
		}

		/// <summary>
		/// These switches are on only when bai is 3 or more and the matching Log* setting is true.
		/// </summary>
		public bool l()
		{
			return bai >= 3 && logCongestionControl;
		}

		public bool Xf()
		{
			return bai >= 3 && logFlowControl;
		}

		public bool XX()
		{
			return bai >= 3 && logRtt;
		}

		public bool XB()
		{
			return bai >= 3 && logLossDetection;
		}

		public bool XJ()
		{
			return bai >= 3 && logReceivedPackets;
		}

		/// <summary>
		/// senderRunning is set before Task.Run so WaitSenderStoppedAsync sees the sender as
		/// running even if the task has not started yet.
		/// </summary>
		private void StartSender()
		{
			senderRunning = true;
			Task.Run(new Func<Task>(RunSenderAsync));
		}

		/// <summary>
		/// Setting state to 0 is what ends the SendLoopAsync loop; the method then polls q() until
		/// the loop reports it has exited.
		/// </summary>
		private async Task WaitSenderStoppedAsync()
		{
			state = 0;
			while (senderTask != null)
			{
				await q();
			}
			while (senderRunning)
			{
				await q();
			}
		}

		/// <summary>
		/// Each pass queues flow-control updates and ACKs and checks the loss timer before sending.
		/// With no probe pending it tries level 0, then 1, then level 2 once confirmed, or a bare
		/// ACK otherwise; at most one packet is sent per pass. A pending probe sends only at its
		/// level.
		/// </summary>
		private async Task SendLoopAsync()
		{
			while (state != 0)
			{
				QueueFlowControlUpdates();
				QueueAcks();
				CheckLossTimer();
				bool sent = false;
				switch (probeLevel)
				{
					case 0:
						sent = await SendForLevelAsync(0, false) || await SendForLevelAsync(1, false);
						if (handshakeConfirmed)
							sent = sent || await SendForLevelAsync(2, false);
						else
							sent = sent || await SendPendingAckAsync();
						break;
					case 1:
						sent = await SendForLevelAsync(0, true);
						break;
					case 2:
						sent = await SendForLevelAsync(1, true);
						break;
					case 3:
						sent = await SendForLevelAsync(2, true);
						break;
				}
				probeLevel = 0;
				// Keep-alive sends a level-2 probe in the last second before the idle deadline.
				// Example: idleTimeout 30000, idleTimerStart 1000, now 30500 → remaining 500.
				if (!sent && idleTimeout > 0L && idleTimerStart > 0L && keepAlive)
				{
					long remaining = idleTimeout + idleTimerStart - XYK.b();
					if (remaining > 0L && remaining < 1000L)
					{
						sent = await SendForLevelAsync(2, true);
					}
				}
				if (!sent)
				{
					int wait = GetSendWaitTime();
					if (wait > 0)
					{
						await cs220J.Xi.v(aza, wait);
					}
				}
			}
			M("Sender thread exited.");
			senderTask = null;
			senderRunning = false;
		}

		/// <summary>
		/// Before confirmation this returns 0, so the loop does not pause. Later the pause is at
		/// most 20 ms, shortened to the next ACK deadline. Example: ackTime now + 5 → 5. A deadline
		/// already past gives a value ≤ 0, which skips the pause.
		/// </summary>
		private int GetSendWaitTime()
		{
			if (!handshakeConfirmed)
			{
				return 0;
			}
			long ackTime = ackManager.d();
			if (ackTime == 0L)
			{
				return 20;
			}
			return Math.Min(20, (int)(ackTime - XYK.b()));
		}

		/// <summary>
		/// Levels 0 and 1 send a queued packet and level 2 builds one from pending frames. When
		/// nothing was sent and this is a probe, SendProbeAsync still sends, so probes always
		/// report true.
		/// </summary>
		private async Task<bool> SendForLevelAsync(int level, bool probe)
		{
			bool sent = false;
			if (level == 0 || level == 1)
			{
				sent = await SendQueuedPacketAsync(level, probe);
			}
			else if (level == 2)
			{
				sent = await SendAppDataAsync();
			}
			if (sent)
				return true;
			if (!probe)
				return false;
			await SendProbeAsync(level);
			return true;
		}

		/// <summary>
		/// Takes the newest ACK in pendingFrames and sends it alone in an ri packet;
		/// CreateShortPacket may add another ACK from ackManager.
		/// </summary>
		private async Task<bool> SendPendingAckAsync()
		{
			an ackFrame = null;
			for (int i = pendingFrames.Count - 1; i >= 0; i--)
			{
				aU frame = (aU)pendingFrames[i];
				if (frame is an)
				{
					ackFrame = (an)frame;
					pendingFrames.O(i);
					break;
				}
			}
			if (ackFrame == null)
			{
				return false;
			}
			ri packet = CreateShortPacket(ackFrame);
			await SendPacketAsync(packet);
			return true;
		}

		/// <summary>
		/// Sends the first queued packet of the level. On a probe with none queued, it copies the
		/// frames of an unacked packet from recovery.W(level) into a freshly numbered packet of the
		/// same level, dropping the last ACK frame found, and sends that instead.
		/// </summary>
		private async Task<bool> SendQueuedPacketAsync(int level, bool probe)
		{
			int index = FindPacketIndex(pendingPackets, level);
			if (index < 0)
			{
				if (!probe)
				{
					return false;
				}
				var unacked = recovery.W(level);
				if (unacked == null)
				{
					return false;
				}
				index = pendingPackets.Count;
				XYn frames = unacked.r().i();
				for (int i = frames.Count - 1; i >= 0; i--)
				{
					if (frames[i] is an)
					{
						frames.O(i);
						break;
					}
				}
				rl resent;
				if (level != 0)
					resent = CreateHandshakePacket(frames);
				else
					resent = CreateInitialPacket(frames);
				if (XB())
				{
					M("PTO timeout during handshake, resent an unacked packet: " + unacked.r().ToString());
				}
				pendingPackets.Add(resent);
			}
			rl packet = (rl)pendingPackets[index];
			pendingPackets.O(index);
			await SendPacketAsync(packet);
			return true;
		}

		private async Task<bool> SendAppDataAsync()
		{
			ri packet = BuildAppPacket();
			if (packet == null)
			{
				return false;
			}
			await SendPacketAsync(packet);
			return true;
		}

		/// <summary>
		/// Fills at most 1200 bytes, less if the congestion window is smaller. A window of 0 or
		/// less allows only a single ACK frame. Pending frames are taken newest first, then stream
		/// data while the connection has flow credit.
		/// </summary>
		private ri BuildAppPacket()
		{
			int limit = 1200;
			int size = 0;
			XYn frames = new XYn();
			bool ackOnly = false;
			long window = congestion.b();
			if (!(window > 0L))
			{
				ackOnly = true;
			}
			else if (window < limit)
			{
				limit = (int)window;
			}
			for (int i = pendingFrames.Count - 1; i >= 0; i--)
			{
				aU frame = (aU)pendingFrames[i];
				if (ackOnly && !(frame is an))
				{
					continue;
				}
				int frameSize = frame.V();
				if (size + frameSize > limit)
				{
					break;
				}
				frames.Add(frame);
				size += frameSize;
				pendingFrames.O(i);
				if (ackOnly)
				{
					break;
				}
			}
			lock (streamLock)
			if (connectionFlowControl.Eu() > 0L && !ackOnly && scheduledStreams.Count > 0)
			{
				while (scheduledStreams.Count > 0)
				{
					// Stream frames need at least 128 bytes of room. Example: limit 1200 with size
					// 1100 stops here because 1228 > 1200.
					if (128 + size > limit)
					{
						break;
					}
					int index = 0;
					rq stream = (rq)scheduledStreams[index];
					// Streams with no stream-level credit are skipped. When every remaining stream
					// has none, the loop ends and they stay scheduled.
					if (stream.i().Eu() == 0L)
					{
						while (stream.i().Eu() == 0L)
						{
							index++;
							if (!(index < scheduledStreams.Count))
							{
								break;
							}
							stream = (rq)scheduledStreams[index];
						}
						if (!(index < scheduledStreams.Count))
						{
							break;
						}
					}
					scheduledStreams.O(index);
					am streamFrame = stream.l(limit - size);
					if (streamFrame != null)
					{
						frames.Add(streamFrame);
						size += streamFrame.V();
					}
					else if (stream.z())
					{
						XYn closingFrames = stream.k();
						for (int j = 0; j < closingFrames.Count; j++)
						{
							aU closingFrame = (aU)closingFrames[j];
							frames.Add(closingFrame);
							size += closingFrame.V();
						}
						Et(stream.e());
						streams.H(stream.e());
					}
					// Streams that still have data go to the back of the queue, giving round-robin
					// order; the rest lose their id entry so ScheduleStream can add them again
					// later.
					if ((!stream.z() && stream.b()) || (stream.z() && streamFrame != null))
					{
						scheduledStreams.Add(stream);
					}
					else
					{
						scheduledStreamIds.Remove(stream.e());
					}
				}
			}
			if (frames.Count == 0)
				return null;
			return CreateShortPacket(frames);
		}

		/// <summary>
		/// Level 0 gets an ah(1199) frame, matching the 1200 figure used when sizing other rs
		/// packets; levels 1 and 2 use ah(3).
		/// </summary>
		private async Task SendProbeAsync(int level)
		{
			XYn frames = new XYn();
			frames.Add(new ai());
			rl packet = null;
			switch (level)
			{
				case 0:
					frames.Add(new ah(1199));
					packet = CreateInitialPacket(frames);
					break;
				case 1:
					frames.Add(new ah(3));
					packet = CreateHandshakePacket(frames);
					break;
				case 2:
					frames.Add(new ah(3));
					packet = CreateShortPacket(frames);
					break;
			}
			await SendPacketAsync(packet);
		}

		/// <summary>
		/// Connection-level updates come from connectionFlowControl.T(). Stream-level updates are
		/// only checked for streams currently in scheduledStreams.
		/// </summary>
		private void QueueFlowControlUpdates()
		{
			if (connectionFlowControl.T())
			{
				this.pd(new rE(connectionFlowControl.d()));
			}
			for (int i = 0; i < scheduledStreams.Count; i++)
			{
				rq stream = (rq)scheduledStreams[i];
				if (stream.i().T())
				{
					this.pd(new rX(stream.e(), stream.i().d()));
				}
			}
		}

		/// <summary>
		/// Before confirmation, ACKs for levels 0 and 1 go out in their own padded rs or unpadded
		/// rU packets. Level-2 ACKs always join pendingFrames.
		/// </summary>
		private void QueueAcks()
		{
			if (!handshakeConfirmed)
			{
				an initialAck = ackManager.Q(0, true);
				if (initialAck != null)
				{
					pendingPackets.Add(CreateInitialPacket((aU)initialAck));
				}
				an handshakeAck = ackManager.Q(1, true);
				if (handshakeAck != null)
				{
					pendingPackets.Add(CreateHandshakePacket(handshakeAck));
				}
			}
			an appAck = ackManager.Q(2, true);
			if (appAck != null)
				this.pd(appAck);
		}

		/// <summary>
		/// A positive recovery.gzp already passed triggers recovery.W(), which can report lost
		/// packets back through pA().
		/// </summary>
		private void CheckLossTimer()
		{
			long lossTime = recovery.gzp;
			if (lossTime > 0L && XYK.b() > lossTime)
			{
				recovery.W();
			}
		}

		/// <summary>
		/// What r() builds depends on state: states 1 and 2 queue the TLS hello in an rs packet,
		/// state 3 queues the given CRYPTO bytes in an rU packet, and state 4 sends an empty ri
		/// packet at once.
		/// </summary>
		public async Task r(byte[] data)
		{
			switch (state)
			{
				case 1:
				case 2:
					{
						XYn frames = new XYn();
						localParams.r = connectionIds.ER();
						n("Transport Parameter: " + localParams.ToString());
						byte[] hello = await tlsHandler.r(localParams);
						ar cryptoFrame = new ar(0L, hello);
						frames.Add(cryptoFrame);
						an ackFrame = ackManager.Q(0, true);
						if (ackFrame != null)
						{
							frames.Add(ackFrame);
						}
						// Sized so the frames total 1200. Example: a 300-byte hello and a 20-byte
						// ACK give ah(880).
						frames.Add(new ah(1200 - hello.Length - (ackFrame == null ? 0 : ackFrame.V())));
						rs packet = CreateInitialPacket(frames);
						tlsHandler.n(packet.W());
						pendingPackets.Add(packet);
						break;
					}
				case 3:
					{
						XYn frames = new XYn();
						ar cryptoFrame = new ar(0L, data);
						frames.Add(cryptoFrame);
						an ackFrame = ackManager.Q(1, true);
						if (ackFrame != null)
						{
							frames.Add(ackFrame);
						}
						frames.Add(new ah(1200 - data.Length - (ackFrame == null ? 0 : ackFrame.V())));
						rU packet = CreateHandshakePacket(frames);
						pendingPackets.Add(packet);
						// When O() is true, queueing the level-1 reply discards level-0 keys and
						// any queued level-0 packets.
						if (O())
							pb(0);
						break;
					}
				case 4:
					{
						ri packet = new ri();
						packet.EN(connectionIds.EB());
						packet.i(recovery.E++);
						packet.EN(connectionIds.EB());
						await SendPacketAsync(packet);
						break;
					}
			}
		}

		/// <summary>
		/// Serializes into the shared send buffer and registers the packet with recovery before
		/// transmitting, through server.Q when a server context exists or the socket otherwise.
		/// Every exception becomes error 508 and is not rethrown.
		/// </summary>
		private async Task SendPacketAsync(rl packet)
		{
			try
			{
				sendBuffer.PZ();
				packet.sP(sendBuffer, tlsHandler);
				recovery.U(packet);
				if (!(o() < 2))
				{
					n("==>" + packet.ToString());
				}
				if (server != null)
				{
					var datagram = sendBuffer.Q();
					await server.Q(datagram, iN(), iP());
				}
				else
				{
					while (true)
					{
						try
						{
							while (!socketWritable)
							{
								await q();
							}
							await X(sendBuffer.j(), 0, sendBuffer.b());
							break;
						}
						catch (XXq ex)
						{
							// Code 135 sets socketWritable false; the retry loop waits in q()
							// until C() sets it true again, then writes the same bytes.
							if (ex.X() == 135)
							{
								socketWritable = false;
							}
							else
							{
								throw;
							}
						}
					}
				}
				// The first send for which packet.T() holds after a receive restarts the idle
				// timer; zeroing lastReceiveTime limits this to once per receive.
				if (lastReceiveTime > 0L && packet.T())
				{
					idleTimerStart = XYK.b();
					lastReceiveTime = 0L;
				}
			}
			catch (Exception)
			{
				FireError(508, "Failed to send packet.");
			}
		}

		/// <summary>
		/// Level 0 matches rs, 1 matches rU and 2 matches ri. Any other level matches the first
		/// packet in the list. Returns -1 when nothing matches.
		/// </summary>
		private int FindPacketIndex(XYn packets, int level)
		{
			if (packets == null || packets.Count == 0)
				return -1;
			int index = 0;
			while (index < packets.Count)
			{
				rl packet = (rl)packets[index];
				if (level == 0)
				{
					if (packet is rs)
					{
						break;
					}
				}
				else if (level == 1)
				{
					if (packet is rU)
					{
						break;
					}
				}
				else if (level == 2)
				{
					if (packet is ri)
					{
						break;
					}
				}
				else
				{
					break;
				}
				index++;
			}
			return index >= packets.Count ? -1 : index;
		}

		/// <summary>
		/// Adds an ah frame sized 1200 minus the given frame's size.
		/// </summary>
		private rs CreateInitialPacket(aU frame)
		{
			XYn frames = new XYn();
			frames.Add(frame);
			frames.Add(new ah(1200 - frame.V()));
			return CreateInitialPacket(frames);
		}

		/// <summary>
		/// rs packets take numbers from recovery.gzm, rU from recovery.J and ri from recovery.E, so
		/// each level numbers its packets separately. The retry token goes into every rs packet.
		/// </summary>
		private rs CreateInitialPacket(XYn frames)
		{
			rs packet = new rs();
			packet.f(quicVersion);
			packet.X(connectionIds.ER());
			packet.d(connectionIds.EB());
			packet.i(recovery.gzm++);
			packet.W(retryToken);
			for (int i = 0; i < frames.Count; i++)
			{
				aU frame = (aU)frames[i];
				((rl)packet).W(frame);
			}
			return packet;
		}

		private rU CreateHandshakePacket(aU frame)
		{
			XYn frames = new XYn();
			frames.Add(frame);
			return CreateHandshakePacket(frames);
		}

		private rU CreateHandshakePacket(XYn frames)
		{
			rU packet = new rU();
			packet.f(quicVersion);
			packet.X(connectionIds.ER());
			packet.d(connectionIds.EB());
			packet.i(recovery.J++);
			packet.X(connectionIds.ER());
			packet.d(connectionIds.EB());
			for (int i = 0; i < frames.Count; i++)
			{
				aU frame = (aU)frames[i];
				packet.W(frame);
			}
			return packet;
		}

		private ri CreateShortPacket(aU frame)
		{
			XYn frames = new XYn();
			frames.Add(frame);
			return CreateShortPacket(frames);
		}

		/// <summary>
		/// Adds any ACK due at level 2 to the frames, so most short packets also acknowledge.
		/// </summary>
		private ri CreateShortPacket(XYn frames)
		{
			an ackFrame = ackManager.Q(2, true);
			if (ackFrame != null)
			{
				frames.Add(ackFrame);
			}
			ri packet = new ri();
			packet.EN(connectionIds.EB());
			packet.i(recovery.E++);
			packet.EN(connectionIds.EB());
			for (int i = 0; i < frames.Count; i++)
			{
				packet.W((aU)frames[i]);
			}
			return packet;
		}

		/// <summary>
		/// With no server context this needs the handshake confirmed or an ACK received at level 1;
		/// otherwise it is always true.
		/// </summary>
		public bool XH()
		{
			if (O())
			{
				return handshakeConfirmed || handshakeAcked;
			}
			else
			{
				return true;
			}
		}

		public bool XN()
		{
			return handshakeConfirmed;
		}

		public bool Xq()
		{
			return socketWritable;
		}

		public jE Xt()
		{
			return tlsHandler;
		}

		public rj XA()
		{
			return rttStats;
		}

		public rV Xy()
		{
			return connectionFlowControl;
		}

		public aY XR()
		{
			return peerParams;
		}

		/// <summary>
		/// Sendable bytes are the smaller of the congestion window and connection flow credit; they
		/// are 0 while the socket is marked unwritable.
		/// </summary>
		public long XO()
		{
			if (!this.Xq())
				return 0L;
			return Math.Min(congestion.b(), connectionFlowControl.Eu());
		}

		public void pi(aw sentPacket)
		{
			congestion.U(sentPacket.gzj);
		}

		/// <summary>
		/// Updates congestion control, then for ri packets tells each stream its data was
		/// acknowledged and lets ackManager see each ACK frame that was acknowledged.
		/// </summary>
		public void pH(XYn ackedPackets)
		{
			congestion.W(ackedPackets);
			for (int i = 0; i < ackedPackets.Count; i++)
			{
				aw item = (aw)ackedPackets[i];
				rl packet = item.r();
				if (packet is ri)
				{
					XYn frames = packet.i();
					for (int j = 0; j < frames.Count; j++)
					{
						aU frame = (aU)frames[j];
						if (frame is am)
						{
							am streamFrame = (am)frame;
							rq stream = streams.i(streamFrame.Q);
							if (stream != null)
							{
								stream.O(streamFrame);
							}
							else
							{
								n("Discard Ack Frames: " + streamFrame.ToString());
							}
						}
						else if (frame is an)
						{
							ackManager.M(packet.EB(), (an)frame);
						}
					}
				}
			}
		}

		/// <summary>
		/// Lost rs and rU packets are renumbered and queued again whole. Lost ri packets are split:
		/// stream data goes back to its stream, which is rescheduled, and other frames go back into
		/// pendingFrames.
		/// </summary>
		public void pA(XYn lostPackets)
		{
			congestion.p(lostPackets);
			for (int i = 0; i < lostPackets.Count; i++)
			{
				aw item = (aw)lostPackets[i];
				rl packet = item.r();
				long oldNumber = packet.U();
				if (packet is rs)
				{
					packet.i(recovery.gzm++);
					pendingPackets.Add(packet);
					n("Retransmit packet: OldPkNum(" + oldNumber.ToString() + "), NewPkNum(" + packet.U().ToString() + ")");
				}
				else if (packet is rU)
				{
					packet.i(recovery.J++);
					pendingPackets.Add(packet);
					n("Retransmit packet: OldPkNum(" + oldNumber.ToString() + "), NewPkNum(" + packet.U().ToString() + ")");
				}
				else if (packet is ri)
				{
					XYn frames = packet.i();
					for (int j = 0; j < frames.Count; j++)
					{
						aU frame = (aU)frames[j];
						if (frame is am)
						{
							am streamFrame = (am)frame;
							rq stream = streams.i(streamFrame.Q);
							if (stream != null)
							{
								stream.U(streamFrame);
								ScheduleStream(stream);
							}
						}
						else
						{
							pendingFrames.Add(frame);
						}
					}
				}
				else
				{
					f(-1, "Unhandled loss packet for: " + packet.V().ToString());
				}
			}
		}

		/// <summary>
		/// Maps level 0, 1 or 2 to probeLevel 1, 2 or 3 for the next send pass. A level-2 request
		/// without a probe timeout is only reported as an error.
		/// </summary>
		public void d(int level, bool ptoTimeout)
		{
			if (!ptoTimeout && level == 2)
			{
				f(-1, "Error: Required to sending APP ack eliciting packet when it's not PTO timeout");
			}
			else
			{
				switch (level)
				{
					case 0:
						probeLevel = 1;
						break;
					case 1:
						probeLevel = 2;
						break;
					case 2:
						probeLevel = 3;
						break;
				}
			}
		}

		public void Xl()
		{
		}

		/// <summary>
		/// Drops the level's in-flight packets from recovery and congestion accounting and removes
		/// its queued packets. The key-discarded flags then make ProcessPacketAsync drop later
		/// arrivals of that level.
		/// </summary>
		public void pb(int level)
		{
			XYn discarded = recovery.V(level);
			congestion.Q(discarded);
			for (int i = pendingPackets.Count - 1; i >= 0; i--)
			{
				rl packet = (rl)pendingPackets[i];
				if (packet.EB() == level)
					pendingPackets.O(i);
			}
			if (level == 0)
			{
				initialKeyDiscarded = true;
				n("Discard Initial Key");
			}
			else if (level == 1)
			{
				handshakeKeyDiscarded = true;
				n("Discard Handshake Key");
			}
		}

		public bool Xm()
		{
			return false;
		}

		/// <summary>
		/// Called for DATA_BLOCKED (forStream false) and STREAM_DATA_BLOCKED; ED() supplies the new
		/// limit that goes into the queued frame.
		/// </summary>
		public void k(bool forStream, long streamId)
		{
			if (!forStream)
			{
				this.pd(new aF(connectionFlowControl.ED()));
			}
			else
			{
				rq stream = streams.i(streamId);
				this.pd(new aq(streamId, stream.i().ED()));
			}
		}

		/// <summary>
		/// Uses the smaller non-zero idle timeout. Example: peer 30000, local 60000 → 30000; peer
		/// 0, local 10000 → 10000; both 0 → 0.
		/// </summary>
		public void XZ()
		{
			peerParams = tlsHandler.X();
			n("Transport Parameter (Peer): " + peerParams.ToString());
			connectionFlowControl.V((long)peerParams.E);
			if (peerParams.U != 0 || localParams.U != 0)
			{
				if (peerParams.U == 0)
					idleTimeout = localParams.U;
				else if (localParams.U == 0)
					idleTimeout = peerParams.U;
				else
					idleTimeout = peerParams.U < localParams.U ? peerParams.U : localParams.U;
			}
			else
			{
				idleTimeout = 0L;
			}
			streams.d((long)localParams.V);
			streams.M(localParams.s);
			streams.n(peerParams.V);
			streams.V((long)peerParams.s);
		}

		/// <summary>
		/// Replays datagrams that were waiting for app keys. With a server context this also
		/// confirms the handshake; otherwise HANDSHAKE_DONE does that.
		/// </summary>
		public async Task Bf()
		{
			await pM(2);
			if (!O())
			{
				BX();
			}
		}

		/// <summary>
		/// Confirming clears both CRYPTO reassembly buffers and discards level-1 keys and packets,
		/// and switches SendLoopAsync to level-2 sending.
		/// </summary>
		public void BX()
		{
			handshakeConfirmed = true;
			initialCrypto.k();
			handshakeCrypto.k();
			pb(1);
		}

		public void pd(aU frame)
		{
			pendingFrames.Add(frame);
		}

		/// <summary>
		/// Level 0 does nothing. Levels 1 and 2 replay their queued datagrams through o(), logging
		/// failures per datagram, and then clear the queue.
		/// </summary>
		public async Task pM(int level)
		{
			if (level == 0)
			{
				return;
			}
			if (level == 1)
			{
				M("Handshake key is available");
				if (pendingHandshakePackets.Count > 0)
				{
					M("Pending Handshake packets count: " + pendingHandshakePackets.Count.ToString() + ", try to decrypt them");
					for (int i = 0; i < pendingHandshakePackets.Count; i++)
					{
						try
						{
							await o((byte[])pendingHandshakePackets[i], iC(), ig());
							((Xh)this).g();
						}
						catch (Exception ex)
						{
							f(XXq.k(ex), "Failed to parse the queued handshake packet: " + XXq.Y(ex));
						}
					}
					pendingHandshakePackets.Clear();
				}
			}
			else if (level == 2)
			{
				M("App key is available");
				if (pendingAppPackets.Count > 0)
				{
					M("Pending App packets count: " + pendingAppPackets.Count.ToString() + ", try to decrypt them");
					for (int i = 0; i < pendingAppPackets.Count; i++)
					{
						try
						{
							await o((byte[])pendingAppPackets[i], iC(), ig());
							((Xh)this).g();
						}
						catch (Exception ex)
						{
							f(XXq.k(ex), "Failed to parse the queued App packet: " + XXq.Y(ex));
						}
					}
					pendingAppPackets.Clear();
				}
			}
		}

		/// <summary>
		/// The id table makes repeated calls harmless: a stream already scheduled is not added a
		/// second time.
		/// </summary>
		private void ScheduleStream(rq stream)
		{
			lock (streamLock)
			if (cs220J.Xi.R(scheduledStreamIds, stream.e()) == null)
			{
				cs220J.Xi.e(scheduledStreamIds, stream.e(), stream.e());
				scheduledStreams.Add(stream);
			}
		}

		/// <summary>
		/// The TLS handler is kept and reset through VW(), while every other per-connection helper
		/// and queue is rebuilt. The flow-control object takes its sizes from initialWindow and
		/// maxWindow.
		/// </summary>
		private void ResetState()
		{
			if (tlsHandler == null)
			{
				tlsHandler = new jE(this);
			}
			else
			{
				tlsHandler.VW();
			}
			peerParams = null;
			connectionIds = new ap();
			streams = new rz(this);
			recovery = new al(this);
			ackManager = new aC(this);
			rttStats = new rj();
			congestion = new rr(this);
			connectionFlowControl = new rV(this, initialWindow, maxWindow);
			probeLevel = 0;
			handshakeConfirmed = false;
			handshakeAcked = false;
			scheduledStreamIds = new Hashtable();
			scheduledStreams = new XYn();
			pendingFrames = new XYn();
			pendingPackets = new XYn();
			initialKeyDiscarded = false;
			handshakeKeyDiscarded = false;
			idleTimeout = -1L;
			lastReceiveTime = -1L;
			idleTimerStart = -1L;
			retryToken = Xh.ayn;
			initialCrypto.k();
			handshakeCrypto.k();
			pendingHandshakePackets.Clear();
			pendingAppPackets.Clear();
		}

		/// <summary>
		/// Hooks with empty bodies here; the connection calls them for handshake completion, close,
		/// data and stream events so a derived class can react.
		/// </summary>
		public virtual async Task ss(int code, string message)
		{
		}

		public virtual void Z(string host, int port, string message)
		{
		}

		public virtual async Task so(int code, string message)
		{
		}

		public override void FireError(int code, string message)
		{
		}

		/// <summary>
		/// Marks the socket writable again, releasing the retry wait in SendPacketAsync.
		/// </summary>
		public override void C()
		{
			socketWritable = true;
		}

		public virtual void sq(int level, string message, string logType)
		{
		}

		public virtual void EE(long streamId)
		{
		}

		public virtual void EF(long streamId)
		{
		}

		public virtual async Task g(long streamId, byte[] data, int offset, int count)
		{
		}

		public virtual void Et(long streamId)
		{
		}

		public virtual void EL(string value)
		{
		}

		public virtual void h(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
		}

		public virtual void v(string certStoreType, byte[] certEncoded, string certSubject, string certIssuer, string certStore, bool[] accept)
		{
		}

		public virtual void r(string name, string value)
		{
		}

		public virtual void M(string version, string cipher, string keyExchange, int[] sizes, string[] names, string[] values, string[] extra)
		{
		}

		/// <summary>
		/// Entry point passed to Task.Run by StartSender.
		/// </summary>
		private async Task RunSenderAsync()
		{
			await SendLoopAsync();
		}
	}
}
