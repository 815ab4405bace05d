using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A buffered stream adapter over another stream (the MIME message writes its files through it).
	/// </summary>
	internal sealed class BufferingStream : IStreamAdapter
	{
		public BufferingStream(Stream stream)
		{
			this.stream = new BufferedStream(stream);
		}
	}
}
