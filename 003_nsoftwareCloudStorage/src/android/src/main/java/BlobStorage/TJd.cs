namespace BlobStorage {
// PKCS#12 PFX ::= SEQUENCE { version INTEGER, authSafe ContentInfo, macData MacData OPTIONAL }
internal sealed class TJd {
  public Asn1Integer t = new Asn1Integer();

  public TGW q = new TGW();

  public void f(byte[] data) {
    DerValue pfx = DerValue.Decode(data);
    t.M = pfx[0].IntValue();
    q.Read(pfx[1]);
  }
}
}
