using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class AmazonglacierMultipartUploadListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _ArchiveDescription = null;
    public string ArchiveDescription {
      get {
        return _ArchiveDescription;
      }
    }
    internal string _CreationDate = null;
    public string CreationDate {
      get {
        return _CreationDate;
      }
    }
    internal string _UploadId = null;
    public string UploadId {
      get {
        return _UploadId;
      }
    }
    internal string _VaultArn = null;
    public string VaultArn {
      get {
        return _VaultArn;
      }
    }
    internal int _PartSize = 0;
    public int PartSize {
      get {
        return _PartSize;
      }
    }
    public AmazonglacierMultipartUploadListEventArgs() {}
  }
}
