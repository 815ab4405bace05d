using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A part of a multipart upload, an item of GlacierPartList.
/// </summary>
public class GlacierPart : System.ICloneable {
  private BlobStorage.ryr obj = null;

  internal GlacierPart(BlobStorage.ryr obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ryr Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new GlacierPart((BlobStorage.ryr)(this.obj.Clone()));
  }
}
}
