using System;
using BlobStorage;

namespace nsoftware.CloudStorage {

  // Licence provider of the Ibmstorage component (product 79); the key is checked by the component's RTKCheck.
  internal sealed class IbmstorageExtraValues : System.ComponentModel.LicenseProvider {
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      return LicenseKeyHelper.GetComponentLicense(context, type, instance, 79);
    }
  }
}
