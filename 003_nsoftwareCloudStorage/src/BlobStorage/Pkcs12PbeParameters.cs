namespace BlobStorage {
// PKCS#12 PBE parameters ::= SEQUENCE { salt OCTET STRING, iterations INTEGER }
internal sealed class Pkcs12PbeParameters {
  public OctetStringValue Salt = new OctetStringValue();

  public Asn1Integer Iterations = new Asn1Integer();

  public void Decode(byte[] data) {
    DerValue parameters = DerValue.Decode(data);
    Salt.Value = parameters[0].Content;
    Iterations.M = parameters[1].IntValue();
  }
}
}
