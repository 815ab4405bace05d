/*
 * Gives Box transfer handlers a progress snapshot: the direction, the bytes moved so far, the
 * expected total and a percentage, each read-only outside the assembly.
 */
using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class BoxProgressEventArgs : EventArgs {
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
    internal long _TotalBytes = 0;
    public long TotalBytes {
      get {
        return _TotalBytes;
      }
    }
    /// <summary>
    /// This value is stored on its own; nothing here derives it from BytesTransferred and
    /// TotalBytes.
    /// </summary>
    internal int _PercentDone = 0;
    public int PercentDone {
      get {
        return _PercentDone;
      }
    }
    public BoxProgressEventArgs() {}
  }
}
