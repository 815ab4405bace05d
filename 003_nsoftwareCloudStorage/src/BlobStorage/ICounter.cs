/*
 * Exposes one value, the key size, as an int.
 */
namespace BlobStorage
{
	internal interface ICounter
	{
		int GetKeySize();
	}
}
