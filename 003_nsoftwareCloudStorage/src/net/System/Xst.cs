using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using cs220J;

namespace cs220J {
/// <summary>
/// Connection settings and socket state are guarded by omw. The host and port setters refuse
/// changes once ouc exists.
/// </summary>
internal sealed class Xst : Xsd, Xsp {

	private enum IPVersion {
		IPv4 = 0,
		IPv6 = 1,
		Auto = 2,
		Both = 3
	}

	private object remoteLookupToken = null; /* remote lookup lock */
	private IPAddress remoteAddress = null; /* remote address */
	private object localLookupToken = null; /* local lookup lock */
	private IPAddress localAddress = null; /* local address */
	private HappyEyeballs happyEyeballs = null; /* dual-stack connection helper */

	// connection settings (these are set under omw lock)
	private string remoteHost = "";
	private int remotePort = 0;
	private bool useIPv6 = false;
	private int ipVersion = (int)IPVersion.IPv4;
	private string localHost = "";
	private int localPort = 0;
	/// <summary>
	/// Defaults are 64 KB for both buffers, or 1 MB receive and 256 KB send when XOn.G() is 6 or
	/// more.
	/// </summary>
	private int recvBufferSize = (XOn.G() < 6 ? 65536 : 1048576);
	private int sendBufferSize = (XOn.G() < 6 ? 65536 : 262144);
	private bool linger = true;
	private int lingerTime = 0;
	
	// miscellaneous sockets options
	private bool tcpDebug = false;
	private bool keepAlive = false;
	private int keepAliveTime = 0; // keepalive time.  0 = use default
	private int keepAliveInterval = 0; // keepalive interval, 0 = use default
	private bool connecting = false; // true while connect-in-progress

	// asynchronous receive callback
	private AsyncCallback receiveCallback = null;

	// lookup queues
	private WaitCallback remoteLookupCallback = null;
	private WaitCallback localLookupCallback = null;

	// connect and send queues
	private WaitCallback sendWaitCallback = null;
	private WaitCallback connectCallback = null;

	// exposed properties
	public int C = 1000;
	/// <summary>
	/// A value of zero or less makes blocked sends wait with ts() rather than FZ(E).
	/// </summary>
	public int E = -1;

	internal Xst(XCK owner, Socket socket, Object state) : base(owner, socket, state) {
		receiveCallback = new AsyncCallback(OnReceive);

		localLookupCallback = new WaitCallback(ResolveLocalHost);
		remoteLookupCallback = new WaitCallback(ResolveRemoteHost);

		sendWaitCallback = new WaitCallback(WaitForSend);
		connectCallback = new WaitCallback(ConnectWorker);
	}

