namespace BlobStorage
{
	internal interface IStorageComponent2 : IPartTransferEvents
	{
	}
}
