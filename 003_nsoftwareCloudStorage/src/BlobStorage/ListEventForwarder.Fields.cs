namespace BlobStorage {
	// The fields and constructor of ListEventForwarder (the S3 component's engine).
	internal sealed partial class ListEventForwarder {
		private ObjectList2 folderList;
		private ObjectList2 objectList;
		private ObjectList2 partList;
		private IPartTransferEvents events;

		public ListEventForwarder(object o, object o2) : base(o, o2, 0) {
			folderList = new ObjectList2();
			objectList = new ObjectList2();
			partList = new ObjectList2();
			events = null;
			if(o is IPartTransferEvents) events = (IPartTransferEvents)o;
		}
	}
}
