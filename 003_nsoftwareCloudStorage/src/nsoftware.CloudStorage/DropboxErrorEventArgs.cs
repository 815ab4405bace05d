using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class DropboxErrorEventArgs : EventArgs {
    internal string Charset = null;
    internal int _ErrorCode = 0;
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    internal string _Description = null;
    public string Description {
      get {
        return _Description;
      }
    }
    public DropboxErrorEventArgs() {}
  }
}
