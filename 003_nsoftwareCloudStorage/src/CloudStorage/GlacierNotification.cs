using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A vault's notification configuration (the NotificationInfo property of Amazonglacier).
/// </summary>
public class GlacierNotification {
  private BlobStorage.VaultNotificationSettings obj = null;

  internal GlacierNotification(BlobStorage.VaultNotificationSettings obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.VaultNotificationSettings Unwrap()
  {
    return obj;
  }
}
}
