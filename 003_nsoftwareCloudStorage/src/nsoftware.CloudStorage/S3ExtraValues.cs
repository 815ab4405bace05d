using System;
using BlobStorage;

namespace nsoftware.CloudStorage {

  // Licence provider of the S3 component (product 96); the key is checked by the component's RTKCheck.
  internal sealed class S3ExtraValues : System.ComponentModel.LicenseProvider {
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      return LicenseKeyHelper.GetComponentLicense(context, type, instance, 96);
    }
  }
}
