using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A query parameter, an item of QueryParamList.
/// </summary>
public class QueryParam : System.ICloneable {
  private BlobStorage.TextPair obj = null;

  internal QueryParam(BlobStorage.TextPair obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.TextPair Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new QueryParam((BlobStorage.TextPair)(this.obj.Clone()));
  }
}
}
