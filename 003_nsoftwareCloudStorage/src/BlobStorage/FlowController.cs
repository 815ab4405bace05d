using System;

namespace BlobStorage
{
  /// <summary>
  /// Flow control state of a connection or stream.
  /// </summary>
  internal class FlowController
  {
    // member variables
    /// <summary> No. Of bytes sent on this connection/stream
    /// </summary>
    protected internal long BytesSent2; // protected so that it can be accessed from derived classes

    /// <summary> Offset+length that we are allowed to send
    /// </summary>
    protected internal long SendWindow2;

    /// <summary> Offset+length when we are blocked
    /// </summary>
    protected internal long BlockedOffset2;

    /// <summary> No. bytes read by the user
    /// </summary>
    protected internal long BytesRead2;

    /// <summary> Offset+length that we can receive
    /// </summary>
    protected internal long ReceiveWindow2;

    protected internal long WindowBaseline;

    /// <summary> Receive window size in bytes
    /// </summary>
    protected internal long ReceiveWindowSize2;

    /// <summary> Maximum receive windows size in bytes
    /// </summary>
    protected internal long MaxReceiveWindow;

    /// <summary> No. of bytes read when MAX_DATA/MAX_STREAM_DATA was last sent
    /// </summary>
    protected internal long BytesReadAtUpdate;

    /// <summary> Time when we sent MAX_DATA/MAX_STREAM_DATA
    /// </summary>
    protected internal long LastUpdateTime;

    protected internal QuicConnection2 connection;
    protected internal RttEstimator Rtt;

    public FlowController(QuicConnection2 conn)
    {
      BytesSent2 = 0;
      SendWindow2 = 0;
      BlockedOffset2 = 0;
      BytesRead2 = 0;
      WindowBaseline = 0;
      ReceiveWindow2 = 0;
      ReceiveWindowSize2 = 0;
      MaxReceiveWindow = 0;
      LastUpdateTime = 0;
      BytesReadAtUpdate = 0;
      connection = null;
      Rtt = null;

      connection = conn;
      Rtt = connection.GetRttEstimator();
    }

    /// <summary>
    /// No. of bytes were writted to stream/connection until the last its blocked event.
    /// </summary>
    public long GetBlockedOffset()
    {
      return BlockedOffset2;
    }

    /// <summary>
    /// Returns true a new blocked event is detected, returns false otherwise.
    /// </summary>
    public bool TryUpdateBlockedOffset()
    {
      // Reports each send limit at most once: after BlockedOffset2 takes the current window,
      // repeated calls return false until RaiseSendWindow moves it.
      if ((GetSendAllowance() == 0) && (SendWindow2 != BlockedOffset2))
      {
        BlockedOffset2 = SendWindow2;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Updates maximum send window size.
    /// </summary>
    public void RaiseSendWindow(long size)
    {
      // Smaller or equal values are ignored, so a stale or reordered limit never shrinks the
      // window.
      if (size > SendWindow2)
      {
        SendWindow2 = size;
        LogFlowControl("On update send window");
      }
    }
    /// <summary>
    /// Returns number of bytes that may still be sent.
    /// </summary>
    public virtual long GetSendAllowance()
    {
      // Clamped so the allowance is never negative when more was sent than allowed.
      if (BytesSent2 > SendWindow2) return 0;
      return SendWindow2 - BytesSent2;
    }

    /// <summary>
    /// Adds to number of bytes written.
    /// </summary>
    public virtual void AddBytesSent(long n)
    {
      BytesSent2 += n;
    }

    /// <summary>
    /// Adds to number of bytes read.
    /// </summary>
    public virtual void AddBytesRead(long n)
    {
      // The first read starts the auto-tune timer and the byte baseline.
      if (this.BytesRead2 == 0)
      {
        RecordWindowUpdate(Clock2.J());
      }
      BytesRead2 += n;
    }

    /// <summary>
    /// Returns 0 when no update is due. Otherwise it returns the new absolute limit. Example: 7000
    /// bytes read with a 10000-byte window gives 17000.
    /// </summary>
    public virtual long GetWindowUpdate()
    {
      if (!ShouldUpdateWindow()) return 0;

      AutoTuneReceiveWindow();
      ReceiveWindow2 = BytesRead2 + ReceiveWindowSize2;

      return ReceiveWindow2;
    }

    protected internal virtual bool ShouldUpdateWindow()
    {
      long rwinAvail = ReceiveWindow2 - BytesRead2;    // Available receive window
      // Example: with a 10000-byte window, an update is due once 2500 bytes or fewer remain.
      return rwinAvail <= ReceiveWindowSize2 * .25;
    }

    /// <summary>
    /// Increases receive window when condition to increase is met.
    /// </summary>
    protected internal void AutoTuneReceiveWindow()
    {
      // The window doubles only if more than half of it was read within 4 * fac * RTT of the last
      // update. Example: window 10000 and 6000 bytes read give fac 0.6; with RTT 100 the limit is
      // 240, and the window becomes 20000 if less time passed, capped by MaxReceiveWindow.
      long bytesReadDelta = BytesRead2 - BytesReadAtUpdate;
      if (!(bytesReadDelta > ReceiveWindowSize2 / 2))
      {
        return; // nothing to do if we didn't read critical amount
      }
      int RTT = Rtt.GetSmoothedRtt();
      if (RTT == 0) // have not measured RTT yet
        return;

      float fac = (float)bytesReadDelta / ReceiveWindowSize2;

      long curTime = Clock2.J();

      if (curTime - LastUpdateTime < 4f * fac * RTT)
      {
        ReceiveWindowSize2 = Math.Min(2 * ReceiveWindowSize2, MaxReceiveWindow);
      }

      // The baseline resets even when the size did not double, so each measurement covers only the
      // reads since the last update.
      RecordWindowUpdate(curTime);
    }

    protected internal void RecordWindowUpdate(long curTime)
    {
      LastUpdateTime = curTime;
      BytesReadAtUpdate = BytesRead2;
    }

    public void LogFlowControl(string text)
    {
      if (connection.ShouldLogFlowControl())
      {
        this.connection.LogDebug("[FLOW CONTROL] " + text + ", " + ToString());
      }
    }

    /// <summary>
    /// </summary>
    public override string ToString()
    {
      return "BytesSent(" + this.BytesSent2 + "), SendWindow(" + this.SendWindow2 + "), BlockedOffset(" + this.BlockedOffset2 + 
        "), BytesRead(" + this.BytesRead2 + "), ReceiveWindow(" + this.ReceiveWindow2 + "), ReceiveWindowSize(" + this.ReceiveWindowSize2 + ")";
    }
  }
}
