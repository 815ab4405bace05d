using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A part of a multipart upload, an item of S3PartList.
/// </summary>
public class S3Part : System.ICloneable {
  private BlobStorage.ObjectArgs obj = null;

  internal S3Part(BlobStorage.ObjectArgs obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ObjectArgs Unwrap()
  {
    return obj;
  }

  public int PartNumber {
    get {
      return obj.GetPartNumber();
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

  public object Clone()
  {
    return new S3Part((BlobStorage.ObjectArgs)this.obj.Clone());
  }
}
}
