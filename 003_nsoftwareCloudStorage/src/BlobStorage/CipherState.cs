namespace BlobStorage
{
	/// <summary>
	/// One direction of the async TLS engine's records (as TlsRecordContext is for TlsConnection): its cipher
	/// suite with its keys, the fixed IV, the sequence number and whether the negotiated keys are in use.
	/// </summary>
	internal sealed class CipherState
	{
		public CipherSuite N = null;

		private byte[] fixedIv = Defaults.bbw;
		internal bool active = false;

		// whether the negotiated keys are in use
		public bool m()
		{
			return active;
		}

		// the cipher key and IV of this direction
		public void Ov(byte[] key, byte[] iv)
		{
			N.SetKey(key, iv);
		}

		// the TLS 1.3 finished key of this direction
		public void pO(byte[] key)
		{
			N.SetLocalKey(key);
		}

		// the fixed (implicit) IV of this direction
		public void pg(byte[] iv)
		{
			fixedIv = iv ?? Defaults.bbw;
		}
	}
}
