/*
 * Carries a stream id and an application error code, read and written as two varints after type
 * byte 0x05.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for StopSendingFrame.
  /// </summary>
  internal sealed class StopSendingFrame : Frame
  {
    public long StreamId;
    public long ErrorCode;

    public StopSendingFrame() 
    {
      this.FrameType = 0x05;
    }

    public StopSendingFrame(long streamId, long errorCode) 
    {
      this.FrameType = 0x05;
      this.StreamId = streamId;
      this.ErrorCode = errorCode;
    }

    public override void ReadPayload(VarIntBuffer payload) 
    {
      this.StreamId = payload.GetLength();
      this.ErrorCode = payload.GetLength();
    }

    public override void WritePayload(VarIntBuffer payload) 
    {
      payload.WriteByteValue(0x05); // STOP_SENDING
      payload.WriteVarInt(this.StreamId);
      payload.WriteVarInt(this.ErrorCode);
    }

    public override String ToString() 
    {
      return "STOP_SENDING: (StreamId: " + this.StreamId + ", AppErrorCode: " + this.ErrorCode + ")";
    }
  }
}
