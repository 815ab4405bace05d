using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace nsoftware.Sys.Internal.Public
{
    // CryptoAPI (advapi32.dll) and certificate store (crypt32.dll) calls.
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class WinSSL
    {
        // Provider types of CryptAcquireContext (wincrypt.h).
        public enum CRYPT_PROV_TYPE : uint
        {
            PROV_RSA_FULL = 1,
            PROV_DSS = 3,
            PROV_RSA_SCHANNEL = 12,
            PROV_DSS_DH = 13,
            PROV_DH_SCHANNEL = 18,
            PROV_RSA_AES = 24
        }

        public delegate bool CryptAcquireContextDelegate(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
        public delegate bool CryptGetParamDelegate(IntPtr handle, uint dwParam, byte[] pbData, ref int pdwDataLen, uint dwFlags);
        public delegate bool CryptReleaseContextDelegate(IntPtr hProv, uint dwFlags);
        public delegate int DeleteSecurityContextDelegate(SecHandle phContext);
        public delegate bool StoreEnumCallbackDelegate(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg);

        public static readonly CryptAcquireContextDelegate CryptAcquireContext = NativeCryptAcquireContext;
        public static readonly CryptGetParamDelegate CryptGetKeyParam = NativeCryptGetKeyParam;
        public static readonly CryptGetParamDelegate CryptGetProvParam = NativeCryptGetProvParam;
        public static readonly CryptReleaseContextDelegate CryptReleaseContext = NativeCryptReleaseContext;
        public static readonly DeleteSecurityContextDelegate DeleteSecurityContext = SecurityBase.DeleteSecurityContext;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CryptAcquireContextW")]
        private static extern bool NativeCryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CryptGetKeyParam")]
        private static extern bool NativeCryptGetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, ref int pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CryptGetProvParam")]
        private static extern bool NativeCryptGetProvParam(IntPtr hProv, uint dwParam, byte[] pbData, ref int pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CryptReleaseContext")]
        private static extern bool NativeCryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGenKey(IntPtr hProv, int Algid, uint dwFlags, ref IntPtr phKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetUserKey(IntPtr hProv, int dwKeySpec, ref IntPtr phUserKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptImportKey(IntPtr hProv, byte[] pbData, int dwDataLen, IntPtr hPubKey, uint dwFlags, ref IntPtr phKey);

        // storeProvider is a predefined provider number, e.g. CERT_STORE_PROV_SYSTEM_W (10).
        public static IntPtr CertOpenStore(int storeProvider, int encodingType, IntPtr hCryptProv, int flags, string storeName)
        {
            return NativeCertOpenStore(new IntPtr(storeProvider), encodingType, hCryptProv, flags, storeName);
        }

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CertOpenStore")]
        private static extern IntPtr NativeCertOpenStore(IntPtr lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pvPara);

        public static bool CertEnumSystemStore(int flags, IntPtr location, IntPtr arg, StoreEnumCallbackDelegate callback)
        {
            return NativeCertEnumSystemStore(flags, location, arg, callback);
        }

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CertEnumSystemStore")]
        private static extern bool NativeCertEnumSystemStore(int dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, StoreEnumCallbackDelegate pfnEnum);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern void CertFreeCertificateChain(IntPtr pChainContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        [DllImport("crypt32.dll", SetLastError = true, EntryPoint = "CryptFindOIDInfo")]
        private static extern IntPtr NativeCryptFindOIDInfo(uint dwKeyType, byte[] pvKey, int dwGroupId);

        // The OID (pszOID of CRYPT_OID_INFO) found for the key, or "" when there is none.
        public static string CryptFindOIDInfoReturnString(uint keyType, byte[] key, int groupId)
        {
            IntPtr info = NativeCryptFindOIDInfo(keyType, key, groupId);
            if (info == IntPtr.Zero)
            {
                return "";
            }
            return Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(info, IntPtr.Size));
        }
    }
}
