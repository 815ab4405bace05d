namespace BlobStorage {
    using System.Security.Cryptography;

    /// <summary>
    /// Base of the Blowfish decryptor: DecryptTransformBase with the block in BlockBuffer, the mode in
    /// CipherModeValue and the block operation TransformBlock().
    /// </summary>
    internal abstract class BlockDecryptorBase : DecryptTransformBase {
        protected BlockDecryptorBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding, int feedbackBits)
            : base(iv, blockSize, feedbackSize, mode, padding, feedbackBits) {
        }

        protected bool KeyInitialized { set { canReuse = value; } }
        protected bool Initialized { set { canMultiBlock = value; } }

        protected byte[] BlockBuffer { get { return chainBlock; } }

        protected CipherMode CipherModeValue { get { return cipherMode; } }

        protected abstract void TransformBlock();

        protected override void ProcessBlock() {
            TransformBlock();
        }
    }
}
