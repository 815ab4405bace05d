using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A OneDrive file or folder, an item of OneDriveResourceList.
/// </summary>
public class OneDriveResource : System.ICloneable {
  private BlobStorage.DriveItem obj = null;

  public OneDriveResource()
  {
    obj = new BlobStorage.DriveItem();
  }

  internal OneDriveResource(BlobStorage.DriveItem obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.DriveItem Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.GetId();
    }
    set {
      obj.SetId(value);
    }
  }

  public string Name {
    get {
      return obj.GetName();
    }
    set {
      obj.SetName(value);
    }
  }

  public string Path {
    get {
      return obj.GetPath();
    }
    set {
      obj.SetPath(value);
    }
  }

  public string Description {
    get {
      return obj.GetDescription();
    }
    set {
      obj.SetDescription(value);
    }
  }

  public OneDriveResourceTypes ResourceType {
    get {
      return (OneDriveResourceTypes)obj.GetResourceType();
    }
    set {
      obj.SetResourceType((int)value);
    }
  }

  public string CreatedTime {
    get {
      return obj.GetCreatedTime();
    }
  }

  public string ModifiedTime {
    get {
      return obj.GetModifiedTime();
    }
  }

  public long Size {
    get {
      return obj.GetSize();
    }
  }

  public string ETag {
    get {
      return obj.GetETag();
    }
    set {
      obj.SetETag(value);
    }
  }

  public bool Deleted {
    get {
      return obj.IsDeleted();
    }
  }

  public string ParentId {
    get {
      return obj.GetParentId();
    }
    set {
      obj.SetParentId(value);
    }
  }

  public string ParentPath {
    get {
      return obj.GetParentPath();
    }
    set {
      obj.SetParentPath(value);
    }
  }

  public string ClientCreatedTime {
    get {
      return obj.GetClientCreatedTime();
    }
  }

  public string ClientModifiedTime {
    get {
      return obj.GetClientModifiedTime();
    }
  }

  public object Clone()
  {
    return new OneDriveResource((BlobStorage.DriveItem)this.obj.Clone());
  }
}
}