	public override void FD(bool value) {
		base.FD(value);
	}
	public string th() {
		lock(omw) {
			if((ouc != null)&&(ouc.RemoteEndPoint != null)) {
				try {
					return ((IPEndPoint)ouc.RemoteEndPoint).Address.ToString();
				} catch (Exception e) {
					throw new XOr(e);
				}
			}
			return remoteHost;
		}
	}
	public void tC(string host) {
		lock(omw) {
			if(ouc != null) {
				throw new XOr(101,
					"Cannot change the RemoteHost at this time. A connection is in progress.");
			}
			remoteHost = (host != null) ? host : "";
			this.remoteAddress = null;
			if(remoteHost.Length == 0) {
				return;
			}
			if(IPAddress.TryParse(remoteHost, out this.remoteAddress)) {
				// In Auto mode the family of the remote address decides useIPv6. A local address
				// of the other family is dropped so that mP falls back to the matching wildcard.
				if (ipVersion == (int)IPVersion.Auto) {
					useIPv6 = (this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
					// if the local IPAddress doesn't match the remote, then it is no good
					if (this.localAddress != null && this.localAddress.AddressFamily != this.remoteAddress.AddressFamily) this.localAddress = null;
				}
				return;
			} else {
				this.remoteAddress = null;
				// A fresh token marks this lookup as the current one. ResolveRemoteHost ignores
				// any work item whose token no longer matches, and the finally block clears it, so
				// a late DNS answer can never overwrite a newer RemoteHost.
				this.remoteLookupToken = new object();
				try {
					m.Fy(); /* tell XCQ that we're about to use ts() */
					ThreadPool.QueueUserWorkItem(remoteLookupCallback, this.remoteLookupToken);
					// The wait ends only when the resolver stores an address or puts an error in
					// m.oms. The resolver always does one of the two, since an empty address list
					// throws inside its try block.
					while ((this.remoteAddress == null)&&(m.oms == null)) {
						m.ts();
					}
				} finally {
					this.remoteLookupToken = null;
				}
			}
		}
	}
	public int tI() {
		lock(omw) {
			if((ouc != null)&&(ouc.RemoteEndPoint != null)) {
				try {
					return ((IPEndPoint)ouc.RemoteEndPoint).Port;
				} catch (Exception e) {
					throw new XOr(e);
				}
			}
			return remotePort;
		}
	}
	public string tv() {
		lock(omw) {
			if((ouc != null)&&(ouc.LocalEndPoint != null)) {
				try {
					return ((IPEndPoint)ouc.LocalEndPoint).Address.ToString();
				} catch (Exception e) {
					throw new XOr(e);
				}
			} else if (localHost.Length > 0) {
				return localHost;
			}
			return Dns.GetHostName();
		}
	}
	public void tN(string value) {
		lock(omw) {
			if(ouc != null) {
				string message = "Cannot change the LocalHost at this time. " +
					"A connection is in progress.";
				throw new XOr(1119, message);
			}
			if(value == null) {
				value = "";
			}
			localHost = value;
			localAddress = null;
			if(localHost.Length == 0) {
				return;
			}
			if(IPAddress.TryParse(localHost, out localAddress)) {
				return;
			}
			localLookupToken = new object();
			try {
				m.Fy(); /* tell XCQ that we're about to use ts() */
				ThreadPool.QueueUserWorkItem(localLookupCallback, this.localLookupToken);
				while ((localAddress == null)&&(m.oms == null)) {
					m.ts();
				}
			} finally {
				localLookupToken = null;
			}
		}
	}
	public int tg() {
		lock(omw) {
			if((ouc != null)&&(ouc.LocalEndPoint != null)) {
				try {
					return ((IPEndPoint)ouc.LocalEndPoint).Port;
				} catch (Exception e) {
					throw new XOr(e);
				}
			}
			return localPort;
		}
	}
	public void tw(int value) {
		lock(omw) {
			if(ouc == null) {
				remotePort = value;
			} else {
				string message = "Cannot change the RemotePort at this time. " +
					"A connection is in progress.";
				throw new XOr(100, message);
			}
		}
	}
	public void tJ(int value) {
		lock(omw) {
			if(ouc != null) {
				string message = "Cannot change the LocalPort at this time. " +
					"A connection is in progress.";
				throw new XOr(106, message);
			}
			this.localPort = value;
		}
	}
	public void tg(bool value) {
		useIPv6 = value;
		ipVersion = value ? (int)IPVersion.IPv6 : (int)IPVersion.IPv4;
	}
	public bool LK() {
		return useIPv6;
	}
	public void th(int value) {
		// Only 0 to 3 are accepted. Auto starts with useIPv6 set until an address decides. Only
		// Both keeps a HappyEyeballs helper.
		if (value < 0 || value > 3) throw new Exception("Invalid IPVersion value.");
		ipVersion = value;
		useIPv6 = value == (int)IPVersion.IPv6 || value == (int)IPVersion.Auto;
		happyEyeballs = (ipVersion == (int)IPVersion.Both) ? new HappyEyeballs() : null;
	}
	public int LP() {
		return ipVersion;
	}
	public int f() {
		lock(omw) {
			return ouh.Length;
		}
	}
	public void U(int value) {
		lock(omw) {
			if(ouc != null && ouc.Connected) {
				throw new XOr(0,
					"Cannot change the RecvBufferSize at this time. " +
					"A connection is in progress.");
			}
			if (ouc != null) ouc.SetSocketOption(SocketOptionLevel.Socket,
				SocketOptionName.ReceiveBuffer, value);
			recvBufferSize = value;
			// Both buffers are replaced with ones of the new size, and f() reports ouh.Length.
			// This is refused once connected because a receive may be using the old buffers.
			ouh = new byte[value];
			ovj = new byte[value];
		}
	}
	public void LF(int value) {
		lock(omw) {
			/* if already connected, set the option now. Don't know why
			   one would do this, but it sounds like a good idea... */
			if((ouc != null)&&(ouc.Connected)) {
				try { // This will fail if we are already shutdown
					// Sizes of 2048 or less are stored but not applied to a connected socket.
					if (value > 2048) { // This api tends to return garbage for values smaller than 2k
						ouc.SetSocketOption(SocketOptionLevel.Socket,
							SocketOptionName.ReceiveBuffer, value);
					}
				} catch {
				}
			}

			this.recvBufferSize = value;
		}
	}
	public int LR() {
		lock(omw) {
			return recvBufferSize;
		}
	}
	public void Lt(int value) {
		lock(omw) {
			/* if already connected, set the option now. Don't know why
			   one would need to do this, but it sounds like a good idea... */
			if((ouc != null)&&(ouc.Connected)) {
				try { // This will fail if we are already shutdown
					if (value > 2048) { // This api tends to return garbage for values smaller than 2k
						ouc.SetSocketOption(SocketOptionLevel.Socket,
							SocketOptionName.SendBuffer, value);
					}
				} catch {
				}
			}
			sendBufferSize = value;
		}
	}
	public int LB() {
		lock(omw) {
			return sendBufferSize;
		}
	}
	public void Ls(bool value) {
		lock(omw) {
			if(j()) {
				try {
					ouc.SetSocketOption(SocketOptionLevel.Socket,
						SocketOptionName.OutOfBandInline, (value ? 1 : 0));
				} catch(Exception e) {
					string em = "Could not set OutOfBand: " + e.Message;
					throw new XOr(202, em);
				}
			}
		}
	}
	public bool LA() {
		lock(omw) {
			if(j()) {
				return ((int)ouc.GetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.OutOfBandInline) != 0);
			} else {
				return false;
			}
		}
	}
	public void tZ(bool value) {
		lock(omw) {
			if(ouc != null && ouc.Connected) {
				try {
					LingerOption lingerOption = null; // we could use the default, but this is explicit

					// Linger on with time 0 turns SO_LINGER off, so Close returns at once. Linger
					// on with a time waits up to lingerTime seconds. Linger off sets a zero
					// timeout, which makes Close abortive.
					if(value) {
						if(lingerTime == 0) {
							lingerOption = new LingerOption(false, 0);
						} else {
							lingerOption = new LingerOption(true, lingerTime);
						}
					} else {
						lingerOption = new LingerOption(true, 0);
					}
					ouc.SetSocketOption(SocketOptionLevel.Socket,
						SocketOptionName.Linger, lingerOption);
				} catch { }
			}
			linger = value;
		}
	}
	public bool LL() {
		lock(omw) {
			return linger;
		}
	}
	/// <summary>
	/// Calling tZ again applies the new time to a connected socket using the current linger flag.
	/// </summary>
	public void Lq(int value) {
		lingerTime = value;
		tZ(linger);
	}
	public int Lm() {
		lock(omw) {
			return lingerTime;
		}
	}
	public void LK(bool value) {
		lock(omw) {
			if(ouc != null && ouc.Connected) {
				try {
					/*
					has keep alive timeouts, then setkeepalive with the timeouts
					else
						use socket option which has default timeouts
					*/
					if (value && (keepAliveTime > 0 || this.keepAliveInterval > 0)) { // we have keep alive timeouts, so use them
						byte[] values = new byte[12]; // 4 byte on/off + 4 byte keepalive time + 4 byte keepalive interval
						// Onoff
						BitConverter.GetBytes((uint)(value ? 1 : 0)).CopyTo(values, 0);
						// keepalivetime
						BitConverter.GetBytes((uint)(this.keepAliveTime > 0 ? this.keepAliveTime : 7200000)).CopyTo(values, 4);
						// keepaliveInterval
						BitConverter.GetBytes((uint)(this.keepAliveInterval > 0 ? this.keepAliveInterval : 1000)).CopyTo(values, 8);
						// Call WSAIoctl via IOControl Net 3.5
						ouc.IOControl(IOControlCode.KeepAliveValues, values, null);
					} else { // use default settings
						ouc.SetSocketOption(SocketOptionLevel.Socket, 
							SocketOptionName.KeepAlive, (value ? 1 : 0));
					}
				} catch {
					/* hmm, some kind of problem with the keep-alive timer, but can't
					   do anything about it */
				}
			}
			keepAlive = value;
		}
	}
	public bool LJ() {
		lock(omw) {
			return keepAlive;
		}
	}
	public void LP(int value) {
		lock(omw) {
			this.keepAliveTime = value;
			// A positive time or interval forces keep-alive on. Setting both to zero keeps the
			// current on/off state.
			LK((value > 0 || this.keepAliveInterval > 0) || keepAlive);
		}
	}
	public int LC() {
		lock(omw) {
			return keepAliveTime;
		}
	}
	public void LE(int value) {
		lock(omw) {
			this.keepAliveInterval = value;
			LK((keepAliveTime > 0 || value > 0 )|| keepAlive);
		}
	}
	public int Lw() {
		lock(omw) {
			return this.keepAliveInterval;
		}
	}
	public void Lo(bool value) {
		lock(omw) {
			if(ouc != null && ouc.Connected) {
				try {
					ouc.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
				} catch {
					/* again, something went wrong with the debug socket
					   option, but can't do anything about it */
				}
			}
			tcpDebug = value;
		}
	}
	public bool LN() {
		lock(omw) {
			return tcpDebug;
		}
	}
	public void tB(bool value) {
		lock(omw) {
			if(j()) {
				this.ouc.Blocking = value;
			}
			oue = value;
		}
	}
	public bool tZ() {
		lock(omw) {
			if(ouc != null) {
				return ouc.Blocking;
			}
			return oue;
		}
	}

