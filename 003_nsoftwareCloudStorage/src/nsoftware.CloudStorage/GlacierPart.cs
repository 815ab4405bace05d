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

  public long StartPosition {
    get {
      return obj.GetStartPosition();
    }
  }

  public long Size {
    get {
      return obj.GetSize();
    }
  }

  public string SHA256TreeHash {
    get {
      return obj.GetTreeHash();
    }
  }

  public string VaultArn {
    get {
      return obj.GetVaultArn();
    }
  }

  public object Clone()
  {
    return new GlacierPart((BlobStorage.GlacierPartInfo)(this.obj.Clone()));
  }
}
}
