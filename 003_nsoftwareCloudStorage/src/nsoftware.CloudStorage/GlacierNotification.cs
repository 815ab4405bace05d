using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A vault's notification configuration (the NotificationInfo property of Amazonglacier).
/// </summary>
public class GlacierNotification {
  private BlobStorage.VaultNotificationSettings obj = null;

  public GlacierNotification()
  {
    this.obj = new BlobStorage.VaultNotificationSettings();
  }

  internal GlacierNotification(BlobStorage.VaultNotificationSettings obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.VaultNotificationSettings Unwrap()
  {
    return obj;
  }

  public string SNSTopic {
    get {
      return obj.c();
    }
    set {
      obj.W(value);
    }
  }

  public int Events {
    get {
      return obj.I();
    }
    set {
      obj.G(value);
    }
  }
}
}
