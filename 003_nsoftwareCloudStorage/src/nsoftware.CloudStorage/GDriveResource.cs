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
      return obj != null ? obj.GetId() : shareInfo.GetLabel();
    }
    set {
      if (obj != null) obj.SetId(value); else shareInfo.SetLabel(value);
    }
  }

  public string Name {
    get {
      return obj != null ? obj.GetName() : shareInfo.GetSubject();
    }
    set {
      if (obj != null) obj.SetName(value); else shareInfo.SetSubject(value);
    }
  }

  public string Extension {
    get {
      return obj != null ? obj.GetExtension() : shareInfo.GetCategory();
    }
  }

  public string Description {
    get {
      return obj != null ? obj.GetDescription() : shareInfo.GetNote();
    }
    set {
      if (obj != null) obj.SetDescription(value); else shareInfo.SetNote(value);
    }
  }

  public GDriveResourceTypes ResourceType {
    get {
      return (GDriveResourceTypes)(obj != null ? obj.GetResourceType() : shareInfo.GetPriority());
    }
    set {
      if (obj != null) obj.SetResourceType((int)value); else shareInfo.SetPriority((int)value);
    }
  }

  public string SharedDriveId {
    get {
      return obj != null ? obj.GetSharedDriveId() : shareInfo.GetLocale();
    }
  }

  public string CreatedTime {
    get {
      return obj != null ? obj.GetCreatedTime() : shareInfo.GetDescription();
    }
    set {
      if (obj != null) obj.SetCreatedTime(value); else shareInfo.SetDescription(value);
    }
  }

  public string ModifiedTime {
    get {
      return obj != null ? obj.GetModifiedTime() : shareInfo.GetTitleText();
    }
    set {
      if (obj != null) obj.SetModifiedTime(value); else shareInfo.SetTitleText(value);
    }
  }

  public long Size {
    get {
      return obj != null ? obj.GetSize() : shareInfo.GetQuota();
    }
  }

  public bool Trashed {
    get {
      return obj != null ? obj.IsTrashed() : shareInfo.IsHidden();
    }
    set {
      if (obj != null) obj.SetTrashed(value); else shareInfo.SetHidden(value);
    }
  }

  public bool Starred {
    get {
      return obj != null ? obj.IsStarred() : shareInfo.IsLocked();
    }
    set {
      if (obj != null) obj.SetStarred(value); else shareInfo.SetLocked(value);
    }
  }

  public bool CopyRequiresWriterPermission {
    get {
      return obj != null ? obj.GetCopyRequiresWriterPermission() : shareInfo.IsPublic();
    }
    set {
      if (obj != null) obj.SetCopyable(!value); else shareInfo.SetPublic(value);
    }
  }

  public string MimeType {
    get {
      return obj != null ? obj.GetMimeType() : shareInfo.GetKeyword();
    }
    set {
      if (obj != null) obj.SetMimeType(value); else shareInfo.SetKeyword(value);
    }
  }

  public string IconLink {
    get {
      return obj != null ? obj.GetIconLink() : shareInfo.GetTag();
    }
  }

  public string ResourceKey {
    get {
      return obj != null ? obj.GetResourceKey() : shareInfo.GetOwnerName();
    }
  }

  public string ParentIds {
    get {
      return obj != null ? obj.GetParentIds() : shareInfo.GetTarget();
    }
    set {
      if (obj != null) obj.SetParentIds(value); else shareInfo.SetTarget(value);
    }
  }

  public object Clone()
  {
    return obj != null ? new GDriveResource((BlobStorage.DriveFile)this.obj.Clone()) : new GDriveResource((BlobStorage.ShareInfo)this.shareInfo.Clone());
  }
}
}
