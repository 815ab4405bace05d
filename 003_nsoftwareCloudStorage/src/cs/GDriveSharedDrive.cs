using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Google Drive shared drive, an item of GDriveSharedDriveList.
/// </summary>
public class GDriveSharedDrive : System.ICloneable {
  private BlobStorage.SharedDriveItem obj = null;

  internal GDriveSharedDrive(BlobStorage.SharedDriveItem obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.SharedDriveItem Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.x();
    }
  }

  public string Name {
    get {
      return obj.U();
    }
  }

  public string CreatedTime {
    get {
      return obj.G();
    }
  }

  public bool Hidden {
    get {
      return obj.e();
    }
  }

  public int Capabilities {
    get {
      return obj.J();
    }
  }

  public int Restrictions {
    get {
      return obj.m();
    }
  }

  public object Clone()
  {
    return new GDriveSharedDrive((BlobStorage.SharedDriveItem)this.obj.Clone());
  }
}
}
