namespace BlobStorage
{
	// The events the Googlestorage component takes from its engine.
	internal interface IGooglestorageEvents : IBucketListEvents
	{
	}
}
