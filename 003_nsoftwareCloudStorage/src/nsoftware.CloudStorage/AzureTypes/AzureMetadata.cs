using System;

namespace nsoftware.CloudStorage {
// A metadata item of the Azureblob component, over the engine's item.
public sealed class AzureMetadata : System.ICloneable {
  private BlobStorage.MetadataEntry obj = null;

  public AzureMetadata() {
    obj = new BlobStorage.MetadataEntry();
  }

  public AzureMetadata(string name, string value) {
    obj = new BlobStorage.MetadataEntry(name, value);
  }

  internal AzureMetadata(BlobStorage.MetadataEntry native) {
    obj = native;
  }

  internal BlobStorage.MetadataEntry Unwrap() {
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

  public object Clone() {
    return new AzureMetadata((BlobStorage.MetadataEntry)obj.Clone());
  }
}
}
