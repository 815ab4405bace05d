using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class Backblazeb2BucketListEventArgs : EventArgs {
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
    internal string _Kind = null;
    public string Kind {
      get {
        return _Kind;
      }
    }
    internal long _Revision = 0;
    public long Revision {
      get {
        return _Revision;
      }
    }
    public Backblazeb2BucketListEventArgs() {}
  }
}
