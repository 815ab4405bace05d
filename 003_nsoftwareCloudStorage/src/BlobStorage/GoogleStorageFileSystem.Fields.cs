namespace BlobStorage {
	// The fields of GoogleStorageFileSystem (a CloudFileClient provider engine).
	internal sealed partial class GoogleStorageFileSystem {
		private CloudFileClient client;

		// Cloudfiles: CloudFileClient passes its Username to Google Storage as the project id
		public void fb(string str) {
			SetProjectId(str);
		}
	}
}
