using System;

namespace nsoftware.CloudStorage {
// A metadata item of the Azureblob component, over the engine's item.
public sealed class AzureMetadata : System.ICloneable {
  private BlobStorage.MetadataEntry obj = null;

  internal AzureMetadata(BlobStorage.MetadataEntry native) {
    obj = native;
  }

  internal BlobStorage.MetadataEntry Unwrap() {
    return obj;
  }

  public object Clone() {
    return new AzureMetadata((BlobStorage.MetadataEntry)obj.Clone());
  }
}
}
