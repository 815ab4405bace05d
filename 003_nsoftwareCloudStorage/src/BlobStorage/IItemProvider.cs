namespace BlobStorage
{
	internal interface IItemProvider : PrivateKeyResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPrivateExponent();
		// the modulus (TlsContext's RSA parameters)
		BigNumber GetModulus();
	}
}
