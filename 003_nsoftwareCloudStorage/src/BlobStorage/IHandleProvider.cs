/*
 * Single accessor returning the modulus as a BigNumber.
 */
namespace BlobStorage
{
	internal interface IHandleProvider
	{
		BigNumber GetModulus();
	}
}
