namespace BlobStorage
{
	internal interface IItemProvider : PrivateKeyResult, IKeyMaterial, IHandleProvider
	{
		BigNumber GetPrivateExponent();
	}
}
