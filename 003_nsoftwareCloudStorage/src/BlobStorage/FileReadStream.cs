using System.IO;
using System.Threading.Tasks;

namespace BlobStorage
{
	/// <summary>
	/// Reads a file in chunks (RequestSigner reads the AWS config and credentials files through it).
	/// </summary>
	internal sealed class FileReadStream : BodyStream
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

		// --- read as the body stream the XML/JSON readers and TransferEngine take ---
		public override int Read(byte[] buffer, int offset, int count)
		{
			return stream.Read(buffer, offset, count);
		}

		public override Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
		{
			return stream.ReadAsync(buffer, offset, count, cancellationToken);
		}

		public override bool CanSeek { get { return true; } }
		public override long Length { get { return stream.Length; } }
		public override long Position { get { return stream.Position; } set { stream.Position = value; } }

		public override long Seek(long offset, SeekOrigin origin)
		{
			return stream.Seek(offset, origin);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) stream.Dispose();
			base.Dispose(disposing);
		}
	}
}
