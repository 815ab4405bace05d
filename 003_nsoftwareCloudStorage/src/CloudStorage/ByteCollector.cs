using System;
using System.IO;

namespace BlobStorage
{
  // A body stream that keeps what is written to it (MimeReader's decoded parts and built messages).
  internal sealed class ByteCollector : BodyStream
  {
    private MemoryStream data = new MemoryStream();

    public override bool CanRead { get { return false; } }
    public override bool CanWrite { get { return true; } }

    public override int Read(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      data.Write(buffer, offset, count);
    }

    // the bytes written so far
    public byte[] o()
    {
      return data.ToArray();
    }
  }
}
