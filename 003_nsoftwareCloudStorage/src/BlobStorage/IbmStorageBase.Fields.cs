namespace BlobStorage {
	// The fields of IbmStorageBase (the Ibmstorage component's engine).
	internal partial class IbmStorageBase {
		private ObjectList2 folderList;
		private ObjectList2 objectList;
		private ObjectList2 partList;
		private IIbmstorageEvents events;
	}
}