	public bool tx() {
		return Q();
	}
	/// <summary>
	/// When ovi already holds decoded data, that data is delivered without a socket read and the
	/// next receive is scheduled through Ly. Otherwise raw data is read into ovj from its start.
	/// </summary>
	public override void mo() {
		if(!oum) {
			return;
		}
		int length = i();
		if(length > 0) {
			oum = false;
			byte[] buffer = ouh;
			int offset = oul;

			if(ovi != null) {
				if(ovi.Aq()) {
					int decoded = ovi.sB(buffer, offset, length);
					this.m.i(1, buffer, offset, decoded);
					oul = V(oul, decoded);
					oum = true;
					Ly();
					return;
				} else {
					buffer = ovj;
					offset = 0;
					length = ovj.Length;
				}
			}
			try {
				// The socket is passed as AsyncState so that OnReceive can drop completions from a
				// socket that has since been replaced.
				ouc.BeginReceive(buffer, offset, length, SocketFlags.None, this.receiveCallback, ouc);
			} catch (Exception e) {
				FI(new XOr(e));
				try {
					if (ouq && tx()) {
						our = true;
					} else {
						sx(false, false);
					}
				} catch {}
			}
		}
	}
	public void LB(byte[] data) {
		if((data == null)||(data.Length == 0)||(!j())) {
			return;
		}
		try {
			ouc.Send(data, 0, data.Length, SocketFlags.OutOfBand);
		} catch (Exception e) {
			string message = "Error sending TCP urgent data: " + e.Message;
			throw new XOr(0, message);
		}
	}

