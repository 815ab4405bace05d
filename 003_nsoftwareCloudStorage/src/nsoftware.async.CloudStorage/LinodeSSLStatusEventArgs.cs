/*
 * Passes a single read-only Message string, filled through an internal field, to an event handler.
 */
using System;

namespace nsoftware.@async.CloudStorage {
public class LinodeSSLStatusEventArgs : EventArgs {

  internal string Charset = null;
  public String Message {
    get {
            return _Message;
    }
  }
  internal String _Message = null;

}

}
