namespace BlobStorage {
	// The fields of ForwardingClient (the Amazons3 component's engine).
	internal sealed partial class ForwardingClient {
		private ObjectList2 folderList;
		private ObjectList2 objectList;
		private ObjectList2 partList;
		private IAmazons3Events events;
	}
}
