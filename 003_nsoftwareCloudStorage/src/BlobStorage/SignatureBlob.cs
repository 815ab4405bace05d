namespace BlobStorage {
    /// <summary>
    /// The two halves r and s of an ECDSA signature of EdwardsDsa (unsigned big-endian bytes).
    /// </summary>
    internal class SignatureBlob {
        public byte[] t;   // r
        public byte[] p;   // s
    }
}
