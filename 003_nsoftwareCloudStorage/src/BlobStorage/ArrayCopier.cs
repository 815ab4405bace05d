namespace BlobStorage
{
  /// <summary>
  /// Array copy of the XML reader.
  /// </summary>
  internal static class ArrayCopier
  {
    public static void Copy(System.Array source, int sourceIndex, System.Array target, int targetIndex, int length)
    {
      System.Array.Copy(source, sourceIndex, target, targetIndex, length);
    }
  }
}
