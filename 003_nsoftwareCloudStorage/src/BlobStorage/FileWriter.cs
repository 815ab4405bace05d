using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file opened for writing: mode "w" creates or truncates it, "a" appends to it.
	/// </summary>
	internal sealed class FileWriter
	{
		private FileStream file;

		public FileWriter(string path, string mode)
		{
			file = new FileStream(path, mode == "a" ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		// write count bytes of data from offset
		public void U(byte[] data, int offset, int count)
		{
			file.Write(data, offset, count);
		}

		// close
		public void T()
		{
			file.Close();
		}
	}
}
