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

  public object Clone()
  {
    return new GlacierVault((BlobStorage.ryE)(this.obj.Clone()));
  }
}
}
