using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class GoogledriveChangeListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _ResourceId = null;
    public string ResourceId {
      get {
        return _ResourceId;
      }
    }
    internal string _SharedDriveId = null;
    public string SharedDriveId {
      get {
        return _SharedDriveId;
      }
    }
    internal bool _Removed = false;
    public bool Removed {
      get {
        return _Removed;
      }
    }
    internal string _Time = null;
    public string Time {
      get {
        return _Time;
      }
    }
    internal int _ChangeType = 0;
    public int ChangeType {
      get {
        return _ChangeType;
      }
    }
    public GoogledriveChangeListEventArgs() {}
  }
}
