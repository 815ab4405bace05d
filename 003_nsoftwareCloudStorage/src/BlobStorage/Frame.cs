/*
 * Base type for packet frames, plus the parser that turns a payload into a list of them.
 * ParseFrames reads a type byte, lets CreateFrame pick the subclass, then hands the same buffer to
 * that frame's ReadPayload. Each ReadPayload must consume exactly its own fields, so that the next
 * loop lands on the next type byte. Subclasses write their own type byte in WritePayload, so
 * GetPayloadLength measures the whole encoded frame.
 */
using System;

namespace BlobStorage
{
  /// <summary>
  /// Summary description for QuicFrame.
  /// </summary>
  internal class Frame 
  {
    /// <summary>
    /// Stays -1 until a subclass constructor or CreateFrame sets it.
    /// </summary>
    protected internal int FrameType = - 1; // protected so that it can be accessed from derived classes

    public int GetFrameType()
    { // returns the id
      return this.FrameType;
    }

    public virtual Boolean IsAckEliciting() 
    {
      // AckFrame and PaddingFrame override this to return false.
      return true;
    }

    public virtual void ReadPayload(VarIntBuffer payload) 
    {
    }

    public virtual void WritePayload(VarIntBuffer payload) 
    {
    }

    public virtual int GetPayloadLength() 
    {
      // The length is found by fully encoding the frame into a scratch buffer on every call.
      VarIntBuffer test = new VarIntBuffer();
      this.WritePayload(test);
      return ((PacketBuffer)test).GetLength();
    }

    /// <summary>
    /// Several type bytes share one class (0x02/0x03, 0x08–0x0f, 0x12/0x13, 0x16/0x17). The
    /// assignment after the switch stores the exact byte, so subclasses such as AckFrame can tell
    /// the variants apart.
    /// </summary>
    public static Frame CreateFrame(int type) 
    {
      Frame frame = null;
      switch (type)
      {
        case 0x00:
        {
          frame = new PaddingFrame();
          break;
        }
        case 0x01:
        {
          frame = new PingFrame();
          break;
        }
        case 0x02:
        case 0x03:
        {
          frame = new AckFrame();
          break;
        }
        case 0x04:
        {
          frame = new ResetStreamFrame();
          break;
        }
        case 0x05:
        {
          frame = new StopSendingFrame();
          break;
        }
        case 0x06:
        {
          frame = new CryptoFrame();
          break;
        }
        case 0x07:
        {
          frame = new NewTokenFrame();
          break;
        }
        // 0x08 – 0x0f are a stream frame
        case 0x08:
        case 0x09:
        case 0x0a:
        case 0x0b:
        case 0x0c:
        case 0x0d:
        case 0x0e:
        case 0x0f:
        {
          frame = new StreamFrame();
          break;
        }
        case 0x10:
        {
          frame = new MaxDataFrame();
          break;
        }
        case 0x11:
        {
          frame = new MaxStreamDataFrame();
          break;
        }
        case 0x12:
        case 0x13:
        {
          frame = new MaxStreamsFrame();
          break;
        }
        case 0x14:
        {
          frame = new DataBlockedFrame();
          break;
        }
        case 0x15:
        {
          frame = new StreamDataBlockedFrame();
          break;
        }
        // 0x16 and 0x17 are a streams blocked frame
        case 0x16:
        case 0x17:
        {
          frame = new StreamsBlockedFrame();
          break;
        }
        case 0x18:
        {
          frame = new NewConnectionIdFrame();
          break;
        }
        case 0x19:
        {
          frame = new RetireConnectionIdFrame();
          break;
        }
        case 0x1a:
        {
          frame = new PathChallengeFrame();
          break;
        }
        case 0x1b:
        {
          frame = new PathResponseFrame();
          break;
        }
        case 0x1d:
        {
          frame = new ConnectionCloseFrame(0x1d);
          break;
        }
        case 0x1c:
        {
          frame = new ConnectionCloseFrame(0x1c);
          break;
        }
        case 0x1e:
        {
          frame = new HandshakeDoneFrame();
          break;
        }
        // Other type bytes get a plain Frame, whose ReadPayload consumes nothing beyond the type
        // byte.
        default:
        {
          frame = new Frame();
          break;
        }
      }

      frame.FrameType = type;
      return frame;
    }

    public static ObjectList2 ParseFrames(byte[] payload_bytes) 
    {
      ObjectList2 frames = new ObjectList2();
      VarIntBuffer payload = new VarIntBuffer(payload_bytes);

      // The loop runs until the buffer is used up, so an empty payload returns an empty list.
      while (payload.GetRemaining() > 0) 
      {
        int type = (int)payload.ReadByte();
        Frame frame = Frame.CreateFrame(type);
        frame.ReadPayload(payload);
        frames.Add(frame);
      }

      return frames;      
    }
  }
}
