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
      return obj.f();
    }
  }

  public string LastInventoryDate {
    get {
      return obj.m();
    }
  }

  public string VaultArn {
    get {
      return obj.H();
    }
  }

  public string VaultName {
    get {
      return obj.S();
    }
  }

  public int ArchiveCount {
    get {
      return obj.Q();
    }
  }

  public long Size {
    get {
      return obj.W();
    }
  }

  public object Clone()
  {
    return new GlacierVault((BlobStorage.GlacierVaultInfo)(this.obj.Clone()));
  }
}
}
