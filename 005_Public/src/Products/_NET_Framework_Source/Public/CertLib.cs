using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
namespace nsoftware.Sys.Internal.Public
{
    // Schannel credentials, certificate context fields (crypt32.dll) and CNG key storage (ncrypt.dll).
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class CertLib
    {
        private const int SCHANNEL_CRED_VERSION = 4;
        private const int SCH_CRED_MANUAL_CRED_VALIDATION = 0x00000008;
        private const int SCH_CRED_NO_DEFAULT_CREDS = 0x00000010;
        private const string UNISP_NAME = "Microsoft Unified Security Protocol Provider";
        private const int CERT_STORE_PROV_SYSTEM_W = 10;
        private const int CERT_SYSTEM_STORE_CURRENT_USER = 0x00010000;
        private const int X509_PKCS7_ENCODING = 0x00010001;
        private const int CERT_FIND_SUBJECT_STR_W = 0x00080007;
        private const int CERT_NAME_RDN_TYPE = 2;
        private const int CERT_NAME_ISSUER_FLAG = 1;
        private const int CERT_X500_NAME_STR = 3;
        private const string MS_KEY_STORAGE_PROVIDER = "Microsoft Software Key Storage Provider";
        private const string NCRYPT_PKCS8_PRIVATE_KEY_BLOB = "PKCS8_PRIVATEKEY";
        private const string NCRYPT_EXPORT_POLICY_PROPERTY = "Export Policy";
        private const string NCRYPT_KEY_USAGE_PROPERTY = "Key Usage";
        private const int NCRYPTBUFFER_PKCS_KEY_NAME = 45;
        private const uint NCRYPT_MACHINE_KEY_FLAG = 0x00000020;
        private const uint NCRYPT_DO_NOT_FINALIZE_FLAG = 0x00000400;
        private const int NCRYPT_ALLOW_EXPORT_FLAG = 0x00000001;
        private const int NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG = 0x00000002;
        private const int NCRYPT_ALLOW_SIGNING_FLAG = 0x00000002;
        private const int NCRYPT_ALLOW_ALL_USAGES = 0x00ffffff;
        private const int AT_SIGNATURE = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct SCHANNEL_CRED
        {
            public int dwVersion;
            public int cCreds;
            public IntPtr paCred;
            public IntPtr hRootStore;
            public int cMappers;
            public IntPtr aphMappers;
            public int cSupportedAlgs;
            public IntPtr palgSupportedAlgs;
            public int grbitEnabledProtocols;
            public int dwMinimumCipherStrength;
            public int dwMaximumCipherStrength;
            public int dwSessionLifespan;
            public int dwFlags;
            public int dwCredFormat;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CERT_CONTEXT
        {
            public int dwCertEncodingType;
            public IntPtr pbCertEncoded;
            public int cbCertEncoded;
            public IntPtr pCertInfo;
            public IntPtr hCertStore;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NCryptKeyName
        {
            public IntPtr pszName;
            public IntPtr pszAlgid;
            public int dwLegacyKeySpec;
            public int dwFlags;
        }

        // Acquires Schannel credentials: outbound for a client, inbound for a server. Without a certificate
        // context, a certificate whose subject holds certificateName is looked up in the user's store certStoreName.
        public static SecHandle AcquireCredentials(int protocols, bool isClient, bool verifyCertificate, bool clientAuth, int credentialFlags, string certificateName, string certStoreName, IntPtr certContext, uint[] supportedAlgs)
        {
            IntPtr store = IntPtr.Zero;
            IntPtr found = IntPtr.Zero;
            IntPtr certs = IntPtr.Zero;
            GCHandle algs = default(GCHandle);
            try
            {
                if (certContext == IntPtr.Zero && !string.IsNullOrEmpty(certificateName))
                {
                    store = WinSSL.CertOpenStore(CERT_STORE_PROV_SYSTEM_W, 0, IntPtr.Zero, CERT_SYSTEM_STORE_CURRENT_USER, string.IsNullOrEmpty(certStoreName) ? "MY" : certStoreName);
                    if (store == IntPtr.Zero)
                    {
                        throw new NSSystemException(Marshal.GetLastWin32Error());
                    }
                    found = CertFindCertificateInStore(store, X509_PKCS7_ENCODING, 0, CERT_FIND_SUBJECT_STR_W, certificateName, IntPtr.Zero);
                    if (found == IntPtr.Zero)
                    {
                        throw new NSSystemException(Marshal.GetLastWin32Error());
                    }
                    certContext = found;
                }

                SCHANNEL_CRED cred = new SCHANNEL_CRED();
                cred.dwVersion = SCHANNEL_CRED_VERSION;
                cred.grbitEnabledProtocols = protocols;
                cred.dwFlags = credentialFlags;
                if (isClient)
                {
                    cred.dwFlags |= SCH_CRED_MANUAL_CRED_VALIDATION;
                    if (!clientAuth && certContext == IntPtr.Zero)
                    {
                        cred.dwFlags |= SCH_CRED_NO_DEFAULT_CREDS;
                    }
                }
                if (certContext != IntPtr.Zero)
                {
                    certs = Marshal.AllocHGlobal(IntPtr.Size);
                    Marshal.WriteIntPtr(certs, certContext);
                    cred.cCreds = 1;
                    cred.paCred = certs;
                }
                if (supportedAlgs != null)
                {
                    algs = GCHandle.Alloc(supportedAlgs, GCHandleType.Pinned);
                    cred.cSupportedAlgs = supportedAlgs.Length;
                    cred.palgSupportedAlgs = algs.AddrOfPinnedObject();
                }

                IntPtr authData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SCHANNEL_CRED)));
                try
                {
                    Marshal.StructureToPtr(cred, authData, false);
                    SecHandle handle = new SecHandle();
                    long expiry;
                    int status = SecurityBase.AcquireCredentialsHandle(null, UNISP_NAME, isClient ? SecurityBase.SECPKG_CRED_OUTBOUND : SecurityBase.SECPKG_CRED_INBOUND, IntPtr.Zero, authData, IntPtr.Zero, IntPtr.Zero, handle, out expiry);
                    if (status != 0)
                    {
                        throw new NSSystemException(status);
                    }
                    return handle;
                }
                finally
                {
                    Marshal.FreeHGlobal(authData);
                }
            }
            finally
            {
                if (algs.IsAllocated)
                {
                    algs.Free();
                }
                if (certs != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(certs);
                }
                if (found != IntPtr.Zero)
                {
                    WinSSL.CertFreeCertificateContext(found);
                }
                if (store != IntPtr.Zero)
                {
                    CertCloseStore(store, 0);
                }
            }
        }

