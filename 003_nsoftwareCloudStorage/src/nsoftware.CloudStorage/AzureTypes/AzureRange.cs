using System;

namespace nsoftware.CloudStorage {
// A page range of a page blob of the Azureblob component, over the engine's item.
public sealed class AzureRange : System.ICloneable {
  private BlobStorage.ByteRange obj = null;

  internal AzureRange(BlobStorage.ByteRange native) {
    obj = native;
  }

  internal BlobStorage.ByteRange Unwrap() {
    return obj;
  }

  public long Start {
    get {
      return obj.GetStart();
    }
  }

  public long End {
    get {
      return obj.GetEnd();
    }
  }

  public bool IsEmpty {
    get {
      return obj.IsEmpty();
    }
  }

  public object Clone() {
    return new AzureRange((BlobStorage.ByteRange)obj.Clone());
  }
}
}
