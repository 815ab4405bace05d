using System.IO;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// Reads a file in chunks (RequestSigner reads the AWS config and credentials files through it).
	/// </summary>
	internal sealed class FileReadStream
	{
		private readonly FileStream stream;

		public FileReadStream(string path)
		{
			stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		// reads up to buffer.Length bytes into buffer; 0 at the end of the file
		public Task<int> CA(byte[] buffer)
		{
			return stream.ReadAsync(buffer, 0, buffer.Length);
		}

		// closes the file
		public void qv()
		{
			stream.Dispose();
		}
	}
}
