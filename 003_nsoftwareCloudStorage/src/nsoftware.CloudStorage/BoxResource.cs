using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A Box file or folder, an item of BoxResourceList.
/// </summary>
public class BoxResource : System.ICloneable {
  private BlobStorage.ItemMetadata obj = null;

  public BoxResource()
  {
    obj = new BlobStorage.ItemMetadata();
  }

  internal BoxResource(BlobStorage.ItemMetadata obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.ItemMetadata Unwrap()
  {
    return obj;
  }

  public string Id {
    get {
      return obj.GetContainer();
    }
    set {
      obj.SetContainer(value);
    }
  }

  public string Name {
    get {
      return obj.GetEndpoint();
    }
    set {
      obj.SetEndpoint(value);
    }
  }

  public string Description {
    get {
      return obj.GetTarget();
    }
    set {
      obj.SetTarget(value);
    }
  }

  public BoxResourceTypes ResourceType {
    get {
      return (BoxResourceTypes)obj.GetPriority();
    }
    set {
      obj.SetPriority((int)value);
    }
  }

  public string CreatedTime {
    get {
      return obj.GetSource();
    }
  }

  public string ModifiedTime {
    get {
      return obj.GetRegion();
    }
  }

  public long Size {
    get {
      return obj.GetLength();
    }
  }

  public string VersionId {
    get {
      return obj.GetNotes();
    }
  }

  public string ETag {
    get {
      return obj.GetDestination();
    }
    set {
      obj.SetDestination(value);
    }
  }

  public string Hash {
    get {
      return obj.GetBucket();
    }
  }

  public bool Trashed {
    get {
      return obj.IsReadOnly();
    }
  }

  public string SharedLink {
    get {
      return obj.GetVersion();
    }
  }

  public string ParentId {
    get {
      return obj.GetGroup();
    }
    set {
      obj.SetGroup(value);
    }
  }

  public string Tags {
    get {
      return obj.GetComment();
    }
    set {
      obj.SetComment(value);
    }
  }

  public BoxResourceSyncStates SyncState {
    get {
      return (BoxResourceSyncStates)obj.GetAttempts();
    }
    set {
      obj.SetAttempts((int)value);
    }
  }

  public string ClientCreatedTime {
    get {
      return obj.GetPath();
    }
  }

  public string ClientModifiedTime {
    get {
      return obj.GetParentPath();
    }
  }

  public string ExpirationTime {
    get {
      return obj.GetAlias();
    }
  }

  public string PurgeTime {
    get {
      return obj.GetMode();
    }
  }

  public string TrashedTime {
    get {
      return obj.GetDescription();
    }
  }

  public string CreatedByLogin {
    get {
      return obj.GetPrefix();
    }
  }

  public string ModifiedByLogin {
    get {
      return obj.GetFolder();
    }
  }

  public string OwnedByLogin {
    get {
      return obj.GetOwnerName();
    }
  }

  public BoxSharedLinkAccess SharedLinkAccess {
    get {
      return (BoxSharedLinkAccess)obj.GetDepth();
    }
  }

  public bool SharedLinkCanDownload {
    get {
      return obj.IsRecursive();
    }
  }

  public string SharedLinkDownloadURL {
    get {
      return obj.GetChecksum();
    }
  }

  public string SharedLinkExpiration {
    get {
      return obj.GetEtag();
    }
  }

  public bool SharedLinkPasswordEnabled {
    get {
      return obj.IsLocked();
    }
  }

  public object Clone()
  {
    return new BoxResource((BlobStorage.ItemMetadata)this.obj.Clone());
  }
}
}
