namespace BlobStorage {
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    /// <summary>
    /// Key blob names, blob magic numbers and padding structures of the Windows CNG key storage
    /// (ncrypt.dll) as CngRsaKey uses them; the bcrypt.dll symmetric calls of CngSymmetricBase (AES-GCM).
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

        // BCRYPT_CHAINING_MODE and its values, BCRYPT_OBJECT_LENGTH, BCRYPT_AUTH_TAG_LENGTH
        public const string F = "ChainingMode";
        public const string w = "ChainingModeGCM";
        public const string azi = "ChainingModeCBC";
        public const string azn = "ObjectLength";
        public const string L = "AuthTagLength";
        // BCRYPT_KEY_DATA_BLOB and its header magic (BCRYPT_KEY_DATA_BLOB_MAGIC "KDBM")
        public const string C = "KeyDataBlob";
        public static readonly byte[] azr = new byte[] { 0x4b, 0x44, 0x42, 0x4d };

        private const uint AuthTagMismatch = 0xC000A002U;

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptOpenAlgorithmProvider(out IntPtr algorithm, string algorithmId, string implementation, int flags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptCloseAlgorithmProvider(IntPtr algorithm, int flags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptDestroyKey(IntPtr key);

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptGetProperty(IntPtr handle, string property, byte[] output, int length, out int result, int flags);

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptSetProperty(IntPtr handle, string property, byte[] input, int length, int flags);

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern uint BCryptImportKey(IntPtr algorithm, IntPtr importKey, string blobType, out IntPtr key, IntPtr keyObject, int keyObjectLength, byte[] input, int length, int flags);

        [DllImport("bcrypt.dll")]
        private static extern uint BCryptEncrypt(IntPtr key, byte[] input, int length, ref CipherState padding, byte[] iv, int ivLength, byte[] output, int outputLength, out int result, int flags);

        [DllImport("bcrypt.dll")]
        private static extern uint BCryptDecrypt(IntPtr key, byte[] input, int length, ref CipherState padding, byte[] iv, int ivLength, byte[] output, int outputLength, out int result, int flags);

        // open an algorithm provider
        public static int a(out IntPtr algorithm, string algorithmId, string implementation, int flags) {
            return BCryptOpenAlgorithmProvider(out algorithm, algorithmId, implementation, flags);
        }

        public static int g(IntPtr algorithm, int flags) {
            return BCryptCloseAlgorithmProvider(algorithm, flags);
        }

        public static int T(IntPtr key) {
            return BCryptDestroyKey(key);
        }

        // a property's value
        public static byte[] i(IntPtr handle, string property) {
            int length;
            int status = BCryptGetProperty(handle, property, null, 0, out length, 0);
            if (status != 0) throw new CryptographicException("BCryptGetProperty " + property + " failed: 0x" + status.ToString("X8"));
            byte[] value = new byte[length];
            status = BCryptGetProperty(handle, property, value, value.Length, out length, 0);
            if (status != 0) throw new CryptographicException("BCryptGetProperty " + property + " failed: 0x" + status.ToString("X8"));
            return value;
        }

        public static int K(IntPtr handle, string property, byte[] value) {
            return BCryptSetProperty(handle, property, value, value.Length, 0);
        }

        public static uint N(IntPtr algorithm, IntPtr importKey, string blobType, out IntPtr key, IntPtr keyObject, int keyObjectLength, byte[] input, int length, int flags) {
            return BCryptImportKey(algorithm, importKey, blobType, out key, keyObject, keyObjectLength, input, length, flags);
        }

        // encrypt whole blocks (the last call may be partial) under the authenticated-mode state
        public static byte[] y(IntPtr key, byte[] input, byte[] chainBuffer, ref CipherState state) {
            byte[] output = new byte[input.Length];
            int written;
            uint status = BCryptEncrypt(key, input, input.Length, ref state, chainBuffer, chainBuffer.Length, output, output.Length, out written, 0);
            if (status != 0) throw new CryptographicException("BCryptEncrypt failed: 0x" + status.ToString("X8"));
            return Fit(output, written);
        }

        public static byte[] k(IntPtr key, byte[] input, byte[] chainBuffer, ref CipherState state) {
            byte[] output = new byte[input.Length];
            int written;
            uint status = BCryptDecrypt(key, input, input.Length, ref state, chainBuffer, chainBuffer.Length, output, output.Length, out written, 0);
            if (status == AuthTagMismatch) throw new CryptographicException("The computed authentication tag did not match the input authentication tag.");
            if (status != 0) throw new CryptographicException("BCryptDecrypt failed: 0x" + status.ToString("X8"));
            return Fit(output, written);
        }

        private static byte[] Fit(byte[] output, int length) {
            if (length == output.Length) return output;
            byte[] result = new byte[length];
            Array.Copy(output, 0, result, 0, length);
            return result;
        }

        // BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO, its buffers in native memory for the chained calls
        [StructLayout(LayoutKind.Sequential)]
        public struct CipherState : IDisposable {
            private int size;
            private int version;
            private IntPtr nonce;
            private int nonceLength;
            private IntPtr authData;
            private int authDataLength;
            public IntPtr x;
            public int bai;
            private IntPtr macContext;
            private int macContextLength;
            private int aadLength;
            private long dataLength;
            public int e;

            public CipherState(byte[] nonceValue, byte[] associatedData, byte[] tag, int macContextSize) {
                size = Marshal.SizeOf(typeof(CipherState));
                version = 1;
                nonce = Copy(nonceValue, out nonceLength);
                authData = Copy(associatedData, out authDataLength);
                x = Copy(tag, out bai);
                macContextLength = macContextSize;
                macContext = Marshal.AllocHGlobal(macContextSize);
                aadLength = 0;
                dataLength = 0;
                e = 0;
            }

            private static IntPtr Copy(byte[] value, out int length) {
                length = value == null ? 0 : value.Length;
                if (length == 0) return IntPtr.Zero;
                IntPtr memory = Marshal.AllocHGlobal(length);
                Marshal.Copy(value, 0, memory, length);
                return memory;
            }

            // the tag to check
            public void K(byte[] tag) {
                if (x != IntPtr.Zero) Marshal.FreeHGlobal(x);
                x = Copy(tag, out bai);
            }

            public void Dispose() {
                if (nonce != IntPtr.Zero) Marshal.FreeHGlobal(nonce);
                if (authData != IntPtr.Zero) Marshal.FreeHGlobal(authData);
                if (x != IntPtr.Zero) Marshal.FreeHGlobal(x);
                if (macContext != IntPtr.Zero) Marshal.FreeHGlobal(macContext);
                nonce = authData = x = macContext = IntPtr.Zero;
            }
        }
    }
}
