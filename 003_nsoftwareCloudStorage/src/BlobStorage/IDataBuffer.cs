/*
 * Keyed hash contract: configure an algorithm and key, feed data with a final flag, read the hash
 * value, and reset.
 */
namespace BlobStorage
{
	internal interface IDataBuffer
	{
		void ConfigureHmac(string algorithm, byte[] key);
		void HashData(byte[] data, bool final);
		void Reset();
		byte[] GetHashValue();
	}
}
