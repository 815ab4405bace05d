namespace BlobStorage
{
	/// <summary>
	/// What a TLS client keeps to resume a session: id, master (or resumption) secret, ticket and host.
	/// </summary>
	internal sealed class TlsResumableSession
	{
		private byte[] sessionId;
		private byte[] secret;
		private byte[] ticket = ProviderBase.EmptyBytes;
		private byte[] nonce = ProviderBase.EmptyBytes;
		private string host = "";
		private bool tls13 = false;
		private int cipherSuite = 0;
		private long ageAdd = 0;
		private long received = 0;
		private long lifetime = 0;

		public TlsResumableSession(byte[] sessionId, byte[] secret)
		{
			this.sessionId = sessionId ?? ProviderBase.EmptyBytes;
			this.secret = secret ?? ProviderBase.EmptyBytes;
		}

		public void SetHost(string host)
		{
			this.host = host ?? "";
		}

		// whether the session belongs to the host
		public bool IsForHost(string host)
		{
			return this.host.Equals(host ?? "", System.StringComparison.OrdinalIgnoreCase);
		}

		// whether there is something to resume with
		public bool CanResume()
		{
			if (this.lifetime > 0 && ByteSlicer.UnixSeconds() - this.received > this.lifetime)
			{
				return false;
			}
			return this.secret.Length != 0 && (this.sessionId.Length != 0 || this.ticket.Length != 0);
		}

		public byte[] GetSessionId() { return this.sessionId; }
		public byte[] GetSecret() { return this.secret; }
		public byte[] GetTicket() { return this.ticket; }
		public byte[] GetNonce() { return this.nonce; }
		public bool IsTls13() { return this.tls13; }
		public int GetCipherSuite() { return this.cipherSuite; }

		public bool HasSessionId(byte[] sessionId)
		{
			return ByteSlicer.AreEqual(this.sessionId, sessionId);
		}

		// obfuscated ticket age in milliseconds (RFC 8446, 4.2.11.1)
		public long ObfuscatedTicketAge()
		{
			return ((ByteSlicer.UnixSeconds() - this.received) * 1000L + this.ageAdd) & 0xFFFFFFFFL;
		}

		// a TLS 1.3 ticket
		public void SetTls13Ticket(byte[] sessionId, byte[] resumptionSecret, byte[] ticket, long lifetime, long ageAdd, byte[] nonce, string host, int cipherSuite)
		{
			this.sessionId = sessionId ?? ProviderBase.EmptyBytes;
			this.secret = resumptionSecret ?? ProviderBase.EmptyBytes;
			this.ticket = ticket;
			this.lifetime = lifetime;
			this.ageAdd = ageAdd;
			this.nonce = nonce;
			this.host = host ?? "";
			this.cipherSuite = cipherSuite;
			this.tls13 = true;
			this.received = ByteSlicer.UnixSeconds();
		}

		// a TLS 1.2 session ticket (RFC 5077)
		public void SetSessionTicket(byte[] sessionId, byte[] masterSecret, byte[] ticket, long lifetime, string host)
		{
			this.sessionId = sessionId;
			this.secret = masterSecret ?? this.secret;
			this.ticket = ticket;
			this.lifetime = lifetime;
			this.host = host ?? "";
			this.tls13 = false;
			this.received = ByteSlicer.UnixSeconds();
		}
	}
}
