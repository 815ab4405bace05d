namespace BlobStorage {
// PKCS#7 ContentInfo ::= SEQUENCE { contentType OBJECT IDENTIFIER, content [0] EXPLICIT ANY }
// of a PKCS#12 file: data (TGG) or encryptedData (TWW).
internal sealed class TGW {
  public Asn1Oid n = new Asn1Oid();

  public TaggedContent r = new TaggedContent();

  internal void Read(DerValue value) {
    n.K = value[0].OidValue();
    if (value.Count < 2) {
      return;
    }
    DerValue content = value[1][0];
    if (n.K.Equals("1.2.840.113549.1.7.1")) {
      TGG data = new TGG();
      data.Y = content.Content;
      r.l = data;
    } else if (n.K.Equals("1.2.840.113549.1.7.6")) {
      TWW encrypted = new TWW();
      encrypted.Read(content);
      r.l = encrypted;
    } else {
      Asn1StringDecoder other = new Asn1StringDecoder();
      other.f(content.Encode());
      r.l = other;
    }
  }
}
}
