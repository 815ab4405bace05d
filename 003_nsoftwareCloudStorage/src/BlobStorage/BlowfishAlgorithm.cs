/*
 * Provides a Blowfish cipher: the algorithm class holds the key, IV, mode, padding and feedback
 * size and passes them to each encryptor or decryptor it creates. Each transform expands the key
 * through BlowfishCore into its own P-array and four S-boxes, then runs one 8-byte block of
 * BlockBuffer at a time.
 */
namespace BlobStorage {
    using System.Security.Cryptography;
    internal class BlowfishAlgorithm : SymmetricCipherBase {
        public BlowfishAlgorithm() : base() {
            // The minimum key size is 32 bits when ProviderBase.AllowShortKeys is set and 112 bits
            // otherwise; the maximum is 448 bits, in 1-bit steps.
            LegalKeySizesValue = new KeySizes[1] { new KeySizes(ProviderBase.AllowShortKeys ? 32 : 112, 448, 1) };
            LegalBlockSizesValue = new KeySizes[1] { new KeySizes(64, 64, 0) };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            return new BlowfishDecryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }
        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            return new BlowfishEncryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
        }
        public override void GenerateKey() {
            // With the default KeySizeValue of 128 this draws 128 / 8 = 16 random bytes.
            SetKey(HashHelper.GetRandomBytes(KeySizeValue / 8));
        }
        public override void GenerateIV() {
            // The IV is one block, so 64 / 8 = 8 random bytes.
            SetIV(HashHelper.GetRandomBytes(BlockSizeValue / 8));
        }
        public override void SetKey(byte[] rgbKey) {
            base.SetKey(rgbKey);
        }
    }
    internal sealed class BlowfishEncryptor : BlockEncryptorBase {
        /// <summary>
        /// Blowfish's 18 P-array subkeys and four 256-entry S-boxes are filled per instance by
        /// ExpandKey in the constructor.
        /// </summary>
        private uint[] pArray = new uint[18];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];
        private uint[] sBox4 = new uint[256];
        internal BlowfishEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            BlowfishCore.ExpandKey(key, this.pArray, this.sBox1, sBox2, this.sBox3, sBox4);
            KeyInitialized = true;
            Initialized = true;
        }
        protected override void EncryptBlock() {
            BlowfishCore.EncryptBlock(BlockBuffer, this.pArray, this.sBox1, sBox2, this.sBox3, sBox4);
        }
    }
    internal sealed class BlowfishDecryptor : BlockDecryptorBase {
        private uint[] pArray = new uint[18];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];
        private uint[] sBox4 = new uint[256];
        internal BlowfishDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
            BlowfishCore.ExpandKey(key, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
            KeyInitialized = true;
            Initialized = true;
        }
        protected override void TransformBlock() {
            // In CFB and OFB the cipher only encrypts the feedback register to make a keystream,
            // so decryption also uses the forward block function; the other modes need the
            // inverse.
            if ((CipherModeValue == CipherMode.CFB) || (CipherModeValue == CipherMode.OFB)) {
                BlowfishCore.EncryptBlock(BlockBuffer, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
            } else {
                BlowfishCore.DecryptBlock(BlockBuffer, this.pArray, this.sBox1, this.sBox2, this.sBox3, this.sBox4);
            }
        }
    }
}
