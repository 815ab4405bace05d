using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A metadata item (name and value), an item of S3MetadataList.
/// </summary>
public class S3Metadata : System.ICloneable {
  private BlobStorage.TextPair obj = null;

  public S3Metadata()
  {
    this.obj = new BlobStorage.TextPair();
  }

  public S3Metadata(string name, string value)
  {
    this.obj = new BlobStorage.TextPair(name, value);
  }

  internal S3Metadata(BlobStorage.TextPair obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.TextPair Unwrap()
  {
    return obj;
  }

  public string Name {
    get {
      return obj.GetName();
    }
    set {
      obj.SetName(value);
    }
  }

  public string Value {
    get {
      return obj.GetValue();
    }
    set {
      obj.SetValue(value);
    }
  }

  public object Clone()
  {
    return new S3Metadata((BlobStorage.TextPair)this.obj.Clone());
  }
}
}
