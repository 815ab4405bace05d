using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class S3TransferEventArgs : EventArgs {
    internal string Charset = null;
    internal int _Direction = 0;
    public int Direction {
      get {
        return _Direction;
      }
    }
    internal long _BytesTransferred = 0;
    public long BytesTransferred {
      get {
        return _BytesTransferred;
      }
    }
    internal int _PercentDone = 0;
    public int PercentDone {
      get {
        return _PercentDone;
      }
    }
    internal byte[] _TextB = null;
    public byte[] TextB {
      get {
        return _TextB;
      }
    }
    public string Text {
      get {
        return TextEncoding.T(TextB, Charset);
      }
    }
    public S3TransferEventArgs() {}
  }
}
