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

  public string BucketName {
    get {
      return obj.GetBucketName();
    }
  }

  public string ObjectName {
    get {
      return obj.GetObjectName();
    }
  }

  public string LastModified {
    get {
      return obj.GetLastModified();
    }
  }

  public long Size {
    get {
      return obj.GetSize();
    }
  }

  public string ETag {
    get {
      return obj.GetETag();
    }
  }

  public string OwnerId {
    get {
      return obj.GetOwnerId();
    }
  }

  public string OwnerName {
    get {
      return obj.GetOwnerName();
    }
  }

  public string UploadId {
    get {
      return obj.GetUploadId();
    }
  }

  public string VersionId {
    get {
      return obj.GetVersionId();
    }
  }

  public bool LatestVersion {
    get {
      return obj.GetLatestVersion();
    }
  }

  public bool Deleted {
    get {
      return obj.GetDeleted();
    }
  }

  public object Clone()
  {
    return new S3Object((BlobStorage.TransferArgs)this.obj.Clone());
  }
}
}
