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
	}
}
