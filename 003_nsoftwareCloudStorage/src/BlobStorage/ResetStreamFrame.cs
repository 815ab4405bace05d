/*
 * Carries a stream id, an application error code and the stream's final size. These are read and
 * written as three varints in that order after type byte 0x04.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for ResetStreamFrame.
  /// </summary>
  internal sealed class ResetStreamFrame : Frame
  {
    public long StreamId;
    public long ErrorCode;
    public long FinalSize;

    public ResetStreamFrame() 
    {
      FrameType = 0x04;
    }

    /// <summary>
    /// The arguments map, in order, to StreamId, ErrorCode and FinalSize.
    /// </summary>
    public ResetStreamFrame(long _id, long _app_code, long _size) 
    {
      this.FrameType = 0x04;
      this.StreamId = _id;
      this.ErrorCode = _app_code;
      this.FinalSize = _size;
    }

    public override void ReadPayload(VarIntBuffer payload) 
    {
      this.StreamId = payload.GetLength();
      this.ErrorCode = payload.GetLength();
      this.FinalSize = payload.GetLength(); // final size(cursor limit)
    }

    /// <summary>
    /// The field order must match ReadPayload, since ParseFrames relies on each frame consuming
    /// exactly its own fields.
    /// </summary>
    public override void WritePayload(VarIntBuffer payload) 
    {
      payload.WriteByteValue(0x04); // RESET_STREAM
      payload.WriteVarInt(this.StreamId);
      payload.WriteVarInt(this.ErrorCode);
      payload.WriteVarInt(this.FinalSize);
    }

    public override String ToString() 
    {
      return "RESET_STREAM: (StreamId: " + this.StreamId + ", AppErrorCode: " + ErrorCode + ", FinalSize: " + FinalSize + ")";
    }
  }
}
