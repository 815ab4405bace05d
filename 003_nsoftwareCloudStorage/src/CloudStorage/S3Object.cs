using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// An object of an object, version or upload listing, an item of S3ObjectList.
/// </summary>
public class S3Object : System.ICloneable {
  private BlobStorage.TransferArgs obj = null;

  internal S3Object(BlobStorage.TransferArgs obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.TransferArgs Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new S3Object((BlobStorage.TransferArgs)this.obj.Clone());
  }
}
}
