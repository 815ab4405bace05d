using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Backblaze B2 file or file version, an item of B2FileList.
/// </summary>
public class B2File : System.ICloneable {
  private BlobStorage.FileEntry obj = null;

  internal B2File(BlobStorage.FileEntry obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FileEntry Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.GetFileId();
    }
  }

  public string Name {
    get {
      return obj.GetFileName();
    }
  }

  public string BucketId {
    get {
      return obj.GetBucketId();
    }
  }

  public long Size {
    get {
      return obj.GetContentLength();
    }
  }

  public string ContentType {
    get {
      return obj.GetContentType();
    }
  }

  public long CreatedTime {
    get {
      return obj.GetUploadTimestamp();
    }
  }

  public long ModifiedTime {
    get {
      return obj.GetLastModified();
    }
  }

  public string Kind {
    get {
      return obj.GetAction();
    }
  }

  public string SHA1Hash {
    get {
      return obj.GetContentSha1();
    }
  }

  public object Clone()
  {
    return new B2File((BlobStorage.FileEntry)this.obj.Clone());
  }
}
}
