using System.Security.Cryptography;

namespace BlobStorage {
    /// <summary>
    /// The hash EdwardsDsa's ECDSA SignData / VerifyData take of the data: SHA-256.
    /// </summary>
    internal class HashDigest : HashAlgorithm {
        private readonly HashAlgorithm inner = SHA256.Create();

        public HashDigest() {
            HashSizeValue = 256;
        }

        public override void Initialize() {
            inner.Initialize();
        }

        protected override void HashCore(byte[] data, int offset, int count) {
            inner.TransformBlock(data, offset, count, null, 0);
        }

        protected override byte[] HashFinal() {
            inner.TransformFinalBlock(new byte[0], 0, 0);
            byte[] hash = inner.Hash;
            inner.Initialize();
            return hash;
        }
    }
}
