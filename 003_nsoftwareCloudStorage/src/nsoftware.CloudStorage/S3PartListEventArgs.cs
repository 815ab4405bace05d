using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class S3PartListEventArgs : EventArgs {
    internal string Charset = null;
    internal int _PartNumber = 0;
    public int PartNumber {
      get {
        return _PartNumber;
      }
    }
    internal string _ObjectName = null;
    public string ObjectName {
      get {
        return _ObjectName;
      }
    }
    internal string _LastModified = null;
    public string LastModified {
      get {
        return _LastModified;
      }
    }
    internal long _Size = 0;
    public long Size {
      get {
        return _Size;
      }
    }
    internal string _ETag = null;
    public string ETag {
      get {
        return _ETag;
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
    public S3PartListEventArgs() {}
  }
}
