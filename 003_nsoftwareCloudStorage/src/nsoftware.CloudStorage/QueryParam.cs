using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A query parameter, an item of QueryParamList.
/// </summary>
public class QueryParam : System.ICloneable {
  private BlobStorage.TextPair obj = null;

  public QueryParam()
  {
    obj = new BlobStorage.TextPair();
  }

  public QueryParam(string name, string value)
  {
    obj = new BlobStorage.TextPair(name, value);
  }

  internal QueryParam(BlobStorage.TextPair obj)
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
    return new QueryParam((BlobStorage.TextPair)(this.obj.Clone()));
  }
}
}
