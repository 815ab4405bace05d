namespace BlobStorage
{
  /// <summary>The HTTP actions an engine sends (HttpComponent.SendAction takes the first five).</summary>
  internal enum HTTPActions
  {
    atGet = 0,
    atPost = 1,
    atHead = 2,
    atPut = 3,
    atDelete = 4,
    atPatch = 5,
    atMove = 6
  }
}
