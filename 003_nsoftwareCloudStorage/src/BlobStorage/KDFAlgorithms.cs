namespace BlobStorage
{
  /// <summary>Hash used to derive a key from a given key or IV (a Base64Coder digest mode).</summary>
  internal enum KDFAlgorithms
  {
    hkSHA256 = 4
  }
}
