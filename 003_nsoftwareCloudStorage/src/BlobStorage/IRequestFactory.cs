/*
 * Single accessor returning an IRequestBuilder, which holds the P, Q and G values.
 */
namespace BlobStorage
{
	internal interface IRequestFactory
	{
		IRequestBuilder GetParameters();
	}
}
