/*
 * Wraps one accepted socket for ConnectionServer and turns the callbacks it receives into calls on
 * that server. Each call is tagged with this connection's ConnectionId so the server can find it
 * in its Connections table. Errors go to OnConnectionClosed, status codes to RemoveConnection,
 * received data to DataReceived, and TLS status, authentication and certificate-request callbacks
 * to the server's Send methods. The only local state is the keep-alive flag and handshakeState,
 * which lets NotifyData drop one specific four-byte chunk after UpdateFlags has set it.
 */
using System;

using System.Net.Sockets;

namespace BlobStorage 
{
	
	sealed class ClientConnection : ISslCertificateSettings, ICloneable, ITlsEvents
	{
		private ConnectionServer server = null;
        /// <summary>
        /// Nonzero only between UpdateFlags (when aY() is true) and the next NotifyData call, which
        /// always resets it to 0.
        /// </summary>
        private int handshakeState = 0;

        protected internal bool keepAliveEnabled = false;

		protected internal String ConnectionId = null;
		
		private byte[] pendingData = ProviderBase.EmptyBytes;


		//End of member variables

		internal ClientConnection(ConnectionServer owner, System.Net.Sockets.Socket socket, Object syncRoot, String connectionId):base(null,socket, syncRoot)
		{
			this.server = owner;
			this.ConnectionId = connectionId;
		}

		public void SetSubject(String pattern)
		{
			// When pqj.Nl() returns null the pattern is silently dropped.
			if ((pqj.Nl() != null))
				((TlsConnection)pqj.Nl()).SetHostPattern(pattern);
		}

		public String GetSubject()
		{
            // Falls back to "*" when pqj.Nl() is null, so the server's property lookup always gets
            // a string back.
            if ((pqj.Nl() != null))
                return ((TlsConnection)pqj.Nl()).GetHostPattern();
            else
                return "*";
		}

		//End of Outgoing Methods

		//Public Property implementations
		public override void SetKeepAlive(bool enabled)
		{
			this.keepAliveEnabled = enabled;
		}

		public override bool IsKeepAlive()
		{
			return this.keepAliveEnabled;
		}

        public void Transmit(IStreamAdapter stream)
        {
            base.HU(stream);
        }

        //End of Property implementations

        public override void UpdateFlags()
		{
			// 16 only serves as a nonzero marker; NotifyData tests nothing but handshakeState > 0.
			handshakeState = (aY()) ? 16 : 0;
		}

		//Event Delegations
		
		public override void NotifyError(int code, String description)
		{
			this.server.OnConnectionClosed(ConnectionId, code, description);
		}

		public override void NotifyDisconnect()
		{
			this.server.OnConnected(ConnectionId);
		}

		public override void NotifyData(byte[] data, bool isEndOfLine)
		{
			// While handshakeState is set, a chunk whose first four bytes are 20, 0, 0, 12 is
			// consumed without reaching the server. Shorter or different chunks are forwarded.
			// Both branches clear the state, so at most one chunk is swallowed per UpdateFlags
			// call.
			if (handshakeState > 0 && data.Length >= 4 && data[0] == 20 && data[1]==0 && data[2]==0 && data[3] == 12)
			{
				handshakeState = 0;
			}
			else 
			{
				handshakeState = 0;
				this.server.DataReceived(ConnectionId, data, isEndOfLine);
			}
		}

		public override void NotifyStatus(int code, String description)
		{
			this.server.RemoveConnection(ConnectionId, code, description);
		}

		public override void FireError(int code, String description)
		{
			this.server.OnError(ConnectionId, code, description);
		}

		public override void FireSSLServerAuthentication(byte[] certificate, String subject, String issuer, String status, bool[] accept)
		{
			this.server.SendSslAuthentication(ConnectionId, certificate, subject, issuer, status, accept);
		}

		public override void FireSSLStatus(String message)
		{
			this.server.SendStatus(ConnectionId, message);
		}

		/// <summary>
		/// The sourceId argument is ignored; the server always receives this connection's own ID.
		/// </summary>
		public void FireSslAuthentication(String sourceId, byte[] certificate, String subject, String issuer, String status, bool[] accept)
		{
			this.server.SendSslAuthentication(ConnectionId, certificate, subject, issuer, status, accept);
		}

		public void NotifyStatusText(String sourceId, String message)
		{
			this.server.SendStatus(ConnectionId, message);
		}

		public void FireSslCertRequest(String sourceId, String info, String details, int[] types, String[] items, String[] values, String[] extra)
		{
			this.server.SendSslCertRequest(ConnectionId, info, details, types, items, values, extra);
		}
		
		public Object Clone()
		{
			// Always throws error 702, so connections cannot be copied through ICloneable.
			throw new MailProtocolException(702, "Clone is not supported by Connection.");
		}
	}
}
