using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class Backblazeb2HeaderEventArgs : EventArgs {
    internal string Charset = null;
    internal string _Field = null;
    public string Field {
      get {
        return _Field;
      }
    }
    internal string _Value = null;
    public string Value {
      get {
        return _Value;
      }
    }
    public Backblazeb2HeaderEventArgs() {}
  }
}
