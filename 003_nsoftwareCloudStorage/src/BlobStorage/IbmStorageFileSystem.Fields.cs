namespace BlobStorage {
	// The fields of IbmStorageFileSystem (a CloudFileClient provider engine).
	internal sealed partial class IbmStorageFileSystem {
		private CloudFileClient client;
	}
}
