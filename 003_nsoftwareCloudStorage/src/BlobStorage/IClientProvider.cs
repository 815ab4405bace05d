/*
 * Single accessor returning an EcDomainParameters object.
 */
namespace BlobStorage
{
	internal interface IClientProvider
	{
		EcDomainParameters GetDomainParameters();
	}
}
