using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A file or directory in HDFS, an item of HDFSResourceList.
/// </summary>
public class HDFSResource : System.ICloneable {
  private BlobStorage.FileStatus obj = null;

  internal HDFSResource(BlobStorage.FileStatus obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FileStatus Unwrap()
  {
    return obj;
  }

  public object Clone()
  {
    return new HDFSResource((BlobStorage.FileStatus)(this.obj.Clone()));
  }
}
}
