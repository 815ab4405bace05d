using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BlobStorage
{
  // The bytes of one part of a MIME message: length bytes from offset bytes on in the source.
  // Flush closes the source when the reader opened it for this part.
  internal sealed class PartDecoder : BodyStream
  {
    private BodyStream source;
    private long offset;
    private long remaining;
    private bool closeSource;
    private bool positioned = false;

    public PartDecoder(BodyStream source, long offset, long length, bool closeSource)
    {
      this.source = source;
      this.offset = offset;
      this.remaining = length;
      this.closeSource = closeSource;
    }

    private void MoveToPart()
    {
      if (positioned) return;
      positioned = true;
      if (offset > 0 && source.Skip(offset) < offset)
        throw new IOException("The MIME part lies beyond the end of the data.");
    }

    public override int Read(byte[] buffer, int index, int count)
    {
      MoveToPart();
      if (remaining <= 0) return 0;
      int read = source.Read(buffer, index, (int)Math.Min(count, remaining));
      if (read > 0) remaining -= read;
      return read;
    }

    public override async Task<int> ReadAsync(byte[] buffer, int index, int count, CancellationToken cancellationToken)
    {
      MoveToPart();
      if (remaining <= 0) return 0;
      int read = await source.ReadAsync(buffer, index, (int)Math.Min(count, remaining), cancellationToken);
      if (read > 0) remaining -= read;
      return read;
    }

    public override void Flush()
    {
      if (closeSource) source.Close();
    }
  }
}
