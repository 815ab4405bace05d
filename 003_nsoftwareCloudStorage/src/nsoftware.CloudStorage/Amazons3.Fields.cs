namespace nsoftware.CloudStorage {
	// The field of Amazons3 that holds its engine.
	public partial class Amazons3 {
		private BlobStorage.ForwardingClient obj;
	}
}
