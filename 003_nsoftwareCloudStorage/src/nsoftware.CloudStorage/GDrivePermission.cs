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
      return (GDrivePermissionModOps)(obj != null ? obj.y() : mediaInfo.GetWidth());
    }
    set {
      if (obj != null) obj.hj((int)value); else mediaInfo.SetWidth((int)value);
    }
  }

  public string Id {
    get {
      return obj != null ? obj.e() : mediaInfo.GetCaption();
    }
    set {
      if (obj != null) obj.hs(value); else mediaInfo.SetCaption(value);
    }
  }

  public GDrivePermissionRoles Role {
    get {
      return (GDrivePermissionRoles)(obj != null ? obj.W() : mediaInfo.GetHeight());
    }
    set {
      if (obj != null) obj.hd((int)value); else mediaInfo.SetHeight((int)value);
    }
  }

  public GDrivePermissionTypes PermissionType {
    get {
      return (GDrivePermissionTypes)(obj != null ? obj.r() : mediaInfo.GetDepth());
    }
    set {
      if (obj != null) obj.hz((int)value); else mediaInfo.SetDepth((int)value);
    }
  }

  public string Email {
    get {
      return obj != null ? obj.c() : mediaInfo.GetSubtitle();
    }
    set {
      if (obj != null) obj.hA(value); else mediaInfo.SetSubtitle(value);
    }
  }

  public string Domain {
    get {
      return obj != null ? obj.P() : mediaInfo.GetTitle();
    }
    set {
      if (obj != null) obj.hR(value); else mediaInfo.SetTitle(value);
    }
  }

  public bool AllowFileDiscovery {
    get {
      return obj != null ? obj.U() : mediaInfo.IsComplete();
    }
    set {
      if (obj != null) obj.hi(value); else mediaInfo.SetComplete(value);
    }
  }

  public object Clone()
  {
    return obj != null ? new GDrivePermission((BlobStorage.PermissionItem)this.obj.Clone()) : new GDrivePermission((BlobStorage.MediaInfo)this.mediaInfo.Clone());
  }
}
}
