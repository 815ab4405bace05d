namespace BlobStorage {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Key blob names, blob magic numbers and padding structures of the Windows CNG key storage
    /// (ncrypt.dll) as CngRsaKey uses them.
    /// </summary>
    internal static class CngNative {
        // BCRYPT_RSAPUBLIC_MAGIC "RSA1", BCRYPT_RSAPRIVATE_MAGIC "RSA2", BCRYPT_RSAFULLPRIVATE_MAGIC "RSA3"
        public static readonly byte[] azo = new byte[] { 0x52, 0x53, 0x41, 0x31 };
        public static readonly byte[] azp = new byte[] { 0x52, 0x53, 0x41, 0x32 };
        public static readonly byte[] azq = new byte[] { 0x52, 0x53, 0x41, 0x33 };

        public const string azz = "RSAPUBLICBLOB";
        public const string H = "RSAPRIVATEBLOB";
        public const string azy = "RSAFULLPRIVATEBLOB";

        // BCRYPT_OAEP_PADDING_INFO: hash algorithm, label
        public struct OaepPaddingInfo {
            public string t;
            public byte[] a;
            public int baj;
        }

        // BCRYPT_PSS_PADDING_INFO: hash algorithm, salt length
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PssPaddingInfo {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string N;
            public int K;
        }

        // BCRYPT_PKCS1_PADDING_INFO: hash algorithm
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PkcsPaddingInfo {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string K;
        }
    }
}
