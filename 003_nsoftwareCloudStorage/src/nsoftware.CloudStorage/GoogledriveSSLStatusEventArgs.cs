using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class GoogledriveSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Message = null;
    public string Message {
      get {
        return _Message;
      }
    }
    public GoogledriveSSLStatusEventArgs() {}
  }
}
