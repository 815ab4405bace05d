namespace BlobStorage
{
	internal interface IEntryProvider : CertificateResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPublicExponent();
		// p8pkcs: as CertificateBuilder calls them
		BigNumber GetExponent();
	}
}
