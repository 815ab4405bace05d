/*
 * Plain holder pairing an integer kind with two optional byte arrays.
 */
namespace BlobStorage
{
	sealed class EncodedBlock
	{
		public EncodedBlock()
		{
		}
		public int kind;
		public byte[] data = null;
		public byte[] extra = null;
	}
}
