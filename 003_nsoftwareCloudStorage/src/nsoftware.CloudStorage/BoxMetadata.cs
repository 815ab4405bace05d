using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A metadata field of a Box resource, an item of BoxMetadataList.
/// </summary>
public class BoxMetadata : System.ICloneable {
  private BlobStorage.ListFilter obj = null;

  public BoxMetadata()
  {
    obj = new BlobStorage.ListFilter();
  }

  internal BoxMetadata(BlobStorage.ListFilter obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ListFilter Unwrap()
  {
    return obj;
  }

  public string Name {
    get {
      return obj.GetPrefix();
    }
    set {
      obj.SetPrefix(value);
    }
  }

  public string Value {
    get {
      return obj.GetContentType();
    }
    set {
      obj.SetContentType(value);
    }
  }

  public BoxMetadataTypes ValueType {
    get {
      return (BoxMetadataTypes)obj.GetSkip();
    }
    set {
      obj.SetSkip((int)value);
    }
  }

  public string ContainerScope {
    get {
      return obj.GetPathFilter();
    }
    set {
      obj.SetPathFilter(value);
    }
  }

  public string ContainerSchema {
    get {
      return obj.GetNameFilter();
    }
    set {
      obj.SetNameFilter(value);
    }
  }

  public string ResourceId {
    get {
      return obj.GetSuffix();
    }
    set {
      obj.SetSuffix(value);
    }
  }

  public BoxMetadataModOps ModOp {
    get {
      return (BoxMetadataModOps)obj.GetMaxItems();
    }
    set {
      obj.SetMaxItems((int)value);
    }
  }

  public string Extension {
    get {
      return obj.GetExtension();
    }
    set {
      obj.SetExtension(value);
    }
  }

  public object Clone()
  {
    return new BoxMetadata((BlobStorage.ListFilter)this.obj.Clone());
  }
}
}
