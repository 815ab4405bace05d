namespace BlobStorage {
// A BCFKS (Bouncy Castle FIPS key store) store: its certificates, the key of each, the chosen
// certificate and key.
internal sealed class BcfksStore {
  // CertificateReader items
  public ObjectList2 pzk = new ObjectList2();

  // the PEM key text of each certificate ("" when none)
  public ObjectList2 pzl = new ObjectList2();

  // the chosen certificate
  public X509CertificateData pzm = null;

  // the chosen key
  public SigningKey t = new SigningKey();

  // BCFKS stores are encrypted with AES-CCM / AES key wrap under a PBKDF2 key; no engine on this
  // platform reads them
  public void Load(byte[] data, string password) {
    throw new MailProtocolException(271, "Cannot open certificate store: BCFKS stores are not supported.");
  }
}
}
