namespace nsoftware.CloudStorage {
	// The field of S3 that holds its engine.
	public partial class S3 {
		private BlobStorage.ListEventForwarder obj;
	}
}
