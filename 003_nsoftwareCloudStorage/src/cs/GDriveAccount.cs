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
