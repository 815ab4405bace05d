using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class DropboxSharedLinkListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _URL = null;
    public string URL {
      get {
        return _URL;
      }
    }
    internal string _Name = null;
    public string Name {
      get {
        return _Name;
      }
    }
    internal string _Id = null;
    public string Id {
      get {
        return _Id;
      }
    }
    internal string _Path = null;
    public string Path {
      get {
        return _Path;
      }
    }
    internal int _ResourceType = 0;
    public int ResourceType {
      get {
        return _ResourceType;
      }
    }
    internal int _Visibility = 0;
    public int Visibility {
      get {
        return _Visibility;
      }
    }
    internal string _Expires = null;
    public string Expires {
      get {
        return _Expires;
      }
    }
    public DropboxSharedLinkListEventArgs() {}
  }
}
