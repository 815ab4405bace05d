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
		public void a(string z) { archiveDescription = z ?? ""; }
		public string J() { return archiveDescription; }
		public void T(string z) { creationDate = z ?? ""; }
		public string G() { return creationDate; }
		public void r(string z) { uploadId = z ?? ""; }
		public string e() { return uploadId; }
		public void k(long z) { startPosition = z; }
		public long m() { return startPosition; }
		public void n(long z) { size = z; }
		public long a() { return size; }
		// SHA-256 tree hash (hex)
		public void P(string z) { treeHash = z ?? ""; }
		public string x() { return treeHash; }
		public void y(string z) { vaultArn = z ?? ""; }
		public string U() { return vaultArn; }
		public object Clone() { return MemberwiseClone(); }
	}
}
