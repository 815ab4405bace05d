/*
 * Gives EngineBase new CredentialArgs, TransferArgs and ObjectArgs objects on request, and the
 * same three lists each time, all created in the constructor. It forwards fragment-complete and
 * part-entry callbacks to the first constructor argument when that object implements
 * IAmazons3Events.
 */
namespace BlobStorage {
	internal sealed partial class ForwardingClient : EngineBase<CredentialArgs, TransferArgs, ObjectArgs> {
		public ForwardingClient(object o, object o2) : base(o, o2, 0) {
			folderList = new ObjectList2();
			objectList = new ObjectList2();
			partList = new ObjectList2();
			events = null;
			// events stays null unless the owner implements the interface, and each Fire method
			// checks for null first, so any other owner gets no callbacks.
			if(o is IAmazons3Events) events = (IAmazons3Events)o;
		}

		protected internal override CredentialArgs CreateBucketInfo() {
			return new CredentialArgs();
		}

		protected internal override TransferArgs CreateObjectInfo() {
			return new TransferArgs();
		}

		protected internal override ObjectArgs CreatePartInfo() {
			return new ObjectArgs();
		}

		protected internal override ObjectList2 GetFolderList() {
			return folderList;
		}

		protected internal override ObjectList2 GetObjectList() {
			return objectList;
		}

		protected internal override ObjectList2 GetPartList() {
			return partList;
		}

		public override void FireFragmentComplete(int num, int num2, bool[] bool_0) {
			if(events != null) {
				events.FireFragmentComplete(num, num2, bool_0);
			}
		}

		public override void FirePartEntry(int num, string str, string str2, long num2, string str3, string str4, string str5) {
			if(events != null) {
				events.FirePartList(num, str, str2, num2, str3, str4, str5);
			}
		}
	}
}
