/*
 * Has no fields: it reads nothing after the type byte, writes only 0x01, and stays ack-eliciting
 * by the base default.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for PingFrame.
  /// </summary>
  internal sealed class PingFrame : Frame
  {
    public PingFrame() 
    {
      FrameType = 0x01;
    }

    public override void WritePayload(VarIntBuffer payload) 
    {
      payload.WriteByteValue(0x01); // PING
    }

    public override String ToString() 
    {
      return "PING:";
    }
  }
}
