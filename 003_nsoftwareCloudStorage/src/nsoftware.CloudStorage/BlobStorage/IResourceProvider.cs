namespace BlobStorage
{
	internal interface IResourceProvider : PrivateKeyResult, IKeyMaterial, IClientProvider
	{
		BigNumber GetPrivateValue();
	}
}
