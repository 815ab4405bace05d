using System;
using BlobStorage;

namespace nsoftware.CloudStorage {

  // Licence provider of the Sharepoint component (product 86); the key is checked by the component's RTKCheck.
  internal sealed class SharepointExtraValues : System.ComponentModel.LicenseProvider {
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      return LicenseKeyHelper.GetComponentLicense(context, type, instance, 86);
    }
  }
}
