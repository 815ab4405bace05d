using System;

namespace nsoftware.CloudStorage {
  // The account of the authenticated Dropbox user (its Account property, filled by GetAccountInfo).
  public class DropboxAccount {
    private BlobStorage.AccountInfo2 m_Native = null;
    internal DropboxAccount(BlobStorage.AccountInfo2 native) {
      m_Native = native;
    }
  }
}
