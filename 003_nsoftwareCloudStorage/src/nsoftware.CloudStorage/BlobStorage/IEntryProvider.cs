namespace BlobStorage
{
	internal interface IEntryProvider : CertificateResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPublicExponent();
		// p8pkcs: as CertificateBuilder calls them
		BigNumber GetExponent();
		// p8hs: the modulus (TlsContext's RSA parameters)
		BigNumber GetModulus();
	}
}
