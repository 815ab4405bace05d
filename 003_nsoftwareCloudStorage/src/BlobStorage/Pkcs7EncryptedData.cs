namespace BlobStorage {
// PKCS#7 EncryptedData ::= SEQUENCE { version INTEGER, encryptedContentInfo EncryptedContentInfo }
internal sealed class Pkcs7EncryptedData {
  public Asn1Integer Version = new Asn1Integer();

  public EncryptedContentInfo EncryptedContentInfo = new EncryptedContentInfo();

  internal void Read(DerValue value) {
    Version.M = value[0].IntValue();
    EncryptedContentInfo.Read(value[1]);
  }
}
}
