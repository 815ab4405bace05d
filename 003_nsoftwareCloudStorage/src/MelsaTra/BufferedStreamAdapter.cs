using System.IO;

namespace BlobStorage
{
  /// <summary>
  /// A buffered stream adapter over another stream (the XML reader and MIME reader read files through it).
  /// </summary>
  internal sealed class BufferedStreamAdapter : IStreamAdapter
  {
    private BufferedStream inner;

    public BufferedStreamAdapter(Stream stream)
    {
      this.inner = new BufferedStream(stream);
    }

    public override bool CanRead { get { return this.inner.CanRead; } }
    public override bool CanSeek { get { return this.inner.CanSeek; } }
    public override bool CanWrite { get { return this.inner.CanWrite; } }
    public override long Length { get { return this.inner.Length; } }
    public override long Position { get { return this.inner.Position; } set { this.inner.Position = value; } }
    public override void Flush() { this.inner.Flush(); }
    public override int Read(byte[] buffer, int offset, int count) { return this.inner.Read(buffer, offset, count); }
    public override long Seek(long offset, SeekOrigin origin) { return this.inner.Seek(offset, origin); }
    public override void SetLength(long value) { this.inner.SetLength(value); }
    public override void Write(byte[] buffer, int offset, int count) { this.inner.Write(buffer, offset, count); }

    protected override void Dispose(bool disposing)
    {
      if (disposing) this.inner.Dispose();
      base.Dispose(disposing);
    }
  }
}
