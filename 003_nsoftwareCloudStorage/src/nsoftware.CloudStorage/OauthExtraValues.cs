using System;
using BlobStorage;

namespace nsoftware.CloudStorage {

  // Licence provider of the Oauth component (product 75); the key is checked by the component's RTKCheck.
  internal sealed class OauthExtraValues : System.ComponentModel.LicenseProvider {
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      return LicenseKeyHelper.GetComponentLicense(context, type, instance, 75);
    }
  }
}
