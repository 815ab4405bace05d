using System;

namespace BlobStorage
{
  /// <summary>
  /// Connection level flow control.
  /// </summary>  
  internal sealed class ConnectionFlowController : FlowController
  {
    /// <summary>
    /// The receive limit and the window size start equal, so the first update is due once three
    /// quarters of the window have been read.
    /// </summary>
    public ConnectionFlowController(QuicConnection2 conn, long initialWindowSize, long maxReceiveWindowSize) : base(conn)
    {
      this.ReceiveWindow2 = initialWindowSize;
      this.ReceiveWindowSize2 = initialWindowSize;
      this.MaxReceiveWindow = maxReceiveWindowSize;
    }

    public override void AddBytesRead(long n)
    {
      base.AddBytesRead(n);
      if (ShouldUpdateWindow())
      {
        LogFlowControl("On should update receive window");
        // false with -1 marks a connection-level signal rather than one tied to a stream.
        this.connection.SendBlockedFrame(false, -1L);
      }
    }

    public override long GetWindowUpdate()
    {
      long updatedWindow = base.GetWindowUpdate();
      return updatedWindow;
    }

    /// <summary>
    /// Grows receive window size, capped at the maximum receive window size.
    /// </summary>
    public void ExpandReceiveWindow(long size)
    {
      if (size > ReceiveWindowSize2)
      {
        this.ReceiveWindowSize2 = Math.Min(size, MaxReceiveWindow);
        RecordWindowUpdate(Clock2.J());
      }
    }

    /// <summary>
    /// Returns the connection ToString message.
    /// </summary>
    public override String ToString()
    {
      return "Connection " + base.ToString();
    }
  }

}
