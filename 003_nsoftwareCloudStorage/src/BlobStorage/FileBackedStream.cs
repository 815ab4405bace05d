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

		// Box (MimeMessage): the temporary file FileFormatDetector.V made
		public FileBackedStream(FileFormatDetector file) : this(file.L())
		{
		}
	}
}
