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
		private long sequence = 0;
		private int compression = 0;
		private bool platformProvider = false;
		internal bool active = false;

		// whether the cipher comes from the platform's provider (CipherSuite.Create's server flag)
		public void qj(bool platform)
		{
			platformProvider = platform;
		}

		// select the cipher suite by number
		public void qd(int suite)
		{
			N = CipherSuite.Create(suite, platformProvider);
			if (N == null)
			{
				throw new MailException(276, "Unsupported cipher suite: 0x" + suite.ToString("X4"));
			}
		}

		public void SetCipherSuiteId(int suite)
		{
			qd(suite);
		}

		public void SetCipherSuite(CipherSuite suite)
		{
			N = suite.Instantiate(platformProvider);
		}

		// compression method
		public void SetCompression(int method)
		{
			compression = method;
		}

		public int x()
		{
			return compression;
		}

		// switch to the negotiated keys: the sequence restarts at zero
		public void o()
		{
			active = true;
			sequence = 0;
		}

		// the sequence number of the next record
		public long NextSequence()
		{
			return sequence++;
		}

		// the fixed (implicit) IV of this direction
		public byte[] FixedIv()
		{
			return fixedIv;
		}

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

		// the MAC key of this direction (the TLS 1.3 finished key)
		public void pO(byte[] key)
		{
			N.SetMacKey(key);
		}

		// the fixed (implicit) IV of this direction
		public void pg(byte[] iv)
		{
			fixedIv = iv ?? Defaults.bbw;
			N.SetLocalKey(fixedIv);
		}

		public byte[] r()
		{
			return fixedIv;
		}

		public long U()
		{
			return NextSequence();
		}
	}
}
