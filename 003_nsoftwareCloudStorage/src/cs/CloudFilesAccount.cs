using System;

namespace nsoftware.CloudStorage {
  // The account settings Cloudfiles signs in to its provider with (its Account property).
  public class CloudFilesAccount {
    private BlobStorage.AuthenticationConfig m_Native = null;
    internal CloudFilesAccount(BlobStorage.AuthenticationConfig native) {
      m_Native = native;
    }

    internal BlobStorage.AuthenticationConfig Unwrap() {
      return m_Native;
    }
  }
}