        // The DER encoding of the certificate of a CERT_CONTEXT.
        public static byte[] GetDEREncoded(IntPtr certContext)
        {
            if (certContext == IntPtr.Zero)
            {
                return null;
            }
            CERT_CONTEXT context = (CERT_CONTEXT)Marshal.PtrToStructure(certContext, typeof(CERT_CONTEXT));
            byte[] der = new byte[context.cbCertEncoded];
            Marshal.Copy(context.pbCertEncoded, der, 0, der.Length);
            return der;
        }

        internal static IntPtr GetCertStore(IntPtr certContext)
        {
            return ((CERT_CONTEXT)Marshal.PtrToStructure(certContext, typeof(CERT_CONTEXT))).hCertStore;
        }

        public static string GetSubject(IntPtr certContext)
        {
            return GetName(certContext, 0);
        }

        public static string GetIssuer(IntPtr certContext)
        {
            return GetName(certContext, CERT_NAME_ISSUER_FLAG);
        }

        // The X.500 string of the subject or issuer distinguished name.
        private static string GetName(IntPtr certContext, int flags)
        {
            int strType = CERT_X500_NAME_STR;
            int size = CertGetNameString(certContext, CERT_NAME_RDN_TYPE, flags, ref strType, null, 0);
            StringBuilder name = new StringBuilder(size);
            CertGetNameString(certContext, CERT_NAME_RDN_TYPE, flags, ref strType, name, size);
            return name.ToString();
        }

        public static IntPtr CngOpenStorageProvider()
        {
            IntPtr provider;
            int status = NCryptOpenStorageProvider(out provider, MS_KEY_STORAGE_PROVIDER, 0);
            if (status != 0)
            {
                throw new NSSystemException(status);
            }
            return provider;
        }

        public static void CngCloseStorageProvider(IntPtr provider)
        {
            NCryptFreeObject(provider);
        }

