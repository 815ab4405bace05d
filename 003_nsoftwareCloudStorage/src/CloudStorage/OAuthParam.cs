using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// An OAuth request or response parameter, an item of OAuthParamList.
/// </summary>
public class OAuthParam : System.ICloneable {
  private BlobStorage.OAuthParameter obj = null;

  internal OAuthParam(BlobStorage.OAuthParameter obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.OAuthParameter Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new OAuthParam((BlobStorage.OAuthParameter)(this.obj.Clone()));
  }
}
}
