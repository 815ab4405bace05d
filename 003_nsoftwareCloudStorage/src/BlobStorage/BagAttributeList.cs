namespace BlobStorage {
// The bagAttributes SET OF BagAttributeSet of a PKCS#12 SafeBag.
internal sealed class BagAttributeList {
  public ObjectList2 n = new ObjectList2();

  // ---- CertificateHelper: a bag's attributes added
  public void Nh(BagAttributeSet attributes) {
    n.Add((object) attributes);
  }
}
}
