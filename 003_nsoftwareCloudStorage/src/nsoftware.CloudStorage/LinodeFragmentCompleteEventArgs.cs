using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class LinodeFragmentCompleteEventArgs : EventArgs {
    internal string Charset = null;
    internal int _FragmentNumber = 0;
    public int FragmentNumber {
      get {
        return _FragmentNumber;
      }
    }
    internal int _FragmentCount = 0;
    public int FragmentCount {
      get {
        return _FragmentCount;
      }
    }
    internal bool _Interrupt = false;
    public bool Interrupt {
      get {
        return _Interrupt;
      }
      set {
        _Interrupt = value;
      }
    }
    public LinodeFragmentCompleteEventArgs() {}
  }
}
