using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class GoogledrivePermissionListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Id = null;
    public string Id {
      get {
        return _Id;
      }
    }
    internal int _Role = 0;
    public int Role {
      get {
        return _Role;
      }
    }
    internal int _PermissionType = 0;
    public int PermissionType {
      get {
        return _PermissionType;
      }
    }
    internal string _Email = null;
    public string Email {
      get {
        return _Email;
      }
    }
    internal string _Domain = null;
    public string Domain {
      get {
        return _Domain;
      }
    }
    internal bool _AllowFileDiscovery = false;
    public bool AllowFileDiscovery {
      get {
        return _AllowFileDiscovery;
      }
    }
    public GoogledrivePermissionListEventArgs() {}
  }
}
