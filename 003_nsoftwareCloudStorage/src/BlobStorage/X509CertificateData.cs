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

  // ---- CertificateHelper.ParseInputData: the certificate's encoding, as Raw.Data
  internal sealed class RawData {
    public byte[] Data;
  }

  public RawData Raw {
    get {
      RawData raw = new RawData();
      raw.Data = GetEncoded();
      return raw;
    }
  }

  // ---- OCSP client: the certificate's structure
  public CertificateStructure Certificate {
    get {
      CertificateStructure structure = new CertificateStructure();
      structure.Decode(GetEncoded());
      return structure;
    }
  }
}
}
