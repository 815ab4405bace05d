using System;
using BlobStorage;

namespace nsoftware.CloudStorage {

  // Licence provider of the Wasabi component (product 51); the key is checked by the component's RTKCheck.
  internal sealed class WasabiExtraValues : System.ComponentModel.LicenseProvider {
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      return LicenseKeyHelper.GetComponentLicense(context, type, instance, 51);
    }
  }
}
