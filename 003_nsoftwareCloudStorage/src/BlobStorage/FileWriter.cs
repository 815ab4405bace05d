using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file opened for writing: mode "w" creates or opens it (its callers delete it or set its length first), "a" appends to it.
	/// </summary>
	internal sealed class FileWriter
	{
		private FileStream file;

		public FileWriter(string path, string mode)
		{
			file = new FileStream(path, mode == "a" ? FileMode.Append : FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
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

		// --- TransferClient's download file: its length, the write position, async writes, the close
		public void T(long length)
		{
			file.SetLength(length);
		}

		public void r(long position)
		{
			file.Seek(position, SeekOrigin.Begin);
		}

		public System.Threading.Tasks.Task r(byte[] data, int offset, int count)
		{
			return file.WriteAsync(data, offset, count);
		}

		public void P(byte[] data)
		{
			file.Write(data, 0, data.Length);
		}

		public void a()
		{
			file.Close();
		}
	}
}
