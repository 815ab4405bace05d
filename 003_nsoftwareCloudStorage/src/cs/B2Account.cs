using System;

namespace nsoftware.CloudStorage {
  // The account a Backblazeb2 authorization answered with (its Account property).
  public class B2Account {
    private BlobStorage.AccountInfo3 m_Native = null;
    internal B2Account(BlobStorage.AccountInfo3 native) {
      m_Native = native;
    }
  }
}
