using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file opened for reading, as a stream adapter.
	/// </summary>
	internal class FileReader : IStreamAdapter
	{
		protected FileStream file;

		public FileReader(string path)
		{
			file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public FileReader(FileFormatDetector file) : this(file.L())
		{
		}

		// bytes left to read
		public int Ft()
		{
			return (int)Math.Min(int.MaxValue, file.Length - file.Position);
		}

		protected FileReader(FileStream stream)
		{
			file = stream;
		}

		public override bool CanRead { get { return file.CanRead; } }
		public override bool CanSeek { get { return file.CanSeek; } }
		public override bool CanWrite { get { return file.CanWrite; } }
		public override long Length { get { return file.Length; } }
		public override long Position { get { return file.Position; } set { file.Position = value; } }
		public override void Flush() { file.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { return file.Read(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { return file.Seek(offset, origin); }
		public override void SetLength(long value) { file.SetLength(value); }
		public override void Write(byte[] buffer, int offset, int count) { file.Write(buffer, offset, count); }

		protected override void Dispose(bool disposing)
		{
			if (disposing) file.Dispose();
			base.Dispose(disposing);
		}
	}
}
