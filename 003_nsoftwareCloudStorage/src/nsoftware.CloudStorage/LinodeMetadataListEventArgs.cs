using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class LinodeMetadataListEventArgs : EventArgs {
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
    public LinodeMetadataListEventArgs() {}
  }
}
