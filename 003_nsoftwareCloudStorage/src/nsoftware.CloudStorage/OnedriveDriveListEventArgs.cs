using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OnedriveDriveListEventArgs : EventArgs {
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
    internal int _DriveType = 0;
    public int DriveType {
      get {
        return _DriveType;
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
    public OnedriveDriveListEventArgs() {}
  }
}
