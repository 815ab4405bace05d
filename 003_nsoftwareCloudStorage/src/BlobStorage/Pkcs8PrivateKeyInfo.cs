namespace BlobStorage {
// PKCS#8 PrivateKeyInfo ::= SEQUENCE { version INTEGER, privateKeyAlgorithm AlgorithmSpec,
//   privateKey OCTET STRING, attributes [0] IMPLICIT OPTIONAL, publicKey [1] IMPLICIT BIT STRING OPTIONAL }
internal sealed class Pkcs8PrivateKeyInfo {
  public Asn1Integer Version = new Asn1Integer();

  public AlgorithmSpec Algorithm = new AlgorithmSpec();

  public OctetStringValue PrivateKey = new OctetStringValue();

  // the encoded [1] publicKey element (OneAsymmetricKey), or empty
  public byte[] PublicKey = ProviderBase.EmptyBytes;

  public void Decode(byte[] data) {
    DerValue info = DerValue.Decode(data);
    Version.M = info[0].IntValue();
    Algorithm = new AlgorithmSpec();
    Algorithm.Read(info[1]);
    PrivateKey.Value = info[2].Content;
    PublicKey = ProviderBase.EmptyBytes;
    for (int i = 3; i < info.Count; i++) {
      if ((info[i].Tag & 0x1F) == 1) {
        PublicKey = info[i].Encode();
      }
    }
  }

  public byte[] Encode() {
    DerValue info = DerValue.Sequence(DerValue.Integer(Version.M), Algorithm.ToDer(), DerValue.OctetString(PrivateKey.Value));
    byte[] encoded = info.Encode();
    if (PublicKey == null || PublicKey.Length == 0) {
      return encoded;
    }
    info.Items.Add(DerValue.Decode(PublicKey));
    return info.Encode();
  }
}
}
