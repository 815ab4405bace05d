using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class Backblazeb2FileListEventArgs : EventArgs {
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
    internal string _BucketId = null;
    public string BucketId {
      get {
        return _BucketId;
      }
    }
    internal long _Size = 0;
    public long Size {
      get {
        return _Size;
      }
    }
    internal string _ContentType = null;
    public string ContentType {
      get {
        return _ContentType;
      }
    }
    internal long _CreatedTime = 0;
    public long CreatedTime {
      get {
        return _CreatedTime;
      }
    }
    internal long _ModifiedTime = 0;
    public long ModifiedTime {
      get {
        return _ModifiedTime;
      }
    }
    internal string _Kind = null;
    public string Kind {
      get {
        return _Kind;
      }
    }
    internal string _SHA1Hash = null;
    public string SHA1Hash {
      get {
        return _SHA1Hash;
      }
    }
    public Backblazeb2FileListEventArgs() {}
  }
}
