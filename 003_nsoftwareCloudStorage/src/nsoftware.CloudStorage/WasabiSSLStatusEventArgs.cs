using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class WasabiSSLStatusEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Message = null;
    public string Message {
      get {
        return _Message;
      }
    }
    public WasabiSSLStatusEventArgs() {}
  }
}
