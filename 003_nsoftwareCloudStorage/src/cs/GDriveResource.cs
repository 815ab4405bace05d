using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Google Drive file or folder, an item of GDriveResourceList.
/// </summary>
public class GDriveResource : System.ICloneable {
  private BlobStorage.DriveFile obj = null;

  public GDriveResource()
  {
    obj = new BlobStorage.DriveFile();
  }

  internal GDriveResource(BlobStorage.DriveFile obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.DriveFile Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.W();
    }
    set {
      obj.H(value);
    }
  }

  public string Name {
    get {
      return obj.Q();
    }
    set {
      obj.L(value);
    }
  }

  public string Extension {
    get {
      return obj.T();
    }
  }

  public string Description {
    get {
      return obj.o();
    }
    set {
      obj.r(value);
    }
  }

  public GDriveResourceTypes ResourceType {
    get {
      return (GDriveResourceTypes)obj.PR();
    }
    set {
      obj.pU((int)value);
    }
  }

  public string SharedDriveId {
    get {
      return obj.Pg();
    }
  }

  public string CreatedTime {
    get {
      return obj.c();
    }
    set {
      obj.V(value);
    }
  }

  public string ModifiedTime {
    get {
      return obj.k();
    }
    set {
      obj.o(value);
    }
  }

  public long Size {
    get {
      return obj.Pn();
    }
  }

  public bool Trashed {
    get {
      return obj.Ps();
    }
    set {
      obj.pQ(value);
    }
  }

  public bool Starred {
    get {
      return obj.PP();
    }
    set {
      obj.pD(value);
    }
  }

  public bool CopyRequiresWriterPermission {
    get {
      return obj.P();
    }
    set {
      obj.I(!value);
    }
  }

  public string MimeType {
    get {
      return obj.y();
    }
    set {
      obj.U(value);
    }
  }

  public string IconLink {
    get {
      return obj.L();
    }
  }

  public string ResourceKey {
    get {
      return obj.Z();
    }
  }

  public string ParentIds {
    get {
      return obj.I();
    }
    set {
      obj.pV(value);
    }
  }

  public object Clone()
  {
    return new GDriveResource((BlobStorage.DriveFile)this.obj.Clone());
  }
}
}
