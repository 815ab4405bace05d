using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A part of a Backblaze B2 multipart upload, an item of B2PartList.
/// </summary>
public class B2Part : System.ICloneable {
  private BlobStorage.PartEntry obj = null;

  internal B2Part(BlobStorage.PartEntry obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.PartEntry Unwrap()
  {
    return obj;
  }

  public int PartNumber {
    get {
      return obj.GetPartNumber();
    }
  }

  public long Size {
    get {
      return obj.GetContentLength();
    }
  }

  public long CreatedTime {
    get {
      return obj.GetUploadTimestamp();
    }
  }

  public string SHA1Hash {
    get {
      return obj.GetContentSha1();
    }
  }

  public string ContentMd5 {
    get {
      return obj.GetContentMd5();
    }
  }

  public object Clone()
  {
    return new B2Part((BlobStorage.PartEntry)this.obj.Clone());
  }
}
}
