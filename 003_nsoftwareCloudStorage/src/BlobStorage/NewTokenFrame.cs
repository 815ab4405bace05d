/*
 * Holds an opaque token read as a varint length followed by that many bytes. It is written back
 * with type byte 0x07 and the same length prefix, and ToString shows the token in hex.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for NewTokenFrame.
  /// </summary>
  internal sealed class NewTokenFrame : Frame
  {
    public byte[] Token;

    public NewTokenFrame() 
    {
      FrameType = 0x07;
    }

    public override void ReadPayload(VarIntBuffer payload) 
    {
      int len = (int)payload.GetLength();
      Token = payload.ReadBytes(len);
    }

    public override void WritePayload(VarIntBuffer payload) 
    {
      payload.WriteByteValue(0x07); // NEW_TOKEN
      payload.WriteLengthPrefixedBytes2(Token);
    }

    public override String ToString() 
    {
      return "NEW_TOKEN: (TokenLen: " + Token.Length + ", Token: " + RandomHelper.ToHexString(Token) + ")";
    }
  }
}
