using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A cookie sent with the requests, an item of HTTPCookieList.
/// </summary>
public class HTTPCookie : System.ICloneable {
  private BlobStorage.TextPair obj = null;

  public HTTPCookie()
  {
    obj = new BlobStorage.TextPair();
  }

  public HTTPCookie(string name, string value)
  {
    obj = new BlobStorage.TextPair(name, value);
  }

  internal HTTPCookie(BlobStorage.TextPair obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.TextPair Unwrap()
  {
    return obj;
  }

  public string Name
  {
    get {
      try {
        return obj.GetName();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetName(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public string Value
  {
    get {
      try {
        return obj.GetValue();
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
    set {
      try {
        obj.SetValue(value);
      }
      catch(BlobStorage.MailProtocolException ex) { throw new CloudStorageException(ex); }
    }
  }

  public object Clone()
  {
    return new HTTPCookie((BlobStorage.TextPair)(this.obj.Clone()));
  }
}
}
