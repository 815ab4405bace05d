/*
 * Carries handshake bytes at a byte offset. ReadPayload takes a varint offset, a varint length and
 * that many bytes. WritePayload emits type 0x06, the offset and the length-prefixed Data, so Data
 * must not be null when writing or printing.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for CryptoFrame.
  /// </summary>
  internal sealed class CryptoFrame : Frame
  {
    public long Offset;
    public byte[] Data;

    public CryptoFrame() 
    {
      this.FrameType = 0x06;
    }

    public CryptoFrame(long offset, byte[] data) 
    {
      this.FrameType = 0x06;
      this.Offset = offset;
      this.Data = data;
    }

    public override void ReadPayload(VarIntBuffer payload) 
    {
      this.Offset = payload.GetLength();
      long length = payload.GetLength();
      this.Data = payload.ReadBytes((int)length);
    }

    public override void WritePayload(VarIntBuffer payload) 
    {
      payload.WriteByteValue(0x06); // CRYPTO
      payload.WriteVarInt(this.Offset);
      payload.WriteLengthPrefixedBytes2(this.Data);
    }

    public override String ToString() 
    {
      return "CRYPTO: (Offset: " + this.Offset + ", Length: " + Data.Length + ")";
    }
  }
}
