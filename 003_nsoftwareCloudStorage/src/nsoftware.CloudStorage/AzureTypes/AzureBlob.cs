using System;

namespace nsoftware.CloudStorage {
// A blob of the Azureblob component, over the engine's item.
public sealed class AzureBlob : System.ICloneable {
  private BlobStorage.SessionState obj = null;

  internal AzureBlob(BlobStorage.SessionState native) {
    obj = native;
  }

  internal BlobStorage.SessionState Unwrap() {
    return obj;
  }

  public string Name {
    get {
      return obj.GetToken();
    }
  }

  public string Container {
    get {
      return obj.GetNotes();
    }
  }

  public int BlobType {
    get {
      return obj.GetRetries();
    }
  }

  public string Snapshot {
    get {
      return obj.GetLabel();
    }
  }

  public long ContentLength {
    get {
      return obj.GetPosition();
    }
  }

  public string ContentType {
    get {
      return obj.GetLanguage();
    }
    set {
      obj.SetLanguage(value);
    }
  }

  public string CreatedTime {
    get {
      return obj.GetVersion();
    }
  }

  public string ModifiedTime {
    get {
      return obj.GetCode();
    }
  }

  public string ETag {
    get {
      return obj.GetFormat();
    }
  }

  public bool SoftDeleted {
    get {
      return obj.IsReady();
    }
  }

  public bool IsLeased {
    get {
      return obj.IsPaused();
    }
  }

  public int LeaseState {
    get {
      return obj.GetPriority();
    }
  }

  public string AccessTier {
    get {
      return obj.GetName();
    }
  }

  public string AccessTierChangeTime {
    get {
      return obj.GetTitle();
    }
  }

  public bool AccessTierInferred {
    get {
      return obj.IsInferred();
    }
  }

  public string ArchiveStatus {
    get {
      return obj.GetAuthor();
    }
  }

  public string CacheControl {
    get {
      return obj.GetSummary();
    }
    set {
      obj.SetSummary(value);
    }
  }

  public string ContentDisposition {
    get {
      return obj.GetDescription();
    }
    set {
      obj.SetDescription(value);
    }
  }

  public string ContentEncoding {
    get {
      return obj.GetOwner();
    }
    set {
      obj.SetOwner(value);
    }
  }

  public string ContentLanguage {
    get {
      return obj.GetContact();
    }
    set {
      obj.SetContact(value);
    }
  }

  public string ContentMD5 {
    get {
      return obj.GetRegion();
    }
    set {
      obj.SetRegion(value);
    }
  }

  public bool LeaseDurationInfinite {
    get {
      return obj.IsClosed();
    }
  }

  public int RemainingRetentionDays {
    get {
      return obj.GetIndex();
    }
  }

  public long SequenceNumber {
    get {
      return obj.GetTimestamp();
    }
  }

  public string DeletedTime {
    get {
      return obj.GetComment();
    }
  }

  public object Clone() {
    return new AzureBlob((BlobStorage.SessionState)obj.Duplicate());
  }
}
}
