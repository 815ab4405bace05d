namespace BlobStorage {
  /// <summary>
  /// A certificate of a store's list with the certificate read from it (q), as the chain is ordered by.
  /// </summary>
  internal sealed class Tls {
    public CertificateReader q;
  }
}
