using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class Backblazeb2MetadataListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _BucketId = null;
    public string BucketId {
      get {
        return _BucketId;
      }
    }
    internal string _FileId = null;
    public string FileId {
      get {
        return _FileId;
      }
    }
    internal string _Name = null;
    public string Name {
      get {
        return _Name;
      }
    }
    internal string _Value = null;
    public string Value {
      get {
        return _Value;
      }
    }
    public Backblazeb2MetadataListEventArgs() {}
  }
}
