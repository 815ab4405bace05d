namespace BlobStorage {
	// One part of a multipart upload (the engine's part info).
	internal class ObjectArgs {
		private int partNumber = 0;
		private string objectName = "";
		private string lastModified = "";
		private long size = 0;
		private string eTag = "";
		private string ownerId = "";
		private string ownerName = "";

		public ObjectArgs() {
		}

		public int GetPartNumber() {
			return partNumber;
		}

		public void SetPartNumber(int num) {
			partNumber = num;
		}

		public string GetObjectName() {
			return objectName;
		}

		public void SetObjectName(string str) {
			objectName = str ?? "";
		}

		public string GetLastModified() {
			return lastModified;
		}

		public void SetLastModified(string str) {
			lastModified = str ?? "";
		}

		public long GetSize() {
			return size;
		}

		public void SetSize(long num) {
			size = num;
		}

		public string GetETag() {
			return eTag;
		}

		public void SetETag(string str) {
			eTag = str ?? "";
		}

		public string GetOwnerId() {
			return ownerId;
		}

		public void SetOwnerId(string str) {
			ownerId = str ?? "";
		}

		public string GetOwnerName() {
			return ownerName;
		}

		public void SetOwnerName(string str) {
			ownerName = str ?? "";
		}

		public object Clone() {
			return MemberwiseClone();
		}
	}
}
