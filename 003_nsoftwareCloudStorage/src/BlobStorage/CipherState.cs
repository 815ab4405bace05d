namespace BlobStorage
{
	/// <summary>
	/// One direction of the async TLS engine's records (as TlsRecordContext is for TlsConnection): its cipher
	/// suite with its keys, the fixed IV, the sequence number and whether the negotiated keys are in use.
	/// </summary>
	internal sealed class CipherState
	{
		public CipherSuite Suite = null;

		private byte[] fixedIv = Defaults.bbw;
		private long sequence = 0;
		private int compression = 0;
		private bool platformProvider = false;
		internal bool active = false;

		// whether the cipher comes from the platform's provider (CipherSuite.Create's server flag)
		public void SetPlatformProvider(bool platform)
		{
			platformProvider = platform;
		}

		// select the cipher suite by number
		public void SetCipherSuiteId(int suite)
		{
			Suite = CipherSuite.Create(suite, platformProvider);
			if (Suite == null)
			{
				throw new MailException(276, "Unsupported cipher suite: 0x" + suite.ToString("X4"));
			}
		}

		public void SetCipherSuite(CipherSuite suite)
		{
			Suite = suite.Instantiate(platformProvider);
		}

		// compression method
		public void SetCompression(int method)
		{
			compression = method;
		}

		public int GetCompression()
		{
			return compression;
		}

		// switch to the negotiated keys: the sequence restarts at zero
		public void Activate()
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
		public bool IsActive()
		{
			return active;
		}

		// the cipher key and IV of this direction
		public void SetKey(byte[] key, byte[] iv)
		{
			Suite.SetKey(key, iv);
		}

		// the MAC key of this direction (the TLS 1.3 finished key)
		public void SetMacKey(byte[] key)
		{
			Suite.SetMacKey(key);
		}

		// the fixed (implicit) IV of this direction
		public void SetFixedIv(byte[] iv)
		{
			fixedIv = iv ?? Defaults.bbw;
			Suite.SetLocalKey(fixedIv);
		}
	}
}
