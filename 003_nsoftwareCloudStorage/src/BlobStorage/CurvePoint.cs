using System.Numerics;

namespace BlobStorage {
    /// <summary>
    /// An Ed25519 point of EdwardsDsa's verification, [s]B - [k]A: projective coordinates (X:Y:Z) of the
    /// Edwards curve, x = X/Z and y = Y/Z; EncodingOps writes and reads them.
    /// </summary>
    internal class CurvePoint {
        internal BigInteger[] P = { BigInteger.Zero, BigInteger.One, BigInteger.One };
    }
}
