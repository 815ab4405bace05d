namespace BlobStorage {
  /// <summary>
  /// The certificate status of an OCSP single response (RFC 6960): good, revoked, unknown.
  /// </summary>
  internal static class OcspCertStatus {
    public const int Good = 0;
    public const int Revoked = 1;
    public const int Unknown = 2;
  }
}
