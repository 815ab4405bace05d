namespace BlobStorage
{
	internal interface IEntryProvider : CertificateResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPublicExponent();
	}
}
