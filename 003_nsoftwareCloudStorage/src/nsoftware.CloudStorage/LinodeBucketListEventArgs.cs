using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class LinodeBucketListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _BucketName = null;
    public string BucketName {
      get {
        return _BucketName;
      }
    }
    internal string _CreationDate = null;
    public string CreationDate {
      get {
        return _CreationDate;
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
    public LinodeBucketListEventArgs() {}
  }
}
