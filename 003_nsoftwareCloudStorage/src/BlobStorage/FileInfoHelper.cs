using System;
using System.IO;

namespace BlobStorage {
  // A file path as TextProcessor checks it, and files opened as body streams (XmlDocumentLoader).
  internal sealed class FileInfoHelper {
    private string path;

    public FileInfoHelper(string path) {
      this.path = path;
    }

    // does the file exist
    public bool e() {
      return File.Exists(path);
    }

    // open a file as a body stream
    public static object S(string path, FileMode mode, FileAccess access, FileShare share) {
      return new StreamAdapter(new FileStream(path, mode, access, share));
    }

    // the path
    public string T() {
      return path;
    }

    // --- TransferClient's upload and download files: the length, the delete
    public long U() {
      return new FileInfo(path).Length;
    }

    public bool x() {
      File.Delete(path);
      return !File.Exists(path);
    }

    // ---- AuthClient's token cache file: create the lock file when it does not exist, its age, a file (not a folder)
    public bool a() {
      try {
        using (new FileStream(path, FileMode.CreateNew)) { }
        return true;
      } catch (IOException) {
        return false;
      }
    }

    public long m() {
      return (File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10000;
    }

    public bool iN() {
      return File.Exists(path) && !Directory.Exists(path);
    }

    // a new empty temporary file, in folder when one is given
    public static FileInfoHelper n(string folder) {
      if (folder == null || folder.Length == 0) return new FileInfoHelper(Path.GetTempFileName());
      string file = Path.Combine(folder, Path.GetRandomFileName());
      using (new FileStream(file, FileMode.CreateNew)) { }
      return new FileInfoHelper(file);
    }

  // ---- CertificateBuilder: the file's length
  public long GetLength() {
    return new FileInfo(path).Length;
  }

  // ---- CertStoreManager: the CA bundle files and their cache
  public bool Exists() {
    return File.Exists(path);
  }

  public long GetLastWriteTicks() {
    return File.GetLastWriteTimeUtc(path).Ticks;
  }
}
}
