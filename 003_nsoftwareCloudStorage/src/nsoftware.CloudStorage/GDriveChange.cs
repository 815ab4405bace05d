using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A change of a Google Drive changes listing, an item of GDriveChangeList.
/// </summary>
public class GDriveChange : System.ICloneable {
  private BlobStorage.ChangeItem obj = null;
  private BlobStorage.RetryState retryState = null;

  internal GDriveChange(BlobStorage.ChangeItem obj)
  {
    this.obj = obj;
  }

  internal GDriveChange(BlobStorage.RetryState retryState)
  {
    this.retryState = retryState;
  }

  internal object Unwrap()
  {
    return obj != null ? (object)obj : retryState;
  }

  public string ResourceId {
    get {
      return obj != null ? obj.GetFileId() : retryState.GetErrorTag();
    }
  }

  public string SharedDriveId {
    get {
      return obj != null ? obj.GetDriveId() : retryState.GetErrorSummary();
    }
  }

  public bool Removed {
    get {
      return obj != null ? obj.IsRemoved() : retryState.IsRetryable();
    }
  }

  public string Time {
    get {
      return obj != null ? obj.GetTime() : retryState.GetUserMessage();
    }
  }

  public GDriveChangeTypes ChangeType {
    get {
      return (GDriveChangeTypes)(obj != null ? obj.GetChangeType() : retryState.GetAttempts());
    }
  }

  public object Clone()
  {
    return obj != null ? new GDriveChange((BlobStorage.ChangeItem)this.obj.Clone()) : new GDriveChange((BlobStorage.RetryState)this.retryState.Clone());
  }
}
}
