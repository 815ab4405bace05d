using System;

namespace nsoftware.CloudStorage {
  // The account a Backblazeb2 authorization answered with (its Account property).
  public class B2Account {
    private BlobStorage.B2AccountInfo m_Native = null;
    internal B2Account(BlobStorage.B2AccountInfo native) {
      m_Native = native;
    }

    public string AccountId { get { return m_Native.GetAccountId(); } }
    public string AllowedBucketId { get { return m_Native.GetAllowedBucketId(); } }
    public string AllowedBucketName { get { return m_Native.GetAllowedBucketName(); } }
    public string AllowedNamePrefix { get { return m_Native.GetAllowedNamePrefix(); } }
    public string AuthorizationToken { get { return m_Native.GetAuthorizationToken(); } }
    public string Capabilities { get { return m_Native.GetCapabilities(); } }
    public long AbsoluteMinimumPartSize { get { return m_Native.GetAbsoluteMinimumPartSize(); } }
    public long RecommendedPartSize { get { return m_Native.GetRecommendedPartSize(); } }
  }
}
