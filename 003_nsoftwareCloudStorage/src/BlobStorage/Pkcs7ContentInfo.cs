namespace BlobStorage {
// PKCS#7 ContentInfo ::= SEQUENCE { contentType OBJECT IDENTIFIER, content [0] EXPLICIT ANY }
// of a PKCS#12 file: data (OctetStringValue) or encryptedData (Pkcs7EncryptedData).
internal sealed class Pkcs7ContentInfo {
  public Asn1Oid ContentType = new Asn1Oid();

  public TaggedContent Content = new TaggedContent();

  internal void Read(DerValue value) {
    ContentType.K = value[0].OidValue();
    if (value.Count < 2) {
      return;
    }
    DerValue content = value[1][0];
    if (ContentType.K.Equals("1.2.840.113549.1.7.1")) {
      OctetStringValue data = new OctetStringValue();
      data.Value = content.Content;
      Content.l = data;
    } else if (ContentType.K.Equals("1.2.840.113549.1.7.6")) {
      Pkcs7EncryptedData encrypted = new Pkcs7EncryptedData();
      encrypted.Read(content);
      Content.l = encrypted;
    } else {
      Asn1StringDecoder other = new Asn1StringDecoder();
      other.f(content.Encode());
      Content.l = other;
    }
  }
}
}
