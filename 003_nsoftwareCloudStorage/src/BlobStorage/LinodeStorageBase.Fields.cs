namespace BlobStorage {
	// The fields of LinodeStorageBase (the Linode component's engine).
	internal partial class LinodeStorageBase {
		private ObjectList2 folderList;
		private ObjectList2 objectList;
		private ObjectList2 partList;
		private IStorageComponent events;
	}
}
