namespace BlobStorage {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The crypt32/advapi32 calls CngRsaKey makes on a certificate's private key handle.
    /// </summary>
    internal static class KeyHandleNative {
        // CryptAcquireCertificatePrivateKey: the key of a certificate context (CAPI provider or CNG key, keySpec -1)
        [DllImport("crypt32.dll", EntryPoint = "CryptAcquireCertificatePrivateKey", SetLastError = true)]
        public static extern bool a(IntPtr certificate, int flags, IntPtr parameters, ref IntPtr key, ref int keySpec, [MarshalAs(UnmanagedType.Bool)] ref bool callerFree);

        // CryptReleaseContext
        [DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", SetLastError = true)]
        public static extern bool P(IntPtr provider, uint flags);
    }
}
