namespace BlobStorage {
    using System.Security.Cryptography;

    /// <summary>
    /// Base of the Blowfish encryptor: EncryptTransformBase with the block in BlockBuffer and the
    /// block operation EncryptBlock.
    /// </summary>
    internal abstract class BlockEncryptorBase : EncryptTransformBase {
        protected BlockEncryptorBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding, int feedbackBits)
            : base(iv, blockSize, feedbackSize, mode, padding, feedbackBits) {
        }

        // the transform may be reused / may take several blocks at once
        protected bool KeyInitialized { set { canReuse = value; } }
        protected bool Initialized { set { canMultiBlock = value; } }

        protected byte[] BlockBuffer { get { return chainBlock; } }

        protected abstract void EncryptBlock();

        protected override void ProcessBlock() {
            EncryptBlock();
        }
    }
}
