namespace BlobStorage
{
  /// <summary>How an HTTP message body is delimited (HttpComponent.GetBodyMode).</summary>
  internal enum Delimiters
  {
    dtNone = 0,
    dtLength = 1,
    dtChunked = 2
  }
}
