using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class LinodeErrorEventArgs : EventArgs {
    internal string Charset = null;
    internal string _ErrorCode = null;
    public string ErrorCode {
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
    public LinodeErrorEventArgs() {}
  }
}
