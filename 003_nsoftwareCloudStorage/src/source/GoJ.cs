using System;

namespace cs220U
{
	/// <summary>
	/// This is the RTT estimator. The smoothed value moves 1/8 toward each sample and the variance
	/// 1/4 toward each deviation.
	/// </summary>
	internal sealed class Goj
	{
		public void N(int rtt, int ackDelay)
		{
			if (this.firstSampleTime == 0L)
			{
				this.firstSampleTime = aps.C();
			}
			this.latestRtt = rtt;
			if (rtt < this.minRtt)
			{
				this.minRtt = rtt;
			}
			// The first sample sets smoothed to rtt and variance to rtt / 2.
			if (this.smoothedRtt == 0)
			{
				this.smoothedRtt = rtt;
				this.rttVariance = rtt / 2;
				return;
			}
			// Ack delay is removed only if the result stays above min RTT. With min 40, latest 100
			// and delay 30, the sample becomes 70.
			if (this.minRtt + ackDelay < this.latestRtt)
			{
				rtt = this.latestRtt - ackDelay;
			}
			this.smoothedRtt = (7 * this.smoothedRtt + rtt) / 8;
			int deviation = Math.Abs(this.smoothedRtt - rtt);
			this.rttVariance = (3 * this.rttVariance + deviation) / 4;
		}

		public long wz(long extra)
		{
			// The timeout is smoothed + max(4 × variance, 1) + extra. Before any sample it is 333
			// + 664 = 997.
			return (long)this.a() + Math.Max(4 * (long)this.x(), 1L) + extra;
		}

		public int a()
		{
			if (this.smoothedRtt == 0)
			{
				return 333;
			}
			return this.smoothedRtt;
		}

		public int x()
		{
			if (this.rttVariance == 0)
			{
				return 166;
			}
			return this.rttVariance;
		}

		public int N()
		{
			return this.latestRtt;
		}

		/// <summary>
		/// Zero until the first sample; callers test it for "has a sample".
		/// </summary>
		public long o()
		{
			return this.firstSampleTime;
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"[RTT]: min_rtt(",
				this.minRtt.ToString(),
				"), smoothed_rtt(",
				this.smoothedRtt.ToString(),
				"), rttvar(",
				this.rttVariance.ToString(),
				"), latest_rtt(",
				this.latestRtt.ToString(),
				")"
			});
		}

		private int rttVariance;

		private int latestRtt;

		private int minRtt = 2147483647;

		private int smoothedRtt = 0;

		private long firstSampleTime = 0L;
	}
}
