using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OauthSetCookieEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Name = null;
    public string Name {
      get {
        return _Name;
      }
    }
    internal string _Value = null;
    public string Value {
      get {
        return _Value;
      }
    }
    internal string _Expires = null;
    public string Expires {
      get {
        return _Expires;
      }
    }
    internal string _Domain = null;
    public string Domain {
      get {
        return _Domain;
      }
    }
    internal string _Path = null;
    public string Path {
      get {
        return _Path;
      }
    }
    internal bool _Secure = false;
    public bool Secure {
      get {
        return _Secure;
      }
    }
    public OauthSetCookieEventArgs() {}
  }
}
