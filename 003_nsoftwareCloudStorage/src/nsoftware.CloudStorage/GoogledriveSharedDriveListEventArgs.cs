using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class GoogledriveSharedDriveListEventArgs : EventArgs {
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
    internal string _CreatedTime = null;
    public string CreatedTime {
      get {
        return _CreatedTime;
      }
    }
    internal bool _Hidden = false;
    public bool Hidden {
      get {
        return _Hidden;
      }
    }
    internal int _Capabilities = 0;
    public int Capabilities {
      get {
        return _Capabilities;
      }
    }
    internal int _Restrictions = 0;
    public int Restrictions {
      get {
        return _Restrictions;
      }
    }
    public GoogledriveSharedDriveListEventArgs() {}
  }
}
