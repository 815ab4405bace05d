using System;

namespace nsoftware.@async.CloudStorage {
/// <summary>
/// The firewall settings of an async component (its Firewall property).
/// </summary>
public class Firewall {
  private BlobStorage.FirewallSettings obj = null;

  internal Firewall(BlobStorage.FirewallSettings obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FirewallSettings Unwrap()
  {
    return obj;
  }
}
}
