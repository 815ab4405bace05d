namespace BlobStorage
{
	// The events the Digitalocean component takes from its engine.
	internal interface IDigitaloceanEvents : IPartTransferEvents
	{
	}
}
