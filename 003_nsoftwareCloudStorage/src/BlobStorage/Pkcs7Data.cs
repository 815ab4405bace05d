namespace BlobStorage {
// The certificates of a PKCS#7 (P7B) SignedData.
internal sealed class Pkcs7Data {
  // CertificateReader items
  public ObjectList2 a = new ObjectList2();

  // the chosen certificate
  public X509CertificateData pzo = null;

  public void Load(byte[] data) {
    DerValue contentInfo = DerValue.Decode(data);
    if (!contentInfo[0].OidValue().Equals("1.2.840.113549.1.7.2")) {
      throw new MailProtocolException(271, "Cannot open certificate store: not a PKCS#7 SignedData.");
    }
    DerValue signedData = contentInfo[1][0];
    a.Clear();
    for (int i = 0; i < signedData.Count; i++) {
      if (signedData[i].Tag == 0xA0) {
        foreach (DerValue certificate in signedData[i].Items) {
          CertificateReader reader = new CertificateReader();
          reader.f(certificate.Encode());
          a.Add((object) reader);
        }
      }
    }
    pzo = a.Count == 0 ? null : new X509CertificateData((CertificateReader) a[0]);
  }
}
}
