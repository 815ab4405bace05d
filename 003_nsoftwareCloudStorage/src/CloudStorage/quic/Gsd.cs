/*
 * Runs one QUIC connection on top of the inherited socket layer. The public calls (l to connect,
 * Ae to disconnect, M and K to send, N to close a stream) put their arguments into fields and run
 * through DoAction under the pai lock. Datagrams arriving in ch are split into packets, and
 * HandlePacket dispatches their frames by QUIC frame type number. A background thread runs
 * SenderLoop under the same lock: it turns queued frames and packets into Initial (space 0),
 * Handshake (space 1) or 1-RTT (space 2) packets and sends them. Nv and NY re-queue or release
 * frames when packets are reported lost or acknowledged, and the empty virtual methods are event
 * hooks for a derived class.
 */
using System;
using System.Collections;
using System.Threading;
namespace cs220U
{
	/// <summary>
	/// The state field moves 0 → 1 when connecting, 2 after a verified RETRY, 3 on the first
	/// Handshake packet, 4 on HANDSHAKE_DONE (Ag() tests for 4), 5 after a local close packet, and
	/// 7 after teardown; StopSender puts it back to 0.
	/// </summary>
	internal class Gsd : GzB
	{
		/// <summary>
		/// The assignments below set defaults, but Reset at the end replaces tls, the stream,
		/// space, ack, rtt, congestion and flow-control objects. The window fields must be set
		/// before Reset because it builds flowControl from connectionWindow and
		/// maxConnectionWindow.
		/// </summary>
		public Gsd(object m, object z, GoG aa) : base(m, z)
		{
			transport = null;
			quicVersion = 1;
			reservedFlag = false;
			tls = null;
			localParams = new GsM();
			peerParams = null;
			connectionIds = new Gsw();
			streams = null;
			spaces = null;
			acks = null;
			rtt = new Goj();
			congestion = null;
			flowControl = null;
			spareFlag = false;
			state = 0;
			senderThread = null;
			probeType = 0;
			writable = true;
			handshakeDone = false;
			handshakeAcked = false;
			scheduledStreamIds = new Hashtable();
			scheduledStreams = new aet();
			pendingFrames = new aet();
			pendingPackets = new aet();
			initialKeyDiscarded = false;
			handshakeKeyDiscarded = false;
			idleTimeout = -1;
			lastReceived = -1;
			lastActivity = -1;
			token = GFe.X;
			// The windows are 512 KiB to start, with ceilings of 15 MiB for the connection and 6
			// MiB per stream.
			connectionWindow = 524288;
			maxConnectionWindow = 15728640;
			streamWindow = 524288;
			maxStreamWindow = 6291456;
			keepAlive = false;
			logCongestionControl = true;
			logFlowControl = true;
			logRtt = true;
			logLossDetection = true;
			logReceivedPackets = true;
			useBidirectionalStream = true;
			connectionTimeout = 0;
			maxCloseDelay = 3;
			// Every outgoing packet is encoded into this one 1500-byte buffer, which SendPacket
			// clears with Xd() before each use.
			sendBuffer = new Got(new byte[1500]);
			initialCrypto = new GLV();
			handshakeCrypto = new GLV();
			queuedHandshakePackets = new aet();
			queuedAppPackets = new aet();
			sendStreamId = 0;
			sendData = null;
			sendOffset = 0;
			sendCount = 0;
			sendFin = false;
			sendDirect = false;
			closeErrorCode = 0;
			transport = aa;
			Reset();
		}
		public aet AV()
		{
			return streams.C();
		}
		public bool Ag()
		{
			return state == 4;
		}
		public void N(string m)
		{
			tls.M(m);
		}
		public int AX()
		{
			return this.localParams.r;
		}
		public long Ai()
		{
			return this.streamWindow;
		}
		public long AP()
		{
			return this.maxStreamWindow;
		}
		/// <summary>
		/// Puts the three configuration values back to their defaults and rebuilds the connection
		/// objects; window sizes and log flags are kept.
		/// </summary>
		public override void AO()
		{
			connectionTimeout = 0;
			useBidirectionalStream = true;
			maxCloseDelay = 3;
			Reset();
		}
		/// <summary>
		/// Does nothing unless state is 4, so calling it before or after a connection is harmless.
		/// </summary>
		public void Ae()
		{
			if (!Ag()) return;
			DoAction(1);
		}
		/// <summary>
		/// Asks streams.E for a new stream, bidirectional or not as useBidirectionalStream says. A
		/// null result is reported as error 202 for exceeding the stream limit.
		/// </summary>
		public long Aw()
		{
			GLR z = this.streams.E(useBidirectionalStream, As());
			if (z == null)
			{
				throw new GFF(202, "The number of streams created exceeded the maximum allowed value");
			}
			return z.An();
		}
		/// <summary>
		/// Same as Aw, but the stream is always requested as unidirectional.
		/// </summary>
		public long AA()
		{
			GLR z = this.streams.E(false, As());
			if (z == null)
			{
				throw new GFF(202, "The number of streams created exceeded the maximum allowed value");
			}
			return z.An();
		}
		public void M(long m, byte[] z, int aa, int ac)
		{
			// Null or empty data is dropped here, so this overload cannot send a FIN on its own.
			if (z == null || z.Length == 0) return;
			this.M(m, z, aa, ac, false);
		}
		/// <summary>
		/// The arguments reach DoAction(2) only through the send* fields, which is why each send
		/// call writes all five of them first.
		/// </summary>
		public void M(long m, byte[] z, int aa, int ac, bool ad)
		{
			this.sendStreamId = m;
			this.sendData = z;
			this.sendOffset = aa;
			this.sendCount = ac;
			this.sendFin = ad;
			this.DoAction(2);
		}
		public void K(long m, byte[] z, int aa, int ac, bool ad)
		{
			// sendDirect makes DoAction pick SendDirect whatever l() returns; the finally block
			// clears the flag even when the send throws.
			this.sendDirect = true;
			try
			{
				this.M(m, z, aa, ac, ad);
			}
			finally
			{
				this.sendDirect = false;
			}
		}
		public void N(long m, long z)
		{
			this.sendStreamId = m;
			this.closeErrorCode = z;
			this.DoAction(4);
		}
		/// <summary>
		/// Returns at once when already connected. Otherwise DoAction(0) blocks until state reaches
		/// 4 or the deadline passes.
		/// </summary>
		public void l(string m, int z)
		{
			if (Ag()) return;
			Ay(m);
			AU(z);
			DoAction(0);
		}
		internal override void Xz(int m)
		{
			base.Xz(m);
			// The check needs both values positive. lastActivity stays -1 unless a peer idle
			// timeout was agreed, so the check is off until then. With idleTimeout 30000 and
			// lastActivity 1000, error 1005 is thrown once aps.C() passes 31000.
			if (this.idleTimeout > 0 && this.lastActivity > 0)
			{
				if (this.idleTimeout + this.lastActivity < aps.C())
				{
					// lastActivity is zeroed before throwing so the same expiry is not reported
					// again on the next call.
					this.lastActivity = 0;
					throw new GFF(1005, "Idle timeout");
				}
			}
		}
		/// <summary>
		/// Reads or writes one named setting: m.S() selects the read branch, which returns the text
		/// value. Writes fall through to the empty string at the end. Names not handled here go to
		/// the base class.
		/// </summary>
		protected internal override string Xd(GFB m)
		{
			if (m.E("ConnectionTimeout"))
			{
				if (m.S())
				{
					return connectionTimeout.ToString();
				}
				else
				{
					connectionTimeout = m.l();
				}
			}
			else if (m.E("IdleTimeout"))
			{
				if (m.S())
				{
					return localParams.j.ToString();
				}
				else
				{
					// IdleTimeout is stored in the local transport parameters, not in idleTimeout;
					// ss() later picks the effective value after the peer's parameters arrive.
					localParams.j = m.l();
				}
			}
			else if (m.E("KeepAlive"))
			{
				if (m.S())
				{
					if (keepAlive)
						return "True";
					else
						return "False";
				}
				else
				{
					keepAlive = m.b();
				}
			}
			else if (m.E("LogCongestionControl"))
			{
				if (m.S())
				{
					if (logCongestionControl)
						return "True";
					else
						return "False";
				}
				else
				{
					logCongestionControl = m.b();
				}
			}
			else if (m.E("LogFlowControl"))
			{
				if (m.S())
				{
					if (logFlowControl)
						return "True";
					else
						return "False";
				}
				else
				{
					logFlowControl = m.b();
				}
			}
			else if (m.E("LogRTT"))
			{
				if (m.S())
				{
					if (logRtt)
						return "True";
					else
						return "False";
				}
				else
				{
					logRtt = m.b();
				}
			}
			else if (m.E("LogLossDetection"))
			{
				if (m.S())
				{
					if (logLossDetection)
						return "True";
					else
						return "False";
				}
				else
				{
					logLossDetection = m.b();
				}
			}
			else if (m.E("LogReceivedPackets"))
			{
				if (m.S())
				{
					if (logReceivedPackets)
						return "True";
					else
						return "False";
				}
				else
				{
					logReceivedPackets = m.b();
				}
			}
			else if (m.E("UseBidirectionalStream"))
			{
				if (m.S())
				{
					if (useBidirectionalStream)
						return "True";
					else
						return "False";
				}
				else
				{
					useBidirectionalStream = m.b();
				}
			}
			else if (m.E("MaxCloseDelay"))
			{
				if (m.S())
				{
					return maxCloseDelay.ToString();
				}
				else
				{
					maxCloseDelay = m.l();
				}
			}
			else
			{
				// The negotiated-TLS names are read-only. Their values come from the hashtable
				// tls.Z() returns, and an empty string is returned when tls is null, the table is
				// null, or the key is missing.
				if (m.S() && (m.E("SSLNegotiatedVersion") || m.E("SSLNegotiatedCipher") || m.E("SSLNegotiatedCipherEncAlg") || m.E("SSLNegotiatedCipherSuite") || m.E("SSLNegotiatedKeySize") || m.E("SSLNegotiatedKeyExchange") || m.E("SSLNegotiatedKeyExchangeSize")))
				{
					Hashtable ad = null;
					if (this.tls != null) ad = this.tls.Z();
					if (ad == null) return "";
					// SSLNegotiatedCipherEncAlg has no key of its own and reports the
					// SSLNegotiatedCipher entry when one exists.
					if (m.E("SSLNegotiatedCipherEncAlg") && ad.ContainsKey("SSLNegotiatedCipher")) return (string)GFC.r(ad, "SSLNegotiatedCipher");
					if (!ad.ContainsKey(m.a())) return "";
					return (string)GFC.r(ad, m.a());
				}
				return base.Xd(m);
			}
			return "";
		}
		/// <summary>
		/// True when no transport object was given. SendPacket then writes straight to the socket,
		/// and the NEW_TOKEN and HANDSHAKE_DONE cases accept those frames.
		/// </summary>
		protected internal bool As()
		{
			return this.transport == null;
		}
		/// <summary>
		/// Stores the sender address, then reads packets from the datagram one after another while
		/// buf.I() reports bytes left, since one datagram can hold several packets. Datagrams are
		/// processed only when As() is true. Any exception is handed to f(ex) instead of reaching
		/// the caller.
		/// </summary>
		public override void ch(byte[] bytes, string ip, int port)
		{
			try
			{
				Got buf = new Got(bytes);
				this.Ay(ip);
				this.AU(port);
				if (As())
				{
					while (buf.I() > 0)
					{
						if (!handshakeDone)
						{
							// Before the handshake finishes, a first byte of 224 (handshake) or 64
							// (app) with no key yet from the tls object causes the whole datagram
							// to be copied into a queue. Parsing then stops; No(1) or No(2)
							// replays the queue once the key is available.
							int firstByte = GLe.W(buf);
							if (firstByte == 224 && !this.tls.wK())
							{
								queuedHandshakePackets.Add(GFh.a(bytes));
								o("Queueing handshake packet (" + bytes.Length.ToString() + "bytes) for later decryption");
								break;
							}
							if (firstByte == 64 && !this.tls.wY())
							{
								queuedAppPackets.Add(GFh.a(bytes));
								o("Queueing app packet (" + bytes.Length.ToString() + "bytes) for later decryption");
								break;
							}
						}
						GLe packet = null;
						try
						{
							packet = GLe.E(buf, this.tls);
						}
						catch (Exception exp)
						{
							// A packet that fails to parse ends processing of the rest of this
							// datagram, because the following packet boundaries cannot be found.
							v(GFF.M(exp), "Failed to parse the received packet: " + GFF.j(exp));
							break;
						}
						HandlePacket(packet);
					}
				}
			}
			catch (Exception ex)
			{
				this.f(ex);
			}
		}
		/// <summary>
		/// Every user action runs inside the pai lock that SenderLoop also takes, so actions never
		/// interleave with a send pass. Action numbers: 0 connect, 1 disconnect, 2 send, 4 close a
		/// stream.
		/// </summary>
		private void DoAction(int m)
		{
			lock (this.pai)
			{
				XF();
				switch (m)
				{
				case 0:
					if (Ag()) return;
					D("Start to connect to the remote server");
					Reset();
					// The deadline is 60000 past aps.C() by default. A positive connectionTimeout
					// is counted in seconds, so 10 gives aps.C() + 10000; otherwise a positive l()
					// is used the same way.
					long aa = aps.C() + 60000;
					if (connectionTimeout > 0)
					{
						aa = aps.C() + connectionTimeout * 1000;
					}
					else if (this.l() > 0)
					{
						aa = aps.C() + this.l() * 1000;
					}
					// State must be non-zero before the sender thread starts, or SenderLoop would
					// exit on its first check.
					state = 1;
					if (!this.D())
					{
						Ag(true);
						StartSender();
					}
					// In state 1, f(byte[]) ignores its argument and queues the first Initial
					// packet in pendingPackets, where the sender thread picks it up.
					f(null);
					// State 4 is set only by the HANDSHAKE_DONE case in HandlePacket, so this loop
					// keeps calling ic() until that frame arrives or the deadline passes.
					while (!Ag() && aps.C() < aa)
						ic();
					if (!Ag())
						throw new GFF(201, "Connection timeout");
					D("Connected to the remote server successfully");
					break;
				case 2:
					if (!Ag())
						throw new GFF(1006, "Action impossible while not connected.");
					GLR ac = this.streams.K(sendStreamId);
					if (ac == null)
						throw new GFF(202, "invalid stream id");
					// The blocking path is used only when l() is positive and the call did not
					// come through K.
					if (sendDirect || !(this.l() > 0))
					{
						SendDirect(ac, sendData, sendOffset, sendCount, sendFin);
					}
					else
					{
						SendBlocking(ac, sendData, sendOffset, sendCount, sendFin);
					}
					break;
				case 4:
					D("Close stream: " + sendStreamId.ToString() + ", Error: " + closeErrorCode.ToString());
					GLR ae = this.streams.K(sendStreamId);
					if (ae == null)
						throw new GFF(202, "invalid stream id");
					// If ae.Ad() is true, the stream gets the error code and is scheduled. The
					// loop then keeps calling ic() until CollectAppPacket has emitted its frames
					// and removed the stream. Removal at the end happens either way.
					if (ae.Ad())
					{
						ae.b(closeErrorCode);
						ScheduleStream(ae);
						while (streams.K(ae.An()) != null) ic();
					}
					streams.E(ae.An());
					break;
				case 1:
					D("Start to disconnect from the remote server");
					// A frame of type 29 (the CONNECTION_CLOSE type HandlePacket casts to GLN)
					// with code 0 and an empty reason.
					GLN af = new GLN(29, 0, "", 0);
					CloseConnection(true, af);
					D("Disconnect from the remote server successfully");
					break;
				}
			}
		}
		/// <summary>
		/// af counts progress through the caller's data. Each pass reschedules the stream and
		/// offers the rest from aa + af. With ac 5000 and an Ay() of 3000 after the first pass, the
		/// second pass offers aa + 3000 and 2000. Error 135 waits on m.AR() before retrying, and
		/// other GFF errors propagate. Once writing stops, the method keeps calling ic() while
		/// m.AU() is true.
		/// </summary>
		private void SendBlocking(GLR m, byte[] z, int aa, int ac, bool ad)
		{
			int af = 0;
			while (true)
			{
				if (af < ac && !m.AL())
				{
					try
					{
						this.ScheduleStream(m);
						m.M(z, aa + af, ac - af, ad);
					}
					catch (GFF exp)
					{
						if (exp.C() != 135)
						{
							throw exp;
						}
						while (!m.AR())
							ic();
					}
					af += m.Ay();
				}
				else if (m.AU())
				{
					ic();
				}
				else
				{
					return;
				}
			}
		}
		/// <summary>
		/// Hands the data to the stream once and returns without waiting; the sender thread packs
		/// it later.
		/// </summary>
		private void SendDirect(GLR m, byte[] z, int aa, int ac, bool ad)
		{
			this.ScheduleStream(m);
			m.M(z, aa, ac, ad);
		}
		private void Trace(string m)
		{
		}
		/// <summary>
		/// With m true (local close), the close packet is sent and the method lingers. With m false
		/// (the peer closed), it returns quietly if not connected, or else throws the peer's code
		/// and reason. In every case the finally block tears down the streams and the base
		/// connection, sets state 7 and raises Om.
		/// </summary>
		private void CloseConnection(bool m, GLN z)
		{
			try
			{
				// The sender thread is stopped first so it is not building packets in the shared
				// sendBuffer while the close packet goes out.
				StopSender();
				if (m)
				{
					this.SendPacket(this.BuildAppPacket(z));
					state = 5;
				}
				else
				{
					if (!Ag())
					{
						return;
					}
					throw new GFF((int)z.T, z.N());
				}
				// The linger lasts three times rtt.wz, capped at maxCloseDelay seconds. A value of
				// 5000 with maxCloseDelay 3 becomes 3000, and a negative maxCloseDelay removes the
				// cap.
				long aa = 3 * rtt.wz(sP() == null ? 0 : sP().o);
				if (maxCloseDelay >= 0 && aa > maxCloseDelay * 1000)
					aa = maxCloseDelay * 1000;
				long ac = aa + aps.C();
				while (aps.C() < ac)
				{
					ic();
				}
			}
			finally
			{
				try
				{
					// Teardown errors are swallowed so state still reaches 7 and Om still fires.
					this.streams.v();
				}
				catch (Exception)
				{
					;
				}
				try
				{
					base.Ag(false);
				}
				catch (Exception)
				{
					;
				}
				state = 7;
				Om((int)z.T, GFh.Cd(z.E));
			}
		}
		private void HandlePacket(GLe packet)
		{
			if (this.XU() >= 2)
			{
				this.C("<==" + packet.ToString());
			}
			// Packet-type checks come first; some drop the packet or return before its frames are
			// read, and those paths also skip the acks.M bookkeeping at the end.
			if (packet is GLh)
			{
				if (packet.Y() == 0)
				{
					this.C("Receive Initial packet without any frames, drop it");
					return;
				}
				if (initialKeyDiscarded)
				{
					this.C("Receive Initial packet after the InitialKey has been discarded, drop it");
					return;
				}
				GLh lh = (GLh)packet;
				this.connectionIds.E(lh.N());
			}
			else if (packet is GLi)
			{
				GLi rt = (GLi)packet;
				// RETRY is accepted only while still in state 1, so a second RETRY is reported and
				// ignored.
				if (state != 1)
				{
					v(1002, "Ignore duplicated RETRY packet.");
					return;
				}
				byte[] ct = rt.E();
				byte[] tag = rt.W();
				byte[] hk = this.connectionIds.Q();
				// The integrity tag is recomputed by tls.b from connectionIds.Q() and the packet's
				// E() bytes, and compared with the received tag; a mismatch drops the packet
				// silently.
				byte[] sv = tls.b(hk, ct);
				if (!GFd.OT(tag, sv))
				{
					Trace("Failed to verify RETRY INTEGRITY TAG. Abort the connection.");
					return;
				}
				// A fresh Gso restarts the packet number counters. The new connection id and token
				// are stored, and f(null) in state 2 builds a new Initial packet that carries the
				// token.
				this.spaces = new Gso(this);
				this.connectionIds.E(rt.N());
				token = rt.t();
				state = 2;
				this.f(null);
				return;
			}
			else if (packet is GLF)
			{
				if (handshakeKeyDiscarded)
				{
					this.C("Receive Handshake packet after the HandshakeKey has been discarded, drop it");
					return;
				}
				state = 3;
			}
			else if (packet is GLu)
			{
			}
			else if (packet is GLj)
			{
				this.v(0, "Version negotiate is not supported, drop the connect");
				throw new GFF(1999, "Unsupported QUIC version");
			}
			// Frame type numbers follow QUIC. Types 0 and 1 need no action, and unsupported types
			// are reported through v or FireError without closing the connection.
			aet frames = packet.D();
			for (int i = 0; i < frames.Count; i++)
			{
				GoF frame = (GoF)frames[i];
				int type = frame.N();
				switch (type)
				{
				case 0:
				case 1:
					break;
				case 2:
					// An ACK carried in a packet whose Ai() is 1 sets handshakeAcked, which sO()
					// uses as a handshake-complete signal.
					if (packet.Ai() == 1)
					{
						handshakeAcked = true;
					}
					spaces.N(packet.Ai(), (GoR)frame, aps.C());
					break;
				case 3:
					v(1999, "Receive unsupported frame: ACK_ECN");
					break;
				case 4:
				{
					God rst = (God)frame;
					GLR rstSS = this.streams.K(rst.U);
					if (rstSS == null)
					{
						v(1001, "Received a RESET_STREAM for an unknow stream: " + rst.U.ToString());
					}
					else
					{
						rstSS.W(rst);
					}
					break;
				}
				case 5:
				{
					GoM OM = (GoM)frame;
					// The spaces.I entries for this stream go through NY before the stream handles
					// the frame. The stream is then taken out of both the scheduled id table and
					// the scheduled list.
					aet hg = this.spaces.I(OM.h);
					GLR StopSS = this.streams.K(OM.h);
					if (StopSS == null)
					{
						v(1001, "Received a STOP_SENDING for an unknow stream: " + OM.h.ToString());
					}
					else
					{
						NY(hg);
						StopSS.t(OM);
						scheduledStreamIds.Remove(StopSS.An());
						for (int n = 0; n < scheduledStreams.Count; n++)
						{
							GLR ss = (GLR)scheduledStreams[n];
							if (ss.An() == StopSS.An())
							{
								scheduledStreams.I(n);
								break;
							}
						}
					}
					break;
				}
				case 6:
				{
					Gow crypto = (Gow)frame;
					if (packet is GLh || packet is GLF)
					{
						GLV cs = packet is GLh ? this.initialCrypto : this.handshakeCrypto;
						// cs.N returns -1 for already-seen data, 1 for a gap, and anything else
						// when contiguous bytes are ready; only then are they passed to tls.Y.
						int ret = cs.N(crypto.t, crypto.U);
						if (ret == -1)
						{
							this.C("Duplicated Crypto frame: " + crypto.ToString());
						}
						else if (ret == 1)
						{
							this.C("Out of order Crypto frame: " + crypto.ToString());
						}
						else
						{
							byte[] tlsPayload = cs.v();
							this.tls.Y(tlsPayload);
							// When the Initial crypto total equals this payload, No(1) replays the
							// Handshake packets that were queued for lack of a key. Handshake
							// crypto runs ss() to load the peer's transport parameters.
							if (packet is GLh && this.initialCrypto.C() == tlsPayload.Length) this.No(1);
							if (packet is GLF) this.ss();
						}
					}
					if (packet is GLC)
						FireError(1001, "Ignore CRYPTO frame in the 0RTT packet.");
					break;
				}
				case 7:
					if (As())
					{
						this.C("Receive NEW_TOKEN frame, ignore it");
					}
					else
					{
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
				case 15:
				{
					Goq stream = (Goq)frame;
					GLR ss = this.streams.K(stream.E);
					if (ss == null)
					{
						// An unknown id already known to streams.I is treated as a finished stream
						// and its data is ignored; otherwise a new stream is opened for it.
						if (streams.I(stream.E))
						{
							this.C("Recv STREAM frame for an old stream: " + stream.E.ToString() + ", ignore it");
							break;
						}
						else
						{
							this.C("Open stream: " + stream.E.ToString());
							ss = streams.M(stream.E);
							if (ss == null)
							{
								this.C("Cannot create the stream for '" + stream.E.ToString() + "'");
								break;
							}
						}
					}
					if (!stream.M() || stream.P == 0)
					{
						// wR fires when stream.M() is false or stream.P is 0.
						this.wR(stream.E);
					}
					if (stream.T.Length > 0)
					{
						byte[] bytes = ss.E(stream);
						if (bytes != null)
						{
							this.cw(stream.E, bytes, 0, bytes.Length);
						}
						// After the stream's E() result is delivered through cw, the frame's full
						// data length goes to ss.AA().wF.
						ss.AA().wF(stream.T.Length);
					}
					if (stream.Y())
					{
						// A FIN frame closes the stream only when ss.Ak() returns 3; wd fires
						// before the stream is removed.
						if (ss.Ak() == 3)
						{
							this.wd(stream.E);
							this.streams.E(stream.E);
						}
					}
					break;
				}
				case 16:
				{
					GoV ma = (GoV)frame;
					this.flowControl.E(ma.M);
					break;
				}
				case 17:
				{
					Goy msd = (Goy)frame;
					GLR ss = this.streams.K(msd.j);
					if (ss == null)
					{
						this.v(1001, "Received a MAX_STREAM_DATA for an unknow stream: " + msd.j.ToString());
					}
					else
					{
						ss.AA().E(msd.d);
					}
					break;
				}
				case 18:
				{
					Gos msibe = (Gos)frame;
					// MAX_STREAMS limits only ever grow; a frame that does not raise the current
					// value is ignored.
					if (msibe.U > this.streams.N())
					{
						this.streams.v(msibe.U);
					}
					else
					{
						this.C("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
					}
					break;
				}
				case 19:
				{
					Gos msisu = (Gos)frame;
					if (msisu.U > this.streams.f())
					{
						this.streams.f(msisu.U);
					}
					else
					{
						this.C("Received a MAX_STREAMS frame that does not increase the stream limit, ignore it");
					}
					break;
				}
				case 20:
					// When flowControl.Y() says the window needs raising, f(false, -1) queues a
					// MAX_DATA frame.
					if (flowControl.Y())
					{
						this.f(false, -1L);
					}
					else
					{
						this.C("Received a DATA_BLOCKED frame, but the receive window is large enough, ignore it");
					}
					break;
				case 21:
				{
					GoL sdb = (GoL)frame;
					GLR ss = this.streams.K(sdb.U);
					if (ss == null)
					{
						this.v(1001, "Received a STREAM_DATA_BLOCKED for an unknow stream: " + sdb.U.ToString());
					}
					else if (ss.AA().C())
					{
						f(true, sdb.U);
					}
					else
					{
						this.C("Received a STREAM_DATA_BLOCKED frame for stream: " + sdb.U.ToString() + ", but the receive window is large enough, ignore it");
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
					GLt nci = (GLt)frame;
					this.connectionIds.b(nci.h, nci.T);
					break;
				}
				case 25:
					v(1999, "Receive unsupported frame: RETIRE_CONN_ID");
					break;
				case 26:
					v(1999, "Receive unsupported frame: PATH_CHALLENGE");
					break;
				case 27:
					v(1999, "Receive unsupported frame: PATH_RESPONSE");
					break;
				case 29:
				case 28:
				{
					GLN cc = (GLN)frame;
					CloseConnection(false, cc);
					break;
				}
				// This is the only place state becomes 4, which releases the connect wait in
				// DoAction.
				case 30:
					if (As())
					{
						this.sq();
						state = 4;
						this.Oq(0, "OK");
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
			// Every packet that reaches this point is recorded for acknowledgement, whatever
			// frames it held.
			this.acks.M(packet);
			// lastActivity and lastReceived move only when an idle timeout is in force, so with
			// idleTimeout at 0 or -1 neither the idle check nor keep-alive takes effect.
			if (idleTimeout > 0)
			{
				lastActivity = aps.C();
				this.lastReceived = lastActivity;
			}
		}
		/// <summary>
		/// FireError is empty in this class, so unless it is overridden, errors show up only as an
		/// INFO log line prefixed with ERROR.
		/// </summary>
		public void v(int m, string z)
		{
			FireError(m, z);
			D("ERROR: " + z);
		}
		/// <summary>
		/// o, C and D log at levels 3, 2 and 1 through cz, labelled DEBUG, VERB and INFO. Each
		/// writes only when XU() is at least its level.
		/// </summary>
		public void o(string m)
		{
			if (XU() >= 3)
			{
				this.cz(3, m, "DEBUG");
			}
		}
		public void C(string m)
		{
			if (XU() >= 2)
			{
				this.cz(2, m, "VERB");
			}
		}
		public void D(string m)
		{
			if (XU() >= 1)
			{
				this.cz(1, m, "INFO");
			}
		}
		/// <summary>
		/// These five checks need qgt of at least 3 plus their own flag, which Xd sets from the
		/// Log* settings.
		/// </summary>
		public bool AJ()
		{
			return qgt >= 3 && logCongestionControl;
		}
		public bool Aq()
		{
			return qgt >= 3 && logFlowControl;
		}
		public bool Am()
		{
			return qgt >= 3 && logRtt;
		}
		public bool An()
		{
			return qgt >= 3 && logLossDetection;
		}
		public bool Ak()
		{
			return qgt >= 3 && logReceivedPackets;
		}
		private void StartSender()
		{
			this.senderThread = new Thread(new ThreadStart(this.SenderLoop));
			// Whether the thread is a background thread comes from base.c.
			this.senderThread.IsBackground = base.c;
			this.senderThread.Name = "QUIC-Sender-Thread";
			this.senderThread.Start();
		}
		/// <summary>
		/// Setting state 0 ends SenderLoop's loop. The loop clears senderThread as its last step,
		/// which the wait below depends on.
		/// </summary>
		private void StopSender()
		{
			this.state = 0;
			lock (pai)
			{
				while (senderThread != null)
					ic();
			}
		}
		/// <summary>
		/// Each pass, under pai, queues blocked and ACK frames, checks the loss timer, then sends
		/// by probeType. In normal mode the short-circuit || means at most one of the Initial,
		/// Handshake and app (or pending-ACK) attempts sends per pass, in that order. probeType 1
		/// to 3 forces a send or probe in space 0 to 2 and is cleared after one pass.
		/// </summary>
		private void SenderLoop()
		{
			while (state != 0)
			{
				lock (pai)
				{
					this.QueueBlockedFrames();
					this.QueueAcks();
					this.CheckLossTimer();
					bool Sent = false;
					switch (probeType)
					{
					case 0:
						Sent = this.SendSpace(0, false);
						Sent = Sent || this.SendSpace(1, false);
						if (handshakeDone)
						{
							Sent = Sent || SendSpace(2, false);
						}
						else
						{
							Sent = Sent || this.SendPendingAck();
						}
						break;
					case 1:
						Sent = this.SendSpace(0, true);
						break;
					case 2:
						Sent = this.SendSpace(1, true);
						break;
					case 3:
						Sent = this.SendSpace(2, true);
						break;
					}
					this.probeType = 0;
					// Keep-alive sends an app-space probe when nothing else went out and the idle
					// deadline is under a second away. With idleTimeout 30000, lastActivity 10000
					// and aps.C() 39500, diff is 500, so a probe is sent.
					if (!Sent && this.idleTimeout > 0 && this.lastActivity > 0 && this.keepAlive)
					{
						long diff = this.idleTimeout + this.lastActivity - aps.C();
						if (diff > 0 && diff < 1000)
						{
							Sent = this.SendSpace(2, true);
						}
					}
					if (!Sent)
					{
						int delay = this.GetSendDelay();
						if (delay > 0) GFC.j(this.pai, delay);
					}
				}
			}
			o("Sender thread exited.");
			this.senderThread = null;
		}
		/// <summary>
		/// Returns 0 before the handshake completes, so the loop keeps polling without pausing.
		/// Otherwise it returns 20, or less when acks.p() is closer than 20 ahead of aps.C(). A
		/// zero or negative result means no wait.
		/// </summary>
		private int GetSendDelay()
		{
			if (!this.handshakeDone) return 0;
			long ia = this.acks.p();
			if (ia == 0)
			{
				return 20;
			}
			return Math.Min(20, (int)(ia - aps.C()));
		}
		/// <summary>
		/// If the space sends nothing and z is set, a probe is sent instead and the result is still
		/// true.
		/// </summary>
		private bool SendSpace(int m, bool z)
		{
			bool aa = false;
			if (m == 0 || m == 1)
			{
				aa = this.SendHandshakeSpace(m, z);
			}
			else if (m == 2)
			{
				aa = this.SendAppPacket();
			}
			if (aa) return true;
			if (!z) return false;
			this.SendProbe(m);
			return true;
		}
		private bool SendPendingAck()
		{
			GoR frame = null;
			// Scans from the end so the most recently queued ACK frame is the one taken; only that
			// frame is removed.
			for (int i = this.pendingFrames.Count - 1; i >= 0; i--)
			{
				GoF bff = (GoF)this.pendingFrames[i];
				if (bff is GoR)
				{
					frame = (GoR)bff;
					this.pendingFrames.I(i);
					break;
				}
			}
			if (frame == null) return false;
			GLe p = this.BuildAppPacket(frame);
			SendPacket(p);
			return true;
		}
		/// <summary>
		/// Sends the first queued packet of the given space. If there is none and this is a probe,
		/// the spaces.K(m) entry is rebuilt as a new packet with a fresh number and its last ACK
		/// frame removed, then appended so index i points at it.
		/// </summary>
		private bool SendHandshakeSpace(int m, bool z)
		{
			int i = FindPacket(this.pendingPackets, m);
			if (i < 0)
			{
				if (!z)
					return false;
				Gsy CryptoSend = this.spaces.K(m);
				if (CryptoSend == null)
					return false;
				i = this.pendingPackets.Count;
				aet frames = CryptoSend.v().D();
				for (int j = frames.Count - 1; j >= 0; j--)
				{
					if (frames[j] is GoR)
					{
						frames.I(j);
						break;
					}
				}
				GLe packet;
				if (m != 0)
				{
					packet = BuildHandshakePacket(frames);
				}
				else
				{
					packet = BuildInitialPacket(frames);
				}
				if (An())
				{
					o("PTO timeout during handshake, resent an unacked packet: " + CryptoSend.v().ToString());
				}
				this.pendingPackets.Add(packet);
			}
			GLe send = (GLe)pendingPackets[i];
			this.pendingPackets.I(i);
			SendPacket(send);
			return true;
		}
		private bool SendAppPacket()
		{
			GLu rp = this.CollectAppPacket();
			if (rp == null) return false;
			SendPacket(rp);
			return true;
		}
		private GLu CollectAppPacket()
		{
			// The payload budget is 1200 bytes, lowered to the congestion quota when that is
			// smaller. A quota of 0 or less allows only a single ACK frame.
			int estTargetPayloadSize = 1200;
			int estPayloadSize = 0;
			aet checkFrames = new aet();
			bool ackOnly = false;
			long quota = this.congestion.N();
			if (quota > 0)
			{
				if (quota < estTargetPayloadSize)
				{
					estTargetPayloadSize = (int)quota;
				}
			}
			else
			{
				ackOnly = true;
			}
			// Pending frames are taken newest first and collection stops at the first one that
			// does not fit. With a target of 800 and frames of 600 then 300 from the end, only the
			// 600 is taken.
			for (int i = this.pendingFrames.Count - 1; i >= 0; i--)
			{
				GoF f = (GoF)this.pendingFrames[i];
				if (ackOnly && !(f is GoR)) continue;
				int sz = f.E();
				if (estPayloadSize + sz > estTargetPayloadSize)
				{
					break;
				}
				checkFrames.Add(f);
				estPayloadSize += sz;
				this.pendingFrames.I(i);
				if (ackOnly)
				{
					break;
				}
			}
			if (this.flowControl.AV() > 0 && !ackOnly && this.scheduledStreams.Count > 0)
			{
				while (scheduledStreams.Count > 0)
				{
					// Stream data is attempted only while at least 128 bytes of budget remain. In
					// the example above, 128 + 600 fits in 800, so the chosen stream is offered
					// 200 bytes.
					if (128 + estPayloadSize > estTargetPayloadSize)
					{
						break;
					}
					int instreamIndex = 0;
					GLR instream = (GLR)scheduledStreams[instreamIndex];
					// Streams whose AA().AV() is 0 are skipped; if every scheduled stream reports
					// 0, no stream data goes into this packet.
					if (instream.AA().AV() == 0)
					{
						while (instream.AA().AV() == 0)
						{
							instreamIndex++;
							if (instreamIndex >= scheduledStreams.Count)
							{
								break;
							}
							instream = (GLR)scheduledStreams[instreamIndex];
						}
						if (instreamIndex >= scheduledStreams.Count)
						{
							break;
						}
					}
					scheduledStreams.I(instreamIndex);
					int aviLen = estTargetPayloadSize - estPayloadSize;
					Goq toSend = instream.Q(aviLen);
					if (toSend != null)
					{
						checkFrames.Add(toSend);
						estPayloadSize += toSend.E();
					}
					else if (instream.AL())
					{
						aet rs = instream.Aw();
						for (int i = 0; i < rs.Count; ++i)
						{
							GoF f = (GoF)rs[i];
							checkFrames.Add(f);
							estPayloadSize += f.E();
						}
						this.wd(instream.An());
						streams.E(instream.An());
					}
					// A stream that still has work goes to the back of the list, so streams take
					// turns; otherwise its id leaves the table so ScheduleStream can add it again
					// later.
					if ((!instream.AL() && instream.AP()) || (instream.AL() && toSend != null))
					{
						scheduledStreams.Add(instream);
					}
					else
					{
						scheduledStreamIds.Remove(instream.An());
					}
				}
			}
			if (checkFrames.Count == 0) return null;
			return BuildAppPacket(checkFrames);
		}
		/// <summary>
		/// Each probe holds a Gou frame and a GoC frame: GoC(1199) for the Initial probe and GoC(3)
		/// for the other two spaces. SendSpace only passes 0, 1 or 2.
		/// </summary>
		private void SendProbe(int m)
		{
			aet af = new aet();
			af.Add(new Gou());
			GLe pak = null;
			switch (m)
			{
			case 0:
				af.Add(new GoC(1199));
				pak = BuildInitialPacket(af);
				break;
			case 1:
				af.Add(new GoC(3));
				pak = BuildHandshakePacket(af);
				break;
			case 2:
				af.Add(new GoC(3));
				pak = BuildAppPacket(af);
				break;
			}
			this.SendPacket(pak);
		}
		/// <summary>
		/// A connection-level blocked frame is queued when flowControl.l() is true. A GoL frame
		/// (the type case 21 reads) is queued for each scheduled stream whose own window reports
		/// l().
		/// </summary>
		private void QueueBlockedFrames()
		{
			if (this.flowControl.l())
			{
				this.NA(new Goo(this.flowControl.N()));
			}
			for (int i = 0; i < scheduledStreams.Count; i++)
			{
				GLR instream = (GLR)scheduledStreams[i];
				if (instream.AA().l())
				{
					this.NA(new GoL(instream.An(), instream.AA().N()));
				}
			}
		}
		private void QueueAcks()
		{
			// Before the handshake completes, Initial and Handshake ACKs become their own packets
			// in pendingPackets; app-space ACKs always go to pendingFrames.
			if (!this.handshakeDone)
			{
				GoR initialAck = this.acks.M(0, true);
				if (initialAck != null)
				{
					pendingPackets.Add(this.BuildInitialPacket(initialAck));
				}
				GoR handshakeAck = this.acks.M(1, true);
				if (handshakeAck != null)
				{
					pendingPackets.Add(this.BuildHandshakePacket(handshakeAck));
				}
			}
			GoR appAck = this.acks.M(2, true);
			if (appAck != null) this.NA(appAck);
		}
		private void CheckLossTimer()
		{
			// spaces.j is a deadline; 0 or below means no loss timer is armed.
			long se = this.spaces.j;
			if (se > 0 && aps.C() > se)
			{
				this.spaces.l();
			}
		}
		/// <summary>
		/// In states 1 and 2 the argument is unused and a fresh Initial packet with the local
		/// transport parameters is queued. State 3 queues a Handshake packet carrying m. State 4
		/// sends an empty 1-RTT packet at once. Any other state does nothing.
		/// </summary>
		public void f(byte[] m)
		{
			switch (state)
			{
			case 1:
				break;
			case 2:
				break;
			case 3:
			{
				aet cf1RTT = new aet();
				Gow ntCrypto = new Gow(0L, m);
				cf1RTT.Add(ntCrypto);
				GoR ackCrt1RTT = this.acks.M(1, true);
				if (ackCrt1RTT != null)
				{
					cf1RTT.Add(ackCrt1RTT);
				}
				// Padding fills the Handshake packet to 1200 bytes of frames. For 300 crypto bytes
				// and a 20-byte ACK, this gives GoC(880).
				cf1RTT.Add(new GoC(1200 - m.Length - (ackCrt1RTT == null ? 0 : ackCrt1RTT.E())));
				GLF reCrt = this.BuildHandshakePacket(cf1RTT);
				this.pendingPackets.Add(reCrt);
				// When As() is true, queuing the Handshake reply also discards the Initial space
				// through Ne(0).
				if (this.As()) this.Ne(0);
				return;
			}
			case 4:
			{
				GLu rpt1RTT = new GLu();
				rpt1RTT.b(connectionIds.Q());
				rpt1RTT.E(spaces.x++);
				rpt1RTT.b(connectionIds.Q());
				this.SendPacket(rpt1RTT);
				return;
			}
			default:
				return;
			}
			aet hsFrames = new aet();
			this.localParams.L = this.connectionIds.r();
			this.C("Transport Parameter: " + this.localParams.ToString());
			byte[] tp = this.tls.b(this.localParams);
			Gow cry = new Gow(0L, tp);
			hsFrames.Add(cry);
			GoR ackInitial = this.acks.M(0, true);
			if (ackInitial != null)
			{
				hsFrames.Add(ackInitial);
			}
			// The same 1200-byte fill is applied to the Initial packet, using the encoded
			// transport parameters and any Initial ACK.
			hsFrames.Add(new GoC(1200 - tp.Length - (ackInitial == null ? 0 : ackInitial.E())));
			GLh hs = this.BuildInitialPacket(hsFrames);
			this.tls.K(hs.l());
			this.pendingPackets.Add(hs);
		}
		/// <summary>
		/// The packet is encoded into sendBuffer and registered with spaces.M before being written,
		/// so loss and ACK tracking see it. Any failure becomes FireError 508 and is not rethrown.
		/// </summary>
		private void SendPacket(GLe m)
		{
			try
			{
				this.sendBuffer.Xd();
				m.Ok(sendBuffer, this.tls);
				this.spaces.M(m);
				if (XU() >= 2)
				{
					this.C("==>" + m.ToString());
				}
				if (this.transport != null)
				{
					byte[] data = sendBuffer.u();
					this.transport.M(data, Nm(), this.NC());
				}
				else
				{
					do
					{
						try
						{
							// Error 135 from the write clears writable, and the loop keeps calling
							// ic() until AB() sets it again, then retries the same bytes.
							while (!this.writable)
								this.ic();

							this.t(sendBuffer.Q(), 0, sendBuffer.M());
							break;
						}
						catch (GFF ce)
						{
							if (ce.C() != 135)
							{
								throw ce;
							}
							this.writable = false;
						}
					} while (true);
				}
				// Only the first send where m.t() is true after a receive restarts the idle clock,
				// because lastReceived is then set to 0.
				if (this.lastReceived > 0 && m.t())
				{
					this.lastActivity = aps.C();
					this.lastReceived = 0;
				}
			}
			catch (Exception)
			{
				this.FireError(508, "Failed to send packet.");
			}
		}
		/// <summary>
		/// Spaces 0, 1 and 2 match GLh, GLF and GLu; any other z returns index 0 for a non-empty
		/// list. It returns -1 when nothing matches.
		/// </summary>
		private int FindPacket(aet m, int z)
		{
			if (m == null || m.Count == 0) return -1;
			int aa = 0;
			while (aa < m.Count)
			{
				GLe ps = (GLe)m[aa];
				if (z == 0)
				{
					if (ps is GLh)
					{
						break;
					}
				}
				else if (z == 1)
				{
					if (ps is GLF)
					{
						break;
					}
				}
				else if (z == 2)
				{
					if (ps is GLu)
					{
						break;
					}
				}
				else
				{
					break;
				}
				aa++;
			}
			return aa >= m.Count ? -1 : aa;
		}
		private GLh BuildInitialPacket(GoF m)
		{
			aet c = new aet();
			c.Add(m);
			// A single frame is padded with 1200 minus its size, so the Initial packet carries
			// 1200 bytes of frames.
			c.Add(new GoC(1200 - m.E()));
			return this.BuildInitialPacket(c);
		}
		private GLh BuildInitialPacket(aet m)
		{
			GLh pak = new GLh();
			pak.M(quicVersion);
			pak.K(connectionIds.r());
			pak.Y(connectionIds.Q());
			// Initial, Handshake and app packets draw numbers from separate counters (U, S and x);
			// Nv uses the same counters when renumbering.
			pak.E(this.spaces.U++);
			pak.b(this.token);
			for (int i = 0; i < m.Count; i++)
			{
				GoF fr = (GoF)m[i];
				pak.t(fr);
			}
			return pak;
		}
		private GLF BuildHandshakePacket(GoF m)
		{
			aet fs = new aet();
			fs.Add(m);
			return this.BuildHandshakePacket(fs);
		}
		private GLF BuildHandshakePacket(aet m)
		{
			GLF pak = new GLF();
			pak.M(quicVersion);
			pak.K(connectionIds.r());
			pak.Y(connectionIds.Q());
			pak.E(this.spaces.S++);
			pak.K(connectionIds.r());
			pak.Y(connectionIds.Q());
			for (int i = 0; i < m.Count; i++)
			{
				GoF fr = (GoF)m[i];
				pak.t(fr);
			}
			return pak;
		}
		private GLu BuildAppPacket(GoF m)
		{
			aet uf = new aet();
			uf.Add(m);
			return this.BuildAppPacket(uf);
		}
		private GLu BuildAppPacket(aet m)
		{
			// Any outstanding app-space ACK is appended to the caller's list, so every 1-RTT
			// packet built here also acknowledges what has been received.
			GoR crt1RTT = this.acks.M(2, true);
			if (crt1RTT != null)
			{
				m.Add(crt1RTT);
			}
			GLu pak = new GLu();
			pak.b(connectionIds.Q());
			pak.E(this.spaces.x++);
			pak.b(connectionIds.Q());
			for (int i = 0; i < m.Count; i++)
			{
				pak.t((GoF)m[i]);
			}
			return pak;
		}
		/// <summary>
		/// When As() is true, the handshake counts as complete after either HANDSHAKE_DONE or an
		/// ACK in the Handshake space; otherwise this is always true.
		/// </summary>
		public bool sO()
		{
			if (this.As())
			{
				return (this.handshakeDone || this.handshakeAcked);
			}
			return true;
		}
		public bool sB()
		{
			return handshakeDone;
		}
		public bool sV()
		{
			return writable;
		}
		public Goh sg()
		{
			return this.tls;
		}
		public Goj sX()
		{
			return rtt;
		}
		public Gop si()
		{
			return this.flowControl;
		}
		public GsM sP()
		{
			return this.peerParams;
		}
		public long se()
		{
			// Returns 0 while a write is blocked; otherwise the smaller of congestion.N() and
			// flowControl.AV(), for example 1200 for values of 3000 and 1200.
			if (!this.sV()) return 0;
			return Math.Min(this.congestion.N(), this.flowControl.AV());
		}
		public void Ns(Gsy m)
		{
			this.congestion.wz(m.F);
		}
		/// <summary>
		/// After congestion.AT, each 1-RTT packet in the list is examined: stream frames go back to
		/// their stream's j, and ACK frames go to acks.K for that packet's space. Frames for
		/// streams already gone are only logged.
		/// </summary>
		public void NY(aet m)
		{
			this.congestion.AT(m);
			for (int i = 0; i < m.Count; i++)
			{
				Gsy sd = (Gsy)m[i];
				GLe p = sd.v();
				if (p is GLu)
				{
					aet fs = p.D();
					for (int n = 0; n < fs.Count; n++)
					{
						GoF f = (GoF)fs[n];
						if (f is Goq)
						{
							Goq pd = (Goq)f;
							GLR mt = this.streams.K(pd.E);
							if (mt != null)
							{
								mt.j(pd);
							}
							else
							{
								this.C("Discard Ack Frames: " + pd.ToString());
							}
						}
						else if (f is GoR)
						{
							this.acks.K(p.Ai(), (GoR)f);
						}
					}
				}
			}
		}
		/// <summary>
		/// Lost Initial and Handshake packets are renumbered and re-queued whole. A lost 1-RTT
		/// packet is split up: stream data returns to its stream, which is rescheduled, and other
		/// frames go back to pendingFrames. Stream data for removed streams is dropped.
		/// </summary>
		public void Nv(aet m)
		{
			this.congestion.AB(m);
			for (int i = 0; i < m.Count; i++)
			{
				Gsy sd = (Gsy)m[i];
				GLe p = sd.v();
				long oldPkNum = p.K();
				if (p is GLh)
				{
					p.E(this.spaces.U++);
					this.pendingPackets.Add(p);
					this.C("Retransmit packet: OldPkNum(" + oldPkNum.ToString() + "), NewPkNum(" + p.K().ToString() + ")");
				}
				else if (p is GLF)
				{
					p.E(this.spaces.S++);
					this.pendingPackets.Add(p);
					this.C("Retransmit packet: OldPkNum(" + oldPkNum.ToString() + "), NewPkNum(" + p.K().ToString() + ")");
				}
				else if (p is GLu)
				{
					aet fs = p.D();
					for (int n = 0; n < fs.Count; n++)
					{
						GoF f = (GoF)fs[n];
						if (f is Goq)
						{
							Goq pd = (Goq)f;
							GLR mt = this.streams.K(pd.E);
							if (mt != null)
							{
								mt.u(pd);
								this.ScheduleStream(mt);
							}
						}
						else
						{
							this.pendingFrames.Add(f);
						}
					}
				}
				else
				{
					v(-1, "Unhandled loss packet for: " + p.M().ToString());
				}
			}
		}
		/// <summary>
		/// Records a probe request that the next SenderLoop pass carries out; spaces 0, 1 and 2
		/// become probeType 1, 2 and 3. An app-space request is refused unless z is true, and other
		/// values leave probeType unchanged.
		/// </summary>
		public void I(int m, bool z)
		{
			lock (pai)
			{
				if (!z && m == 2)
				{
					v(-1, "Error: Required to sending APP ack eliciting packet when it's not PTO timeout");
					return;
				}
				switch (m)
				{
				case 0:
					probeType = 1;
					break;
				case 1:
					probeType = 2;
					break;
				case 2:
					probeType = 3;
					break;
				}
			}
		}
		public void sw()
		{
		}
		/// <summary>
		/// Hands the space's entries from spaces.E to the congestion controller and removes that
		/// space's queued packets. The flags set for spaces 0 and 1 make HandlePacket drop any
		/// later packets of those types.
		/// </summary>
		public void Ne(int m)
		{
			aet frame = this.spaces.E(m);
			this.congestion.AV(frame);
			for (int i = pendingPackets.Count - 1; i >= 0; --i)
			{
				GLe p = (GLe)pendingPackets[i];
				if (p.Ai() == m) pendingPackets.I(i);
			}
			if (m == 0)
			{
				initialKeyDiscarded = true;
				this.C("Discard Initial Key");
			}
			else if (m == 1)
			{
				handshakeKeyDiscarded = true;
				this.C("Discard Handshake Key");
			}
		}
		public bool sA()
		{
			return false;
		}
		/// <summary>
		/// m false queues a GoV frame with the connection window; m true queues a Goy frame for
		/// stream z. The only caller passing true, case 21, has already checked that the stream
		/// exists.
		/// </summary>
		public void f(bool m, long z)
		{
			if (!m)
			{
				this.NA(new GoV(this.flowControl.Ag()));
			}
			else
			{
				GLR instream = this.streams.K(z);
				this.NA(new Goy(z, instream.AA().Ag()));
			}
		}
		public void ss()
		{
			peerParams = tls.wM();
			this.C("Transport Parameter (Peer): " + peerParams.ToString());
			this.flowControl.E(peerParams.X);
			if (peerParams.j != 0 || this.localParams.j != 0)
			{
				// The smaller of the two values is used: a peer value of 60000 and a local value
				// of 30000 give 30000, and both 0 give 0.
				idleTimeout = peerParams.j < this.localParams.j ? peerParams.j : this.localParams.j;
			}
			else
			{
				idleTimeout = 0;
			}
			// Local stream limits and the peer's limits are applied separately; MAX_STREAMS frames
			// can raise the peer's limits later.
			this.streams.u(this.localParams.n);
			this.streams.Q(this.localParams.v);
			this.streams.v((long)peerParams.n);
			this.streams.f((long)peerParams.v);
		}
		/// <summary>
		/// Replays queued app packets. When As() is false, the handshake is marked complete here,
		/// since that side does not receive HANDSHAKE_DONE.
		/// </summary>
		public void sJ()
		{
			this.No(2);
			if (!(this.As()))
			{
				this.sq();
			}
		}
		/// <summary>
		/// Clears both crypto buffers and discards the Handshake space. Setting handshakeDone
		/// switches SenderLoop to app-space sending and stops ch from queuing packets.
		/// </summary>
		public void sq()
		{
			handshakeDone = true;
			initialCrypto.S();
			handshakeCrypto.S();
			this.Ne(1);
		}
		/// <summary>
		/// Frames queued here go out later in a 1-RTT packet through CollectAppPacket or
		/// SendPendingAck.
		/// </summary>
		public void NA(GoF m)
		{
			pendingFrames.Add(m);
		}
		/// <summary>
		/// Replays queued datagrams through ch with the stored peer address once the matching key
		/// exists: m 1 for Handshake, m 2 for app. Each failure is logged and skipped, and the
		/// queue is cleared afterwards.
		/// </summary>
		public void No(int m)
		{
			if (m == 0)
			{
			}
			else if (m == 1)
			{
				o("Handshake key is available");
				if (this.queuedHandshakePackets.Count > 0)
				{
					o("Pending Handshake packets count: " + this.queuedHandshakePackets.Count.ToString() + ", try to decrypt them");
					for (int i = 0; i < queuedHandshakePackets.Count; i++)
					{
						try
						{
							this.ch((byte[])this.queuedHandshakePackets[i], NX(), this.NB());
							this.f();
						}
						catch (Exception exp)
						{
							v(GFF.M(exp), "Failed to parse the queued handshake packet: " + GFF.j(exp));
						}
					}
					this.queuedHandshakePackets.Clear();
				}
			}
			else if (m == 2)
			{
				o("App key is available");
				if (queuedAppPackets.Count > 0)
				{
					o("Pending App packets count: " + queuedAppPackets.Count.ToString() + ", try to decrypt them");
					for (int i = 0; i < queuedAppPackets.Count; i++)
					{
						try
						{
							this.ch((byte[])queuedAppPackets[i], NX(), this.NB());
							this.f();
						}
						catch (Exception exp)
						{
							v(GFF.M(exp), "Failed to parse the queued App packet: " + GFF.j(exp));
						}
					}
					this.queuedAppPackets.Clear();
				}
			}
		}
		private void ScheduleStream(GLR m)
		{
			// The id table keeps a stream from being listed twice; the table and the list must be
			// updated together, as CollectAppPacket and the STOP_SENDING case do.
			if (GFC.r(this.scheduledStreamIds, m.An()) == null)
			{
				GFC.M(this.scheduledStreamIds, m.An(), m.An());
				this.scheduledStreams.Add(m);
			}
		}
		/// <summary>
		/// Reuses the tls object through wf() if one exists and rebuilds all per-connection state.
		/// Settings such as timeouts, windows and log flags are kept, and state is left for
		/// DoAction to set.
		/// </summary>
		private void Reset()
		{
			if (this.tls == null)
			{
				this.tls = new Goh(this);
			}
			else
			{
				this.tls.wf();
			}
			peerParams = null;
			connectionIds = new Gsw();
			streams = new GLd(this);
			spaces = new Gso(this);
			acks = new Gsz(this);
			rtt = new Goj();
			congestion = new GoB(this);
			flowControl = new Gop(this, this.connectionWindow, this.maxConnectionWindow);
			probeType = 0;
			handshakeDone = false;
			handshakeAcked = false;
			scheduledStreamIds = new Hashtable();
			scheduledStreams = new aet();
			pendingFrames = new aet();
			pendingPackets = new aet();
			initialKeyDiscarded = false;
			handshakeKeyDiscarded = false;
			idleTimeout = -1;
			lastReceived = -1;
			lastActivity = -1;
			token = GFe.X;
			initialCrypto.S();
			handshakeCrypto.S();
			queuedHandshakePackets.Clear();
			queuedAppPackets.Clear();
		}
		/// <summary>
		/// These virtual methods are empty event hooks; a derived class overrides them to receive
		/// connection, stream, log and certificate events.
		/// </summary>
		public virtual void Oq(int msgid, string msg)
		{
		}
		public virtual void cF(string host, int port, string msg)
		{
		}
		public virtual void Om(int msgid, string msg)
		{
		}
		public override void FireError(int errcode, string msg)
		{
		}
		/// <summary>
		/// Ends the wait in SendPacket that began when a write returned error 135.
		/// </summary>
		public override void AB()
		{
			this.writable = true;
		}
		public virtual void cz(int lvl, string msg, string logtype)
		{
		}
		public virtual void wL(long sid)
		{
		}
		public virtual void wR(long sid)
		{
		}
		public virtual void cw(long sid, byte[] bytes, int offset, int count)
		{
		}
		public virtual void wd(long sid)
		{
		}
		public virtual void wU(string msg)
		{
		}
		public virtual void cP(byte[] data, string hostname, string address, string issuer, bool[] trusted)
		{
		}
		public virtual void N(string address, byte[] certs, string issuer, string sn, string valid_from, bool[] trusted)
		{
		}
		public virtual void G(string address, string msg)
		{
		}
		public virtual void J(string address, string msg, string code, int[] return_code, string[] signed, string[] sig_algo, string[] package_hash)
		{
		}
		private GoG transport;
		private long quicVersion;
		private bool reservedFlag;
		private Goh tls;
		private GsM localParams;
		private GsM peerParams;
		private Gsw connectionIds;
		private GLd streams;
		private Gso spaces;
		private Gsz acks;
		private Goj rtt;
		private GoB congestion;
		private Gop flowControl;
		private bool spareFlag;
		private int state;
		private Thread senderThread;
		/// <summary>
		/// 0 means normal sending; 1 to 3 ask the next SenderLoop pass to probe space 0 to 2.
		/// </summary>
		private int probeType;
		private bool writable;
		private bool handshakeDone;
		private bool handshakeAcked;
		/// <summary>
		/// Holds the ids of the streams in scheduledStreams, keyed by An().
		/// </summary>
		private Hashtable scheduledStreamIds;
		private aet scheduledStreams;
		/// <summary>
		/// Frames waiting for a 1-RTT packet, taken newest first.
		/// </summary>
		private aet pendingFrames;
		/// <summary>
		/// Fully built Initial and Handshake packets waiting for SenderLoop, in arrival order.
		/// </summary>
		private aet pendingPackets;
		private bool initialKeyDiscarded;
		private bool handshakeKeyDiscarded;
		private long idleTimeout;
		/// <summary>
		/// Set on each received packet when an idle timeout applies, and cleared by the next
		/// ack-eliciting send so that send refreshes lastActivity only once.
		/// </summary>
		private long lastReceived;
		private long lastActivity;
		/// <summary>
		/// Replaced by the token from a RETRY packet; every Initial packet carries the current
		/// value.
		/// </summary>
		private byte[] token;
		private long connectionWindow;
		private long maxConnectionWindow;
		private long streamWindow;
		private long maxStreamWindow;
		private bool keepAlive;
		private bool logCongestionControl;
		private bool logFlowControl;
		private bool logRtt;
		private bool logLossDetection;
		private bool logReceivedPackets;
		private bool useBidirectionalStream;
		private int connectionTimeout;
		private int maxCloseDelay;
		private Got sendBuffer;
		private GLV initialCrypto;
		private GLV handshakeCrypto;
		private aet queuedHandshakePackets;
		private aet queuedAppPackets;
		/// <summary>
		/// The send* fields and closeErrorCode carry the arguments of M, K and N into DoAction.
		/// </summary>
		private long sendStreamId;
		private byte[] sendData;
		private int sendOffset;
		private int sendCount;
		private bool sendFin;
		private bool sendDirect;
		private long closeErrorCode;
	}
}
