namespace BlobStorage {
	// One bucket of a bucket listing (the engine's bucket info).
	internal class CredentialArgs {
		private string bucketName = "";
		private string creationDate = "";
		private string ownerId = "";
		private string ownerName = "";

		public CredentialArgs() {
		}

		public string GetBucketName() {
			return bucketName;
		}

		public void SetBucketName(string str) {
			bucketName = str ?? "";
		}

		public string GetCreationDate() {
			return creationDate;
		}

		public void SetCreationDate(string str) {
			creationDate = str ?? "";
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
