using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A part of a multipart upload, an item of S3PartList.
/// </summary>
public class S3Part : System.ICloneable {
  private BlobStorage.ObjectArgs obj = null;

  internal S3Part(BlobStorage.ObjectArgs obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ObjectArgs Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new S3Part((BlobStorage.ObjectArgs)this.obj.Clone());
  }
}
}
