using System;

namespace nsoftware.CloudStorage {
/// <summary>
/// A certificate (the SSL certificate properties of a component).
/// </summary>
public class Certificate {
  private BlobStorage.CertificateHandle obj = null;

  internal Certificate(BlobStorage.CertificateHandle obj)
  {
    this.obj = obj;
  }

  internal BlobStorage.CertificateHandle Unwrap()
  {
    return obj;
  }
}
}
