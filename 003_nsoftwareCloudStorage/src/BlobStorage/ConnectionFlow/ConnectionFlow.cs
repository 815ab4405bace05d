/*
 * Connection-wide receive flow control: it counts bytes read, sends a frame to the peer when the
 * base class reports that the window should be updated, and lets stream controllers enlarge the
 * window size up to a fixed maximum.
 */
using System;

namespace BlobStorage
{
	internal sealed class ConnectionFlow : ConnectionFlowController2
	{
		public ConnectionFlow(QuicConnection connection, long receiveWindow, long maxReceiveWindow) :
			base(connection)
		{
			this.ReceiveWindow3 = receiveWindow;
			ReceiveWindowSize3 = receiveWindow;
			this.MaxReceiveWindowSize = maxReceiveWindow;
		}

		public override void AddBytesRead(long count)
		{
			base.AddBytesRead(count);
			if (ShouldSendWindowUpdate())
			{
				LogFlowControl("On should update receive window");
				connection.SendBlockedFrame(false, -1L);
			}
		}

		public override long GetReceiveWindowUpdate()
		{
			long update = base.GetReceiveWindowUpdate();

			return update;
		}

		public void UpdateSendWindow(long value)
		{
			if (value > ReceiveWindowSize3)
			{
				// Growth is capped at MaxReceiveWindowSize, e.g. value 3000 with a maximum of 2000
				// sets 2000, and a value not above the current size changes nothing.
				ReceiveWindowSize3 = Math.Min(value, this.MaxReceiveWindowSize);
				MarkWindowUpdate(Clock.Now());
			}
		}

		public override string ToString()
		{
			return "Connection " + base.ToString();
		}
	}
}
