using System;

namespace cs220U
{
	internal sealed partial class GoB
	{
		/// <summary>
		/// The window starts at ten datagrams of h bytes (10 × 1200 = 12000). The threshold M is
		/// unbounded, so the first acks grow the window in slow start.
		/// </summary>
		public GoB(Gsd session)
		{
			this.h = 1200;
			this.X = 0L;
			this.A = 0L;
			this.w = 0L;
			this.M = long.MaxValue;
			this.K = 0L;
			this.s = null;
			this.E = null;
			this.qci = "Slow Start";
			this.s = session;
			this.E = this.s.sX();
			this.A = this.l();
		}

		/// <summary>
		/// This can go negative after a reduction leaves more bytes in flight than the window
		/// allows.
		/// </summary>
		public long N()
		{
			return this.A - this.X;
		}

		public void wz(int bytes)
		{
			// This logs whenever nothing was in flight before this send, not only on the first
			// send.
			if (this.X == 0L)
			{
				this.Ai("on congestion controller initialized");
			}
			this.X += (long)bytes;
		}

		public void AT(aet packets)
		{
			for (int i = 0; i < packets.Count; i++)
			{
				this.Ac((Gsy)packets[i]);
			}
		}

		public void Ac(Gsy packet)
		{
			if (!packet.N)
			{
				return;
			}
			// In-flight bytes drop before the recovery checks, so acks during recovery still free
			// their bytes.
			this.X -= (long)packet.F;
			if (this.s.sA())
			{
				return;
			}
			// Packets sent before the current recovery began never grow the window.
			if (this.Ag(packet.b))
			{
				return;
			}
			if (this.A < this.M)
			{
				this.qci = "Slow Start";
				this.A += (long)packet.F;
			}
			else
			{
				this.qci = "Congestion Avoidance";
				// The window grows by h once a full window of bytes is acked. With A at 24000,
				// 24000 acked bytes make it 25200, and K carries the rest.
				this.K += (long)packet.F;
				if (this.K >= this.A)
				{
					this.K -= this.A;
					this.A += (long)this.h;
				}
			}
			this.Ai("On packet acked");
		}

		public void AO(long sentTime)
		{
			// There is one reduction per recovery period. Later losses of packets sent before it
			// began are ignored.
			if (this.Ag(sentTime))
			{
				return;
			}
			this.qci = "Recovery";
			this.w = aps.C();
			this.M = this.A / 2L;
			// The window is halved but never below 2 × h = 2400.
			this.A = Math.Max(this.M, (long)this.Y());
			this.s.sw();
			this.Ai("on congestion event");
		}

		public void AB(aet packets)
		{
			long largestSentTime = 0L;
			for (int i = 0; i < packets.Count; i++)
			{
				Gsy packet = (Gsy)packets[i];
				if (packet.N)
				{
					this.X -= (long)packet.F;
					largestSentTime = Math.Max(largestSentTime, packet.b);
				}
			}
			if (largestSentTime != 0L)
			{
				this.AO(largestSentTime);
			}
			// Persistent congestion needs at least one RTT sample.
			if (this.E.o() == 0L)
			{
				return;
			}
			aet lostPackets = new aet();
			for (int j = 0; j < packets.Count; j++)
			{
				Gsy packet = (Gsy)packets[j];
				// Only packets sent after the first RTT sample can count toward persistent
				// congestion.
				if (packet.b > this.E.o())
				{
					lostPackets.Add(packet);
				}
			}
			if (this.AX(lostPackets))
			{
				this.A = this.Y();
				this.w = 0L;
				this.qci = "Slow Start";
				this.Ai("on packet lost (Persistent congestion is detected)");
			}
		}

		public void AV(aet packets)
		{
			for (int i = 0; i < packets.Count; i++)
			{
				Gsy packet = (Gsy)packets[i];
				if (packet.N)
				{
					this.X -= (long)packet.F;
				}
			}
		}

		private bool Ag(long sentTime)
		{
			return sentTime <= this.w;
		}

		private bool AX(aet packets)
		{
			if (this.E.o() == 0L)
			{
				return false;
			}
			if (packets.Count < 2)
			{
				return false;
			}
			long threshold = this.v();
			long span = 0L;
			Gsy later = (Gsy)packets[packets.Count - 1];
			for (int i = packets.Count - 2; i >= 0; i--)
			{
				Gsy earlier = (Gsy)packets[i];
				if (later.f != earlier.f + 1L)
				{
					return false;
				}
				span += later.b - earlier.b;
				if (span > threshold)
				{
					return true;
				}
				later = earlier;
			}
			return false;
		}

		private int l()
		{
			return 10 * this.h;
		}

		private int Y()
		{
			return 2 * this.h;
		}

		private long v()
		{
			return this.E.wz(this.s.sP().o) * 3L;
		}

		public void Ai(string message)
		{
			if (this.s.AJ())
			{
				this.s.o("[CONGESTION CONTROL] " + message + ", " + this.ToString());
			}
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"State(",
				this.qci,
				"), BytesInFlight(",
				this.X.ToString(),
				"), CongestionWindow(",
				this.A.ToString(),
				"), SlowStartThresh(",
				this.M.ToString(),
				"), CongestionRecoveryStartTime(",
				this.w.ToString(),
				")"
			});
		}

		private int h;

		private long X;

		private long A;

		private long w;

		private long M;

		private long K;

		private Goj E;

		private string qci;
	}
}
