namespace BlobStorage {
// The DER certificate in a PKCS#12 certBag (x509Certificate [0] EXPLICIT OCTET STRING).
internal sealed class CertificateObject {
  public byte[] Y = ProviderBase.EmptyBytes;
}
}
