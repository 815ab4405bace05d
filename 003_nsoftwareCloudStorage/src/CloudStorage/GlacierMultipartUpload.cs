using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A multipart upload in progress, an item of GlacierMultipartUploadList.
/// </summary>
public class GlacierMultipartUpload : System.ICloneable {
  private BlobStorage.rya obj = null;

  internal GlacierMultipartUpload(BlobStorage.rya obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.rya Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new GlacierMultipartUpload((BlobStorage.rya)(this.obj.Clone()));
  }
}
}
