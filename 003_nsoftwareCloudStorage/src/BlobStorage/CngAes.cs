/*
 * Defines two AES ciphers. The GCM variant builds on CngSymmetricBase and, when constructed,
 * passes the UTF-16 bytes of CngNative.w together with CngNative.F to CngNative.K on its provider
 * handle. The CBC variant builds on CipherBase, and its encryptors and decryptors are
 * CngCryptoTransform instances.
 */
namespace BlobStorage {
    using System.Security.Cryptography;

    /// <summary>
    /// AES GCM algorithm
    /// </summary>
    internal sealed class CngAesGcm : CngSymmetricBase {
        public CngAesGcm() {
            byte[] d = System.Text.Encoding.Unicode.GetBytes(CngNative.w);
            CngNative.K(this.AlgorithmHandle, CngNative.F, d);
        }

        public override void GenerateIV() {
            // 12 random bytes is 96 bits, the lower end of the 96–128 range that CngSymmetricBase
            // stores in fjk.
            base.CO(CipherFactory.RandomBytes(12));
        }
    }

    /// <summary>
    /// AES algorithm
    /// </summary>
    internal sealed class CngAesCbc : CipherBase {
        public CngAesCbc() {
            // The key range 128 to 256 in steps of 64 allows 128-, 192- and 256-bit keys.
            this.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
            this.LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            this.KeySizeValue = 256;
            this.ModeValue = CipherMode.CBC;
            this.PaddingValue = PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] d, byte[] e) {
            return new CngCryptoTransform(d, e, false, ModeValue, PaddingValue, base.FeedbackSize);
        }

        public override ICryptoTransform CreateEncryptor(byte[] d, byte[] e) {
            return new CngCryptoTransform(d, e, true, ModeValue, PaddingValue, base.FeedbackSize);
        }

        public override void GenerateIV() {
            // With the fixed 128-bit block this is 16 random bytes; GenerateKey likewise gives 32
            // bytes for the default 256-bit key.
            base.CO(CipherFactory.RandomBytes(BlockSizeValue / 8));
        }

        public override void GenerateKey() {
            base.p(CipherFactory.RandomBytes(KeySizeValue / 8));
        }
    }
}
