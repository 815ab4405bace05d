using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A bucket of a bucket listing, an item of S3BucketList.
/// </summary>
public class S3Bucket : System.ICloneable {
  private BlobStorage.CredentialArgs obj = null;

  internal S3Bucket(BlobStorage.CredentialArgs obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.CredentialArgs Unwrap()
  {
    return obj;
  }

  public string BucketName {
    get {
      return obj.GetBucketName();
    }
  }

  public string CreationDate {
    get {
      return obj.GetCreationDate();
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
    return new S3Bucket((BlobStorage.CredentialArgs)this.obj.Clone());
  }
}
}
