using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// An HTTP header of the last response, an item of HeaderList.
/// </summary>
public class Header : System.ICloneable {
  private BlobStorage.HeaderEntry obj = null;

  internal Header(BlobStorage.HeaderEntry obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.HeaderEntry Unwrap()
  {
    return obj;
  }

  public string Field
  {
    get {
      try {
        return obj.GetName();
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
  }

  public object Clone()
  {
    return new Header(new BlobStorage.HeaderEntry(this.obj.GetName(), this.obj.GetValue()));
  }
}
}
