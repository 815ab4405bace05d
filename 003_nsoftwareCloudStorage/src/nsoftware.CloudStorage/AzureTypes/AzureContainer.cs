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

  public string Name {
    get {
      return obj.GetTarget();
    }
  }

  public string ModifiedTime {
    get {
      return obj.GetSource();
    }
  }

  public string ETag {
    get {
      return obj.GetLabel();
    }
  }

  public bool IsLeased {
    get {
      return obj.IsLocked();
    }
  }

  public int LeaseState {
    get {
      return obj.GetPriority();
    }
  }

  public bool HasImmutabilityPolicy {
    get {
      return obj.IsEnabled();
    }
  }

  public bool HasLegalHold {
    get {
      return obj.IsVisible();
    }
  }

  public bool LeaseDurationInfinite {
    get {
      return obj.IsHidden();
    }
  }

  public int PublicAccess {
    get {
      return obj.GetLevel();
    }
  }

  public object Clone() {
    return new AzureContainer((BlobStorage.RecordFlags)obj.Duplicate());
  }
}
}
