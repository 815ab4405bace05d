namespace BlobStorage
{
	/// <summary>
	/// The size of one direction of a transfer (TransferClient's chunks: 0 upload, 1 download).
	/// </summary>
	internal sealed class TransferChunk
	{
		// the number of bytes the transfer has (0 where it is not known)
		public long K;
	}
}
