using System;

namespace nsoftware.CloudStorage {
// A block of a block blob of the Azureblob component, over the engine's item.
public sealed class AzureBlock : System.ICloneable {
  private BlobStorage.KeyedSlot obj = null;

  public AzureBlock() {
    obj = new BlobStorage.KeyedSlot();
  }

  public AzureBlock(string id, int blockType) {
    obj = new BlobStorage.KeyedSlot(id, blockType);
  }

  internal AzureBlock(BlobStorage.KeyedSlot native) {
    obj = native;
  }

  internal BlobStorage.KeyedSlot Unwrap() {
    return obj;
  }

  public string Id {
    get {
      return obj.GetKey();
    }
    set {
      obj.SetKey(value);
    }
  }

  public int BlockType {
    get {
      return obj.GetLength();
    }
    set {
      obj.SetLength(value);
    }
  }

  public int Size {
    get {
      return obj.GetSlot();
    }
  }

  public object Clone() {
    return new AzureBlock((BlobStorage.KeyedSlot)obj.Duplicate());
  }
}
}
