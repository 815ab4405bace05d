using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Backblaze B2 application key, an item of B2AppKeyList.
/// </summary>
public class B2AppKey : System.ICloneable {
  private BlobStorage.AppKeyEntry obj = null;

  internal B2AppKey(BlobStorage.AppKeyEntry obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.AppKeyEntry Unwrap()
  {
    return obj;
  }

  public string KeyId {
    get {
      return obj.GetKeyId();
    }
  }

  public string KeyName {
    get {
      return obj.GetKeyName();
    }
  }

  public string Capabilities {
    get {
      return obj.GetCapabilities();
    }
  }

  public string AllowedBucketId {
    get {
      return obj.GetBucketId();
    }
  }

  public string AllowedPrefix {
    get {
      return obj.GetNamePrefix();
    }
  }

  public long ExpirationTime {
    get {
      return obj.GetExpirationTimestamp();
    }
  }

  public object Clone()
  {
    return new B2AppKey((BlobStorage.AppKeyEntry)this.obj.Clone());
  }
}
}
