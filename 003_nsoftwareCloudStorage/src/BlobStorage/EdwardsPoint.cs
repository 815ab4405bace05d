using System.Numerics;

namespace BlobStorage {
    /// <summary>
    /// An Ed448 point of EdwardsDsa (a decoded public key, a signature's R or a nonce point [r]B): projective coordinates (X:Y:Z) of the
    /// Edwards curve, x = X/Z and y = Y/Z; EncodingOps writes and reads them.
    /// </summary>
    internal class EdwardsPoint {
        internal BigInteger[] P = { BigInteger.Zero, BigInteger.One, BigInteger.One };
    }
}
