namespace BlobStorage
{
	internal interface IItemProvider : PrivateKeyResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPrivateExponent();
		// p8hs: the modulus (TlsContext's RSA parameters)
		BigNumber GetModulus();
	}
}
