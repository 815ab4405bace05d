using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The firewall settings of a component (its Firewall property).
/// </summary>
public class Firewall {
  private BlobStorage.FirewallSettings2 obj = null;

  internal Firewall(BlobStorage.FirewallSettings2 obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FirewallSettings2 Unwrap()
  {
    return obj;
  }
}
}
