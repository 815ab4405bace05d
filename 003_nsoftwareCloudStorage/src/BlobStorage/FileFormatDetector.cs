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

		// create the file empty: true when it was created, false when it existed (it is truncated then)
		public bool U()
		{
			try
			{
				using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
				{
				}
				return true;
			}
			catch (IOException) when (File.Exists(path))
			{
				using (new FileStream(path, FileMode.Truncate, FileAccess.Write))
				{
				}
				return false;
			}
		}

		// delete the file: whether it was there to delete
		public bool D()
		{
			if (!File.Exists(path)) return false;
			File.Delete(path);
			return true;
		}

		// last write time, in milliseconds since 1970 (UTC)
		public long Q()
		{
			return (long)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		// whether the file can be opened for reading
		public bool Z()
		{
			try
			{
				using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// the path, for messages
		public string r()
		{
			return path;
		}

		// ---- certificate manager, store reader
		public bool Exists()
		{
			return this.a();
		}

		// last write time (UTC ticks), to see a CA bundle changed
		public long GetLastWriteTicks()
		{
			return File.GetLastWriteTimeUtc(path).Ticks;
		}

		// whether the store data names a file (rather than holding the store itself)
		public bool IsFileFormat()
		{
			return path.Length > 0 && path.IndexOf('\0') < 0 && this.a();
		}
	}
}
