using System;

namespace cs220U
{
	/// <summary>
	/// This is stream-level flow control. Every count is also charged to the connection controller,
	/// so both limits apply.
	/// </summary>
	internal sealed class Goe : GoN
	{
		public Goe(Gsd session, long streamId, long windowSize, long maxWindowSize, long sendWindow) : base(session)
		{
			this.connectionFlow = session.si();
			this.streamId = streamId;
			this.stopped = false;
			this.g = windowSize;
			this.X = windowSize;
			this.i = maxWindowSize;
			this.c = sendWindow;
		}

		public override void wF(long count)
		{
			base.wF(count);
			if (this.C())
			{
				this.W("On should update receive window");
				this.h.f(true, this.streamId);
			}
			// The stream's own update check runs before the connection is charged.
			this.connectionFlow.wF(count);
		}

		public override void wh(long count)
		{
			base.wh(count);
			this.connectionFlow.wh(count);
		}

		public override long AV()
		{
			// Sendable bytes are limited by the tighter of the stream and connection credit.
			return Math.Min(base.AV(), this.connectionFlow.AV());
		}

		public bool C()
		{
			return !this.stopped && base.Y();
		}

		public override long Ag()
		{
			// A stopped stream never advertises a larger limit.
			if (this.stopped)
			{
				return 0L;
			}
			long previousSize = this.X;
			long result = base.Ag();
			if (this.X > previousSize)
			{
				// When the stream window grows, the connection window is raised to 1.5× it, capped
				// in Gop.M. For example, 100000 raises it to 150000.
				this.connectionFlow.M((long)(1.5 * (double)this.X));
			}
			return result;
		}

		public override string ToString()
		{
			return "StreamID(" + this.streamId.ToString() + "), " + base.ToString();
		}

		private Gop connectionFlow;

		private long streamId;

		private bool stopped;
	}
}
