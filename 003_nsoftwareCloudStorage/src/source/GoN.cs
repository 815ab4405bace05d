using System;

namespace cs220U
{
	internal partial class GoN
	{
		/// <summary>
		/// T is bytes sent and c the peer's limit. O is the last blocked offset and B the bytes
		/// read. g is the advertised limit, X the window size and i its cap. P and e mark the time
		/// and B at the last tuning.
		/// </summary>
		public GoN(Gsd session)
		{
			this.T = 0L;
			this.c = 0L;
			this.O = 0L;
			this.B = 0L;
			this.V = 0L;
			this.g = 0L;
			this.X = 0L;
			this.i = 0L;
			this.P = 0L;
			this.e = 0L;
			this.h = null;
			this.U = null;
			this.h = session;
			this.U = this.h.sX();
		}

		public long N()
		{
			return this.O;
		}

		/// <summary>
		/// This reports blocked once per limit. O remembers the limit so it is not reported twice.
		/// </summary>
		public bool l()
		{
			if (this.AV() != 0L || this.c == this.O)
			{
				return false;
			}
			this.O = this.c;
			return true;
		}

		public virtual long AV()
		{
			if (this.T > this.c)
			{
				return 0L;
			}
			return this.c - this.T;
		}

		public void E(long maxData)
		{
			// Limits only grow, and a smaller value is ignored.
			if (maxData > this.c)
			{
				this.c = maxData;
				this.W("On update send window");
				return;
			}
		}

		public virtual void wh(long count)
		{
			this.T += count;
		}

		public virtual void wF(long count)
		{
			// The tuning clock starts with the first bytes read.
			if (this.B == 0L)
			{
				this.t(aps.C());
			}
			this.B += count;
		}

		public virtual long Ag()
		{
			if (!this.Y())
			{
				return 0L;
			}
			this.v();
			// With 30000 read and a window of 65536, the new limit is 95536.
			this.g = this.B + this.X;
			return this.g;
		}

		protected internal virtual bool Y()
		{
			long remaining = this.g - this.B;
			// An update is due once no more than a quarter of the window remains, such as 16384 of
			// 65536.
			return remaining <= (double)this.X * 0.25;
		}

		protected internal void v()
		{
			long bytesSinceUpdate = this.B - this.e;
			// Tuning waits until over half a window is read. The window doubles, up to i, if that
			// took under 4 × fraction × RTT. For example, 40000 of 65536 at RTT 100 allows about
			// 244.
			if ((double)bytesSinceUpdate <= (double)this.X / 2.0)
			{
				return;
			}
			int rtt = this.U.a();
			if (rtt == 0)
			{
				return;
			}
			float fraction = (float)bytesSinceUpdate / (float)this.X;
			long now = aps.C();
			if ((float)(now - this.P) < 4f * fraction * (float)rtt)
			{
				this.X = Math.Min(2L * this.X, this.i);
			}
			// The baseline moves even when the window did not grow.
			this.t(now);
		}

		protected internal void t(long time)
		{
			this.P = time;
			this.e = this.B;
		}

		public void W(string message)
		{
			if (this.h.Aq())
			{
				this.h.o("[FLOW CONTROL] " + message + ", " + this.ToString());
			}
		}

		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"BytesSent(",
				this.T.ToString(),
				"), SendWindow(",
				this.c.ToString(),
				"), BlockedOffset(",
				this.O.ToString(),
				"), BytesRead(",
				this.B.ToString(),
				"), ReceiveWindow(",
				this.g.ToString(),
				"), ReceiveWindowSize(",
				this.X.ToString(),
				")"
			});
		}

		protected internal long T;

		protected internal long c;

		protected internal long O;

		protected internal long B;

		protected internal long V;

		protected internal long g;

		protected internal long X;

		protected internal long i;

		protected internal long P;

		protected internal long e;

		protected internal Goj U;
	}
}
