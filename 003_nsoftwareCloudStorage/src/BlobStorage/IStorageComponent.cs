namespace BlobStorage
{
	// The events the Linode component takes from its engine.
	internal interface IStorageComponent : IPartTransferEvents
	{
	}
}
