using System;

namespace nsoftware.@async.CloudStorage {
/// <summary>
/// The HTTP proxy settings of an async component (its Proxy property).
/// </summary>
public class Proxy {
  private BlobStorage.ProxyCredential obj = null;

  internal Proxy(BlobStorage.ProxyCredential obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ProxyCredential Unwrap()
  {
    return obj;
  }
}
}
