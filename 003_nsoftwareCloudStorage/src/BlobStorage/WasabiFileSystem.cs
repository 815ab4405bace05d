/*
 * Gives EngineBase new CredentialArgs, TransferArgs and ObjectArgs objects on request, and the
 * same three lists on every call, all built in the constructor. It forwards fragment and part-list
 * callbacks to the owner object only when that object implements IDigitaloceanEvents.
 * Configuration lookups pass to the base class, except for six names it refuses.
 */
namespace BlobStorage {
	internal sealed partial class WasabiFileSystem : EngineBase<CredentialArgs, TransferArgs, ObjectArgs> {
		public WasabiFileSystem(object o, object o2) : base(o, o2, 1) {
			folderList = new ObjectList2();
			objectList = new ObjectList2();
			partList = new ObjectList2();
			events = null;
			if(o is IDigitaloceanEvents) events = (IDigitaloceanEvents)o;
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

        protected internal override string GetConfigValue(ConfigEntry name) {
			// These six names raise error 202 as unknown, whatever the base class would do with
			// them.
			if(name.NameEquals("EnableTransferAcceleration") || name.NameEquals("UseTransferAcceleration") || name.NameEquals("StorageClass") || name.NameEquals("ProductToken") || name.NameEquals("UserToken") || name.NameEquals("UseServerSideEncryption")) {
				throw new MailProtocolException(202, "Unknown config property name \"" + name.GetName() + "\".");
			}
			return base.GetConfigValue(name);
		}

		public override void FireFragmentComplete(int num_0, int num_1, bool[] bools) {
			// events is null unless the owner implemented the interface; without it, callbacks are
			// dropped.
			if(events != null) {
				events.FireFragmentComplete(num_0, num_1, bools);
			}
		}

		public override void FirePartEntry(int num, string str, string str2, long num2, string str_0, string str_1, string str_2) {
			if(events != null) {
				events.FirePartList(num, str, str2, num2, str_0, str_1, str_2);
			}
		}
	}
}
