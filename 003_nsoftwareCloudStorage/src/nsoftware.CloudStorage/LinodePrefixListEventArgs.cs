using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class LinodePrefixListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _BucketName = null;
    public string BucketName {
      get {
        return _BucketName;
      }
    }
    internal string _Prefix = null;
    public string Prefix {
      get {
        return _Prefix;
      }
    }
    public LinodePrefixListEventArgs() {}
  }
}
