using System.Numerics;

namespace BlobStorage {
    /// <summary>
    /// An Ed448 point of EdwardsDsa's verification kept in the form it is added in: projective coordinates (X:Y:Z) of the
    /// Edwards curve, x = X/Z and y = Y/Z; EncodingOps writes and reads them.
    /// </summary>
    internal class RadixPoint {
        internal BigInteger[] P = { BigInteger.Zero, BigInteger.One, BigInteger.One };
    }
}
