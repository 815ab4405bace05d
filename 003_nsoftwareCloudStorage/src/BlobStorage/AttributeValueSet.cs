namespace BlobStorage {
// The SET OF values of an attribute.
internal sealed class AttributeValueSet {
  private readonly ObjectList2 values = new ObjectList2();

  internal void Read(DerValue set) {
    values.Clear();
    for (int i = 0; i < set.Count; i++) {
      Asn1StringDecoder value = new Asn1StringDecoder();
      value.f(set[i].Encode());
      values.Add((object) value);
    }
  }

  public Asn1StringDecoder NM(int index) {
    return (Asn1StringDecoder) values[index];
  }
}
}
