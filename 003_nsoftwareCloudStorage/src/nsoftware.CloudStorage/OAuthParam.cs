using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// An OAuth request or response parameter, an item of OAuthParamList.
/// </summary>
public class OAuthParam : System.ICloneable {
  private BlobStorage.OAuthParameter obj = null;

  public OAuthParam()
  {
    obj = new BlobStorage.OAuthParameter();
  }

  public OAuthParam(string name, string value)
  {
    obj = new BlobStorage.OAuthParameter(name, value);
  }

  internal OAuthParam(BlobStorage.OAuthParameter obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.OAuthParameter Unwrap()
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
    return new OAuthParam((BlobStorage.OAuthParameter)(this.obj.Clone()));
  }
}
}
