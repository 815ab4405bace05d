using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OauthConnectionStatusEventArgs : EventArgs {
    internal string Charset = null;
    internal string _ConnectionEvent = null;
    public string ConnectionEvent {
      get {
        return _ConnectionEvent;
      }
    }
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
    public OauthConnectionStatusEventArgs() {}
  }
}
