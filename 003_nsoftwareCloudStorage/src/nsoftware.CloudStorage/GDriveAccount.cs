using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// The Googledrive account (filled by GetAccountInfo).
/// </summary>
public sealed class GDriveAccount {
  private BlobStorage.AboutInfo obj = null;
  internal GDriveAccount(BlobStorage.AboutInfo obj) {
    this.obj = obj;
  }

  // the async engine's account (DriveFileService's TransferPosition: can create drives, usage in drive, email,
  // display name, permission id, limit, usage, usage in drive trash)
  internal GDriveAccount(BlobStorage.TransferPosition account) {
    obj = new BlobStorage.AboutInfo();
    obj.hi(account.IsClosed());
    obj.hR(account.GetStartOffset());
    obj.hA(account.GetSessionId());
    obj.hs(account.GetTransferId());
    obj.hj(account.GetLocation());
    obj.hd(account.GetEndOffset());
    obj.hz(account.GetTotalSize());
    obj.Mt(account.GetChunkSize());
  }

  public bool CanCreateDrives { get { return obj.GetCanCreateDrives(); } }
  public string Email { get { return obj.GetEmail(); } }
  public string DisplayName { get { return obj.GetDisplayName(); } }
  public string PermissionId { get { return obj.GetPermissionId(); } }
  public long StorageQuotaLimit { get { return obj.GetQuotaLimit(); } }
  public long StorageQuotaUsage { get { return obj.GetQuotaUsage(); } }
  public long UsageInDrive { get { return obj.GetUsageInDrive(); } }
  public long UsageInDriveTrash { get { return obj.GetUsageInDriveTrash(); } }
}
}
