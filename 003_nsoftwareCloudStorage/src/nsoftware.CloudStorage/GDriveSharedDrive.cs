using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Google Drive shared drive, an item of GDriveSharedDriveList.
/// </summary>
public class GDriveSharedDrive : System.ICloneable {
  private BlobStorage.SharedDriveItem obj = null;
  private BlobStorage.LinkInfo linkInfo = null;

  internal GDriveSharedDrive(BlobStorage.SharedDriveItem obj)
  {
    this.obj = obj;
  }

  internal GDriveSharedDrive(BlobStorage.LinkInfo linkInfo)
  {
    this.linkInfo = linkInfo;
  }

  internal object Unwrap()
  {
    return obj != null ? (object)obj : linkInfo;
  }

  public string Id {
    get {
      return obj != null ? obj.GetId() : linkInfo.GetSuffix();
    }
  }

  public string Name {
    get {
      return obj != null ? obj.GetName() : linkInfo.GetNickname();
    }
  }

  public string CreatedTime {
    get {
      return obj != null ? obj.GetCreatedTime() : linkInfo.GetPrefix();
    }
  }

  public bool Hidden {
    get {
      return obj != null ? obj.IsHidden() : linkInfo.IsVerified();
    }
  }

  public int Capabilities {
    get {
      return obj != null ? obj.GetCapabilities() : linkInfo.GetLimit();
    }
  }

  public int Restrictions {
    get {
      return obj != null ? obj.GetRestrictions() : linkInfo.GetOffset();
    }
  }

  public object Clone()
  {
    return obj != null ? new GDriveSharedDrive((BlobStorage.SharedDriveItem)this.obj.Clone()) : new GDriveSharedDrive((BlobStorage.LinkInfo)this.linkInfo.Clone());
  }
}
}
