using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A multipart upload in progress, an item of GlacierMultipartUploadList.
/// </summary>
public class GlacierMultipartUpload : System.ICloneable {
  private BlobStorage.GlacierUploadInfo obj = null;

  internal GlacierMultipartUpload(BlobStorage.GlacierUploadInfo obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.GlacierUploadInfo Unwrap()
  {
    return obj;
  }

  public string ArchiveDescription {
    get {
      return obj.J();
    }
  }

  public string CreationDate {
    get {
      return obj.G();
    }
  }

  public string UploadId {
    get {
      return obj.e();
    }
  }

  public string VaultArn {
    get {
      return obj.x();
    }
  }

  public int PartSize {
    get {
      return obj.U();
    }
  }

  public object Clone()
  {
    return new GlacierMultipartUpload((BlobStorage.GlacierUploadInfo)(this.obj.Clone()));
  }
}
}
