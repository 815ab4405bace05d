using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A permission of a Google Drive resource, an item of GDrivePermissionList.
/// </summary>
public class GDrivePermission : System.ICloneable {
  private BlobStorage.PermissionItem obj = null;
  private BlobStorage.MediaInfo mediaInfo = null;

  public GDrivePermission()
  {
    obj = new BlobStorage.PermissionItem();
  }

  internal GDrivePermission(BlobStorage.PermissionItem obj)
  {
    this.obj = obj;
  }

  internal GDrivePermission(BlobStorage.MediaInfo mediaInfo)
  {
    this.mediaInfo = mediaInfo;
  }

  internal object Unwrap()
  {
    return obj != null ? (object)obj : mediaInfo;
  }

  public GDrivePermissionModOps ModOp {
    get {
      return (GDrivePermissionModOps)(obj != null ? obj.GetAction() : mediaInfo.GetWidth());
    }
    set {
      if (obj != null) obj.SetAction((int)value); else mediaInfo.SetWidth((int)value);
    }
  }

  public string Id {
    get {
      return obj != null ? obj.GetId() : mediaInfo.GetCaption();
    }
    set {
      if (obj != null) obj.SetId(value); else mediaInfo.SetCaption(value);
    }
  }

  public GDrivePermissionRoles Role {
    get {
      return (GDrivePermissionRoles)(obj != null ? obj.GetRole() : mediaInfo.GetHeight());
    }
    set {
      if (obj != null) obj.SetRole((int)value); else mediaInfo.SetHeight((int)value);
    }
  }

  public GDrivePermissionTypes PermissionType {
    get {
      return (GDrivePermissionTypes)(obj != null ? obj.GetPermissionType() : mediaInfo.GetDepth());
    }
    set {
      if (obj != null) obj.SetPermissionType((int)value); else mediaInfo.SetDepth((int)value);
    }
  }

  public string Email {
    get {
      return obj != null ? obj.GetEmail() : mediaInfo.GetSubtitle();
    }
    set {
      if (obj != null) obj.SetEmail(value); else mediaInfo.SetSubtitle(value);
    }
  }

  public string Domain {
    get {
      return obj != null ? obj.GetDomain() : mediaInfo.GetTitle();
    }
    set {
      if (obj != null) obj.SetDomain(value); else mediaInfo.SetTitle(value);
    }
  }

  public bool AllowFileDiscovery {
    get {
      return obj != null ? obj.GetAllowFileDiscovery() : mediaInfo.IsComplete();
    }
    set {
      if (obj != null) obj.SetAllowFileDiscovery(value); else mediaInfo.SetComplete(value);
    }
  }

  public object Clone()
  {
    return obj != null ? new GDrivePermission((BlobStorage.PermissionItem)this.obj.Clone()) : new GDrivePermission((BlobStorage.MediaInfo)this.mediaInfo.Clone());
  }
}
}
