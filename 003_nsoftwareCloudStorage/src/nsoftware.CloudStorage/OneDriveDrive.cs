using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A OneDrive drive, an item of OneDriveDriveList.
/// </summary>
public class OneDriveDrive : System.ICloneable {
  private BlobStorage.DriveInfo obj = null;

  internal OneDriveDrive(BlobStorage.DriveInfo obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.DriveInfo Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.GetId();
    }
  }

  public string Name {
    get {
      return obj.GetName();
    }
  }

  public string Description {
    get {
      return obj.GetDescription();
    }
  }

  public OneDriveDriveTypes DriveType {
    get {
      return (OneDriveDriveTypes)obj.GetDriveType();
    }
  }

  public string OwnerId {
    get {
      return obj.GetOwnerId();
    }
  }

  public string OwnerName {
    get {
      return obj.GetOwnerName();
    }
  }

  public OneDriveDriveStates QuotaState {
    get {
      return (OneDriveDriveStates)obj.GetQuotaState();
    }
  }

  public long QuotaDeleted {
    get {
      return obj.GetQuotaDeleted();
    }
  }

  public long QuotaRemaining {
    get {
      return obj.GetQuotaRemaining();
    }
  }

  public long QuotaTotal {
    get {
      return obj.GetQuotaTotal();
    }
  }

  public long QuotaUsed {
    get {
      return obj.GetQuotaUsed();
    }
  }

  public object Clone()
  {
    return new OneDriveDrive((BlobStorage.DriveInfo)this.obj.Clone());
  }
}
}
