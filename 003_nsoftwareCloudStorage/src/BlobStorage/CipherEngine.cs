namespace BlobStorage {
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    /// <summary>
    /// The AES engine of CngCryptoTransform over bcrypt.dll: ECB, CBC, CFB (8 or 128 bit feedback),
    /// XTS (mode 6: XTS-AES with a data unit length and an initial tweak) and CTR (mode 7: counter blocks
    /// encrypted with ECB), PKCS7 padding done by bcrypt on the final block.
    /// </summary>
    internal sealed class CipherEngine {
        private const CipherMode XtsMode = (CipherMode)6;
        private const CipherMode CtrMode = (CipherMode)7;
        // BCRYPT_BLOCK_PADDING
        private const int BlockPadding = 1;

        private IntPtr algorithm = IntPtr.Zero;
        private IntPtr key = IntPtr.Zero;
        private byte[] iv;
        private CipherMode mode;
        private PaddingMode padding;
        private int dataUnitLength = 0;
        private long tweak = 0;
        private byte[] keystream = new byte[16];
        private int keystreamUsed = 16;

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptOpenAlgorithmProvider(out IntPtr algorithm, string algorithmId, string implementation, int flags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptCloseAlgorithmProvider(IntPtr algorithm, int flags);

        [DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
        private static extern int BCryptSetProperty(IntPtr handle, string property, byte[] input, int length, int flags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptGenerateSymmetricKey(IntPtr algorithm, out IntPtr key, IntPtr keyObject, int keyObjectLength, byte[] secret, int secretLength, int flags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptDestroyKey(IntPtr key);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptEncrypt(IntPtr key, byte[] input, int length, IntPtr padding, byte[] iv, int ivLength, byte[] output, int outputLength, out int result, int flags);

        [DllImport("bcrypt.dll")]
        private static extern int BCryptDecrypt(IntPtr key, byte[] input, int length, IntPtr padding, byte[] iv, int ivLength, byte[] output, int outputLength, out int result, int flags);

        // start: key, IV, direction, mode, padding, feedback size (bits)
        public void Start(byte[] keyValue, byte[] ivValue, bool encrypt, CipherMode cipherMode, PaddingMode paddingMode, int feedbackSize) {
            Release();
            mode = cipherMode;
            padding = paddingMode;
            iv = ivValue == null ? new byte[16] : (byte[])ivValue.Clone();
            Check(BCryptOpenAlgorithmProvider(out algorithm, mode == XtsMode ? "XTS-AES" : "AES", null, 0), "BCryptOpenAlgorithmProvider");
            string chaining = null;
            if (mode == CipherMode.CBC) chaining = "ChainingModeCBC";
            else if (mode == CipherMode.ECB || mode == CtrMode) chaining = "ChainingModeECB";
            else if (mode == CipherMode.CFB) chaining = "ChainingModeCFB";
            else if (mode != XtsMode) throw new CryptographicException("Cipher mode " + mode + " is not supported.");
            if (chaining != null) {
                byte[] value = System.Text.Encoding.Unicode.GetBytes(chaining + "\0");
                Check(BCryptSetProperty(algorithm, "ChainingMode", value, value.Length, 0), "BCryptSetProperty");
            }
            Check(BCryptGenerateSymmetricKey(algorithm, out key, IntPtr.Zero, 0, keyValue, keyValue.Length, 0), "BCryptGenerateSymmetricKey");
            if (mode == CipherMode.CFB) {
                byte[] blockLength = BitConverter.GetBytes(feedbackSize == 8 ? 1 : 16);
                Check(BCryptSetProperty(key, "MessageBlockLength", blockLength, blockLength.Length, 0), "BCryptSetProperty");
            }
            keystreamUsed = 16;
        }

        public CipherMode GetMode() {
            return mode;
        }

        public PaddingMode GetPadding() {
            return padding;
        }

        // block size in bytes
        public int BlockSize() {
            return 16;
        }

        // XTS data unit length
        public void SetDataUnitLength(int length) {
            dataUnitLength = length;
            if (key != IntPtr.Zero && mode == XtsMode) {
                byte[] value = BitConverter.GetBytes(length);
                Check(BCryptSetProperty(key, "MessageBlockLength", value, value.Length, 0), "BCryptSetProperty");
            }
        }

        // XTS initial tweak
        public void SetInitialTweak(long initialTweak) {
            tweak = initialTweak;
        }

        // encrypt count bytes of input into output; returns the bytes written
        public int Encrypt(byte[] input, int offset, int count, byte[] output, int outputOffset, bool final) {
            return Transform(input, offset, count, output, outputOffset, final, true);
        }

        // decrypt
        public int Decrypt(byte[] input, int offset, int count, byte[] output, int outputOffset, bool final) {
            return Transform(input, offset, count, output, outputOffset, final, false);
        }

        private int Transform(byte[] input, int offset, int count, byte[] output, int outputOffset, bool final, bool encrypt) {
            if (mode == CtrMode) {
                for (int index = 0; index < count; index++) {
                    if (keystreamUsed == 16) {
                        byte[] block = new byte[16];
                        int written;
                        Check(BCryptEncrypt(key, iv, 16, IntPtr.Zero, null, 0, block, 16, out written, 0), "BCryptEncrypt");
                        keystream = block;
                        keystreamUsed = 0;
                        for (int k = 15; k >= 0 && ++iv[k] == 0; k--) {
                        }
                    }
                    output[outputOffset + index] = (byte)(input[offset + index] ^ keystream[keystreamUsed++]);
                }
                return count;
            }
            byte[] data = new byte[count];
            Array.Copy(input, offset, data, 0, count);
            byte[] chain = mode == CipherMode.ECB ? null : (mode == XtsMode ? BitConverter.GetBytes(tweak) : iv);
            int flags = final && padding == PaddingMode.PKCS7 && mode != XtsMode ? BlockPadding : 0;
            byte[] result = new byte[count + 16];
            int length;
            int status = encrypt
                ? BCryptEncrypt(key, data, count, IntPtr.Zero, chain, chain == null ? 0 : chain.Length, result, result.Length, out length, flags)
                : BCryptDecrypt(key, data, count, IntPtr.Zero, chain, chain == null ? 0 : chain.Length, result, result.Length, out length, flags);
            Check(status, encrypt ? "BCryptEncrypt" : "BCryptDecrypt");
            if (mode == XtsMode && dataUnitLength > 0) {
                tweak += count / dataUnitLength;
            }
            Array.Copy(result, 0, output, outputOffset, length);
            return length;
        }

        private static void Check(int status, string call) {
            if (status != 0) throw new CryptographicException(call + " failed: 0x" + status.ToString("X8"));
        }

        // release the key and the provider
        public void Release() {
            if (key != IntPtr.Zero) {
                BCryptDestroyKey(key);
                key = IntPtr.Zero;
            }
            if (algorithm != IntPtr.Zero) {
                BCryptCloseAlgorithmProvider(algorithm, 0);
                algorithm = IntPtr.Zero;
            }
        }
    }
}
