using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A SharePoint document library, an item of SharePointDocumentLibraryList.
/// </summary>
public class SharePointDocumentLibrary : System.ICloneable {
  private BlobStorage.DriveInfo obj = null;

  internal SharePointDocumentLibrary(BlobStorage.DriveInfo obj)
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

  public SharePointDocumentLibraryStates QuotaState {
    get {
      return (SharePointDocumentLibraryStates)obj.GetQuotaState();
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
    return new SharePointDocumentLibrary((BlobStorage.DriveInfo)this.obj.Clone());
  }
}
}
