using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class DropboxResourceListEventArgs : EventArgs {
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
    internal int _AccessType = 0;
    public int AccessType {
      get {
        return _AccessType;
      }
    }
    internal string _Revision = null;
    public string Revision {
      get {
        return _Revision;
      }
    }
    internal string _Hash = null;
    public string Hash {
      get {
        return _Hash;
      }
    }
    internal bool _Deleted = false;
    public bool Deleted {
      get {
        return _Deleted;
      }
    }
    public DropboxResourceListEventArgs() {}
  }
}
