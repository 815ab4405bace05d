namespace BlobStorage {
// A "SECURITY KEY" PEM package: the certificate and the private key it holds as PEM blocks.
internal sealed class SecurityKeyData {
  // the certificate
  public X509CertificateData b = null;

  // the private key
  public SigningKey t = null;

  public void Load(string text, string password) {
    foreach (string label in new string[] { "CERTIFICATE", "PRIVATE KEY", "RSA PRIVATE KEY" }) {
      string begin = "-----BEGIN " + label + "-----";
      int start = text.IndexOf(begin, System.StringComparison.Ordinal);
      if (start < 0) {
        continue;
      }
      int end = text.IndexOf("-----END " + label + "-----", start, System.StringComparison.Ordinal);
      if (end < 0) {
        throw new MailProtocolException(271, "Cannot open certificate store: the PEM block " + label + " is not closed.");
      }
      if (label.Equals("CERTIFICATE")) {
        string body = text.Substring(start + begin.Length, end - start - begin.Length);
        b = new X509CertificateData(System.Convert.FromBase64String(body.Replace("\r", "").Replace("\n", "").Trim()));
      } else if (t == null) {
        t = new SigningKey();
        CertificateHelper.aX(t, text.Substring(start, end - start));
      }
    }
    if (b == null && t == null) {
      throw new MailProtocolException(271, "Cannot open certificate store: the security key holds no certificate or key.");
    }
  }
}
}