        // One step of NCryptEnumKeys; false (and the enumeration state freed) when no key is left.
        public static bool CngEnumKeys(IntPtr provider, ref IntPtr enumState, uint flags, ref string keyName, ref string algorithm, ref int keySpec, ref int keyFlags)
        {
            IntPtr item;
            int status = NCryptEnumKeys(provider, null, out item, ref enumState, flags);
            if (status != 0)
            {
                if (enumState != IntPtr.Zero)
                {
                    NCryptFreeBuffer(enumState);
                    enumState = IntPtr.Zero;
                }
                return false;
            }
            NCryptKeyName name = (NCryptKeyName)Marshal.PtrToStructure(item, typeof(NCryptKeyName));
            keyName = Marshal.PtrToStringUni(name.pszName);
            algorithm = Marshal.PtrToStringUni(name.pszAlgid);
            keySpec = name.dwLegacyKeySpec;
            keyFlags = name.dwFlags;
            NCryptFreeBuffer(item);
            return true;
        }

        // Whether a persisted key of that name exists, among the user's or the machine's keys.
        public static bool CngKeyExists(string keyName)
        {
            IntPtr key = OpenKey(keyName);
            if (key == IntPtr.Zero)
            {
                return false;
            }
            NCryptFreeObject(key);
            return true;
        }

        // Persists a PKCS#8 private key under keyName, exportable; options AT_SIGNATURE (2) limits it to signing.
        public static void CngImportKey(string keyName, byte[] keyBlob, uint flags, int options)
        {
            IntPtr provider = CngOpenStorageProvider();
            IntPtr key = IntPtr.Zero;
            IntPtr name = Marshal.StringToHGlobalUni(keyName);
            IntPtr parameters = Marshal.AllocHGlobal(8 + IntPtr.Size + 8 + IntPtr.Size);
            try
            {
                IntPtr buffer = parameters + 8 + IntPtr.Size;
                Marshal.WriteInt32(parameters, 0, 0);
                Marshal.WriteInt32(parameters, 4, 1);
                Marshal.WriteIntPtr(parameters, 8, buffer);
                Marshal.WriteInt32(buffer, 0, (keyName.Length + 1) * 2);
                Marshal.WriteInt32(buffer, 4, NCRYPTBUFFER_PKCS_KEY_NAME);
                Marshal.WriteIntPtr(buffer, 8, name);
                Check(NCryptImportKey(provider, IntPtr.Zero, NCRYPT_PKCS8_PRIVATE_KEY_BLOB, parameters, out key, keyBlob, keyBlob.Length, flags | NCRYPT_DO_NOT_FINALIZE_FLAG));
                int policy = NCRYPT_ALLOW_EXPORT_FLAG | NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG;
                Check(NCryptSetProperty(key, NCRYPT_EXPORT_POLICY_PROPERTY, ref policy, 4, 0));
                int usage = options == AT_SIGNATURE ? NCRYPT_ALLOW_SIGNING_FLAG : NCRYPT_ALLOW_ALL_USAGES;
                Check(NCryptSetProperty(key, NCRYPT_KEY_USAGE_PROPERTY, ref usage, 4, 0));
                Check(NCryptFinalizeKey(key, 0));
            }
            finally
            {
                if (key != IntPtr.Zero)
                {
                    NCryptFreeObject(key);
                }
                Marshal.FreeHGlobal(parameters);
                Marshal.FreeHGlobal(name);
                NCryptFreeObject(provider);
            }
        }

        // The key's private key as a PKCS#8 blob.
        public static byte[] CngExportKey(string keyName)
        {
            IntPtr key = OpenKey(keyName);
            if (key == IntPtr.Zero)
            {
                throw new NSSystemException(unchecked((int)0x80090016));
            }
            try
            {
                int size;
                Check(NCryptExportKey(key, IntPtr.Zero, NCRYPT_PKCS8_PRIVATE_KEY_BLOB, IntPtr.Zero, null, 0, out size, 0));
                byte[] blob = new byte[size];
                Check(NCryptExportKey(key, IntPtr.Zero, NCRYPT_PKCS8_PRIVATE_KEY_BLOB, IntPtr.Zero, blob, blob.Length, out size, 0));
                if (size != blob.Length)
                {
                    Array.Resize(ref blob, size);
                }
                return blob;
            }
            finally
            {
                NCryptFreeObject(key);
            }
        }

        // Deletes the key; flags NCRYPT_MACHINE_KEY_FLAG (32) selects the machine's keys.
        public static void CngDeleteKey(string keyName, uint flags)
        {
            IntPtr provider = CngOpenStorageProvider();
            try
            {
                IntPtr key;
                Check(NCryptOpenKey(provider, out key, keyName, 0, flags));
                Check(NCryptDeleteKey(key, 0));
            }
            finally
            {
                NCryptFreeObject(provider);
            }
        }

