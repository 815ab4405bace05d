namespace BlobStorage {
    using System.Security.Cryptography;

    /// <summary>
    /// Base of the symmetric engines that pick a SymmetricAlgorithm by name (CngSymmetricFactory): the
    /// managed engine (algorithm, transform, direction, running data) with the setup named Initialize.
    /// </summary>
    internal abstract class CipherFactoryBase : SymmetricAlgorithmBase {
        public override void Configure(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, string options) {
            Initialize(algorithm, key, iv, decrypt, mode, padding, options);
        }

        // pick the algorithm and make the transform: name, key, IV, decrypt, mode, padding, options
        public abstract void Initialize(string algorithm, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding, string options);
    }
}
