using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A part of a multipart upload, an item of GlacierPartList.
/// </summary>
public class GlacierPart : System.ICloneable {
  private BlobStorage.GlacierPartInfo obj = null;

  internal GlacierPart(BlobStorage.GlacierPartInfo obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.GlacierPartInfo Unwrap()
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

  public long StartPosition {
    get {
      return obj.m();
    }
  }

  public long Size {
    get {
      return obj.a();
    }
  }

  public string SHA256TreeHash {
    get {
      return obj.x();
    }
  }

  public string VaultArn {
    get {
      return obj.U();
    }
  }

  public object Clone()
  {
    return new GlacierPart((BlobStorage.GlacierPartInfo)(this.obj.Clone()));
  }
}
}
