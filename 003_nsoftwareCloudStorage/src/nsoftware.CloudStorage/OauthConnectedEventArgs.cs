using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OauthConnectedEventArgs : EventArgs {
    internal string Charset = null;
    internal int _StatusCode = 0;
    public int StatusCode {
      get {
        return _StatusCode;
      }
    }
    internal string _Description = null;
    public string Description {
      get {
        return _Description;
      }
    }
    public OauthConnectedEventArgs() {}
  }
}
