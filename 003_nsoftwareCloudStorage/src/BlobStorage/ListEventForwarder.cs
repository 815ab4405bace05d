/*
 * Turns the engine's per-entry listing callbacks (buckets, objects, prefixes, parts, metadata) and
 * fragment progress into the matching List events on the events listener. It also handles two
 * config names that map onto the project id and the access token. The lists and the events field
 * are not assigned in this file. When events is null, every callback is dropped without error.
 */
namespace BlobStorage {
	internal sealed partial class ListEventForwarder : EngineBase<CredentialArgs, TransferArgs, ObjectArgs> {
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

        /// <summary>
        /// When IsFlag() is true, the current value is returned; otherwise the entry's value is
        /// stored and the method falls through to return an empty string. Names other than these
        /// two go to the base unchanged.
        /// </summary>
        protected internal override string GetConfigValue(ConfigEntry name) {
			if(name.NameEquals("GoogleProjectId")) {
				if(name.IsFlag()) return GetProjectId();
				SetProjectId(name.GetValue());
			}
			else if(name.NameEquals("OAuthAuthorization")) {
				if(name.IsFlag()) return GetAccessToken();
				SetAccessToken(name.GetValue());
			} else {
				return base.GetConfigValue(name);
			}
			return "";
		}
	
		/// <summary>
		/// Each Fire*Entry override below follows the same pattern: forward the arguments in order
		/// to events.Fire*List, or do nothing when no listener is attached.
		/// </summary>
		public override void FireBucketEntry(string str, string str2, string str3, string str_0) {
			if(events != null) {
				events.FireBucketList(str, str2, str3, str_0);
			}
		}

		public override void FireFragmentComplete(int num, int num2, bool[] bool_0) {
			if(events != null) {
				events.FireFragmentComplete(num, num2, bool_0);
			}
		}

		public override void FireMetadataEntry(string str, string str_0) {
			if(events != null) {
				events.FireMetadataList(str, str_0);
			}
		}
	
		public override void FireObjectEntry(string str, string str2, string str3, long num, string str4, string str5, string str6, string str7, string str8, bool bool_0, bool bool_1) {
			if(events != null) {
				events.FireObjectList(str, str2, str3, num, str4, str5, str6, str7, str8, bool_0, bool_1);
			}
		}

		public override void FirePartEntry(int num, string str, string str2, long num2, string str3, string str4, string str5) {
			if(events != null) {
				events.FirePartList(num, str, str2, num2, str3, str4, str5);
			}
		}

		public override void FirePrefixEntry(string str, string str_0) {
			if(events != null) {
				events.FirePrefixList(str, str_0);
			}
		}
	}
}