	public override void sP(byte[] data, int offset, int length, int mode, bool blocking) {
		ouf = 0;
		try {
			oun = true;
			ouo = XOj.Y();
			Socket socket = this.ouc;
			int lengthToSend = length;
			while (lengthToSend > 0) {
				lock(omw) {
					// Poll takes microseconds, so C = 1000 checks writability for 1 ms per pass.
					// Between passes it waits E ms through FZ, or through ts() when E is not
					// positive. Comparing ouc with the socket captured at entry stops the wait if
					// the connection is replaced or dropped.
					while ((oup == null) && blocking && ouc != null && ouc == socket) {
						//Git Issue #48 - resolve deadlock by checking for connection status
						if (ouc.Poll(this.C, SelectMode.SelectWrite)) break;
						if (this.E > 0) this.m.FZ(this.E);
						else this.m.ts();
					}
					if (oup != null) {
						throw oup;
					}
					this.e();
					//Git Issue #48 - resolve deadlock by checking for connection status
					if (ouc != socket || ouc == null) {
						throw new XOr(1117, "Action impossible while not connected.");
					}
				}
				try {
					int sent = ouc.Send(data, offset, lengthToSend, SocketFlags.None);
					this.m.O(sent);

					if (mode != 1) {
						byte[] sentData;
						// The comparison is with the whole array, not with the requested length,
						// so a full send of a whole array is passed on without a copy. Any partial
						// send is copied out from the current offset.
						if (sent < data.Length) {
							sentData = XOV.i(data, offset, sent);
						} else {
							sentData = data;
						}
						sZ(sent, sentData);
					}

					ouf += sent;
					offset += sent;
					lengthToSend -= sent;
					lock(omw) {
						ovd = Ytd.U();
						ova += sent;
					}
					if (!blocking) break;
				} catch (Exception ie) {
					int errCode = -1;
					if (ie is SocketException) { /* Usually comes from Send */
						errCode = XOr.W(ie);
					}
					// WSAEWOULDBLOCK is not treated as a failure. A WaitForSend worker polls for
					// writability. A non-blocking caller gets error 135 at once; a blocking caller
					// waits here until the worker sets oud.
					if (errCode != 10035) { /* If it is not WSAEWOULDBLOCK */
						XOr e = new XOr(ie);

						lock (omw) {
							oun = false;
							if (ouc != null && ouc.Connected) {
								this.mE(); //Git Issue #48 - make sure Disconnect is done in thread previously locked
								Lg(e);
							}
						}

						throw e;
					} else {
						lock (omw) {
							PendingSend pending = new PendingSend(ouc, blocking);
							ThreadPool.QueueUserWorkItem(this.sendWaitCallback, pending);

							if (!blocking) {
								this.z();
								throw new XOr(135, "Operation would block.");
							}
							while (!(bool)this.oud) {
								try {
									this.m.ts();
								} catch (Exception inte) {
									// Clearing Blocking tells the still-queued WaitForSend worker
									// that nobody waits for it any more, so it uses FZ and mK
									// instead of only waking this thread.
									pending.Blocking = false;
									throw inte;
								}
							}
							this.oud = false;
						}
					}
				}
			}
			this.oud = true;
		} finally {
			oun = false;
			ouo = null;
		}
	}
	/// <summary>
	/// A socket preset in L is used as it is. Otherwise a remote address is required, and a missing
	/// local address becomes the wildcard of the chosen family.
	/// </summary>
	protected override void mP() {
		this.m.oms = null;
		ouk = ouj = oul = 0;
		this.N = 0;
		if(this.remoteAddress == null) {
			if(this.m.nB()) {
				throw new XOr(102, "The FirewallHost address is invalid.");
			} else {
				throw new XOr(102, "The RemoteHost address is invalid.");
			}
		}
		if(this.localAddress == null) {
			this.localAddress = useIPv6 ? IPAddress.IPv6Any : IPAddress.Any;
		}
		if (this.localAddress == IPAddress.IPv6Any && !useIPv6) {
			this.localAddress = IPAddress.Any;
		} else if (this.localAddress == IPAddress.Any && useIPv6) {
			this.localAddress = IPAddress.IPv6Any;
		}

		if (this.L != null) {
			ouc = this.L;
			this.L = null;
		} else {
			// In Both mode a cached result is reused when Prepare reports ready. Otherwise an IPv6
			// connect is tried synchronously. If that fails, both hosts are resolved again for
			// IPv4; a failure there is swallowed and the earlier addresses are kept.
			if (LP() == (int)IPVersion.Both) //happyeyeballs
			{
				this.m.FireLog(3, "HappyEyeballs: Local Address: " + this.localHost + ", Remote Address: " + this.remoteHost, "Info");

				happyEyeballs.Prepare(this.localHost, this.remoteHost);

				if (happyEyeballs.IsReady()) {
					// Switch remote and local if we are using IPv6
					if (happyEyeballs.GetRemoteAddress() != null) {
						this.remoteAddress = happyEyeballs.GetRemoteAddress();
						this.localAddress = happyEyeballs.GetLocalAddress();
					}

					this.m.FireLog(3, "HappyEyeballs: Connect to remote host with " 
						+ (happyEyeballs.IsIPv6() ? "IPv6" : "IPv4"), "Info");
				} else {//unable to connect with IPv6
					ouc = happyEyeballs.Connect(this.localPort, this.remotePort, Lg());
					if (ouc == null) {
						this.m.FireLog(3, "HappyEyeballs: Failed to connected to remote host with IPv6", "Info");

						//Git Issue #50 - failed on HappyEyeballs
						try{
							//For fall back to IPv4, we need to use IPv4 of local address
							IPAddress fallbackLocalAddress = XOV.JZ(localHost) ? IPAddress.Any : XOj.W(localHost, false);
							IPAddress fallbackRemoteAddress = XOj.W(remoteHost, false);

							this.remoteAddress = fallbackRemoteAddress;
							this.localAddress = fallbackLocalAddress;
						}catch(Exception){
							//Swallow it
						}												
					} else {
						this.m.FireLog(3, "HappyEyeballs: Connected to remote host with IPv6 successfully", "Info");
					}

				}
			}

			// A socket already connected by HappyEyeballs.Connect is kept. Only a missing or
			// unconnected socket is replaced by a new one in the remote address family.
			if (ouc == null || (!ouc.Connected)) {
				ouc = new Socket(this.remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			}

			if (Lg()) {
				ouc.SetSocketOption(SocketOptionLevel.Socket, 
					SocketOptionName.ReuseAddress, 1);
			}
		}
		/* asynchronously connect to the remote host, so that we
		   don't block the application before we even try to do anything */
		if (!ouc.Connected) {
			// The connect runs on the thread pool so that this call does not block. An already
			// connected socket goes straight to OnConnected.
			ThreadPool.QueueUserWorkItem(connectCallback, ouc);
		} else {
			OnConnected(ouc);
		}
	}


	/// <summary>
	/// This runs on the thread pool. It only proceeds if its socket is still ouc. Errors are stored
	/// in oup and surfaced by OnConnected through b(oup).
	/// </summary>
	private void ConnectWorker(Object state) {
		lock(omw) {
			if(state != ouc) {
				return;
			}
			// While connecting is true, mE does not call Shutdown on the unconnected socket.
			connecting = true;
		}

		try {
			if (!ouc.Connected) {
				if (localPort == 0 && ty()) {
					bool bound = false;
					// The automatic local port starts between 512 and 811 and counts upward,
					// giving up at 999. For example, Ytd.U() % 300 = 250 tries 762 through 999,
					// which is 238 attempts.
					int port = 512 + (int)(Ytd.U() % 300);
					while (!bound && port < 1000) {
						try {
							ouc.Bind(new IPEndPoint(localAddress, port));
							bound = true;
						} catch (SocketException) {
							m.O(0);
						}
						port++;
					}
					if (!bound) oup = new XOr(5001, "All addresses are in use at this moment.");
				} else {
					try {
						ouc.Bind(new IPEndPoint(localAddress, localPort));
					} catch(Exception e) {
						if (XOh.e() && this.localPort == 0) {
							// exception was likely caused by linux setting the localaddress and localport
							// so do nothing and ignore exception
						} else {
							if(localPort == 0)
								oup = new XOr(e, 5001,
									String.Format("Could not bind to LocalAddress ({0}). Error: {1}", localAddress, e.Message));
							else
								oup = new XOr(e, 5001,
									String.Format("Could not bind to LocalAddress or LocalPort ({0}:{1}). Error: {2}", localAddress, localPort,  e.Message));
						}
					}
				}
				// Connect is only attempted if binding did not record an error.
				if (oup == null) {
					try {
						ouc.Connect(new IPEndPoint(remoteAddress, remotePort));
					} catch(Exception e) {
						oup = new XOr(e, 700, "Connection failed: " + e.Message);
					}
				}
			}
			/* make room for the incoming data: */
			oui = (m.bW) ? new byte[ouh.Length] : null;

			OnConnected(ouc);

		} catch {}

		// Success records ready and the family actually used, so the next mP with the same hosts
		// skips the IPv6 attempt. Failure clears the cached host names, so the next Prepare
		// evaluates again.
		if (LP() == (int)IPVersion.Both) { // happyeyeballs
			if (oup == null) {
				happyEyeballs.SetReady(true);
				happyEyeballs.SetIPv6(remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);

				m.FireLog(3, "HappyEyeballs: Connected to remote host with " 
					+ (happyEyeballs.IsIPv6() ? "IPv6" : "IPv4") + " successfully", "Info");
			}else {
				m.FireLog(3, "Failed to connect to the remote host", "Info");
				happyEyeballs.Reset();
			}
		}
	}
	/// <summary>
	/// Each option is applied on its own. When setting one fails, its field is reloaded from the
	/// socket so that the getters report what is really in effect.
	/// </summary>
	private void ApplySocketOptions() {
		ouc.Blocking = oue;
		try {
			ouc.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, tcpDebug ? 1 : 0);
		} catch {
			/* socket opt. requires permission of ADMINISTRATORS or POWER USERS. If we can't
			   do the mod, query its current value and use that setting. */
			try {
				tcpDebug = ((int)ouc.GetSocketOption(SocketOptionLevel.Tcp,
					SocketOptionName.Debug) == 1);
			} catch { }
		}
		
		try {
			LK(keepAlive);
		} catch {
			try {
				keepAlive = ((int)ouc.GetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.KeepAlive) == 1);
			} catch { }
		}
		try {
			// Sizes of 2048 or less are never applied and the socket keeps its default.
			if (recvBufferSize > 2048) { // This will fail if we are already shutdown
				ouc.SetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.ReceiveBuffer, recvBufferSize);
			}
		} catch {
			try {
				recvBufferSize = (int)ouc.GetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.ReceiveBuffer);
			} catch { }
		}
		try {
			if (sendBufferSize > 2048) { // This will fail if we are already shutdown
			ouc.SetSocketOption(SocketOptionLevel.Socket,
				SocketOptionName.SendBuffer, sendBufferSize);
			}
		} catch {
			try {
				sendBufferSize = (int)ouc.GetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.SendBuffer);
			} catch { }
		}
		LingerOption lingerOption = null; // we could use the default, but this is explicit
		try {
			if(linger) {
				if(lingerTime == 0) {
					lingerOption = new LingerOption(false, 0);
				} else {
					lingerOption = new LingerOption(true, lingerTime);
				}
			} else {
				lingerOption = new LingerOption(true, 0);
			}
			ouc.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
		} catch { /* e.g. could get 'socket shutdown' exception if there was an exception that
			      set the protocol to disconnecting, this would cause the 'new lingeroption'
			      above to fail */ }
	}
	/// <summary>
	/// Receive is shut down first, then any send still in progress is allowed to finish, then send
	/// is shut down and the socket closed. While a connect is still running on an unconnected
	/// socket, both shutdowns are skipped and only Close is done.
	/// </summary>
	protected override void mE() {
		oum = oug = false;
		if (ouc != null) {
			if (!connecting || ouc.Connected) { // Git Issue #21
				try {
					ouc.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
				} catch(Exception e) {
					// ALLOW exception, likely could be socket not connected, and it could be many
					// other things
					FI(new XOr(e));
				}
				//Git Issue #48 - Wait for the write event if its already shutdown.
				while (this.oun && this.N != 0 && this.N != 2) {
					// When mE runs on the thread that is itself inside sP (the disconnect at the
					// send error path), waiting for oun to clear would never end. This check
					// breaks out instead.
					if (this.ouo == XOj.Y()) break;
					this.m.ts();
				}
				try {
					ouc.Shutdown(System.Net.Sockets.SocketShutdown.Send);
				} catch(Exception e) {
					// ALLOW exception, likely could be socket not connected, and it could be many
					// other things
					FI(new XOr(e));
				}
			}
			try {
				ouc.Close();
			} catch(Exception e) {
				// ALLOW exception, shouldn't cause timing issues with
				// async sockets because all async operations have ended already,
				// due to ouc being null already

				// user should be notified of anything that interferes with tearing
				// down the socket
				FI(new XOr(e));
			}
			ouc = null;
		}
		ouj = ouk = oul = 0;
		N = 0;
	}

	private void ResolveLocalHost(Object state) { 
		lock(omw) {
			if(state != this.localLookupToken) {
				return;
			}
			try {
				IPHostEntry hostEntry = Dns.GetHostEntry(this.localHost);

				/* fail-safe in case no address of the preferred family is found */
				this.localAddress = hostEntry.AddressList[0];

				for (int i = 0; i < hostEntry.AddressList.Length; i += 1) {
					if ((int)hostEntry.AddressList[i].AddressFamily ==
						(useIPv6 ? 23/*AF_INET6*/ : 2 /*AF_INET*/)) {
						this.localAddress = hostEntry.AddressList[i];
						break;
					}
				}
			} catch(Exception e) {
				this.m.oms = new XOr(e);
			}

			// Clearing the token stops any further callbacks, and XOj.U wakes the thread waiting
			// in tN.
			this.localLookupToken = null;
			XOj.U(omw);
		}
	}

	private void ResolveRemoteHost(Object state) {
		lock(omw) {
			if(state != this.remoteLookupToken) {
				return;
			}
			try {
				IPHostEntry hostEntry = Dns.GetHostEntry(this.remoteHost);

				/* fail-safe in case no address of the preferred family is found */
				this.remoteAddress = hostEntry.AddressList[0];

				for (int i = 0; i < hostEntry.AddressList.Length; i++) {
					if ((int)hostEntry.AddressList[i].AddressFamily ==
						(useIPv6 ? 23/*AF_INET6*/ : 2 /*AF_INET*/)) {
						this.remoteAddress = hostEntry.AddressList[i];
						break;
					}
				}
				// This is the same Auto-mode family rule as in tC, applied after DNS resolution.
				if (ipVersion == (int)IPVersion.Auto) {
					useIPv6 = (this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
					// if the local IPAddress doesn't match the remote, then it is no good
					if (this.localAddress != null && this.localAddress.AddressFamily != this.remoteAddress.AddressFamily) this.localAddress = null;
				}
			} catch (Exception e) {
				this.m.oms = new XOr(e);
			}
			XOj.U(omw); /* signal completion of lookup */
		}
	}

	/// <summary>
	/// The completion arrives on a pool thread, so the cultures configured on m are applied to it
	/// first. Culture errors are ignored.
	/// </summary>
	private void OnReceive(IAsyncResult result) {
		lock(omw) {
			try {
				if (!(XOV.JZ(this.m.d()))) {
					System.Threading.Thread.CurrentThread.CurrentUICulture = new
						CultureInfo(this.m.d());
				}

				if (!(XOV.JZ(((XCB)this.m).V()))) {
					System.Threading.Thread.CurrentThread.CurrentCulture = new
						CultureInfo(((XCB)this.m).V());
				}
			} catch { }

			/* don't change the socket handle: */
			if(result.AsyncState != ouc) {
				return;
			}

			int length = 0;
			try {
				length = ouc.EndReceive(result);
			} catch (Exception e) {
				/* usually not important: the socket will be closed momentarily */
				if (Ls()) {
					if (e is SocketException) {
						int errorCode = XOr.W(e);
						// With Ls() set, aborts and resets are not reported while no send is in
						// progress. A zero length is still passed to W.
						if ((errorCode != 995 /* operation aborted */) &&
							(errorCode != 10052 /* WSAENETRESET */) &&
							(errorCode != 10053 /* WSAECONNABORTED */) &&
							(errorCode != 10054 /* WSAECONNRESET */)) {
							// pass the exception forward as normal.
						} else {
							//Git Issue #48 - resolve deadlock with message
							if (!this.oun) e = null;
						}
					}
				}
				if(e != null) oup = new XOr(e);	
			}
			// W is called on failure too, with length 0.
			W(length);
		}//lock
	}
	
	
	/// <summary>
	/// Polls for writability for 1 ms per pass and exits quietly if the socket was replaced or
	/// closed. A blocking sender is woken through oud. For a non-blocking one, mK is called
	/// instead.
	/// </summary>
	private void WaitForSend(object state) {

		PendingSend pending = (PendingSend)state;
		object socket = pending.Target;

		lock (omw) {
			while (!(bool)this.oud) {
				if (ouc == null || socket != ouc) { // Git Issue #48
					return;
				}
				try {
					this.oud = ouc.Poll(1000, SelectMode.SelectWrite);
					XOj.b(omw, 10);
					if (!pending.Blocking) {
						this.m.FZ(1);
					}
				} catch { } // socket must be closed already.
			}
			if (socket != ouc) { // Git Issue #48
				return;
			}
			oud = true;
			if (!pending.Blocking) {
				mK();
			}
			XOj.U(omw);
		}
	}

	/// <summary>
	/// On success, N = 1, oud = true and oum = true open the connection for sends and receives. On
	/// failure the stored reason in oup is handed to b and then cleared.
	/// </summary>
	private void OnConnected(object state) {
		try {
			lock(omw) {

				connecting = false;
				if ((ouc != null) && (ouc.Connected)) {
					/* before returning, set all socket options, quietly
					   attempting to guess current value of any options
					   we can't set: */
					ApplySocketOptions();
					this.N = 1; //Git Issue #48
					this.oud = true;//Git Issue #48
					this.oum = true;
					try {
						p();
					} catch (XOr xea) {
						if (xea.i() == 303 && this.m.i().Length > 0 && !System.IO.File.Exists(this.m.i())) {
							// shutdown socket
							try {
								S();
							} catch {}
							// file not found, but also release control from launcher, because we 
							// can't return an exception for this.
							b(xea);
							return;
						} else {
							try {
								S();
							} catch {}
							b(xea);
							return;
						}
					}

					// p() may have replaced the socket, in which case the next receive must not be
					// scheduled on it.
					if(state != ouc) {
						return;
					}
					Ly();
				} else {
					/* return the supposedly reason for not being connected: */
					S();
					b(oup);
					oup = null;
				}
				XOj.U(omw);
			}
		} catch { }
	}

	/// <summary>
	/// This is the work item passed to WaitForSend. The target socket lets the worker detect that
	/// the socket was replaced.
	/// </summary>
	private sealed class PendingSend {
		public object Target = null;
		public bool Blocking = false;
		public PendingSend(object target, bool blocking) {
			this.Target = target;
			this.Blocking = blocking;
		}
	}

	/// <summary>
	/// This caches, per pair of local and remote host names, whether a connection is ready and
	/// which family and addresses to use.
	/// </summary>
	private sealed class HappyEyeballs {
		private string localHostName = "";
		private string remoteHostName = "";
		private int connectTimeout = 300; // connection timeout in milliseconds
		private bool ready = false;
		private bool ipv6 = false;
		public IPAddress localAddress = null;
		public IPAddress remoteAddress = null;

		public bool IsReady() { return ready; } // Returns true if a IPv6 socket was built successfully
		public void SetReady(bool value) { ready = value; } // Marks the IPv6 socket connected
		public bool IsIPv6() { return ipv6; } // Return true if IPv6, false if IPv4
		public void SetIPv6(bool value) { ipv6 = value; } // Mark the type of socket
		public IPAddress GetLocalAddress() { return localAddress; }
		public IPAddress GetRemoteAddress() { return remoteAddress; }

		/// <summary>
		/// Work is redone only when the host names change. A literal address on either side makes
		/// the pair ready, with the family taken from the remote address. Host names alone leave it
		/// not ready with ipv6 set, so an IPv6 connect is tried.
		/// </summary>
		public void Prepare(string local, string remote) {//Compare the connection final ip address.
			if (!localHostName.Equals(local) || !remoteHostName.Equals(remote)) { //reset to the final connection IP address.
				localHostName = local;
				remoteHostName = remote;
				localAddress = null;
				remoteAddress = null;
				// An empty local host counts as neither family.
				bool local_ipv4 = local.Length == 0 ? false : IsIPv4Address(local); 
				bool local_ipv6 = local.Length == 0 ? false : IsIPv6Address(local);
				bool remote_ipv4 = IsIPv4Address(remote);
				bool remote_ipv6 = IsIPv6Address(remote);

				if (local.Length == 0 && (remote_ipv4 || remote_ipv6)) {
					ready = true;
					ipv6 = remote_ipv6;
				} else if (local.Length > 0 && (local_ipv4 || local_ipv6 || remote_ipv4 || remote_ipv6)) {
					ready = true;
					ipv6 = remote_ipv6;
				} else {
					ready = false;
					ipv6 = true;
				}
			}
		}
		public void Reset() {//Try to connect only with IPv4.
			ready = false;
			ipv6 = false;
			localHostName = "";
			remoteHostName = "";
		}
		/// <summary>
		/// Binds to the resolved local address, or to IPv6Any when there is no local host name, and
		/// connects synchronously. On success the addresses are cached and ready is set. Any
		/// failure yields null, and ready keeps its earlier value.
		/// </summary>
		public Socket Connect(int localPort, int remotePort, bool reuse) {
			IPAddress local = IPAddress.IPv6Any;
			IPAddress remote = null;
			try {
				if (!XOV.JZ(localHostName)) {
					local = XOj.W(localHostName, true);
				}
				remote = XOj.W(remoteHostName, true);

				Socket xs = new Socket(remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				if (reuse) {
					xs.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
				}
				xs.Bind(new IPEndPoint(local, localPort));
				xs.Connect(new IPEndPoint(remote, remotePort));

				ipv6 = true;
				ready = true;
				localAddress = local;
				remoteAddress = remote;

				return xs;
			} catch (Exception) {
				ipv6 = false;
				return null;
			}
		}

		//Return true if the IP address format is IP v6.
		private bool IsIPv6Address(string text) {
			if (text.Length == 0) return false;
			IPAddress address = null;
			if (!IPAddress.TryParse(text, out address)) return false;
			return (address.AddressFamily == AddressFamily.InterNetworkV6);
		}

		//Return true if the IP address format is IPv4.
		private bool IsIPv4Address(string text) {
			if (text.Length == 0) return false;
			IPAddress address = null;
			if (!IPAddress.TryParse(text, out address)) return false;
			return (address.AddressFamily == AddressFamily.InterNetwork);
		}
	}
}
}
