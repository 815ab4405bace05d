using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class SharepointDocumentLibraryListEventArgs : EventArgs {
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
    internal string _Description = null;
    public string Description {
      get {
        return _Description;
      }
    }
    internal string _OwnerId = null;
    public string OwnerId {
      get {
        return _OwnerId;
      }
    }
    internal string _OwnerName = null;
    public string OwnerName {
      get {
        return _OwnerName;
      }
    }
    public SharepointDocumentLibraryListEventArgs() {}
  }
}
