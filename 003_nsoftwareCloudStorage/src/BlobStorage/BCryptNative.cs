namespace BlobStorage {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Windows CNG key storage calls (ncrypt.dll) of CngRsaKey: open the software key storage provider,
    /// import, create, export and free keys, encrypt, decrypt, sign and verify with RSA keys.
    /// </summary>
    internal static class BCryptNative {
        // MS_KEY_STORAGE_PROVIDER
        public const string bak = "Microsoft Software Key Storage Provider";
        // NCRYPT_PIN_PROPERTY
        public const string bam = "SmartCardPin";
        // NCRYPT_ALLOW_EXPORT_FLAG | NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG
        public const int bal = 3;
        // NCRYPT_PAD_PKCS1_FLAG, NCRYPT_PAD_OAEP_FLAG, NCRYPT_PAD_PSS_FLAG
        public const uint I = 2;
        public const uint bao = 4;
        public const uint g = 8;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OaepInfo {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string AlgId;
            public IntPtr Label;
            public int LabelLength;
        }

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern uint NCryptOpenStorageProvider(out IntPtr provider, string providerName, uint flags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern uint NCryptSetProperty(IntPtr handle, string property, byte[] value, int length, uint flags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern uint NCryptImportKey(IntPtr provider, IntPtr importKey, string blobType, IntPtr parameters, out IntPtr key, byte[] data, int length, uint flags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern uint NCryptExportKey(IntPtr key, IntPtr exportKey, string blobType, IntPtr parameters, byte[] output, int length, out int result, uint flags);

        [DllImport("ncrypt.dll")]
        private static extern uint NCryptFreeObject(IntPtr handle);

        [DllImport("ncrypt.dll")]
        private static extern uint NCryptTranslateHandle(ref IntPtr provider, ref IntPtr key, IntPtr legacyProvider, IntPtr legacyKey, int keySpec, uint flags);

        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        private static extern uint NCryptCreatePersistedKey(IntPtr provider, out IntPtr key, string algorithm, string keyName, int keySpec, uint flags);

        [DllImport("ncrypt.dll")]
        private static extern uint NCryptFinalizeKey(IntPtr key, uint flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
        private static extern uint NCryptEncryptOaep(IntPtr key, byte[] input, int length, ref OaepInfo padding, byte[] output, int outputLength, out int result, uint flags);

        [DllImport("ncrypt.dll")]
        private static extern uint NCryptEncrypt(IntPtr key, byte[] input, int length, IntPtr padding, byte[] output, int outputLength, out int result, uint flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptDecrypt")]
        private static extern uint NCryptDecryptOaep(IntPtr key, byte[] input, int length, ref OaepInfo padding, byte[] output, int outputLength, out int result, uint flags);

        [DllImport("ncrypt.dll")]
        private static extern uint NCryptDecrypt(IntPtr key, byte[] input, int length, IntPtr padding, byte[] output, int outputLength, out int result, uint flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash")]
        public static extern uint q(IntPtr key, ref CngNative.PssPaddingInfo padding, byte[] hash, int hashLength, byte[] signature, int signatureLength, out int result, uint flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash")]
        public static extern uint F(IntPtr key, ref CngNative.PkcsPaddingInfo padding, byte[] hash, int hashLength, byte[] signature, int signatureLength, out int result, uint flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptVerifySignature")]
        public static extern uint B(IntPtr key, ref CngNative.PssPaddingInfo padding, byte[] hash, int hashLength, byte[] signature, int signatureLength, uint flags);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptVerifySignature")]
        public static extern uint c(IntPtr key, ref CngNative.PkcsPaddingInfo padding, byte[] hash, int hashLength, byte[] signature, int signatureLength, uint flags);

        // open a key storage provider
        public static uint N(out IntPtr provider, string providerName, uint flags) {
            return NCryptOpenStorageProvider(out provider, providerName, flags);
        }

        // set a property of a key or provider
        public static uint N(IntPtr handle, string property, byte[] value, int length, uint flags) {
            return NCryptSetProperty(handle, property, value, length, flags);
        }

        public static uint u(IntPtr provider, IntPtr importKey, string blobType, IntPtr parameters, out IntPtr key, byte[] data, int length, uint flags) {
            return NCryptImportKey(provider, importKey, blobType, parameters, out key, data, length, flags);
        }

        public static uint b(IntPtr key, IntPtr exportKey, string blobType, IntPtr parameters, byte[] output, int length, out int result, uint flags) {
            return NCryptExportKey(key, exportKey, blobType, parameters, output, length, out result, flags);
        }

        // free a key or provider handle
        public static void b(ref IntPtr handle) {
            if (handle != IntPtr.Zero) {
                NCryptFreeObject(handle);
                handle = IntPtr.Zero;
            }
        }

        public static uint O(ref IntPtr provider, ref IntPtr key, IntPtr legacyProvider, IntPtr legacyKey, int keySpec, uint flags) {
            return NCryptTranslateHandle(ref provider, ref key, legacyProvider, legacyKey, keySpec, flags);
        }

        public static uint t(IntPtr provider, out IntPtr key, string algorithm, string keyName, int keySpec, uint flags) {
            return NCryptCreatePersistedKey(provider, out key, algorithm, keyName, keySpec, flags);
        }

        public static uint C(IntPtr key, uint flags) {
            return NCryptFinalizeKey(key, flags);
        }

        private delegate uint OaepCall(IntPtr key, byte[] input, int length, ref OaepInfo padding, byte[] output, int outputLength, out int result, uint flags);

        // an OAEP call with the label pinned for it
        private static uint WithOaep(OaepCall call, IntPtr key, byte[] input, int length, ref CngNative.OaepPaddingInfo padding, byte[] output, int outputLength, out int result, uint flags) {
            GCHandle label = GCHandle.Alloc(padding.a, GCHandleType.Pinned);
            try {
                OaepInfo info = new OaepInfo { AlgId = padding.t, Label = padding.a == null ? IntPtr.Zero : label.AddrOfPinnedObject(), LabelLength = padding.baj };
                return call(key, input, length, ref info, output, outputLength, out result, flags);
            } finally {
                label.Free();
            }
        }

        // encrypt with OAEP padding
        public static uint p(IntPtr key, byte[] input, int length, ref CngNative.OaepPaddingInfo padding, byte[] output, int outputLength, out int result, uint flags) {
            return WithOaep(NCryptEncryptOaep, key, input, length, ref padding, output, outputLength, out result, flags);
        }

        public static uint T(IntPtr key, byte[] input, int length, IntPtr padding, byte[] output, int outputLength, out int result, uint flags) {
            return NCryptEncrypt(key, input, length, padding, output, outputLength, out result, flags);
        }

        // decrypt with OAEP padding
        public static uint w(IntPtr key, byte[] input, int length, ref CngNative.OaepPaddingInfo padding, byte[] output, int outputLength, out int result, uint flags) {
            return WithOaep(NCryptDecryptOaep, key, input, length, ref padding, output, outputLength, out result, flags);
        }

        public static uint n(IntPtr key, byte[] input, int length, IntPtr padding, byte[] output, int outputLength, out int result, uint flags) {
            return NCryptDecrypt(key, input, length, padding, output, outputLength, out result, flags);
        }
    }
}
