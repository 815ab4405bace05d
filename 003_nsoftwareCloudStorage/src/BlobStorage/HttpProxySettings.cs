using System;

namespace BlobStorage {
	// A TLS session kept for resumption: the session id and the master secret it was made with.
	internal sealed class HttpProxySettings {
		private byte[] sessionId;
		private byte[] masterSecret;

		public HttpProxySettings(byte[] sessionId, byte[] masterSecret) {
			this.sessionId = sessionId;
			this.masterSecret = masterSecret;
		}

		public byte[] GetMasterSecret() {
			return masterSecret;
		}

		// ---- ClientHandshake: the host it belongs to, its ticket (TLS 1.2 session ticket or TLS 1.3 PSK)
		private byte[] ticket = Defaults.bbw;
		private byte[] nonce = Defaults.bbw;
		private string host = "";
		private bool tls13 = false;
		private int cipherSuite = 0;
		private long ageAdd = 0;
		private long received = 0;
		private long lifetime = 0;

		public void SetHost(string host) {
			this.host = host ?? "";
		}

		public void SetTicket(byte[] ticket, long lifetime, long ageAdd, byte[] nonce, string host, int cipherSuite, bool tls13) {
			this.ticket = ticket ?? Defaults.bbw;
			this.lifetime = lifetime;
			this.ageAdd = ageAdd;
			this.nonce = nonce ?? Defaults.bbw;
			this.host = host ?? "";
			this.cipherSuite = cipherSuite;
			this.tls13 = tls13;
			this.received = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
		}

		// whether the session belongs to the host
		public bool T(string host) {
			return this.host.Equals(host ?? "", StringComparison.OrdinalIgnoreCase);
		}

		// whether there is something to resume with (and its ticket has not expired)
		public bool V() {
			if (lifetime > 0 && DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - received > lifetime) return false;
			return masterSecret != null && masterSecret.Length != 0 && ((sessionId != null && sessionId.Length != 0) || ticket.Length != 0);
		}

		public byte[] J() { return sessionId; }
		public byte[] T() { return masterSecret; }
		public byte[] a() { return ticket; }
		public byte[] r() { return nonce; }
		public bool e() { return tls13; }
		public int o() { return cipherSuite; }

		// the obfuscated ticket age in milliseconds (RFC 8446, 4.2.11.1)
		public long U() {
			return ((DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond - received) * 1000L + ageAdd) & 0xFFFFFFFFL;
		}

		// the server resumes this session
		public bool TryResume(byte[] id) {
			return sessionId != null && id != null && ByteSlicer.AreEqual(sessionId, id);
		}
	}
}
