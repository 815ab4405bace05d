namespace BlobStorage {
	// The fields of LinodeFileSystem (a CloudFileClient provider engine).
	internal sealed partial class LinodeFileSystem {
		private CloudFileClient client;
	}
}
