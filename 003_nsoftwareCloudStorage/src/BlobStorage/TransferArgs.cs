namespace BlobStorage {
	// One object of an object, version or upload listing (the engine's object info).
	internal class TransferArgs {
		private string bucketName = "";
		private string objectName = "";
		private string lastModified = "";
		private long size = 0;
		private string eTag = "";
		private string ownerId = "";
		private string ownerName = "";
		private string uploadId = "";
		private string versionId = "";
		private bool latestVersion = false;
		private bool deleted = false;

		public TransferArgs() {
		}

		public string GetBucketName() {
			return bucketName;
		}

		public void SetBucketName(string str) {
			bucketName = str ?? "";
		}

		public string GetObjectName() {
			return objectName;
		}

		public string Mu() {
			return GetObjectName();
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

		public string GetUploadId() {
			return uploadId;
		}

		public void SetUploadId(string str) {
			uploadId = str ?? "";
		}

		public string GetVersionId() {
			return versionId;
		}

		public void SetVersionId(string str) {
			versionId = str ?? "";
		}

		public bool GetLatestVersion() {
			return latestVersion;
		}

		public void SetLatestVersion(bool flag) {
			latestVersion = flag;
		}

		public bool GetDeleted() {
			return deleted;
		}

		public void SetDeleted(bool flag) {
			deleted = flag;
		}

		public object Clone() {
			return MemberwiseClone();
		}
	}
}
