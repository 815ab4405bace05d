using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Backblaze B2 bucket, an item of B2BucketList.
/// </summary>
public class B2Bucket : System.ICloneable {
  private BlobStorage.BucketInfo obj = null;

  internal B2Bucket(BlobStorage.BucketInfo obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.BucketInfo Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.GetBucketId();
    }
  }

  public string Name {
    get {
      return obj.GetBucketName();
    }
  }

  public string Kind {
    get {
      return obj.GetBucketType();
    }
  }

  public long Revision {
    get {
      return obj.GetRevision();
    }
  }

  public object Clone()
  {
    return new B2Bucket((BlobStorage.BucketInfo)this.obj.Clone());
  }
}
}
