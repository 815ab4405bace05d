namespace BlobStorage {
	// The fields of S3ClientBase (the Googlestorage component's engine).
	internal partial class S3ClientBase {
		private ObjectList2 folderList;
		private ObjectList2 objectList;
		private ObjectList2 partList;
		private TextBuffer accessToken;
		private OAuthSettings2 oauth;
	}
}
