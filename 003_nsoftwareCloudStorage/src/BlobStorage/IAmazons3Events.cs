namespace BlobStorage
{
	internal interface IAmazons3Events : IPartTransferEvents
	{
	}
}
