using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file opened for reading, as a stream adapter.
	/// </summary>
	internal class FileReader : IStreamAdapter
	{
		public FileReader(string path)
		{
			stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public FileReader(FileFormatDetector file) : this(file.L())
		{
		}

		protected FileReader(FileStream file)
		{
			stream = file;
		}
	}
}
