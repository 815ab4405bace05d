using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class SharepointLogEventArgs : EventArgs {
    internal string Charset = null;
    internal int _LogLevel = 0;
    public int LogLevel {
      get {
        return _LogLevel;
      }
    }
    internal string _Message = null;
    public string Message {
      get {
        return _Message;
      }
    }
    internal string _LogType = null;
    public string LogType {
      get {
        return _LogType;
      }
    }
    public SharepointLogEventArgs() {}
  }
}
