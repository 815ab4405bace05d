namespace BlobStorage {
	// A part of a Glacier multipart upload as the engine lists it (ListParts) and completes the upload with.
	internal sealed class GlacierPartInfo : System.ICloneable {
		private string archiveDescription = "";
		private string creationDate = "";
		private string uploadId = "";
		private long startPosition = 0L;
		private long size = 0L;
		private string treeHash = "";
		private string vaultArn = "";
		public void SetArchiveDescription(string value) { archiveDescription = value ?? ""; }
		public string GetArchiveDescription() { return archiveDescription; }
		public void SetCreationDate(string value) { creationDate = value ?? ""; }
		public string GetCreationDate() { return creationDate; }
		public void SetUploadId(string value) { uploadId = value ?? ""; }
		public string GetUploadId() { return uploadId; }
		public void SetStartPosition(long value) { startPosition = value; }
		public long GetStartPosition() { return startPosition; }
		public void SetSize(long value) { size = value; }
		public long GetSize() { return size; }
		// SHA-256 tree hash (hex)
		public void SetTreeHash(string value) { treeHash = value ?? ""; }
		public string GetTreeHash() { return treeHash; }
		public void SetVaultArn(string value) { vaultArn = value ?? ""; }
		public string GetVaultArn() { return vaultArn; }
		public object Clone() { return MemberwiseClone(); }
	}
}
