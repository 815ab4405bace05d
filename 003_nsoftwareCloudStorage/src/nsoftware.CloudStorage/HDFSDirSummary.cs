using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The content summary of an HDFS directory (the DirSummary property of Hadoopdfs).
/// </summary>
public class HDFSDirSummary {
  private BlobStorage.ContentSummary obj = null;

  internal HDFSDirSummary(BlobStorage.ContentSummary obj)
  {
    this.obj = obj;
  }

  public long DirectoryCount {
    get {
      return obj.GetDirectoryCount();
    }
  }

  public long FileCount {
    get {
      return obj.GetFileCount();
    }
  }

  public long Quota {
    get {
      return obj.GetQuota();
    }
  }

  public long Length {
    get {
      return obj.GetLength();
    }
  }

  public long SpaceQuota {
    get {
      return obj.GetSpaceQuota();
    }
  }

  public long SpaceConsumed {
    get {
      return obj.GetSpaceConsumed();
    }
  }

  public int TypeCount {
    get {
      return obj.GetTypeCount();
    }
  }

  public int Index {
    get {
      return obj.GetIndex();
    }
    set {
      obj.SetIndex(value);
    }
  }

  public string CurrentTypeName {
    get {
      return obj.GetCurrentTypeName();
    }
  }

  public long CurrentQuota {
    get {
      return obj.GetCurrentQuota();
    }
  }

  public long CurrentConsumed {
    get {
      return obj.GetCurrentConsumed();
    }
  }
}
}
