using System;

namespace cs220U
{
	/// <summary>
	/// This is connection-level flow control. Its updates pass false and -1 instead of a stream id.
	/// </summary>
	internal sealed class Gop : GoN
	{
		public Gop(Gsd session, long windowSize, long maxWindowSize) : base(session)
		{
			this.g = windowSize;
			this.X = windowSize;
			this.i = maxWindowSize;
		}

		public override void wF(long count)
		{
			base.wF(count);
			if (this.Y())
			{
				this.W("On should update receive window");
				this.h.f(false, -1L);
			}
		}

		public override long Ag()
		{
			return base.Ag();
		}

		/// <summary>
		/// This only grows the window, capped at i, and restarts the tuning baseline.
		/// </summary>
		public void M(long windowSize)
		{
			if (windowSize > this.X)
			{
				this.X = Math.Min(windowSize, this.i);
				this.t(aps.C());
				return;
			}
		}

		public override string ToString()
		{
			return "Connection " + base.ToString();
		}
	}
}
