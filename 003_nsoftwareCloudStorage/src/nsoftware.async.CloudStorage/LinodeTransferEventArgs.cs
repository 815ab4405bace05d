/*
 * Reports transfer progress to an event handler as read-only values: direction, bytes transferred,
 * percent done and a raw text buffer.
 */
using System;
using BlobStorage;

namespace nsoftware.@async.CloudStorage {
public class LinodeTransferEventArgs : EventArgs {

  internal string Charset = null;
  public int Direction {
    get {
            return _Direction;
    }
  }
  internal int _Direction = 0;

  public long BytesTransferred {
    get {
            return _BytesTransferred;
    }
  }
  internal long _BytesTransferred = 0;

  public int PercentDone {
    get {
            return _PercentDone;
    }
  }
  internal int _PercentDone = 0;

  public byte[] TextB {
    get {
            return _TextB;
    }
  }
  internal byte[] _TextB = null;
  public String Text {
    get {
            // Converts TextB with Charset through TextConverter.J on every read, so each access
            // repeats the conversion.
            return TextConverter.J(TextB, Charset);
    }
  }

}

}
