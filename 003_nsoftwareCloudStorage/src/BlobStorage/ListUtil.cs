namespace BlobStorage
{
  /// <summary>
  /// List helpers of the XML reader.
  /// </summary>
  internal static class ListUtil
  {
    // the last item of the list (null when empty)
    public static object Last(ObjectList2 list)
    {
      return list.Count == 0 ? null : list[list.Count - 1];
    }
  }
}
