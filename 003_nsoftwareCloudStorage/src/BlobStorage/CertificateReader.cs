using System.Security.Cryptography.X509Certificates;

namespace BlobStorage {
// An X.509 certificate read from its DER encoding: the encoding, its subject and issuer names and
// its SubjectPublicKeyInfo.
internal sealed class CertificateReader {
  // decodes a DER certificate
  public void f(byte[] der) {
    DerValue certificate = DerValue.Decode(der);
    DerValue tbs = certificate[0];
    int index = tbs[0].Tag == 0xA0 ? 1 : 0;
    PublicKeyInfo = tbs[index + 5].Encode();
    X509Certificate2 parsed = new X509Certificate2(der);
    Subject = parsed.Subject;
    Issuer = parsed.Issuer;
    Encoded = der;
  }

  public byte[] Encoded = ProviderBase.EmptyBytes;

  // the certificate's structure
  public SignedCertificate N {
    get {
      SignedCertificate certificate = new SignedCertificate();
      certificate.Decode(Encoded);
      return certificate;
    }
  }

  public string Subject = "";

  public string Issuer = "";

  public byte[] PublicKeyInfo = ProviderBase.EmptyBytes;
}
}
