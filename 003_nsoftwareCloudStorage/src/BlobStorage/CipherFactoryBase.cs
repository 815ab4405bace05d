namespace BlobStorage {
    using System.Security.Cryptography;

    /// <summary>
    /// Base of the symmetric engines that pick a SymmetricAlgorithm by name (CngSymmetricFactory): the
    /// algorithm, the transform made from it and the direction.
    /// </summary>
    internal abstract class CipherFactoryBase {
        protected SymmetricAlgorithm q = null;
        protected ICryptoTransform b = null;
        protected bool M = false;

        // pick the algorithm and make the transform: name, key, IV, decrypt, mode, padding, options
        public abstract void Initialize(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, string options);
    }
}
