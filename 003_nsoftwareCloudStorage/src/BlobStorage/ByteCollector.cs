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

    // HttpClientSession: the bytes of a piece (OF, m) added, and the collector emptied (B, c)
    public void OF(byte[] buffer, int offset, int count) { Write(buffer, offset, count); }
    public void m(byte[] bytes) { Write(bytes, 0, bytes.Length); }
    public void B() { data.SetLength(0); }
    public void c() { B(); }
    // HttpClientSession's InBufferSize: the room kept for the bytes to come
    public void H(int size) { data.Capacity = Math.Max(size, (int)data.Length); }

    // CompressingReadStream: the number of bytes collected
    public new int P() { return (int)data.Length; }
  }
}
