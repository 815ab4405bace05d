// The decoder of a deflate-coded response body fed in pieces (ContentDecoder's unbuffered mode): the
// bytes given (B) are inflated into the buffers read (n); J tells whether the last read gave any.
namespace BlobStorage {
using System;
internal sealed class InflateDecoder {
  private System.IO.MemoryStream input = new System.IO.MemoryStream();

  private System.IO.Compression.DeflateStream inflater = null;

  private int lastCount = 0;

  public InflateDecoder() {
    inflater = new System.IO.Compression.DeflateStream(input, System.IO.Compression.CompressionMode.Decompress, true);
  }

  public void B(byte[] buffer, int offset, int count) {
    long position = input.Position;
    input.Seek(0, System.IO.SeekOrigin.End);
    input.Write(buffer, offset, count);
    input.Position = position;
    lastCount = count;
  }

  public int n(byte[] buffer, int offset, int count) {
    lastCount = inflater.Read(buffer, offset, count);
    return lastCount;
  }

  public int J() {
    return lastCount;
  }
}
}
