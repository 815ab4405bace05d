/*
 * Opens a Windows certificate store by name through native CertOpenStore and turns a null handle
 * into MailException 271 with the system error text.
 */
using System;
using Microsoft.Win32;

namespace BlobStorage {
  internal sealed class CertStore {
    internal static nint OpenCertStore(int flags, String storeName) {
      nint s = nsoftware.Sys.Internal.Public.WinSSL.CertOpenStore(10, 0, IntPtr.Zero, flags, storeName);
      if (s == IntPtr.Zero) {
        String msg = "Cannot open certificate store: " + nsoftware.Sys.Internal.Public.NSSystem.FormatLastError();
        throw new MailException(271, msg);
      }
      return s;
    }
  }
}
