using System;
using BlobStorage;

namespace nsoftware.CloudStorage {

  // Licence provider of the Googledrive component (product 42); the key is checked by the component's RTKCheck.
  internal sealed class GoogledriveExtraValues : System.ComponentModel.LicenseProvider {
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      return LicenseKeyHelper.GetComponentLicense(context, type, instance, 42);
    }
  }
}
