namespace BlobStorage {
// AlgorithmIdentifier ::= SEQUENCE { algorithm OBJECT IDENTIFIER, parameters ANY OPTIONAL }
internal sealed class AlgorithmSpec {
  public Asn1Oid g = new Asn1Oid();

  public Asn1StringDecoder N = null;

  internal void Read(DerValue value) {
    g.K = value[0].OidValue();
    if (value.Count > 1) {
      N = new Asn1StringDecoder();
      N.f(value[1].Encode());
    }
  }

  internal DerValue ToDer() {
    DerValue parameters = N == null ? DerValue.Null() : DerValue.Decode(N.c());
    return DerValue.Sequence(g.ToDer(), parameters);
  }
}
}
