/*
 * Per-stream flow control that also drives the connection-level controller: bytes read and sent
 * are counted on both, and the sendable window is the smaller of the two. After the stream closes
 * it asks for no window updates.
 */
using System;

namespace BlobStorage
{
	internal sealed partial class StreamFlow : ConnectionFlowController2
	{
		public StreamFlow(QuicConnection connection, long id, long receiveWindow, long maxReceiveWindow, long limit) :
			base(connection)
		{
			connectionFlow = null;
			streamId = 0;
			streamClosed = false;

			// The connection's controller is fetched once and reused by every counting call below.
			connectionFlow = connection.GetConnectionFlow();

			streamId = id;
			streamClosed = false;

			this.ReceiveWindow3 = receiveWindow;
			base.ReceiveWindowSize3 = receiveWindow;
			this.MaxReceiveWindowSize = maxReceiveWindow;
			sizeLimit = limit;
		}

		public override void AddBytesRead(long count)
		{
			base.AddBytesRead(count);
			if (this.ShouldUpdateWindow())
			{
				LogFlowControl("On should update receive window");
				connection.SendBlockedFrame(true, streamId);
			}

			this.connectionFlow.AddBytesRead(count);
		}

		public override void AddBytesSent(long count)
		{
			base.AddBytesSent(count);
			this.connectionFlow.AddBytesSent(count);
		}

		public override long GetAvailableWindow()
		{
			// The stream may send only what both limits allow, e.g. 500 bytes left on the stream
			// and 300 on the connection gives 300.
			return Math.Min(base.GetAvailableWindow(), this.connectionFlow.GetAvailableWindow());
		}

		public bool ShouldUpdateWindow()
		{
			return !streamClosed && base.ShouldSendWindowUpdate();
		}

		public override long GetReceiveWindowUpdate()
		{
			if (streamClosed) return 0;

			long previous = base.ReceiveWindowSize3;
			long update = base.GetReceiveWindowUpdate();
			if (base.ReceiveWindowSize3 > previous)
			{
				// When the stream window grew, the connection window is asked for 1.5 times it,
				// truncated, e.g. 4000 asks for 6000, still capped by the connection maximum.
				this.connectionFlow.UpdateSendWindow((long)(1.5 * base.ReceiveWindowSize3));
			}

			return update;
		}

		public override string ToString()
		{
			return "StreamID(" + this.streamId + "), " + base.ToString();
		}
	}
}
