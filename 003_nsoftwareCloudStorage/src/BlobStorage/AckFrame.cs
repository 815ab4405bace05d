/*
 * Reads and writes ACK frames, holding the acknowledged packet numbers in AckRanges as inclusive
 * start,end pairs, with the pair that holds the largest number first and each later pair lower.
 * ReadPayload rebuilds these pairs from the wire's largest-acknowledged, first-range and
 * gap/length fields, and WritePayload turns them back into the same fields. CountRangesThatFit
 * estimates how many pairs fit a 1200-byte budget. ContainsPacketNumber and GetLargestAcked query
 * the pairs.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for AckFrame.
  /// </summary>
  internal sealed class AckFrame : Frame
  {
    public int AckDelay;
    public long[] AckRanges;

    public AckFrame() 
    {
      FrameType = 0x02;
    }

    public override Boolean IsAckEliciting() 
    {
      return false;
    }

    public override void ReadPayload(VarIntBuffer payload) 
    {

      // NOTE: have to calculate total size when create ack frame
      long largest_ack = payload.GetLength();
      this.AckDelay = (int)payload.GetLength(); // NOT the usecs time
      int ack_range_count = (int)payload.GetLength();
      int first_ack_range = (int)payload.GetLength();
      AckRanges = new long[2 + ack_range_count * 2]; // ack range(001234,056789) stored as start,end,start,end
      long smallestPacketInAckRange = largest_ack - first_ack_range;
      AckRanges[0] = smallestPacketInAckRange;
      AckRanges[1] = largest_ack;
      for (int i = 1; i <= ack_range_count; i++)
      {
        int gap = (int)payload.GetLength();
        int len = (int)payload.GetLength();
        // A gap counts missing numbers minus one, so the next pair's largest lies gap+2 below the
        // previous smallest. Example: largest 10, first range 2, then gap 1 and length 3 give
        // [8,10] and then [2,5].
        largest_ack = smallestPacketInAckRange - gap - 2;
        smallestPacketInAckRange = largest_ack - len;
        AckRanges[i * 2] = smallestPacketInAckRange;
        AckRanges[i * 2 + 1] = largest_ack;
      }
      // CreateFrame sets FrameType to the exact type byte. For 0x03 the three ECN counts are read
      // and dropped so the cursor lands on the next frame.
      if (FrameType == 0x03)
      {
        // ECN counts: ECT0, ECT1, ECN-CE
        payload.GetLength();
        payload.GetLength();
        payload.GetLength();
      }
    }

    public override void WritePayload(VarIntBuffer payload) 
    {
      payload.WriteByteValue(0x02); // ACK
      payload.WriteVarInt(AckRanges[1]); // largest acknowledged
      payload.WriteVarInt(AckDelay);
      // The count leaves out the first pair, because that pair travels in the First ACK Range
      // field.
      payload.WriteVarInt(AckRanges.Length / 2 - 1); // ACK Range Count (16 bits variable)
      payload.WriteVarInt((int)(AckRanges[1] - AckRanges[0])); // First ACK Range (16 bits variable)
      for (int i = 2; i < AckRanges.Length; i += 2)
      {
        // This is the inverse of ReadPayload. For [8,10,2,5] the gap is 8-5-2=1 and the length is
        // 5-2=3.
        long gap = ((AckRanges[i - 2] - AckRanges[i + 1]) - 2); // refer QUIC transport section.
        long len = (AckRanges[i + 1] - AckRanges[i]);
        payload.WriteVarInt(gap);
        payload.WriteVarInt(len);
      }
    }

    public override String ToString() 
    {
      string s = "";
      if (AckRanges.Length != 0)
      {
        for (int i = 0; i < AckRanges.Length; i += 2)
        {
          s = s + "[" + AckRanges[i] + "," + AckRanges[i + 1] + "] ";
        }
      }
      return "ACK: (AckDelay: " + AckDelay + ", AckRangeCount:" + (AckRanges.Length / 2) + ", AckRanges:" + s + ")";
    }

    public static int CountRangesThatFit(long[] ranges, long delay) 
    {
      // The estimate starts from the type byte, the encoded largest, delay and first range, plus a
      // fixed 8 bytes. Each further pair adds the sizes of its gap and length.
      int est_size = 1 + VarIntBuffer.VarIntLength(ranges[1]) + VarIntBuffer.VarIntLength(delay) + 8 + VarIntBuffer.VarIntLength((long)(int)(ranges[1] - ranges[0]));
      int block_size = 1;
      for (int i = 2; i < ranges.Length; i += 2)
      {
        long gap = ((ranges[i - 2] - ranges[i + 1]) - 2);
        long len = (ranges[i + 1] - ranges[i]);
        est_size += VarIntBuffer.VarIntLength(gap);
        est_size += VarIntBuffer.VarIntLength(len);
        // The loop stops once the estimate reaches 1200 bytes. The result counts pairs, not array
        // slots, and includes the first pair, so it is at least 1.
        if (est_size >= 1200)
        {
          break;
        }
        block_size++;
      }
      return block_size;
    }

    public long GetLargestAcked() 
    {
      return AckRanges[1]; // sending large packet number
    }

    public static long DecodeAckDelay(long time, int ack_delay_exp) 
    {
      // Integer arithmetic truncates. Example: time 100 with exponent 3 decodes to
      // 100*1000/8=12500, and EncodeAckDelay(12500, 3) gives back 12500*8/1000=100.
      return time * 1000 / (1 << ack_delay_exp);
    }

    public static long EncodeAckDelay(long delay_time, int ack_delay_exp) 
    {
      return delay_time * (1 << ack_delay_exp) / 1000;
    }

    public Boolean ContainsPacketNumber(long num) 
    {
      // Pairs run in descending order, so once num is above a pair's largest no later pair can
      // hold it and the scan stops early.
      for (int i = 0; i < AckRanges.Length; i += 2)
      {
        long small_ack = AckRanges[i];
        long large_ack = AckRanges[i + 1];
        if (num >= small_ack && num <= large_ack) 
          return true;
        else if (num > large_ack) 
          return false;
      }
      return false;
    }
  }
}
