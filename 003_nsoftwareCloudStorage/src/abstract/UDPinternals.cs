/*
 * Frames a socket's traffic into length-prefixed messages and exposes it through a settings-driven
 * component. Xqs sends each payload with a 4-byte length prefix, reconnecting when the socket's
 * remote host or port changes. It rebuilds messages from incoming bytes, keeping one buffer per
 * sender, and hands each complete payload to the socket's sx. XqU handles three settings,
 * UseConnection, AcceptData and DataToSend, and passes received data and errors to its Xqn owner.
 */
using System;
using System.Collections;

namespace cs220J {
	internal sealed class Xqs : XCK {
		
        private XqC mcSocket = null;
        private XqK listener = null;
		
		private Hashtable receiveBuffers = new Hashtable();
		private bool active = false;
	
		public Xqs(object owner, object settings, XqC socket) : base(null, settings) {
            mcSocket = socket;

            // Errors reach a listener only when the owner is an XqK; otherwise M discards them.
            if(owner is XqK) {
                listener = (XqK)owner;
            }
            
		}

		public bool i() {
			return this.active;
		}

        /// <summary>
        /// Activating twice throws error 104. Every call replaces receiveBuffers, so any partly
        /// received messages are dropped. Deactivating also disconnects.
        /// </summary>
        public void f(bool value) {
			if(this.i() && value) {
				throw new XOr(104,"Control is already Active.");
			}
			this.active = value;
			
			receiveBuffers = new Hashtable();
			
			if(!value) SetConnected(false);
		}

        public void Q(byte[] data, int length){

            // Null or zero-length sends are ignored, so an empty frame is never written.
            if (data == null || length == 0)
                return;

            // calculate and add the length prefix bytes
            byte[] ack = XOV.JM(length);
            data = XOV.og(ack, data);

            // The count now covers the prefix plus the payload, e.g. a 10-byte payload becomes 14
            // bytes.
            length += 4;

            string remoteHost = mcSocket.bj();
            int remotePort = mcSocket.bp();

			this.FZ(0);

			// An open connection is kept unless the socket's remote endpoint differs from the
			// current one. In that case it disconnects and reconnects to the new target.
			if(this.tt()) {
				if(!(this.rX().Equals(remoteHost)) || (this.rh() != remotePort)) {
					this.SetConnected(false);
					this.iM(remoteHost);
					this.@in(remotePort);
					this.SetConnected(true);
				}
			} else {
				// On the first send, the local binding is copied from the socket before
				// connecting.
				this.ts(this.mcSocket.bQ()); //LocalPort
                this.to(this.mcSocket.bN()); //LocalHost
                this.iM(remoteHost); 
                this.@in(remotePort); 
				this.SetConnected(true);
			}

            this.sC(data, 0, length);
		}

		private void SetConnected(bool value) {
			// Fy is set to 60 only while the connection state changes, then set from the socket's
			// n().
			Fy(60);
            this.tK(value);
			Fy(mcSocket.n());
		}

        private void ProcessDatagram(byte[] data, string host, int port)
        {
            // Buffers are keyed by "host:port", so bytes from different peers never mix.
            string remoteKey = host + ":" + port.ToString();
            XOq buffer = null;

            if (!receiveBuffers.ContainsKey(remoteKey))
            {
                buffer = new XOq();
                XOj.U((IDictionary)receiveBuffers, (object)remoteKey, (object)buffer);
            }
            else
            {
                buffer = (XOq)XOj.i((IDictionary)receiveBuffers, (object)remoteKey);
            }

            buffer.X(data);

            int length = XOV.e(buffer.Q(), 0, 4);
            // A negative decoded length discards this sender's buffer.
            if (length < 0)
            {
                receiveBuffers.Remove(remoteKey);
                return;
            }
            // At most one message is delivered per call. Its payload starts after the 4 prefix
            // bytes, and length+4 bytes are then removed from the buffer.
            if ((buffer.U()) >= length)
            {
                mcSocket.sx(buffer.ii(4), host, port);
                buffer.l(0, length + 4);
            }
        }
        public override void sv(int code, string text) {
		}
		
		public override void sg(byte[] data, bool connected) {
            // Incoming bytes are attributed to the currently connected remote endpoint.
            ProcessDatagram(data, this.rX(), this.rh());
		}
		
		public override void sI(int code, string text){
		}
		
		public override void FireError(int code, string description) {
			M(code,description);
		}
		
		public override void tA() {
		}
		
		public override void FireSSLStatus(string message) {
		}
		
		public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		}
		
		public void M(int code,  string description) {
            if (listener != null) {
                listener.u(code,description);
            }
		}			
	}

	internal class XqU : Xqh {
		
		private Xqn owner;
		
		internal XqU(object component,  object settings):base(settings) {
			if(component is Xqn) {
				owner = (Xqn)component;
			}
		}

		protected override string NL() {
			return "";
		}

		protected override void Nm() {
			base.Nm();
		
			// Xqi.f runs after base setup only when pty or ptz is non-zero. NA calls it with the
			// first two arguments swapped, before base teardown.
			if(pty != 0 || ptz != 0) Xqi.f(null,puh,ref pua,pty, ref pub, ptz);
		}

		protected override void NA() {
			
			if(pty != 0 || ptz != 0) Xqi.f(puh,null,ref pua,pty, ref pub, ptz);

			base.NA();
		}

		protected internal override string Fh(XOi setting) {
            // For UseConnection and AcceptData, a true U() means a read that returns the current
            // value, and any other case writes and returns "". DataToSend can only be written;
            // reading it falls through to the base handler.
            if (setting.d("UseConnection"))
            {
                if (!setting.U())
                {
                    this.e(setting.e());
                    return "";
                }
                else
                {
                    return bW().ToString() ?? "";
                }
            }
            else if (setting.d("AcceptData"))
            {
                if (!setting.U())
                {
                    this.iU(setting.e());
                    return "";
                }
                else
                {
                    return bA().ToString() ?? "";
                }
            }
            else if (setting.d("DataToSend") && !setting.U())
            {
                byte[] myBytes = XOV.JC(setting.f());
                W(myBytes);
                return "";
            }
            else
            {
                return base.Fh(setting);
            }
		}
		
		public override void sx(byte[] data, string host, int port) {
            // Received data and NK notifications reach the owner only while oms is null.
            if (owner != null && oms == null) {
				owner.g(data,host,port);
			}
		}

        public override void FireError(int code, string description)
        {
            if (owner != null)
            {
                owner.u(code, description);
            }
        }
		
		public override void NK() {
            if (owner != null && oms == null)
            {
				owner.Q();
			}
		}
	}
}
