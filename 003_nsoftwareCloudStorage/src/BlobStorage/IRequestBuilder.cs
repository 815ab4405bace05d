/*
 * Three BigNumber accessors, GetP, GetQ and GetG, returned by IRequestFactory.GetParameters.
 */
namespace BlobStorage
{
	internal interface IRequestBuilder
	{
		BigNumber GetP();
		BigNumber GetQ();
		BigNumber GetG();
	}
}
