using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class SharepointSiteListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Id = null;
    public string Id {
      get {
        return _Id;
      }
    }
    internal string _Name = null;
    public string Name {
      get {
        return _Name;
      }
    }
    internal string _URL = null;
    public string URL {
      get {
        return _URL;
      }
    }
    public SharepointSiteListEventArgs() {}
  }
}
