using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file the async transport writes to (a session recording, a download).
	/// </summary>
	internal sealed class FileSink
	{
		private FileStream file;

		public FileSink(string path, bool append, FileShare share)
		{
			file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
		}

		// write all of data
		public void Cs(byte[] data)
		{
			file.Write(data, 0, data.Length);
			file.Flush();
		}

		// close
		public void qv()
		{
			file.Close();
		}
	}
}
