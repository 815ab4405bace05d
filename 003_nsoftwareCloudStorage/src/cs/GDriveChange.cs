using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A change of a Google Drive changes listing, an item of GDriveChangeList.
/// </summary>
public class GDriveChange : System.ICloneable {
  private BlobStorage.ChangeItem obj = null;

  internal GDriveChange(BlobStorage.ChangeItem obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ChangeItem Unwrap()
  {
    return obj;
  }

  public string ResourceId {
    get {
      return obj.MM();
    }
  }

  public string SharedDriveId {
    get {
      return obj.Ml();
    }
  }

  public bool Removed {
    get {
      return obj.Mh();
    }
  }

  public string Time {
    get {
      return obj.Mu();
    }
  }

  public GDriveChangeTypes ChangeType {
    get {
      return (GDriveChangeTypes)obj.MY();
    }
  }

  public object Clone()
  {
    return new GDriveChange((BlobStorage.ChangeItem)this.obj.Clone());
  }
}
}
