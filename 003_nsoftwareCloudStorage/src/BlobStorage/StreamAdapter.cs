using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage {
 // A stream seen as the body stream AsyncXmlWriter writes to: every call goes to the stream inside.
 internal sealed class StreamAdapter : BodyStream {
  private Stream inner;

  public StreamAdapter(Stream inner) {
   this.inner = inner;
  }

  public override bool CanRead { get { return inner.CanRead; } }
  public override bool CanSeek { get { return inner.CanSeek; } }
  public override bool CanWrite { get { return inner.CanWrite; } }
  public override Stream t { get { return inner; } }

  public override int Read(byte[] buffer, int offset, int count) {
   return inner.Read(buffer, offset, count);
  }

  public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) {
   return inner.ReadAsync(buffer, offset, count, cancellationToken);
  }

  public override void Write(byte[] buffer, int offset, int count) {
   inner.Write(buffer, offset, count);
  }

  public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) {
   return inner.WriteAsync(buffer, offset, count, cancellationToken);
  }

  public override void Flush() {
   inner.Flush();
  }

  public override Task FlushAsync(CancellationToken cancellationToken) {
   return inner.FlushAsync(cancellationToken);
  }

  protected override void Dispose(bool disposing) {
   if (disposing) inner.Dispose();
   base.Dispose(disposing);
  }
 }
}
