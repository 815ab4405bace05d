using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Glacier vault, an item of GlacierVaultList.
/// </summary>
public class GlacierVault : System.ICloneable {
  private BlobStorage.GlacierVaultInfo obj = null;

  internal GlacierVault(BlobStorage.GlacierVaultInfo obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.GlacierVaultInfo Unwrap()
  {
    return obj;
  }

  public string CreationDate {
    get {
      return obj.GetCreationDate();
    }
  }

  public string LastInventoryDate {
    get {
      return obj.GetLastInventoryDate();
    }
  }

  public string VaultArn {
    get {
      return obj.GetVaultArn();
    }
  }

  public string VaultName {
    get {
      return obj.GetVaultName();
    }
  }

  public int ArchiveCount {
    get {
      return obj.GetArchiveCount();
    }
  }

  public long Size {
    get {
      return obj.GetSize();
    }
  }

  public object Clone()
  {
    return new GlacierVault((BlobStorage.GlacierVaultInfo)(this.obj.Clone()));
  }
}
}
