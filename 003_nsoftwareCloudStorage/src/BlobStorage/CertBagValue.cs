namespace BlobStorage {
// PKCS#12 CertBag ::= SEQUENCE { certId OBJECT IDENTIFIER, certValue [0] EXPLICIT ANY }
internal sealed class CertBagValue {
  public Asn1Oid n = new Asn1Oid();

  public TaggedContent M = new TaggedContent();

  internal void Read(DerValue value) {
    n.K = value[0].OidValue();
    CertificateObject certificate = new CertificateObject();
    certificate.Y = value[1][0].Content;
    M.l = certificate;
  }
}
}
