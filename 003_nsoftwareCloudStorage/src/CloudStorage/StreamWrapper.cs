using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage
{
  // A stream read as a body stream, seekable when the stream inside is (a file MimeReader reads).
  internal sealed class StreamWrapper : BodyStream
  {
    private Stream inner;

    public StreamWrapper(Stream inner)
    {
      this.inner = inner;
    }

    public override bool CanSeek { get { return inner.CanSeek; } }
    public override long Length { get { return inner.Length; } }
    public override long Position { get { return inner.Position; } set { inner.Position = value; } }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return inner.Read(buffer, offset, count);
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
      return inner.ReadAsync(buffer, offset, count, cancellationToken);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return inner.Seek(offset, origin);
    }

    // move count bytes on (back when negative and the stream can seek)
    public override long Skip(long count)
    {
      if (!inner.CanSeek) return base.Skip(count);
      long target = Math.Max(0, Math.Min(inner.Length, inner.Position + count));
      long moved = target - inner.Position;
      inner.Position = target;
      return moved;
    }

    public override void Flush()
    {
      inner.Flush();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) inner.Dispose();
      base.Dispose(disposing);
    }
  }
}
