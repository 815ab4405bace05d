namespace BlobStorage
{
	internal interface IEntryProvider : CertificateResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPublicExponent();
		// as CertificateBuilder calls them
		BigNumber GetExponent();
		// the modulus (TlsContext's RSA parameters)
		BigNumber GetModulus();
	}
}
