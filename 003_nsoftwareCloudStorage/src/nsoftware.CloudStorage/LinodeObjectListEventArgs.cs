using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class LinodeObjectListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _BucketName = null;
    public string BucketName {
      get {
        return _BucketName;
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
    internal string _UploadId = null;
    public string UploadId {
      get {
        return _UploadId;
      }
    }
    internal string _VersionId = null;
    public string VersionId {
      get {
        return _VersionId;
      }
    }
    internal bool _LatestVersion = false;
    public bool LatestVersion {
      get {
        return _LatestVersion;
      }
    }
    internal bool _Deleted = false;
    public bool Deleted {
      get {
        return _Deleted;
      }
    }
    public LinodeObjectListEventArgs() {}
  }
}