        // The name of a public key algorithm OID; other values come back unchanged.
        public static string TransAlg(string algorithm)
        {
            switch (algorithm)
            {
                case "1.2.840.113549.1.1.1":
                    return "RSA";
                case "1.2.840.10040.4.1":
                    return "DSA";
                case "1.2.840.10046.2.1":
                    return "DH";
                case "1.2.840.10045.2.1":
                    return "ECDSA";
                default:
                    return algorithm;
            }
        }

        // The CryptoAPI ALG_ID of a cipher name such as "AES256", "3DES" or "CALG_RC4".
        public static bool TransCipherName(string cipherName, ref uint algorithmId)
        {
            if (cipherName == null)
            {
                return false;
            }
            string name = cipherName.Trim().ToUpperInvariant();
            if (name.StartsWith("CALG_"))
            {
                name = name.Substring(5);
            }
            name = name.Replace("_", "").Replace("-", "").Replace(" ", "");
            switch (name)
            {
                case "RC4":
                    algorithmId = CipherSuiteLib.CALG_RC4;
                    return true;
                case "RC2":
                    algorithmId = CipherSuiteLib.CALG_RC2;
                    return true;
                case "DES":
                    algorithmId = CipherSuiteLib.CALG_DES;
                    return true;
                case "3DES":
                case "TRIPLEDES":
                    algorithmId = CipherSuiteLib.CALG_3DES;
                    return true;
                case "SKIPJACK":
                    algorithmId = CipherSuiteLib.CALG_SKIPJACK;
                    return true;
                case "AES":
                    algorithmId = CipherSuiteLib.CALG_AES;
                    return true;
                case "AES128":
                    algorithmId = CipherSuiteLib.CALG_AES_128;
                    return true;
                case "AES192":
                    algorithmId = CipherSuiteLib.CALG_AES_192;
                    return true;
                case "AES256":
                    algorithmId = CipherSuiteLib.CALG_AES_256;
                    return true;
                default:
                    return false;
            }
        }

        private static IntPtr OpenKey(string keyName)
        {
            IntPtr provider = CngOpenStorageProvider();
            try
            {
                IntPtr key;
                if (NCryptOpenKey(provider, out key, keyName, 0, 0) == 0)
                {
                    return key;
                }
                if (NCryptOpenKey(provider, out key, keyName, 0, NCRYPT_MACHINE_KEY_FLAG) == 0)
                {
                    return key;
                }
                return IntPtr.Zero;
            }
            finally
            {
                NCryptFreeObject(provider);
            }
        }

        private static void Check(int status)
        {
            if (status != 0)
            {
                throw new NSSystemException(status);
            }
        }

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CertFindCertificateInStore(IntPtr hCertStore, int dwCertEncodingType, int dwFindFlags, int dwFindType, string pvFindPara, IntPtr pPrevCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CertGetNameStringW")]
        private static extern int CertGetNameString(IntPtr pCertContext, int dwType, int dwFlags, ref int pvTypePara, StringBuilder pszNameString, int cchNameString);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptOpenStorageProvider(out IntPtr phProvider, string pszProviderName, int dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptEnumKeys(IntPtr hProvider, string pszScope, out IntPtr ppKeyName, ref IntPtr ppEnumState, uint dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptOpenKey(IntPtr hProvider, out IntPtr phKey, string pszKeyName, int dwLegacyKeySpec, uint dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptImportKey(IntPtr hProvider, IntPtr hImportKey, string pszBlobType, IntPtr pParameterList, out IntPtr phKey, byte[] pbData, int cbData, uint dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptExportKey(IntPtr hKey, IntPtr hExportKey, string pszBlobType, IntPtr pParameterList, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int NCryptSetProperty(IntPtr hObject, string pszProperty, ref int pbInput, int cbInput, int dwFlags);

        [DllImport("ncrypt.dll")]
        private static extern int NCryptFinalizeKey(IntPtr hKey, int dwFlags);

        [DllImport("ncrypt.dll")]
        private static extern int NCryptDeleteKey(IntPtr hKey, int dwFlags);

        [DllImport("ncrypt.dll")]
        private static extern int NCryptFreeObject(IntPtr hObject);

        [DllImport("ncrypt.dll")]
        private static extern int NCryptFreeBuffer(IntPtr pvInput);
    }
}
