namespace BlobStorage
{
  /// <summary>Direction of a transfer, as the transfer events report it.</summary>
  internal enum TransferDirections
  {
    tdSend = 0,
    tdReceive = 1
  }
}
