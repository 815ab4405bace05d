using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Glacier vault, an item of GlacierVaultList.
/// </summary>
public class GlacierVault : System.ICloneable {
  private BlobStorage.ryE obj = null;

  internal GlacierVault(BlobStorage.ryE obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ryE Unwrap()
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
    return new GlacierVault((BlobStorage.ryE)(this.obj.Clone()));
  }
}
}
