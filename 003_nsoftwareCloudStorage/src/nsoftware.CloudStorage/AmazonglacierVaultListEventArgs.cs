using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class AmazonglacierVaultListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _CreationDate = null;
    public string CreationDate {
      get {
        return _CreationDate;
      }
    }
    internal string _LastInventoryDate = null;
    public string LastInventoryDate {
      get {
        return _LastInventoryDate;
      }
    }
    internal string _VaultArn = null;
    public string VaultArn {
      get {
        return _VaultArn;
      }
    }
    internal string _VaultName = null;
    public string VaultName {
      get {
        return _VaultName;
      }
    }
    internal int _ArchiveCount = 0;
    public int ArchiveCount {
      get {
        return _ArchiveCount;
      }
    }
    internal long _Size = 0;
    public long Size {
      get {
        return _Size;
      }
    }
    public AmazonglacierVaultListEventArgs() {}
  }
}
