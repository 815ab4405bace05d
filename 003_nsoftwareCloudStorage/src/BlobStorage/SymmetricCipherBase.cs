namespace BlobStorage {
    /// <summary>
    /// Base of BlowfishAlgorithm: CipherBase (SetKey, SetIV) under the name this code gives it.
    /// </summary>
    internal abstract class SymmetricCipherBase : CipherBase {
    }
}
