namespace BlobStorage {
  /// <summary>
  /// The certificate status of an OCSP single response (RFC 6960): good, revoked, unknown.
  /// </summary>
  internal static class TUb {
    public const int t = 0;
    public const int M = 1;
    public const int K = 2;
  }
}
