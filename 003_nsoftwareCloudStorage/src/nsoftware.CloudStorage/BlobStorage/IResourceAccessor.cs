namespace BlobStorage
{
	internal interface IResourceAccessor : CertificateResult, IKeyMaterial, IClientProvider
	{
		EcPoint GetPublicPoint();
	}
}
