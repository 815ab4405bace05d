using System;
using System.IO;

namespace BlobStorage
{
	/// <summary>
	/// A file path and the file operations the engines do on it (exists, length, truncate, delete, temp file).
	/// </summary>
	internal sealed class FileFormatDetector
	{
		private string path;

		public FileFormatDetector(string path)
		{
			this.path = path ?? "";
		}

		// a new empty temporary file in folder (the system's when empty)
		public static FileFormatDetector V(string folder)
		{
			string directory = string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder;
			string name = Path.Combine(directory, "cs" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".tmp");
			using (new FileStream(name, FileMode.CreateNew, FileAccess.Write))
			{
			}
			return new FileFormatDetector(name);
		}

		// the path
		public string L()
		{
			return path;
		}

		// whether the file exists
		public bool a()
		{
			return File.Exists(path);
		}

		// length in bytes
		public long H()
		{
			return new FileInfo(path).Length;
		}

		// create the file empty (truncate it if it exists)
		public void U()
		{
			using (new FileStream(path, FileMode.Create, FileAccess.Write))
			{
			}
		}

		// delete the file
		public void D()
		{
			File.Delete(path);
		}
	}
}
