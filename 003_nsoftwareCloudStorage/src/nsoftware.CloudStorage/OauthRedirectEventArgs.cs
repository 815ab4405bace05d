using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OauthRedirectEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Location = null;
    public string Location {
      get {
        return _Location;
      }
    }
    internal bool _Accept = false;
    public bool Accept {
      get {
        return _Accept;
      }
      set {
        _Accept = value;
      }
    }
    public OauthRedirectEventArgs() {}
  }
}
