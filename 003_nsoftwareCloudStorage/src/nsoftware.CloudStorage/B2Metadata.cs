using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A file info or bucket info name and value, an item of B2MetadataList.
/// </summary>
public class B2Metadata : System.ICloneable {
  private BlobStorage.MetadataItem obj = null;

  public B2Metadata()
  {
    obj = new BlobStorage.MetadataItem();
  }

  internal B2Metadata(BlobStorage.MetadataItem obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.MetadataItem Unwrap()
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
    return new B2Metadata((BlobStorage.MetadataItem)this.obj.Clone());
  }
}
}
