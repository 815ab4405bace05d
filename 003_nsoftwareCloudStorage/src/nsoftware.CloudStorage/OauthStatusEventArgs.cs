using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OauthStatusEventArgs : EventArgs {
    internal string Charset = null;
    internal string _HTTPVersion = null;
    public string HTTPVersion {
      get {
        return _HTTPVersion;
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
    public OauthStatusEventArgs() {}
  }
}
