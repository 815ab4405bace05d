namespace BlobStorage
{
  /// <summary>How the encryption key and IV are derived from EncryptionPassword.</summary>
  internal enum PasswordKDFAlgorithms
  {
    pkPKCS5 = 0,
    pkAesHash2 = 1
  }
}
