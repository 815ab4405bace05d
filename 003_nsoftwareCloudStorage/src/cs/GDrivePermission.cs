using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A permission of a Google Drive resource, an item of GDrivePermissionList.
/// </summary>
public class GDrivePermission : System.ICloneable {
  private BlobStorage.PermissionItem obj = null;

  public GDrivePermission()
  {
    obj = new BlobStorage.PermissionItem();
  }

  internal GDrivePermission(BlobStorage.PermissionItem obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.PermissionItem Unwrap()
  {
    return obj;
  }

  public GDrivePermissionModOps ModOp {
    get {
      return (GDrivePermissionModOps)obj.y();
    }
    set {
      obj.hj((int)value);
    }
  }

  public string Id {
    get {
      return obj.e();
    }
    set {
      obj.hs(value);
    }
  }

  public GDrivePermissionRoles Role {
    get {
      return (GDrivePermissionRoles)obj.W();
    }
    set {
      obj.hd((int)value);
    }
  }

  public GDrivePermissionTypes PermissionType {
    get {
      return (GDrivePermissionTypes)obj.r();
    }
    set {
      obj.hz((int)value);
    }
  }

  public string Email {
    get {
      return obj.c();
    }
    set {
      obj.hA(value);
    }
  }

  public string Domain {
    get {
      return obj.P();
    }
    set {
      obj.hR(value);
    }
  }

  public bool AllowFileDiscovery {
    get {
      return obj.U();
    }
    set {
      obj.hi(value);
    }
  }

  public object Clone()
  {
    return new GDrivePermission((BlobStorage.PermissionItem)this.obj.Clone());
  }
}
}
