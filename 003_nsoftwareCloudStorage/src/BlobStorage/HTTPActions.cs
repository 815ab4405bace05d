namespace BlobStorage
{
  /// <summary>The HTTP actions the engines send (HttpComponent.SendAction takes GET, POST, HEAD, PUT and
  /// DELETE; PATCH and MOVE go as a PUT with the method set).</summary>
  internal enum HTTPActions
  {
    atGet = 1,
    atPost = 2,
    atHead = 3,
    atPut = 5,
    atDelete = 6,
    atPatch = 7,
    atMove = 8
  }
}
