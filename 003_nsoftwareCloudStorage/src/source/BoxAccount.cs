using System;

namespace nsoftware.CloudStorage {
  // The account of the authenticated Box user (its Account property).
  public class BoxAccount {
    private BlobStorage.RequestState m_Native = null;
    internal BoxAccount(BlobStorage.RequestState native) {
      m_Native = native;
    }
  }
}
