using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Dropbox file, folder or revision, an item of DropboxResourceList.
/// </summary>
public class DropboxResource : System.ICloneable {
  private BlobStorage.FileEntry obj = null;

  internal DropboxResource(BlobStorage.FileEntry obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FileEntry Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.GetId();
    }
  }

  public string Name {
    get {
      return obj.GetName();
    }
  }

  public string Path {
    get {
      return obj.GetPath();
    }
  }

  public DropboxResourceTypes ResourceType {
    get {
      return (DropboxResourceTypes)obj.GetEntryType();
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

  public DropboxResourceAccessTypes AccessType {
    get {
      return (DropboxResourceAccessTypes)obj.GetSharingAccess();
    }
  }

  public string Revision {
    get {
      return obj.GetRevision();
    }
  }

  public string Hash {
    get {
      return obj.GetContentHash();
    }
  }

  public bool Deleted {
    get {
      return obj.IsDeleted();
    }
  }

  public string ExportAs {
    get {
      return obj.GetExportAs();
    }
  }

  public object Clone()
  {
    return new DropboxResource((BlobStorage.FileEntry)this.obj.Clone());
  }
}
}
