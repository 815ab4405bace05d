/*
 * Gives an event handler the transfer Direction as a read-only integer, zero unless internal code
 * sets it.
 */
using System;

namespace nsoftware.@async.CloudStorage {
public class LinodeStartTransferEventArgs : EventArgs {

  internal string Charset = null;
  public int Direction {
    get {
            return _Direction;
    }
  }
  internal int _Direction = 0;

}

}
