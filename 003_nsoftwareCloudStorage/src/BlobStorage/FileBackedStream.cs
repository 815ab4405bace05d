using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file created (or truncated) for writing, as a stream adapter.
	/// </summary>
	internal sealed class FileBackedStream : FileReader
	{
		public FileBackedStream(string path) : base(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
		{
		}

		// transport (MIME: MimeMessage): the temporary file the detector named
		public FileBackedStream(FileFormatDetector file) : this(file.L())
		{
		}

		// ---- certificate manager: the exported certificate written to its file
		public void WriteBytes(byte[] data)
		{
			this.Write(data, 0, data.Length);
		}
	}
}
