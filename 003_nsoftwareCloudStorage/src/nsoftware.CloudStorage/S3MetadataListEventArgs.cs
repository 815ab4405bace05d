using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class S3MetadataListEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Name = null;
    public string Name {
      get {
        return _Name;
      }
    }
    internal string _Value = null;
    public string Value {
      get {
        return _Value;
      }
    }
    public S3MetadataListEventArgs() {}
  }
}
