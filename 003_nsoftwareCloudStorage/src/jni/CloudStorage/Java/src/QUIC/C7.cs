/*
 * XmB accepts incoming datagrams and routes each one, under a lock on omw, to an Xml connection
 * stored in L under the key "host:port". A sender with no entry gets a new connection only if the
 * packet is at least 1200 bytes long and the i hook leaves accept[0] true. XmO passes each
 * callback it receives on to a differently named method of its XjO owner, and does nothing when
 * the owner is not an XjO.
 */
using System;
using nsoftware.async;

namespace cs220J
{
	internal sealed class XmB : XqU
	{
		public override void sx(byte[] packet, String host, int port)
		{
			// For example, host "h" and port 443 give the key "h:443".
			String key = host + ":" + port.ToString();
			lock (omw) {
				Xml connection = null;
				if (!this.L.ContainsKey(key)) {
					// The length check applies only to unknown senders. Once a connection exists,
					// shorter packets are forwarded.
					if (packet.Length < 1200) {
						FireError(1009, "Ignore the QUIC initial packets that length < " + 1200.ToString());
						return;
					}
				
					// The connection is built before the accept check, and it is discarded without
					// being stored in L if the hook rejects it.
					connection = CreateConnection(key);
					bool[] accept = new bool[] { true };
					i(host, port, accept);
					if (!accept[0]) {
						return;
					}

					// The connection is stored before the first packet is forwarded, so later
					// packets from the same key reach it through X.
					XOj.U(L, key, connection);
					connection.sx(packet, host, port);
				}
				else {
					X(key).sx(packet, host, port);
				}
			}
		}

		protected internal override String Fh(XOi config)
		{
			return base.Fh(config);
		}

		/// <summary>
		/// X throws XOr with code 1008 when L has no entry for the id, and casts the entry to Xml
		/// otherwise.
		/// </summary>
		protected internal Xml X(String connectionId)
		{
			Object connection = XOj.i(L, connectionId);
			if (connection == null) {
				throw new XOr(1008, "Invalid connectionID.");
			}
			return (Xml)connection;
		}
		
		private Xml CreateConnection(String connectionId)
		{
			Xml connection = new Xml(null, new Object(), this, connectionId);
			return connection;
		}

		public void p(byte[] data, String host, int port)
		{
			iR(host);
			iN(port);
			l(data);
		}

		/// <summary>
		/// The body is empty, so accept[0] stays true and every long enough packet from a new
		/// sender is accepted.
		/// </summary>
		public void i(String host, int port, bool[] accept)
		{
		}
	}

	internal sealed partial class Xml : Xjm
	{
		public Xml(Object owner, Object syncRoot, XmB listener, String connectionId) : base(owner, syncRoot, listener)
		{
			u = "";
			u = connectionId;
		}
	}

	internal sealed partial class XmO : Xjm
	{
		/// <summary>
		/// u is set only when the owner is an XjO.
		/// </summary>
		public XmO(Object owner, Object syncRoot) : base(owner, syncRoot, null)
		{
			u = null;
			if (owner is XjO) {
				u = (XjO)owner;
			}
		}

		public override void oC(int code, String description)
		{
			if (u != null) u.oA(code, description);
		}

		public override void sy(String host, int port, String description)
		{
			if (u != null) u.sh(host, port, description);
		}

		public override void ow(int code, String description)
		{
			if (u != null) u.oN(code, description);
		}

		public override void FireError(int code, String description)
		{
			if (u != null) u.oJ(code, description);
		}

		public override void sZ(int code, String description, String detail)
		{
			if (u != null) u.sI(code, description, detail);
		}

		public override void Av(long streamId)
		{
			if (u != null) u.AB(streamId);
		}

		public override void Ag(long streamId)
		{
			if (u != null) u.Au(streamId);
		}

		public override void sA(long streamId, byte[] data, int offset, int length)
		{
			if (u != null) u.sm(streamId, data, offset, length);
		}

		public override void Ah(long streamId)
		{
			if (u != null) u.AD(streamId);
		}

		public override void AI(String message)
		{
			if (u != null) u.FireSSLStatus(message);
		}

		public override void sL(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept)
		{
			if (u != null) u.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}
	}
}
