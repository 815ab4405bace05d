using System;

namespace nsoftware.CloudStorage {
// A block of a block blob of the Azureblob component, over the engine's item.
public sealed class AzureBlock : System.ICloneable {
  private BlobStorage.KeyedSlot obj = null;

  internal AzureBlock(BlobStorage.KeyedSlot native) {
    obj = native;
  }

  internal BlobStorage.KeyedSlot Unwrap() {
    return obj;
  }

  public object Clone() {
    return new AzureBlock((BlobStorage.KeyedSlot)obj.Duplicate());
  }
}
}
