using System;
using System.IO;

namespace BlobStorage
{
  // A byte array read as a seekable body stream (MimeReader reads a message held in memory through it).
  internal sealed class ByteArrayContent : BodyStream
  {
    private MemoryStream data;

    public ByteArrayContent(byte[] bytes)
    {
      data = new MemoryStream(bytes ?? Defaults.bbw, false);
    }

    public override bool CanSeek { get { return true; } }
    public override long Length { get { return data.Length; } }
    public override long Position { get { return data.Position; } set { data.Position = value; } }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return data.Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return data.Seek(offset, origin);
    }

    // move count bytes on (back when negative)
    public override long Skip(long count)
    {
      long target = Math.Max(0, Math.Min(data.Length, data.Position + count));
      long moved = target - data.Position;
      data.Position = target;
      return moved;
    }
  }
}
