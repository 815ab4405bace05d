namespace BlobStorage {
// A certificate of the certificate store with its public key.
internal sealed class X509CertificateData {
  public X509CertificateData(CertificateReader reader) {
    this.reader = reader;
  }

  public X509CertificateData(byte[] der) {
    reader = new CertificateReader();
    reader.f(der);
  }

  // the certificate as read
  public CertificateReader t {
    get { return reader; }
  }

  // the certificate's public key
  public SigningKey K {
    get {
      if (publicKey == null) {
        publicKey = new SigningKey();
        publicKey.LoadDer(reader.PublicKeyInfo);
      }
      return publicKey;
    }
  }

  // the DER encoding
  public byte[] T() {
    return reader.Encoded;
  }

  public byte[] GetEncoded() {
    return reader.Encoded;
  }

  private readonly CertificateReader reader;

  private SigningKey publicKey = null;
}
}
