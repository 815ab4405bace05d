using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A metadata item (name and value), an item of S3MetadataList.
/// </summary>
public class S3Metadata : System.ICloneable {
  private BlobStorage.TextPair obj = null;

  internal S3Metadata(BlobStorage.TextPair obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.TextPair Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new S3Metadata((BlobStorage.TextPair)this.obj.Clone());
  }
}
}
