using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class GoogledriveResourceListEventArgs : EventArgs {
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
    internal string _Extension = null;
    public string Extension {
      get {
        return _Extension;
      }
    }
    internal string _Description = null;
    public string Description {
      get {
        return _Description;
      }
    }
    internal int _ResourceType = 0;
    public int ResourceType {
      get {
        return _ResourceType;
      }
    }
    internal string _SharedDriveId = null;
    public string SharedDriveId {
      get {
        return _SharedDriveId;
      }
    }
    internal string _CreatedTime = null;
    public string CreatedTime {
      get {
        return _CreatedTime;
      }
    }
    internal string _ModifiedTime = null;
    public string ModifiedTime {
      get {
        return _ModifiedTime;
      }
    }
    internal long _Size = 0;
    public long Size {
      get {
        return _Size;
      }
    }
    internal bool _Trashed = false;
    public bool Trashed {
      get {
        return _Trashed;
      }
    }
    public GoogledriveResourceListEventArgs() {}
  }
}
