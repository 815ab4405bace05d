namespace BlobStorage
{
  /// <summary>The client-side encryption algorithms of the transfer engines (0 to 12).</summary>
  internal enum EncryptionAlgorithms
  {
    eaAES = 0,
    eaBlowfish = 1,
    eaCast128 = 2,
    eaDES = 3,
    eaIDEA = 4,
    eaRC2 = 5,
    eaRC4 = 6,
    eaXXTEA = 7,
    eaTripleDES = 8,
    eaTwofish = 9,
    eaRijndael = 10,
    eaChaCha20 = 11,
    eaSalsa20 = 12
  }
}
