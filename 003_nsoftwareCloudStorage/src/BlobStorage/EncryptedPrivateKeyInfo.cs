namespace BlobStorage {
// PKCS#8 EncryptedPrivateKeyInfo (PKCS#12 pkcs8ShroudedKeyBag) ::= SEQUENCE {
//   encryptionAlgorithm AlgorithmSpec, encryptedData OCTET STRING }
internal sealed class EncryptedPrivateKeyInfo {
  public AlgorithmSpec EncryptionAlgorithm = new AlgorithmSpec();

  public OctetStringValue EncryptedData = new OctetStringValue();

  internal void Read(DerValue value) {
    EncryptionAlgorithm.Read(value[0]);
    EncryptedData.Value = value[1].Content;
  }
}
}
