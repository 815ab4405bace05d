namespace BlobStorage {
	// A vault's notification configuration: the SNS topic and the events sent to it
	// (0 both, 1 ArchiveRetrievalCompleted, 2 InventoryRetrievalCompleted).
	internal sealed class VaultNotificationSettings {
		private string snsTopic = "";
		private int events = 0;
		public void B() {
			snsTopic = "";
			events = 0;
		}
		public string c() {
			return snsTopic;
		}
		public void W(string z) {
			snsTopic = z ?? "";
		}
		public int I() {
			return events;
		}
		public void G(int z) {
			events = z;
		}
	}
}
