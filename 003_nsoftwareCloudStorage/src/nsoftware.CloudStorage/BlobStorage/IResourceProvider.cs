namespace BlobStorage
{
	internal interface IResourceProvider : PrivateKeyResult, IKeyMaterial, IClientProvider
	{
		BigNumber GetPrivateValue();
		// p8pkcs: as CertificateBuilder calls them
		EcCurve GetCurve();
		BigNumber GetD();
	}
}
