using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Google Drive file or folder, an item of GDriveResourceList.
/// </summary>
public class GDriveResource : System.ICloneable {
  private BlobStorage.DriveFile obj = null;
  private BlobStorage.ShareInfo shareInfo = null;

  public GDriveResource()
  {
    obj = new BlobStorage.DriveFile();
  }

  internal GDriveResource(BlobStorage.DriveFile obj)
  {
    this.obj = obj;
  }

  internal GDriveResource(BlobStorage.ShareInfo shareInfo)
  {
    this.shareInfo = shareInfo;
  }

  internal object Unwrap()
  {
    return obj != null ? (object)obj : shareInfo;
  }

  public string Id {
    get {
      return obj != null ? obj.W() : shareInfo.GetLabel();
    }
    set {
      if (obj != null) obj.H(value); else shareInfo.SetLabel(value);
    }
  }

  public string Name {
    get {
      return obj != null ? obj.Q() : shareInfo.GetSubject();
    }
    set {
      if (obj != null) obj.L(value); else shareInfo.SetSubject(value);
    }
  }

  public string Extension {
    get {
      return obj != null ? obj.T() : shareInfo.GetCategory();
    }
  }

  public string Description {
    get {
      return obj != null ? obj.o() : shareInfo.GetNote();
    }
    set {
      if (obj != null) obj.r(value); else shareInfo.SetNote(value);
    }
  }

  public GDriveResourceTypes ResourceType {
    get {
      return (GDriveResourceTypes)(obj != null ? obj.PR() : shareInfo.GetPriority());
    }
    set {
      if (obj != null) obj.pU((int)value); else shareInfo.SetPriority((int)value);
    }
  }

  public string SharedDriveId {
    get {
      return obj != null ? obj.Pg() : shareInfo.GetLocale();
    }
  }

  public string CreatedTime {
    get {
      return obj != null ? obj.c() : shareInfo.GetDescription();
    }
    set {
      if (obj != null) obj.V(value); else shareInfo.SetDescription(value);
    }
  }

  public string ModifiedTime {
    get {
      return obj != null ? obj.k() : shareInfo.GetTitleText();
    }
    set {
      if (obj != null) obj.o(value); else shareInfo.SetTitleText(value);
    }
  }

  public long Size {
    get {
      return obj != null ? obj.Pn() : shareInfo.GetQuota();
    }
  }

  public bool Trashed {
    get {
      return obj != null ? obj.Ps() : shareInfo.IsHidden();
    }
    set {
      if (obj != null) obj.pQ(value); else shareInfo.SetHidden(value);
    }
  }

  public bool Starred {
    get {
      return obj != null ? obj.PP() : shareInfo.IsLocked();
    }
    set {
      if (obj != null) obj.pD(value); else shareInfo.SetLocked(value);
    }
  }

  public bool CopyRequiresWriterPermission {
    get {
      return obj != null ? obj.P() : shareInfo.IsPublic();
    }
    set {
      if (obj != null) obj.I(!value); else shareInfo.SetPublic(value);
    }
  }

  public string MimeType {
    get {
      return obj != null ? obj.y() : shareInfo.GetKeyword();
    }
    set {
      if (obj != null) obj.U(value); else shareInfo.SetKeyword(value);
    }
  }

  public string IconLink {
    get {
      return obj != null ? obj.L() : shareInfo.GetTag();
    }
  }

  public string ResourceKey {
    get {
      return obj != null ? obj.Z() : shareInfo.GetOwnerName();
    }
  }

  public string ParentIds {
    get {
      return obj != null ? obj.I() : shareInfo.GetTarget();
    }
    set {
      if (obj != null) obj.pV(value); else shareInfo.SetTarget(value);
    }
  }

  public object Clone()
  {
    return obj != null ? new GDriveResource((BlobStorage.DriveFile)this.obj.Clone()) : new GDriveResource((BlobStorage.ShareInfo)this.shareInfo.Clone());
  }
}
}
