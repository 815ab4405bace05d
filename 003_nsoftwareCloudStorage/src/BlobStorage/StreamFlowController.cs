/*
 * Applies flow control to one stream and forwards every sent and read byte count to the
 * connection's ConnectionFlowController, so both levels advance together. The send allowance is
 * the smaller of the stream's and the connection's. When the stream receive window grows, the
 * connection window is asked to grow to 1.5 times the new stream size. While fin is true, no
 * window update is produced.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Stream tracking class.
  /// </summary>
  internal sealed class StreamFlowController : FlowController
  {
    // member variables
    private ConnectionFlowController connec;
    private long streamId;
    private bool fin;

    public StreamFlowController(QuicConnection2 conn, long streamId, long initialWindowSize, long maxReceiveWindowSize, long initialMaxStreamData) : base(conn) 
    {
      this.connec = conn.GetFlowController();
      this.streamId = streamId;
      this.fin = false;
      this.ReceiveWindow2 = initialWindowSize;
      this.ReceiveWindowSize2 = initialWindowSize;
      this.MaxReceiveWindow = maxReceiveWindowSize;
      this.SendWindow2 = initialMaxStreamData;
    }

    public override void AddBytesRead(long n)
    {
      base.AddBytesRead(n);

      if (this.ShouldUpdateStreamWindow())
      {
        LogFlowControl("On should update receive window");
        this.connection.SendBlockedFrame(true, this.streamId);
      }
      // The connection is counted after the stream check, so it can raise its own update on the
      // same read.
      this.connec.AddBytesRead(n);
    }

    public override void AddBytesSent(long n)
    {
      base.AddBytesSent(n);
      connec.AddBytesSent(n);
    }

    public override long GetSendAllowance()  
    {
      // Example: with 500 bytes left on the stream but 200 on the connection, 200 may be sent.
      return Math.Min(base.GetSendAllowance(), connec.GetSendAllowance());
    }

    public Boolean ShouldUpdateStreamWindow()
    {
      return !fin && base.ShouldUpdateWindow();
    }

    public override long GetWindowUpdate()
    {
      if (fin) return 0; // finished, cannot update

      long lastWindow = this.ReceiveWindowSize2;
      long updatedWindow = base.GetWindowUpdate();
      if (this.ReceiveWindowSize2 > lastWindow)
      {
        // Example: a stream size doubling to 131072 asks for 196608. ExpandReceiveWindow applies
        // this only if it is larger than the current size, and caps it at the connection maximum.
        this.connec.ExpandReceiveWindow((long)((1.5) * this.ReceiveWindowSize2));
      }

      return updatedWindow;
    }

    /// <summary>
    /// Returns the stream traking ToString message.
    /// </summary>
    public override String ToString()
    {
      return "StreamID(" + this.streamId + "), " + base.ToString();
    }
  }
}
