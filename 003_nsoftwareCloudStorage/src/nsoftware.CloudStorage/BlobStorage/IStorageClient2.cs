namespace BlobStorage
{
	// The events the Digitalocean component takes from its engine.
	internal interface IStorageClient2 : IPartTransferEvents
	{
	}
}
