using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The proxy settings of a component (its Proxy property).
/// </summary>
public class Proxy {
  private BlobStorage.ProxySettings obj = null;

  internal Proxy(BlobStorage.ProxySettings obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ProxySettings Unwrap()
  {
    return obj;
  }
}
}
