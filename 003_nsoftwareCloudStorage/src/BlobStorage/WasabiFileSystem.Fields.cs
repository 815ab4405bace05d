namespace BlobStorage {
	// The fields of WasabiFileSystem (the Digitalocean component's engine).
	internal sealed partial class WasabiFileSystem {
		private ObjectList2 folderList;
		private ObjectList2 objectList;
		private ObjectList2 partList;
		private IDigitaloceanEvents events;
	}
}
