using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class AmazonglacierPartListEventArgs : EventArgs {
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
    internal long _StartPosition = 0;
    public long StartPosition {
      get {
        return _StartPosition;
      }
    }
    internal long _Size = 0;
    public long Size {
      get {
        return _Size;
      }
    }
    internal string _SHA256TreeHash = null;
    public string SHA256TreeHash {
      get {
        return _SHA256TreeHash;
      }
    }
    internal string _VaultArn = null;
    public string VaultArn {
      get {
        return _VaultArn;
      }
    }
    public AmazonglacierPartListEventArgs() {}
  }
}
