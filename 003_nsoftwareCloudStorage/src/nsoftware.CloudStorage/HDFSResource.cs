using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A file or directory in HDFS, an item of HDFSResourceList.
/// </summary>
public class HDFSResource : System.ICloneable {
  private BlobStorage.FileStatus obj = null;

  internal HDFSResource(BlobStorage.FileStatus obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.FileStatus Unwrap()
  {
    return obj;
  }

  public string Name {
    get {
      return obj.GetPathSuffix();
    }
  }

  public string Path {
    get {
      return obj.GetPath();
    }
  }

  public int ResourceType {
    get {
      return obj.GetFileType();
    }
  }

  public long ModifiedTime {
    get {
      return obj.GetModificationTime();
    }
  }

  public long AccessTime {
    get {
      return obj.GetAccessTime();
    }
  }

  public long Size {
    get {
      return obj.GetFileLength();
    }
  }

  public string Permission {
    get {
      return obj.GetPermission();
    }
  }

  public string Owner {
    get {
      return obj.GetOwner();
    }
  }

  public string Group {
    get {
      return obj.GetGroup();
    }
  }

  public int Replication {
    get {
      return obj.GetReplication();
    }
  }

  public long BlockSize {
    get {
      return obj.GetBlockSize();
    }
  }

  public long ChildrenNum {
    get {
      return obj.GetChildrenNum();
    }
  }

  public string Symlink {
    get {
      return obj.GetSymlink();
    }
  }

  public object Clone()
  {
    return new HDFSResource((BlobStorage.FileStatus)(this.obj.Clone()));
  }
}
}
