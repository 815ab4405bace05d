namespace cs220U
{
	/// <summary>
	/// These are variable-length integers. The top two bits of the first byte select 1, 2, 4 or 8
	/// bytes, holding 6, 14, 30 or 62 value bits.
	/// </summary>
	internal sealed class Got : GFw
	{
		public Got()
		{
		}

		public Got(byte[] data) : base(data)
		{
		}

		/// <summary>
		/// This throws on negative values and returns -1 above 2^62 − 1.
		/// </summary>
		public static int b(long value)
		{
			if (value < 0L)
			{
				throw new GFF(-1, "Failed to write variable length integer: " + value);
			}
			if (value <= 63L)
			{
				return 1;
			}
			if (value <= 16383L)
			{
				return 2;
			}
			if (value <= 1073741823L)
			{
				return 4;
			}
			if (value <= 4611686018427387903L)
			{
				return 8;
			}
			return -1;
		}

		public void p(long value)
		{
			if (value >= 0L && value <= 63L)
			{
				Z((byte)value);
				return;
			}
			if (value >= 0L && value <= 16383L)
			{
				// For example, 300 is written as 0x41 0x2C.
				a((int)value >> 8 | 64);
				a((int)value & 255);
				return;
			}
			if (value >= 0L && value <= 1073741823L)
			{
				a((int)(value >> 24 & 255L) | 128);
				a((int)(value >> 16 & 255L));
				a((int)(value >> 8 & 255L));
				a((int)(value & 255L));
				return;
			}
			if (value >= 0L && value <= 4611686018427387903L)
			{
				a((int)(value >> 56 & 255L) | 192);
				a((int)(value >> 48 & 255L));
				a((int)(value >> 40 & 255L));
				a((int)(value >> 32 & 255L));
				a((int)(value >> 24 & 255L));
				a((int)(value >> 16 & 255L));
				a((int)(value >> 8 & 255L));
				a((int)(value & 255L));
				return;
			}
			throw new GFF(-1, "Failed to write variable length integer.");
		}

		/// <summary>
		/// This writes the encoded size as its own integer and then the value. l reads both and
		/// rejects a mismatch.
		/// </summary>
		public void S(long value)
		{
			int length = 8;
			if (value >= 0L && value <= 63L)
			{
				length = 1;
			}
			else if (value >= 0L && value <= 16383L)
			{
				length = 2;
			}
			else if (value >= 0L && value <= 1073741823L)
			{
				length = 4;
			}
			else if (value >= 0L && value <= 4611686018427387903L)
			{
				length = 8;
			}
			else
			{
				throw new GFF(-1, "Invalid variable length integer.");
			}
			p(length);
			p(value);
		}

		public long H(int[] lengthOut)
		{
			long value = (long)(this.H() & 255);
			// The length here is always 1, 2, 4 or 8.
			int length = 1 << ((int)(value & 192L) >> 6);
			value &= 63L;
			if (lengthOut != null && lengthOut.Length != 0)
			{
				lengthOut[0] = length;
			}
			if (length == 1)
			{
				return value;
			}
			if (length == 2)
			{
				return value << 8 | (long)(this.H() & 255);
			}
			if (length == 4)
			{
				return value << 24 | (long)this.AA();
			}
			if (length == 8)
			{
				return value << 56 | this.dI(7);
			}
			throw new GFF(-1, "Failed to decode variable length integer.");
		}

		public long N()
		{
			return this.H(null);
		}

		public long l()
		{
			int expectedLength = (int)this.N();
			int[] length = new int[1];
			long result = this.H(length);
			if (expectedLength != length[0])
			{
				throw new GFF(-1, "Failed to decode length and variable length integer.");
			}
			return result;
		}

		public void M(long first, long value)
		{
			this.p(first);
			this.S(value);
		}

		/// <summary>
		/// An empty array writes only the prefix 0.
		/// </summary>
		public void M(byte[] data)
		{
			this.p((long)data.Length);
			if (data.Length != 0)
			{
				this.p(data);
			}
		}

		public override void Xd()
		{
			this.L = 0;
			this.pba = 0;
		}
	}
}
