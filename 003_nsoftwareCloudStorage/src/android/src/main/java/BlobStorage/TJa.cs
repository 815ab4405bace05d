namespace BlobStorage {
// PKCS#8 PrivateKeyInfo ::= SEQUENCE { version INTEGER, privateKeyAlgorithm AlgorithmSpec,
//   privateKey OCTET STRING, attributes [0] IMPLICIT OPTIONAL, publicKey [1] IMPLICIT BIT STRING OPTIONAL }
internal sealed class TJa {
  public Asn1Integer q = new Asn1Integer();

  public AlgorithmSpec v = new AlgorithmSpec();

  public TGG t = new TGG();

  // the encoded [1] publicKey element (OneAsymmetricKey), or empty
  public byte[] M = ProviderBase.EmptyBytes;

  public void f(byte[] data) {
    DerValue info = DerValue.Decode(data);
    q.M = info[0].IntValue();
    v = new AlgorithmSpec();
    v.Read(info[1]);
    t.Y = info[2].Content;
    M = ProviderBase.EmptyBytes;
    for (int i = 3; i < info.Count; i++) {
      if ((info[i].Tag & 0x1F) == 1) {
        M = info[i].Encode();
      }
    }
  }

  public byte[] c() {
    DerValue info = DerValue.Sequence(DerValue.Integer(q.M), v.ToDer(), DerValue.OctetString(t.Y));
    byte[] encoded = info.Encode();
    if (M == null || M.Length == 0) {
      return encoded;
    }
    info.Items.Add(DerValue.Decode(M));
    return info.Encode();
  }
}
}
