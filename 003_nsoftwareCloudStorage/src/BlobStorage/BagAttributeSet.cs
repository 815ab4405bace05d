namespace BlobStorage {
// A PKCS#12 bag attribute ::= SEQUENCE { attrId OBJECT IDENTIFIER, attrValues SET OF ANY }
// (friendlyName, localKeyId).
internal sealed class BagAttributeSet {
  public Asn1Oid t = new Asn1Oid();

  public AttributeValueSet b = new AttributeValueSet();

  internal void Read(DerValue value) {
    t.K = value[0].OidValue();
    b.Read(value[1]);
  }
}
}
