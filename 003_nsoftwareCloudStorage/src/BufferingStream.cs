using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A buffered stream adapter over a stream being written (MimeMessage writes decoded parts and files through it).
	/// </summary>
	internal sealed class BufferingStream : IStreamAdapter
	{
		public BufferingStream(Stream stream)
		{
			this.stream = new BufferedStream(stream);
		}
	}
}
