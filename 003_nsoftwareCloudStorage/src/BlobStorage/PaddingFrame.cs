/*
 * Represents a run of zero bytes. ReadPayload starts just after the type byte and advances over
 * the zeros that follow, so a whole run becomes one frame. WritePayload emits PaddingLength zeros
 * with no separate type byte, because the type itself is 0x00.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for PaddingFrame.
  /// </summary>
  internal sealed class PaddingFrame : Frame
  {
    public int PaddingLength;

    public PaddingFrame() 
    {
      this.PaddingLength = 1;
      FrameType = 0x00;
    }

    public PaddingFrame(int payload_length) 
    {
      PaddingLength = payload_length;
      FrameType = 0x00;
    }

    public override Boolean IsAckEliciting() 
    {
      return false;
    }

    public override void ReadPayload(VarIntBuffer payload) 
    {
      // byte 0 is frame type so length does not include it by design
      int display_length = ((PacketBuffer)payload).GetPosition();
      int cnt = display_length;
      while (cnt < ((PacketBuffer)payload).GetLength() && payload.GetByteAt(cnt) == (byte)0x00) // 0x00 is PADDING
        cnt++;
      payload.SetPosition(cnt);
      // Example: if the position is 11 after the type byte and bytes 11–14 are zero, cnt stops at
      // 15 and PaddingLength is 4.
      this.PaddingLength = cnt - display_length;
    }

    public override void WritePayload(VarIntBuffer payload) 
    {
      byte[] pad = new byte[PaddingLength];
      for (int i = 0; i < pad.Length; i++)
        pad[i] = 0x00; // PADDING
      payload.WriteBytes(pad);
    }

    public override String ToString() 
    {
      return "PADDING: (" + PaddingLength + ")";
    }
  }
}
