/*
 * Abstract AES base that opens a native provider handle at construction and turns each key passed
 * to SetKey into a native key handle through ImportKey. CreateEncryptor and CreateDecryptor first
 * apply any non-null key, IV and extra arrays, then wrap the algorithm in an Encryptor or
 * Decryptor. Each of these owns a CngTransform that reads the algorithm's IV and other values
 * once, when it is built, so those must be set first. The transform hands the key handle, a work
 * buffer and a CipherState to CngNative.y or CngNative.k, holding back partial blocks while
 * FlagPendingBlock is set. Dispose and the finalizer release the key before closing the provider.
 */
namespace BlobStorage {
    using System;
    using System.Text;
    using System.Security.Cryptography;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symmetric algorithm provider implementation, i.e. AES_CBC, AES_GCM
    /// </summary>
    internal abstract class CngSymmetricBase : AeadAlgorithmBase {
        /// <summary>
        /// Read by the Encryptor and Decryptor constructors to set their transform's
        /// bypassBuffering, so it only affects transforms created after it is changed.
        /// </summary>
        public bool GetRawMode() {
            return this.rawMode;
        }

        public void SetRawMode(bool d) {
            this.rawMode = d;
        }

        /// <summary>
        /// The algorithm provider handle
        /// </summary>
        protected IntPtr AlgorithmHandle = IntPtr.Zero;

        /// <summary>
        /// The imported key handle, we have to destory the handle when assigning anohter key
        /// </summary>
        private IntPtr keyHandle = IntPtr.Zero;

        /// <summary>
        /// The native memory of the key object
        /// </summary>
        private IntPtr keyObject = IntPtr.Zero;

        /// <summary>
        /// The chaining mode
        /// </summary>
        private string chainingMode = CngNative.w;

        /// <summary>
        /// False by default, so partial trailing blocks are cached between calls rather than passed
        /// through.
        /// </summary>
        private bool rawMode = false;

        /// <summary>
        /// Initialize the native AES algorithm
        /// </summary>
        public CngSymmetricBase() {
            // Only a 128-bit block is accepted.
            this.LegalBlockSizesValue = new KeySizes[] { 
              new KeySizes(128, 128, 0)
            };

            this.LegalKeySizesValue = new KeySizes[] { 
              new KeySizes(128, 256, 64)
            };

            // 96 to 128 bits in steps of 8, that is 12 to 16 bytes.
            this.fjk = new KeySizes[] { 
              new KeySizes(96, 128, 8)
            };

            this.BlockSizeValue = 128;
            // Defaults to a 128-bit key, unlike the 256-bit default in CngAesCbc.
            this.KeySizeValue = 128;
            this.FeedbackSizeValue = 128;

            int d;

            // Any CryptographicException from U(128) is ignored, so construction goes on to open
            // the provider whatever U does.
            try {
                this.U(128);
            } catch (CryptographicException) {
            }

            // Open AES provider.
            d = CngNative.a(out this.AlgorithmHandle, "AES", CngSymmetricBase.ProviderName, 0);
            // A nonzero status stops construction with error 1003; every later native call in this
            // class needs AlgorithmHandle.
            if (d != 0) {
                throw new MailException(1003, "Cannot open AES algorithm provider.");
            }
        }

        /// <summary>
        /// Indicate whether a chaining mode other than the default one is in use.
        /// </summary>
        public bool HasCustomChainingMode() {
            // When this is false, TransformBlock returns 0 without processing anything, and Setup
            // never sets FlagPendingBlock.
            return this.chainingMode != CngNative.azi;
        }

        /// <summary>
        /// Null arguments leave the current values as they are; the key is applied first so that
        /// ImportKey has produced keyHandle before the Encryptor reads the algorithm.
        /// </summary>
        public override IFinalTransform CreateEncryptor(byte[] d, byte[] e, byte[] i) {
            if (d != null) SetKey(d);
            if (e != null) this.CO(e);
            if (i != null) this.B(i);
            return new Encryptor(this);
        }

