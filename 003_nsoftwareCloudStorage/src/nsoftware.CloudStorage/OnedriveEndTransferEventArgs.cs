using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OnedriveEndTransferEventArgs : EventArgs {
    internal string Charset = null;
    internal int _Direction = 0;
    public int Direction {
      get {
        return _Direction;
      }
    }
    public OnedriveEndTransferEventArgs() {}
  }
}
