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
      return obj.GetArchiveDescription();
    }
  }

  public string CreationDate {
    get {
      return obj.GetCreationDate();
    }
  }

  public string UploadId {
    get {
      return obj.GetUploadId();
    }
  }

  public string VaultArn {
    get {
      return obj.GetVaultArn();
    }
  }

  public int PartSize {
    get {
      return obj.GetPartSize();
    }
  }

  public object Clone()
  {
    return new GlacierMultipartUpload((BlobStorage.GlacierUploadInfo)(this.obj.Clone()));
  }
}
}
