namespace BlobStorage
{
  /// <summary>
  /// Summary description for VarIntBuffer.
  /// </summary>
  internal sealed class VarIntBuffer : PacketBuffer
  {
    public VarIntBuffer() : base()
    {
    }

    public VarIntBuffer(byte[] data) : base(data)
    {
    }

    /// <summary>
    /// Returns variable length integer length in bytes.
    /// </summary>
    public static int VarIntLength(long n)
    {
      if (n < 0) 
        throw new MailProtocolException(- 1, "Failed to write variable length integer: " + n);
      if (n <= 63) 
        return 1;
      if (n <= 16383) 
        return 2;
      if (n <= 1073741823) 
        return 4;
      if (n <= 4611686018427387903L) 
        return 8;
      return - 1;
    }

    /// <summary>
    /// Appends variable length integer.
    /// </summary>
    public void WriteVarInt(long n)
    {
      if ((n >= 0) && (n <= 63))
      {
        WriteByte((byte)n);
      }
      else if ((n >= 0) && (n <= 16383))
      {
        // The top two bits hold the length code: 01 for 2 bytes. Example: 300 is written as 0x41
        // 0x2C.
        WriteByteValue((int) (((int)n >> 8) | 64));
        WriteByteValue((int) (((int)n & 255)));
      }
      else if ((n >= 0) && (n <= 1073741823))
      {
        // Length code 10 marks 4 bytes.
        WriteByteValue((int) (((n >> 24) & 255) | 128));
        WriteByteValue((int) (((n >> 16) & 255)));
        WriteByteValue((int) (((n >> 8) & 255)));
        WriteByteValue((int) ((n & 255)));
      }
      else if ((n >= 0) && (n <= 4611686018427387903L))
      {
        // Length code 11 marks 8 bytes.
        WriteByteValue((int) (((n >> 56) & 255) | 192));
        WriteByteValue((int) (((n >> 48) & 255)));
        WriteByteValue((int) (((n >> 40) & 255)));
        WriteByteValue((int) (((n >> 32) & 255)));
        WriteByteValue((int) (((n >> 24) & 255)));
        WriteByteValue((int) (((n >> 16) & 255)));
        WriteByteValue((int) (((n >> 8) & 255)));
        WriteByteValue((int) (((n >> 0) & 255)));
      }
      else
      {
        throw new MailProtocolException(-1, "Failed to write variable length integer.");
      }
    }

    /// <summary>
    /// Appends variable length integer and variable length integer length.
    /// </summary>
    public void WriteSizedVarInt(long n)
    {
      int encLen = 8;
      if ((n >= 0) && (n <= 63))
        encLen = 1;
      else if ((n >= 0) && (n <= 16383))
        encLen = 2;
      else if ((n >= 0) && (n <= 1073741823))
        encLen = 4;
      else if ((n >= 0) && (n <= 4611686018427387903L))
        encLen = 8;
      else
        throw new MailProtocolException(-1, "Invalid variable length integer.");

      // The encoded size goes first as its own varint, which GetPosition checks on read.
      WriteVarInt(encLen);
      WriteVarInt(n);
    }

    /// <summary>
    /// Decodes variable length integer.
    /// </summary>
    public long ReadSizedVarInt(int[] encLen)
    {
      // get byte length and value
      long tmp = ReadByte() & 0xFF;
      // Example: first byte 0x41 gives len 1 << 1 = 2, and with 0x2C following the value is 0x12C
      // = 300.
      int len = 1 << (((int)tmp & 0xC0) >> 6);
      tmp = tmp & 0x3F;

      if (encLen != null && encLen.Length > 0)
        encLen[0] = len;

      if (len == 1)
        return tmp;
      if (len == 2)
        return (tmp << 8) | ReadByte() & 0xFF;
      if (len == 4)
        return (tmp << 24) | ReadInt24();
      if (len == 8)
        return (tmp << 56) | ReadIntegerBytes(7);

      throw new MailProtocolException(-1, "Failed to decode variable length integer.");
    }

    /// <summary>
    /// Decodes variable length integer.
    /// </summary>
    public new long GetLength()
    {
      // This hides PacketBuffer.GetLength, so callers holding a PacketBuffer reference still get
      // the base byte count.
      return ReadSizedVarInt(null);
    }

    /// <summary>
    /// Decodes variable length integer along with length.
    /// </summary>
    public new long GetPosition()
    {
      // Rejects values whose length prefix does not match their actual encoded size; it pairs with
      // WriteSizedVarInt.
      int minimalLen = (int)GetLength();
      int[] encLen = new int[1];
      long val = ReadSizedVarInt(encLen);
      if (minimalLen != encLen[0])
        throw new MailProtocolException(-1, "Failed to decode length and variable length integer.");
      return val;
    }

    /// <summary>
    /// Appends variable length integer and variable length integer.
    /// </summary>
    public void WriteVarIntPair(long n1, long n2)
    {
      WriteVarInt(n1);
      WriteSizedVarInt(n2);
    }

    /// <summary>
    /// Appends buffer length and buffer.
    /// </summary>
    public void WriteLengthPrefixedBytes2(byte[] b)
    {
      WriteVarInt(b.Length);
      if (b.Length != 0)
        WriteBytes(b);
    }

    /// <summary>
    /// Resets cursor and data length.
    /// </summary>
    public override void ClearBuffer()
    {
      base.position = 0;
      this.dataLength = 0;
    }
  }
}
