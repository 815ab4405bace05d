using System.Numerics;

namespace BlobStorage {
    /// <summary>
    /// An Ed25519 point of EdwardsDsa (a decoded public key or a nonce point [r]B): projective coordinates (X:Y:Z) of the
    /// Edwards curve, x = X/Z and y = Y/Z; EncodingOps writes and reads them.
    /// </summary>
    internal class ScalarValue {
        internal BigInteger[] P = { BigInteger.Zero, BigInteger.One, BigInteger.One };
    }
}
