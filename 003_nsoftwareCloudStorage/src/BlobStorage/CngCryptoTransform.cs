/*
 * Adapts a CipherEngine to ICryptoTransform. The constructor starts the engine with key, IV,
 * direction, mode, padding and feedback size, and every later call dispatches on the stored
 * direction to Encrypt or Decrypt. Block calls pass false as the last argument and the final call
 * passes true, while the XTS setters and Dispose forward straight to the engine.
 */
namespace BlobStorage {
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// AES transformer
    /// </summary>
    internal sealed class CngCryptoTransform : ICryptoTransform {
        /// <summary>
        /// Whether to encrypt
        /// </summary>
        private bool encrypting = false;

        /// <summary>
        /// Input block size
        /// </summary>
        public int InputBlockSize {
            // This is a constant and is not read from the engine, so it stays 128 whatever block
            // size the engine was started with.
            get {
                return 128;
            }
        }

        /// <summary>
        /// Output block size
        /// </summary>
        public int OutputBlockSize {
            get {
                return 128;
            }
        }

        /// <summary>
        /// Whether multiple blocks can be transformed at once
        /// </summary>
        public bool CanTransformMultipleBlocks {
            get {
                return true;
            }
        }

        /// <summary>
        /// Whether this transformer can be reused
        /// </summary>
        public bool CanReuseTransform {
            get {
                return true;
            }
        }

        /// <summary>
        /// The cipher engine
        /// </summary>
        private CipherEngine engine = new CipherEngine();

        public CngCryptoTransform(byte[] c, byte[] d, bool e, System.Security.Cryptography.CipherMode f,
            System.Security.Cryptography.PaddingMode g, int i) {
            // The direction is kept here because the engine is only told it once, at Start, yet
            // each transform call must still pick Encrypt or Decrypt itself.
            this.encrypting = e;
            engine.Start(c, d, e, f, g, i);
        }

        public int TransformBlock(byte[] c, int d, int e, byte[] f, int g) {
            if (this.encrypting) return this.engine.Encrypt(c, d, e, f, g, false);
            else {
                return this.engine.Decrypt(c, d, e, f, g, false);
            }
        }

        public byte[] TransformFinalBlock(byte[] c, int d, int e) {
            int f = 0;
            byte[] g, i;
            if (this.engine.GetMode() == System.Security.Cryptography.CipherMode.CFB &&
                this.engine.GetPadding() == System.Security.Cryptography.PaddingMode.None) {
                int k = this.engine.BlockSize();
                // For CFB without padding and a ragged tail, the input is zero-extended to whole
                // blocks, processed, then cut back to the input length; for example, with a
                // 16-byte block and 20 bytes in, 32 bytes are processed and the first 20 returned.
                if (e % k != 0) {
                    byte[] p = new byte[((e / k) + 1) * k];
                    System.Array.Copy(c, d, p, 0, e);
                    g = new byte[p.Length];
                    if (this.encrypting) {
                        f = this.engine.Encrypt(p, 0, p.Length, g, 0, true);
                    } else {
                        f = this.engine.Decrypt(p, 0, p.Length, g, 0, true);
                    }

                    i = new byte[e];
                    System.Array.Copy(g, 0, i, 0, e);
                    return i;
                }
            }

            if (this.encrypting) {
                // On encryption the buffer leaves room for one 16-byte block beyond the input, and
                // the result is then trimmed to the byte count the engine reports.
                g = new byte[e + 16];
                f = this.engine.Encrypt(c, d, e, g, 0, true);
            } else {
                g = new byte[e];
                f = this.engine.Decrypt(c, d, e, g, 0, true);
            }

            i = new byte[f];
            System.Array.Copy(g, 0, i, 0, f);
            return i;
        }

        /// <summary>
        /// Set the data unit length for AES-XTS mode
        /// </summary>
        public void SetDataUnitLength(int c) {
            engine.SetDataUnitLength(c);
        }

        /// <summary>
        /// Set the init tweak for AES-XTS mode
        /// </summary>
        public void SetInitialTweak(long c) {
            engine.SetInitialTweak(c);
        }

        /// <summary>
        /// Releases the engine that was started in the constructor.
        /// </summary>
        public void Dispose() {
            engine.Release();
            System.GC.SuppressFinalize(this);
        }
    }
}
