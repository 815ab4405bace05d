using System;

namespace nsoftware.CloudStorage {
// A signed identifier (access policy) of a container of the Azureblob component, over the engine's item.
public sealed class AzureAccessPolicy : System.ICloneable {
  private BlobStorage.DocumentMetadata obj = null;

  internal AzureAccessPolicy(BlobStorage.DocumentMetadata native) {
    obj = native;
  }

  internal BlobStorage.DocumentMetadata Unwrap() {
    return obj;
  }

  public object Clone() {
    return new AzureAccessPolicy((BlobStorage.DocumentMetadata)obj.Clone());
  }
}
}
