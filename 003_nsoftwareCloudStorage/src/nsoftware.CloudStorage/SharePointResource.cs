using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A file or folder of a SharePoint document library, an item of SharePointResourceList.
/// </summary>
public class SharePointResource : System.ICloneable {
  private BlobStorage.DriveItem obj = null;

  public SharePointResource()
  {
    obj = new BlobStorage.DriveItem();
  }

  internal SharePointResource(BlobStorage.DriveItem obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.DriveItem Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.U();
    }
    set {
      obj.f(value);
    }
  }

  public string Name {
    get {
      return obj.Ta();
    }
    set {
      obj.KW(value);
    }
  }

  public string Path {
    get {
      return obj.TE();
    }
    set {
      obj.Km(value);
    }
  }

  public SharePointResourceTypes ResourceType {
    get {
      return (SharePointResourceTypes)obj.Ts();
    }
    set {
      obj.KB((int)value);
    }
  }

  public string CreatedTime {
    get {
      return obj.k();
    }
  }

  public string ModifiedTime {
    get {
      return obj.Z();
    }
  }

  public long Size {
    get {
      return obj.Tk();
    }
  }

  public string ETag {
    get {
      return obj.G();
    }
    set {
      obj.P(value);
    }
  }

  public bool Deleted {
    get {
      return obj.n();
    }
  }

  public string Description {
    get {
      return obj.m();
    }
    set {
      obj.Q(value);
    }
  }

  public string ParentId {
    get {
      return obj.TT();
    }
    set {
      obj.KU(value);
    }
  }

  public string ParentPath {
    get {
      return obj.Tr();
    }
    set {
      obj.Ko(value);
    }
  }

  public string ClientCreatedTime {
    get {
      return obj.r();
    }
  }

  public string ClientModifiedTime {
    get {
      return obj.P();
    }
  }

  public object Clone()
  {
    return new SharePointResource((BlobStorage.DriveItem)this.obj.Clone());
  }
}
}
