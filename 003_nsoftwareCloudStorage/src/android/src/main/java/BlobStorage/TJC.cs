namespace BlobStorage {
// PKCS#8 EncryptedPrivateKeyInfo (PKCS#12 pkcs8ShroudedKeyBag) ::= SEQUENCE {
//   encryptionAlgorithm AlgorithmSpec, encryptedData OCTET STRING }
internal sealed class TJC {
  public AlgorithmSpec K = new AlgorithmSpec();

  public TGG T = new TGG();

  internal void Read(DerValue value) {
    K.Read(value[0]);
    T.Y = value[1].Content;
  }
}
}
