namespace BlobStorage
{
	internal interface IResourceAccessor : CertificateResult, IKeyMaterial, IClientProvider
	{
		EcPoint GetPublicPoint();
		// p8pkcs: as CertificateBuilder calls them
		EcCurve GetCurve();
		EcPoint GetPoint();
	}
}
