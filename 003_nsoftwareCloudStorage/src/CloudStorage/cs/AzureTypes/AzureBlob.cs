using System;

namespace nsoftware.CloudStorage {
// A blob of the Azureblob component, over the engine's item.
public sealed class AzureBlob : System.ICloneable {
  private BlobStorage.SessionState obj = null;

  internal AzureBlob(BlobStorage.SessionState native) {
    obj = native;
  }

  internal BlobStorage.SessionState Unwrap() {
    return obj;
  }

  public object Clone() {
    return new AzureBlob((BlobStorage.SessionState)obj.Duplicate());
  }
}
}
