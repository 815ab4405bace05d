using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OauthLaunchBrowserEventArgs : EventArgs {
    internal string Charset = null;
    internal string _URL = null;
    public string URL {
      get {
        return _URL;
      }
      set {
        _URL = value;
      }
    }
    internal string _Command = null;
    public string Command {
      get {
        return _Command;
      }
      set {
        _Command = value;
      }
    }
    public OauthLaunchBrowserEventArgs() {}
  }
}
