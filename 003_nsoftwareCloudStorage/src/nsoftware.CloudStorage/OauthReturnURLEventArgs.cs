using System;
using BlobStorage;

namespace nsoftware.CloudStorage {
	using ProviderLicense = BlobStorage.ProviderLicense;
  
  public class OauthReturnURLEventArgs : EventArgs {
    internal string Charset = null;
    internal string _URLPath = null;
    public string URLPath {
      get {
        return _URLPath;
      }
    }
    internal string _QueryString = null;
    public string QueryString {
      get {
        return _QueryString;
      }
    }
    internal string _ResponseHeaders = null;
    public string ResponseHeaders {
      get {
        return _ResponseHeaders;
      }
      set {
        _ResponseHeaders = value;
      }
    }
    internal string _ResponseBody = null;
    public string ResponseBody {
      get {
        return _ResponseBody;
      }
      set {
        _ResponseBody = value;
      }
    }
    public OauthReturnURLEventArgs() {}
  }
}
