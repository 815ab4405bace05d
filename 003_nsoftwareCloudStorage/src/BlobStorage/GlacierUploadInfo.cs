namespace BlobStorage {
	// A Glacier multipart upload in progress as the engine lists it (ListMultipartUploads).
	internal sealed class GlacierUploadInfo : System.ICloneable {
		private string archiveDescription = "";
		private string creationDate = "";
		private string uploadId = "";
		private string vaultArn = "";
		private int partSize = 0;
		public void SetArchiveDescription(string value) { archiveDescription = value ?? ""; }
		public string GetArchiveDescription() { return archiveDescription; }
		public void SetCreationDate(string value) { creationDate = value ?? ""; }
		public string GetCreationDate() { return creationDate; }
		public void SetUploadId(string value) { uploadId = value ?? ""; }
		public string GetUploadId() { return uploadId; }
		public void SetVaultArn(string value) { vaultArn = value ?? ""; }
		public string GetVaultArn() { return vaultArn; }
		// part size in MB
		public void SetPartSize(int value) { partSize = value; }
		public int GetPartSize() { return partSize; }
		public object Clone() { return MemberwiseClone(); }
	}
}
