using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class CloudfilesDirListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _FileName = null;
    public string FileName {
      get {
        return _FileName;
      }
    }
    internal bool _IsDir = false;
    public bool IsDir {
      get {
        return _IsDir;
      }
    }
    internal long _FileSize = 0;
    public long FileSize {
      get {
        return _FileSize;
      }
    }
    internal string _FileTime = null;
    public string FileTime {
      get {
        return _FileTime;
      }
    }
    public CloudfilesDirListEventArgs() {}
  }
}
