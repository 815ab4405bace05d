namespace BlobStorage {
	// A Glacier multipart upload in progress as the engine lists it (ListMultipartUploads).
	internal sealed class GlacierUploadInfo : System.ICloneable {
		private string archiveDescription = "";
		private string creationDate = "";
		private string uploadId = "";
		private string vaultArn = "";
		private int partSize = 0;
		public void n(string z) { archiveDescription = z ?? ""; }
		public string J() { return archiveDescription; }
		public void P(string z) { creationDate = z ?? ""; }
		public string G() { return creationDate; }
		public void c(string z) { uploadId = z ?? ""; }
		public string e() { return uploadId; }
		public void o(string z) { vaultArn = z ?? ""; }
		public string x() { return vaultArn; }
		// part size in MB
		public void T(int z) { partSize = z; }
		public int U() { return partSize; }
		public object Clone() { return MemberwiseClone(); }
	}
}
