/*
 * Extends IRequestFactory, CertificateResult and IKeyMaterial, and adds GetY.
 */
namespace BlobStorage
{
	internal interface IRequestSource : IRequestFactory, CertificateResult, IKeyMaterial
	{
		BigNumber GetY();
	}
}
