namespace BlobStorage {
// PKCS#12 SafeBag ::= SEQUENCE { bagId OBJECT IDENTIFIER, bagValue [0] EXPLICIT ANY,
//   bagAttributes SET OF Attribute OPTIONAL }
internal sealed class SafeBag {
  public Asn1Oid n = new Asn1Oid();

  public TaggedContent M = new TaggedContent();

  public BagAttributeList t = new BagAttributeList();

  internal void Read(DerValue value) {
    n.K = value[0].OidValue();
    DerValue bagValue = value[1][0];
    if (n.K.Equals("1.2.840.113549.1.12.10.1.3")) {
      CertBagValue certBag = new CertBagValue();
      certBag.Read(bagValue);
      M.l = certBag;
    } else if (n.K.Equals("1.2.840.113549.1.12.10.1.2")) {
      EncryptedPrivateKeyInfo keyBag = new EncryptedPrivateKeyInfo();
      keyBag.Read(bagValue);
      M.l = keyBag;
    } else {
      Asn1StringDecoder other = new Asn1StringDecoder();
      other.f(bagValue.Encode());
      M.l = other;
    }
    if (value.Count > 2) {
      for (int i = 0; i < value[2].Count; i++) {
        BagAttributeSet attribute = new BagAttributeSet();
        attribute.Read(value[2][i]);
        t.n.Add((object) attribute);
      }
    }
  }

  // ---- CertificateHelper: a certificate bag's id
  public Asn1Oid N { get { return n; } }
}
}
