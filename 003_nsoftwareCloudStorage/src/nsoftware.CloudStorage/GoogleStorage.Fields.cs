namespace nsoftware.CloudStorage {
	// The Googlestorage component's engine.
	public partial class Googlestorage {
		private BlobStorage.S3ClientBase obj;
	}
}
