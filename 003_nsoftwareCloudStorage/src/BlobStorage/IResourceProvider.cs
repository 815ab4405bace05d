/*
 * Exposes an elliptic-curve private value and its curve, under two sets of accessor names.
 */
namespace BlobStorage
{
	internal interface IResourceProvider : PrivateKeyResult, IKeyMaterial, IClientProvider
	{
		BigNumber GetPrivateValue();
		// as CertificateBuilder calls them
		EcCurve GetCurve();
		BigNumber GetD();
	}
}
