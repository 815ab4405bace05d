using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class DropboxHeaderEventArgs : EventArgs {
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
    public DropboxHeaderEventArgs() {}
  }
}
