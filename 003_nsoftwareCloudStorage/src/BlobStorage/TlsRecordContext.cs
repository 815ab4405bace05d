namespace BlobStorage
{
	/// <summary>
	/// One direction of a TLS connection: its cipher suite, sequence number, fixed IV and whether it is active.
	/// </summary>
	internal sealed class TlsRecordContext
	{
		public CipherNames t = null;

		private long sequence = 0;
		private byte[] fixedIv = ProviderBase.EmptyBytes;
		private int compression = 0;
		private bool ticketsEnabled = true;
		internal bool active = false;

		// select the cipher suite by id
		public void H(int suite)
		{
			this.t = CipherNames.Create(suite);
			if (this.t == null)
			{
				throw new MailProtocolException(276, "Unsupported cipher suite: 0x" + suite.ToString("X4"));
			}
		}

		// switch to the negotiated keys: the sequence restarts at zero
		public void H()
		{
			this.active = true;
			this.sequence = 0;
		}

		public void S(CipherNames cipher)
		{
			this.t = cipher;
		}

		// compression method
		public void f(int method)
		{
			this.compression = method;
		}

		public int a()
		{
			return this.compression;
		}

		public void a(bool tickets)
		{
			this.ticketsEnabled = tickets;
		}

		// the sequence number of the next record
		public long f()
		{
			return this.sequence++;
		}

		// the fixed (implicit) IV of this direction
		public byte[] m()
		{
			return this.fixedIv;
		}

		internal void SetFixedIv(byte[] iv)
		{
			this.fixedIv = iv ?? ProviderBase.EmptyBytes;
		}
	}
}
