using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Dropbox shared link, an item of DropboxSharedLinkList.
/// </summary>
public class DropboxSharedLink : System.ICloneable {
  private BlobStorage.SharedLinkInfo obj = null;

  internal DropboxSharedLink(BlobStorage.SharedLinkInfo obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.SharedLinkInfo Unwrap()
  {
    return obj;
  }

  public string URL {
    get {
      return obj.GetUrl();
    }
  }

  public string Name {
    get {
      return obj.GetName();
    }
  }

  public string Id {
    get {
      return obj.GetId();
    }
  }

  public string Path {
    get {
      return obj.GetPath();
    }
  }

  public DropboxLinkedResourceTypes ResourceType {
    get {
      return (DropboxLinkedResourceTypes)obj.GetEntryType();
    }
  }

  public DropboxSharedLinkVisibilities Visibility {
    get {
      return (DropboxSharedLinkVisibilities)obj.GetVisibility();
    }
  }

  public string Expires {
    get {
      return obj.GetExpires();
    }
  }

  public object Clone()
  {
    return new DropboxSharedLink((BlobStorage.SharedLinkInfo)this.obj.Clone());
  }
}
}
