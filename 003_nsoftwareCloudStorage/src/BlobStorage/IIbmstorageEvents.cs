namespace BlobStorage
{
	// The events the Ibmstorage component takes from its engine.
	internal interface IIbmstorageEvents : IPartTransferEvents
	{
	}
}
