namespace BlobStorage
{
	// The events the Wasabi component takes from its engine.
	internal interface IWasabiEvents : IPartTransferEvents
	{
	}
}
