/*
 * Exposes an elliptic-curve public point and its curve, under two sets of accessor names.
 */
namespace BlobStorage
{
	internal interface IResourceAccessor : CertificateResult, IKeyMaterial, IClientProvider
	{
		EcPoint GetPublicPoint();
		// as CertificateBuilder calls them
		EcCurve GetCurve();
		EcPoint GetPoint();
	}
}
