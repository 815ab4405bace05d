using System.IO;

namespace BlobStorage
{
  /// <summary>
  /// A buffered stream adapter over another stream (the XML reader and MIME reader read files through it).
  /// </summary>
  internal sealed class BufferedStreamAdapter : IStreamAdapter
  {
    public BufferedStreamAdapter(Stream stream)
    {
      this.stream = new BufferedStream(stream);
    }
  }
}
