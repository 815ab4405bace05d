namespace BlobStorage {
// PKCS#7 EncryptedData ::= SEQUENCE { version INTEGER, encryptedContentInfo EncryptedContentInfo }
internal sealed class TWW {
  public Asn1Integer q = new Asn1Integer();

  public EncryptedContentInfo t = new EncryptedContentInfo();

  internal void Read(DerValue value) {
    q.M = value[0].IntValue();
    t.Read(value[1]);
  }
}
}
