using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class Backblazeb2PartListEventArgs : EventArgs {
    internal string Charset = null;
    internal int _PartNumber = 0;
    public int PartNumber {
      get {
        return _PartNumber;
      }
    }
    internal string _MultipartFileId = null;
    public string MultipartFileId {
      get {
        return _MultipartFileId;
      }
    }
    internal long _Size = 0;
    public long Size {
      get {
        return _Size;
      }
    }
    internal long _CreatedTime = 0;
    public long CreatedTime {
      get {
        return _CreatedTime;
      }
    }
    internal string _SHA1Hash = null;
    public string SHA1Hash {
      get {
        return _SHA1Hash;
      }
    }
    public Backblazeb2PartListEventArgs() {}
  }
}
