/*
 * Routes incoming datagrams to one connection per remote peer, keyed by "host:port". New peers are
 * accepted only when their first datagram is at least 1200 bytes and the allow check passes.
 * EventRelay forwards connection callbacks to an owning QuicConnectionBase, mapping protocol
 * negotiation and TLS messages onto its SSL events.
 */
namespace BlobStorage {
	internal sealed partial class QuicPacketRouter : ChannelTransport {
		public override void ReceiveData(byte[] u, string y, int z) {
			// For example, host h and port 4433 give the key "h:4433", which is also stored as
			// that connection's connectionId.
			string str = y + ":" + z;
			// Lookup, creation and insertion happen under one lock, so two datagrams from the same
			// new peer cannot both register a connection.
			lock(SyncRoot) {
				QuicConnection3 cc;
				if(!connections.ContainsKey(str)) {
					// A datagram from an unknown peer that is shorter than 1200 bytes is reported
					// with error 1009 and dropped; no connection is stored.
					if(u.Length < 1200) {
						FireError(1009, "Ignore the QUIC initial packets that length < " + 1200);
						return;
					}
					cc = CreateConnection(str);
					bool[] bool_0 = new bool[] {true};
					CheckConnectionAllowed(y, z, bool_0);
					// If the check clears the flag, the new connection is not stored and the
					// datagram is discarded. CheckConnectionAllowed as written returns without
					// changing the flag, so this never rejects.
					if(!bool_0[0]) return;
					PlatformUtil.SetDictionaryValue(connections, str, cc);
					cc.ReceiveData(u, y, z);
				}
				else {
					FindConnection(str).ReceiveData(u, y, z);
				}
			}
		}

        protected internal override string HandleRequest(ConfigEntry name) {
			return base.HandleRequest(name);
		}

		/// <summary>
		/// Throws 1008 instead of returning null when no connection is stored under the key.
		/// </summary>
		protected internal QuicConnection3 FindConnection(string str) {
			object obj = PlatformUtil.GetDictionaryValue(connections, str);
			if(obj == null) throw new MailProtocolException(1008, "Invalid connectionID.");
			return (QuicConnection3)obj;
		}

		private QuicConnection3 CreateConnection(string str) {
			QuicConnection3 cc = new QuicConnection3(null, new object(), this, str);
			return cc;
		}

		/// <summary>
		/// Records the sender as the remote endpoint before passing the bytes to ProcessData.
		/// </summary>
		public void HandlePacket(byte[] u, string str, int num) {
			SetRemoteHost(str);
			SetRemotePort(num);
			ProcessData(u);
		}

		public void CheckConnectionAllowed(string str, int num, bool[] bool_0) {
			return;
		}
	}

	internal sealed class QuicConnection3 : QuicConnection2 {
		public QuicConnection3(object o, object o2, QuicPacketRouter s, string str) : base(o, o2, s) {
			this.connectionId = "";
			this.connectionId = str;
		}
	}

	internal sealed partial class EventRelay : QuicConnection2 {
		/// <summary>
		/// The owner is set only when the first argument is a QuicConnectionBase; with any other
		/// argument, every callback below is ignored.
		/// </summary>
		public EventRelay(object o, object o2) : base(o, o2, null) {
			owner = null;
			if(o is QuicConnectionBase) owner = (QuicConnectionBase)o;
		}

		public override void OnCloseCompleted(int num, string str) {
			if(owner != null) owner.FireCloseCompleted(num, str);
		}

        public override void OnSettingChanged(string str, int num, string str2) {
			if(owner != null) owner.FireSettingChanged(str, num, str2);
		}

        public override void OnDisconnected(int num, string str) {
			if(owner != null) owner.FireDisconnected(num, str);
		}

		public override void FireError(int num, string str) {
			if(owner != null) owner.FireError(num, str);
		}

        public override void OnLog(int num, string str, string str_0) {
			if(owner != null) owner.FireLog(num, str, str_0);
		}
		public override void OnStreamOpened(long num) {
			if(owner != null) owner.FireStreamOpened(num);
		}
		public override void OnStreamFinished(long num) {
			if(owner != null) owner.FireStreamFinished(num);
		}
		public override void OnStreamDataReceived(long num, byte[] str, int num2, int num3) {
			if(owner != null) owner.FireStreamDataReceived(num, str, num2, num3);
		}
		public override void OnStreamClosed(long num) {
			if(owner != null) owner.FireStreamClosed(num);
		}

        public override void OnProtocolNegotiated(string str) {
			if(owner != null) owner.FireSSLStatus(str);
		}

        /// <summary>
        /// The bool array is passed through by reference, so a value the owner writes into it is
        /// visible to the caller.
        /// </summary>
        public override void OnTlsMessage(byte[] bytes, string str, string str2, string str3, bool[] bool_0) {
			if(owner != null) owner.FireSSLServerAuthentication(bytes, str, str2, str3, bool_0);
		}
	}
}
