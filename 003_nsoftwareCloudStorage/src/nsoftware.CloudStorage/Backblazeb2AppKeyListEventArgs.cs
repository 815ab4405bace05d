using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class Backblazeb2AppKeyListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _KeyId = null;
    public string KeyId {
      get {
        return _KeyId;
      }
    }
    internal string _KeyName = null;
    public string KeyName {
      get {
        return _KeyName;
      }
    }
    internal string _Capabilities = null;
    public string Capabilities {
      get {
        return _Capabilities;
      }
    }
    internal string _AllowedBucketId = null;
    public string AllowedBucketId {
      get {
        return _AllowedBucketId;
      }
    }
    internal string _AllowedPrefix = null;
    public string AllowedPrefix {
      get {
        return _AllowedPrefix;
      }
    }
    internal long _ExpirationTime = 0;
    public long ExpirationTime {
      get {
        return _ExpirationTime;
      }
    }
    public Backblazeb2AppKeyListEventArgs() {}
  }
}
