namespace BlobStorage {
// PKCS#12 PBE parameters ::= SEQUENCE { salt OCTET STRING, iterations INTEGER }
internal sealed class TJo {
  public TGG t = new TGG();

  public Asn1Integer n = new Asn1Integer();

  public void f(byte[] data) {
    DerValue parameters = DerValue.Decode(data);
    t.Y = parameters[0].Content;
    n.M = parameters[1].IntValue();
  }
}
}
