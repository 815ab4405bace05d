using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A cookie sent with the requests, an item of HTTPCookieList.
/// </summary>
public class HTTPCookie : System.ICloneable {
  private BlobStorage.TextPair obj = null;

  internal HTTPCookie(BlobStorage.TextPair obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.TextPair Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new HTTPCookie((BlobStorage.TextPair)(this.obj.Clone()));
  }
}
}
