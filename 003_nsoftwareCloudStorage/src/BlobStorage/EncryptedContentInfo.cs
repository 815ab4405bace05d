namespace BlobStorage {
// EncryptedContentInfo ::= SEQUENCE { contentType OBJECT IDENTIFIER,
//   contentEncryptionAlgorithm AlgorithmSpec, encryptedContent [0] IMPLICIT OCTET STRING OPTIONAL }
internal sealed class EncryptedContentInfo {
  public Asn1Oid n = new Asn1Oid();

  public AlgorithmSpec v = new AlgorithmSpec();

  public OctetStringValue M = new OctetStringValue();

  internal void Read(DerValue value) {
    n.K = value[0].OidValue();
    v.Read(value[1]);
    if (value.Count > 2) {
      DerValue content = value[2];
      if (content.IsConstructed) {
        // constructed [0]: the octet string in pieces
        System.IO.MemoryStream joined = new System.IO.MemoryStream();
        foreach (DerValue piece in content.Items) {
          joined.Write(piece.Content, 0, piece.Content.Length);
        }
        M.Value = joined.ToArray();
      } else {
        M.Value = content.Content;
      }
    }
  }
}
}
