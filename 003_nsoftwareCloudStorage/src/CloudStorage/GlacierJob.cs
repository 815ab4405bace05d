using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Glacier job, an item of GlacierJobList.
/// </summary>
public class GlacierJob : System.ICloneable {
  private BlobStorage.rPZ obj = null;

  internal GlacierJob(BlobStorage.rPZ obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.rPZ Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new GlacierJob((BlobStorage.rPZ)(this.obj.Clone()));
  }
}
}
