using System;

namespace nsoftware.CloudStorage {
// A container of the Azureblob component, over the engine's item.
public sealed class AzureContainer : System.ICloneable {
  private BlobStorage.RecordFlags obj = null;

  internal AzureContainer(BlobStorage.RecordFlags native) {
    obj = native;
  }

  internal BlobStorage.RecordFlags Unwrap() {
    return obj;
  }

  public object Clone() {
    return new AzureContainer((BlobStorage.RecordFlags)obj.Duplicate());
  }
}
}
