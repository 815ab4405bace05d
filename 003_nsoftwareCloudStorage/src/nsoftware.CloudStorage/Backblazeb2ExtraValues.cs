/*
 * Supplies the license for the Backblazeb2 component through the .NET LicenseProvider mechanism.
 * At runtime it reuses a key saved in the license context. Otherwise it asks LicenseKeyHelper for
 * a key and saves that key for later use.
 */
using System;
using BlobStorage;

namespace nsoftware.CloudStorage {

  internal sealed class Backblazeb2ExtraValues : System.ComponentModel.LicenseProvider {
    public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, Object instance, bool allowExceptions) {
      System.ComponentModel.License bpl = null;
      if (context == null)
        return null;

      if ((context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)) {
        string text = null;
        try {
          text = context.GetSavedLicenseKey(type, null);
        }
        catch (System.Security.SecurityException) {
        }

        if (text != null) {
          // The key text, with a NUL char appended, is turned into bytes in the system default
          // encoding for ProviderLicense.
          byte[] bytes = System.Text.Encoding.Default.GetBytes(text + (char) 0);
          bpl = new ProviderLicense(bytes);
          // The cast expects instance to be a Backblazeb2; any other object type throws
          // InvalidCastException here.
          Backblazeb2 inst = (Backblazeb2)instance;
          inst.RuntimeLicense = text;
        }
        if (bpl != null)
          return bpl;
      }

      if (bpl == null) {
        string text = null;
        int errorcode = 0;
        try {
          // Any exception from the helper is swallowed, leaving text null, so nothing is saved.
          text = BlobStorage.LicenseKeyHelper.f(71, type, ref errorcode);
        }
        catch (Exception) {
        }

        if (text != null)
          context.SetSavedLicenseKey(type, text);
      }

      return new ProviderLicense(null);
    }
  }
}