        public override IFinalTransform CreateDecryptor(byte[] d, byte[] e, byte[] i, byte[] j) {
            if (d != null) this.SetKey(d);
            if (e != null) this.CO(e);
            if (i != null) this.B(i);
            // The decryptor takes a fourth array, passed to n, that the encryptor has no
            // counterpart for.
            if (j != null) this.n(j);

            return new Decryptor(this);
        }

        public override void GenerateKey() {
            // KeySizeValue is in bits, so the default 128 gives 16 random bytes.
            this.SetKey(CipherFactory.RandomBytes((int)this.KeySizeValue / 8));
        }

        public override void SetKey(byte[] d) {
            // The base stores the bytes first because ImportKey reads them back through Key.
            base.SetKey(d);
            this.ImportKey();
        }

        /// <summary>
        /// The key handle is destroyed before the memory it was imported with is freed; zeroing
        /// both fields makes repeated calls do nothing.
        /// </summary>
        private void ReleaseKey() {
            if (this.keyHandle != IntPtr.Zero) {
                CngNative.T(this.keyHandle);
                this.keyHandle = IntPtr.Zero;
            }

            if (this.keyObject != IntPtr.Zero) {
                Marshal.FreeHGlobal(this.keyObject);
                this.keyObject = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Frees the native handles if Dispose was never called.
        /// </summary>
        ~CngSymmetricBase() {
            this.Dispose(false);
        }

        /// <summary>
        /// Both handles are freed the same way whether disposing or finalizing, and zeroing
        /// AlgorithmHandle stops a second close.
        /// </summary>
        protected override void Dispose(bool d) {
            this.ReleaseKey();

            // Close the algorithm provider handle
            if (this.AlgorithmHandle != IntPtr.Zero) {
                CngNative.g(this.AlgorithmHandle, 0);
                this.AlgorithmHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Builds a key blob and imports it into native memory sized from the provider. The
        /// property CngNative.azn gives the object size in its first 4 bytes. The blob is the
        /// CngNative.azr header, then a 4-byte field whose first byte is 1, then the key length in
        /// 4 bytes, then the key. A 16-byte key with an h-byte header gives an h+24-byte blob.
        /// </summary>
        private void ImportKey() {
            byte[] d = CngNative.i(this.AlgorithmHandle, CngNative.azn);
            int e = System.BitConverter.ToInt32(d, 0);

            // Any previous key is released here, after the size query and before the new
            // allocation, so only one key object is ever held.
            this.ReleaseKey();

            this.keyObject = Marshal.AllocHGlobal(e);

            int i = 4;
            int j = 4;

            byte[] k = new byte[Key.Length + i + j + CngNative.azr.Length];

            int q = 0;
            ThreadUtil.CopyBytes(CngNative.azr, 0, k, q, CngNative.azr.Length);
            q = q + CngNative.azr.Length;

            // Only the first byte of this 4-byte field is written; the other three stay zero from
            // the array allocation.
            k[q] = 1;
            q += i;

            // BitConverter writes the length in the host's byte order.
            byte[] s = System.BitConverter.GetBytes(Key.Length);

            ThreadUtil.CopyBytes(s, 0, k, q, j);
            q += j;

            ThreadUtil.CopyBytes(Key, 0, k, q, Key.Length);

            uint u = CngNative.N(this.AlgorithmHandle, IntPtr.Zero, CngNative.C, out this.keyHandle, this.keyObject, e,
                k, k.Length, 0);
            if (u != 0U) {
                // The nonzero status is reported in the message, and keyObject stays allocated
                // until ReleaseKey or Dispose runs.
                throw new MailException(1004, string.Format("Cannot import key, status code:{0}", u));
            }
        }

        /// <summary>
        /// These are bit values that are combined into state.e; Setup and TransformFinalBlock set
        /// and clear FlagPendingBlock with bitwise operators.
        /// </summary>
        internal static int FlagNone = 0;

        internal static int FlagPendingBlock = 1;

        internal static int FlagFinal = 2;

        /// <summary>
        /// Provider name, i.e. "Microsoft Primitive Provider", "RSABaseProvider"
        /// </summary>
        public static string ProviderName = "Microsoft Primitive Provider";

        /// <summary>
        /// AESCryptoTransform Class
        /// </summary>
        private sealed class CngTransform : IFinalTransform {
            // Native cipher state, including the BCryptEncrypt API flags
            private CngNative.CipherState state;

            /// <summary>
            /// Working buffer passed to the native calls.
            /// </summary>
            private byte[] workBuffer;

            /// <summary>
            /// Process checks this on every call, but Setup has already run by the time the
            /// Encryptor and Decryptor constructors call it.
            /// </summary>
            public void SetBypassBuffering(bool d) {
                this.bypassBuffering = d;
            }

            /// <summary>
            /// The algorithm class
            /// </summary>
            private CngSymmetricBase algorithm = null;

            /// <summary>
            /// Whether to encrypt
            /// </summary>
            private bool encrypting = false;

            /// <summary>
            /// Whether last block has been written
            /// </summary>
            private bool finalized = false;

            /// <summary>
            /// The cached partial block
            /// </summary>
            private byte[] pendingBlock = null;

            /// <summary>
            /// Whether to skip caching of partial blocks, default is false.
            /// </summary>
            private bool bypassBuffering = false;

            /// <summary>
            /// Encryption passes Defaults.bbw where decryption passes d.V(); both pass the IV,
            /// d.I() and d.r().
            /// </summary>
            public CngTransform(CngSymmetricBase d, bool e) {
                this.algorithm = d;
                this.encrypting = e;
                if (e) {
                    Setup(d.IV, d.I(), Defaults.bbw, d.r());
                } else {
                    Setup(d.IV, d.I(), d.V(), d.r());
                }
            }

            private void Setup(byte[] d, byte[] e, byte[] i, int j) {
                try {
                    // Bytes 4 to 7 of the CngNative.L property value are read as an int that sizes
                    // the work buffer handed to every native call.
                    byte[] k = CngNative.i(this.algorithm.AlgorithmHandle, CngNative.L);
                    int q = System.BitConverter.ToInt32(new byte[] { k[4], k[5], k[6], k[7] }, 0);
                    this.workBuffer = new byte[q];

                    if (i == null || i.Length == 0) {
                        // An empty or null third array becomes j/8 zero bytes; for example, j =
                        // 128 gives 16 zero bytes.
                        i = new byte[j / 8];
                    }

                    // Any state from an earlier Setup is disposed before being replaced, which
                    // matters when Reinitialize calls this again.
                    this.state.Dispose();
                    this.state = new CngNative.CipherState(d, e, i, q);

                    if (this.algorithm.HasCustomChainingMode()) {
                        // Enable padding by default
                        if (!this.bypassBuffering) {
                            this.state.e |= CngSymmetricBase.FlagPendingBlock;
                        }
                    }
                } catch {
                    // Any failure disposes the native state before rethrowing, so a half-built
                    // transform holds nothing.
                    this.Dispose();
                    throw;
                }
            }

            public byte[] ReadOutput() {
                byte[] d = new byte[this.state.bai];
                // Copies state.bai bytes from the unmanaged memory at state.x into a new managed
                // array.
                Marshal.Copy(this.state.x, d, 0, this.state.bai);
                return d;
            }

            public void SetAuthData(byte[] d) {
                this.state.K(d);
            }

            /// <summary>
            /// Whether the transformer can be used within 2 end points for multiple times
            /// </summary>
            public bool CanReuseTransform {
                get {
                    // False because TransformFinalBlock sets finalized, after which only
                    // Reinitialize makes it process data again.
                    return false;
                }
            }

            /// <summary>
            /// Whether multiple blocks can be transformed at once; this just means that bigger
            /// buffers can be processed.
            /// </summary>
            public bool CanTransformMultipleBlocks {
                get {
                    return true;
                }
            }

            /// <summary>
            /// The input block size
            /// </summary>
            public int InputBlockSize {
                get {
                    return this.algorithm.BlockSize;
                }
            }

            /// <summary>
            /// The output block size
            /// </summary>
            public int OutputBlockSize {
                get {
                    return this.algorithm.BlockSize;
                }
            }

            /// <summary>
            /// Transform input bytes and store the result to the given output buffer
            /// </summary>
            public int TransformBlock(byte[] d, int e, int i, byte[] j, int k) {
                if (this.algorithm.HasCustomChainingMode()) {
                    byte[] s = this.Process(d, e, i);
                    // Process can return fewer bytes than it was given, because a partial tail is
                    // held back; with 16-byte blocks, 40 bytes in gives 32 bytes out and 8 kept.
                    System.Array.Copy(s, 0, j, k, s.Length);
                    return s.Length;
                } else {
                    return 0;
                }
            }

            /// <summary>
            /// Transform last input bytes and return the result byte array
            /// </summary>
            public byte[] TransformFinalBlock(byte[] d, int e, int i) {
                // A second final call returns Defaults.bbw without touching the native state.
                if (this.finalized) {
                    return Defaults.bbw;
                }

                this.finalized = true;

                if (!this.encrypting) {
                    if (this.algorithm.chainingMode == CngNative.w) {
                        string s = "Failed to decrypt: invalid cipher/tag.";

                        // When decrypting with chainingMode equal to CngNative.w, the length from
                        // ReadOutput must equal r()/8 before any data is processed; for example,
                        // r() = 128 requires 16 bytes, and anything else throws error 2001.
                        if ((this.algorithm.r() / 8) != this.ReadOutput().Length) {
                            throw new MailException(2001, s);
                        }
                    }
                }

                // Clearing the flag lets the final call send the cached and partial bytes to the
                // native call instead of holding them back again.
                this.state.e &= ~CngSymmetricBase.FlagPendingBlock;
                return this.Process(d, e, i);
            }

            private byte[] Process(byte[] d, int e, int i) {
                byte[] j;

                if (!this.bypassBuffering) {
                    // Cached bytes are put in front of the new input; for example, 8 cached bytes
                    // and 20 new bytes make a 28-byte array read from offset 0.
                    if (this.pendingBlock != null && this.pendingBlock.Length > 0) {
                        byte[] s = new byte[this.pendingBlock.Length + i];
                        ThreadUtil.CopyBytes(this.pendingBlock, 0, s, 0, this.pendingBlock.Length);
                        ThreadUtil.CopyBytes(d, e, s, this.pendingBlock.Length, i);
                        this.pendingBlock = null;
                        d = s;
                        e = 0;
                        i = d.Length;
                    }
                }

                j = null;

                try {
                    j = d;

                    // Cache the last partial block, because the native functions
                    // can only handle integer multiple blocks.
                    if ((this.state.e & CngSymmetricBase.FlagPendingBlock) == CngSymmetricBase.FlagPendingBlock) {
                        // With the 128-bit block this is i mod 16; continuing the example, 28
                        // bytes leaves 12 cached and 16 processed.
                        int v = (i % (this.algorithm.BlockSize / 8));
                        if (v > 0) {
                            i -= v;
                            this.pendingBlock = StringUtil.SubArray(j, e + i, v);
                        }
                    }

                    // Resize the buffer
                    if (e > 0 || !(i == d.Length)) {
                        j = new byte[i];
                        Array.Copy(d, e, j, 0, j.Length);
                    }

                    // In raw mode an empty input skips the native call entirely.
                    if (this.bypassBuffering && i == 0) {
                        return Defaults.bbw;
                    }

                    if (this.encrypting) {
                        return CngNative.y(this.algorithm.keyHandle, j, this.workBuffer, ref this.state);
                    } else {
                        return CngNative.k(this.algorithm.keyHandle, j, this.workBuffer, ref this.state);
                    }
                } finally {
                    // Only a temporary copy made in this method is cleared; the caller's array is
                    // left untouched.
                    if (!(j == d)) {
                        System.Array.Clear(j, 0, j.Length);
                    }
                }
            }

            ~CngTransform() {
                this.DisposeCore(false);
            }

            public void Dispose() {
                this.DisposeCore(true);
                System.GC.SuppressFinalize(this);
            }

            private void DisposeCore(bool d) {
                // The native state is disposed whether this comes from Dispose or from the
                // finalizer.
                this.state.Dispose();
            }

            public void Reinitialize(byte[] d, byte[] e, byte[] i, int j) {
                this.finalized = false;
                Setup(d, e, i, j);
                // After Setup succeeds, U on the algorithm is called with the same size that Setup
                // used for the default third array.
                this.algorithm.U(j);
            }
        }

        internal sealed class Encryptor : EncryptTransformBase, IFinalTransform {
            /// <summary>
            /// The native transform
            /// </summary>
            private CngTransform transform = null;

            /// <summary>
            /// The base is given byte sizes, 128/8 = 16 for both blocks, with CBC and no padding.
            /// </summary>
            public Encryptor(CngSymmetricBase d) : base(d.IV, d.BlockSize / 8, d.BlockSize / 8, CipherMode.CBC, PaddingMode.None, d.FeedbackSize) {
                this.transform = new CngTransform(d, true);
                this.passThrough = true;
                this.transform.SetBypassBuffering(d.GetRawMode());
            }

            public override void ProcessBlocks(byte[] d, byte[] k, int u) {
                // Restarts the native transform with new arrays, passing Defaults.bbw as the third
                // array just as the constructor does.
                this.transform.Reinitialize(d, k, Defaults.bbw, u);
            }

            protected override void ProcessBlock() {
                // The transform writes its output back into chainBlock, over the input it was
                // given.
                transform.TransformBlock(this.chainBlock, 0, this.chainBlock.Length, this.chainBlock, 0);
            }

            public override byte[] TransformFinalBlock(byte[] d, int k, int u) {
                return this.transform.TransformFinalBlock(d, k, u);
            }

            public byte[] ReadOutput() {
                return this.transform.ReadOutput();
            }

            public void SetAuthData(byte[] d) {
            }
        }

        internal sealed class Decryptor : DecryptTransformBase, IFinalTransform {
            private CngTransform transform = null;

            public Decryptor(CngSymmetricBase d) : base(d.IV, d.BlockSize / 8,
            d.BlockSize / 8, CipherMode.CBC, PaddingMode.None, d.FeedbackSize) {
                this.transform = new CngTransform(d, false);
                this.passThrough = true;
                this.transform.SetBypassBuffering(d.GetRawMode());
            }

            public override void ProcessBlocks(byte[] d, byte[] k, byte[] q, int u) {
                // Unlike the encryptor, the third array q is passed through, so decryption is
                // restarted with the caller's value.
                this.transform.Reinitialize(d, k, q, u);
            }

            protected override void ProcessBlock() {
                this.transform.TransformBlock(this.chainBlock, 0, this.chainBlock.Length, this.chainBlock, 0);
            }

            public override byte[] TransformFinalBlock(byte[] d, int k, int q) {
                return this.transform.TransformFinalBlock(d, k, q);
            }

            public byte[] ReadOutput() {
                // This transform type does not support this call and always throws.
                throw new NotSupportedException();
            }

            public void SetAuthData(byte[] d) {
                // Forwards to the native state through CngTransform.SetAuthData.
                this.transform.SetAuthData(d);
            }
        }
    }
}
