using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A file or folder of a Cloudfiles directory listing, an item of CFDirEntryList.
/// </summary>
public class CFDirEntry : System.ICloneable {
  private BlobStorage.ListItem obj = null;

  internal CFDirEntry(BlobStorage.ListItem obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ListItem Unwrap()
  {
    return obj;
  }

  public string FileName {
    get {
      return obj.GetName();
    }
  }

  public bool IsDir {
    get {
      return obj.IsFolder();
    }
  }

  public long FileSize {
    get {
      return obj.GetSize();
    }
  }

  public string FileTime {
    get {
      return obj.GetDisplayName();
    }
  }

  public object Clone()
  {
    return new CFDirEntry((BlobStorage.ListItem)this.obj.Clone());
  }
}
}
