namespace cs220U
{
	/// <summary>
	/// ACK, types 2 and 3. T holds [low, high] pairs in descending order, and the first high is the
	/// largest acknowledged number.
	/// </summary>
	internal sealed class GoR : GoF
	{
		public GoR()
		{
			base.T = 2;
		}

		public override bool AX()
		{
			return false;
		}

		public override void wz(Got reader)
		{
			long high = reader.N();
			this.N = (int)reader.N();
			long rangeCountValue = reader.N();
			int firstRange = (int)reader.N();
			// Each extra range takes at least two bytes, so a count above half the remaining bytes
			// cannot be valid.
			if (rangeCountValue < 0L || rangeCountValue > (long)(reader.I() / 2))
			{
				throw new GFF(-1, "Invalid ACK range count: " + rangeCountValue);
			}
			int rangeCount = (int)rangeCountValue;
			this.T = new long[2 + rangeCount * 2];
			long low = high - (long)firstRange;
			this.T[0] = low;
			this.T[1] = high;
			for (int i = 1; i <= rangeCount; i++)
			{
				int gap = (int)reader.N();
				int length = (int)reader.N();
				// The gap counts missing numbers minus one. With low 10 and gap 0, the next high
				// is 8 and 9 is missing.
				high = low - (long)gap - 2L;
				low = high - (long)length;
				this.T[i * 2] = low;
				this.T[i * 2 + 1] = high;
			}
			if (base.T == 3)
			{
				// ECN counts: ECT0, ECT1, ECN-CE
				reader.N();
				reader.N();
				reader.N();
			}
		}

		public override void AT(Got writer)
		{
			// This always writes type 2, so ECN counts are never emitted.
			writer.a(2);
			writer.p(this.T[1]);
			writer.p((long)this.N);
			writer.p((long)(this.T.Length / 2 - 1));
			writer.p((int)(this.T[1] - this.T[0]));
			for (int i = 2; i < this.T.Length; i += 2)
			{
				long gap = this.T[i - 2] - this.T[i + 1] - 2L;
				long length = this.T[i + 1] - this.T[i];
				writer.p(gap);
				writer.p(length);
			}
		}

		public override string ToString()
		{
			string text = "";
			if (this.T.Length != 0)
			{
				for (int i = 0; i < this.T.Length; i += 2)
				{
					text = string.Concat(new string[]
					{
						text,
						"[",
						this.T[i].ToString(),
						",",
						this.T[i + 1].ToString(),
						"] "
					});
				}
			}
			return string.Concat(new string[]
			{
				"ACK: (AckDelay: ",
				this.N.ToString(),
				", AckRangeCount:",
				(this.T.Length / 2).ToString(),
				", AckRanges:",
				text,
				")"
			});
		}

		/// <summary>
		/// This returns how many ranges, the first included, fit before the estimated size reaches
		/// 1200.
		/// </summary>
		public static int b(long[] ranges, long ackDelay)
		{
			int size = 1 + Got.b(ranges[1]) + Got.b(ackDelay) + 8 + Got.b((int)(ranges[1] - ranges[0]));
			int count = 1;
			for (int i = 2; i < ranges.Length; i += 2)
			{
				long gap = ranges[i - 2] - ranges[i + 1] - 2L;
				long length = ranges[i + 1] - ranges[i];
				size += Got.b(gap);
				size += Got.b(length);
				if (size >= 1200)
				{
					break;
				}
				count++;
			}
			return count;
		}

		public long W()
		{
			return this.T[1];
		}

		/// <summary>
		/// With delay 100 and exponent 3, this gives 12500; S maps 12500 back to 100.
		/// </summary>
		public static long p(long delay, int exponent)
		{
			return delay * 1000L / (long)(1 << exponent);
		}

		public static long S(long delay, int exponent)
		{
			return delay * (long)(1 << exponent) / 1000L;
		}

		/// <summary>
		/// This relies on descending order to stop once the number is above a range.
		/// </summary>
		public bool M(long packetNumber)
		{
			for (int i = 0; i < this.T.Length; i += 2)
			{
				long low = this.T[i];
				long high = this.T[i + 1];
				if (packetNumber >= low && packetNumber <= high)
				{
					return true;
				}
				if (packetNumber > high)
				{
					return false;
				}
			}
			return false;
		}

		public int N;

		public long[] T;
	}
}
