namespace BlobStorage {
// PKCS#12 PFX ::= SEQUENCE { version INTEGER, authSafe ContentInfo, macData MacData OPTIONAL }
internal sealed class Pkcs12Pfx {
  public Asn1Integer Version = new Asn1Integer();

  public Pkcs7ContentInfo AuthSafe = new Pkcs7ContentInfo();

  public void Decode(byte[] data) {
    DerValue pfx = DerValue.Decode(data);
    Version.M = pfx[0].IntValue();
    AuthSafe.Read(pfx[1]);
  }
}
}
