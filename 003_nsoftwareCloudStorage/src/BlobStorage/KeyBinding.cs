/*
 * Pairs one certificate with one signing key; both start null.
 */
namespace BlobStorage {
internal sealed class KeyBinding {
  // fields
  public X509CertificateData Certificate = null;
  public SigningKey Key = null;
}
}
