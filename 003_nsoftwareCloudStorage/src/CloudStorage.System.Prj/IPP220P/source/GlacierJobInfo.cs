namespace BlobStorage {
	// A Glacier job as the engine lists it (ListJobs, GetJobInfo).
	internal sealed class GlacierJobInfo : System.ICloneable {
		private int jobType = 0;
		private string archiveId = "";
		private long archiveSize = 0L;
		private string archiveTreeHash = "";
		private bool completed = false;
		private string completionDate = "";
		private string creationDate = "";
		private long inventorySize = 0L;
		private string description = "";
		private string jobId = "";
		private string treeHash = "";
		private string snsTopic = "";
		private int statusCode = 0;
		private string statusMessage = "";
		private string vaultArn = "";
		public void TT(int z) { jobType = z; }
		public int Ms() { return jobType; }
		public void T(string z) { archiveId = z ?? ""; }
		public string Mh() { return archiveId; }
		public void Tw(long z) { archiveSize = z; }
		public long Mz() { return archiveSize; }
		public void n(string z) { archiveTreeHash = z ?? ""; }
		public string MM() { return archiveTreeHash; }
		public void Tp(bool z) { completed = z; }
		public bool Mj() { return completed; }
		public void L(string z) { completionDate = z ?? ""; }
		public string Ml() { return completionDate; }
		public void H(string z) { creationDate = z ?? ""; }
		public string Mu() { return creationDate; }
		public void r(string z) { description = z ?? ""; }
		public string MY() { return description; }
		public void y(string z) { jobId = z ?? ""; }
		public string MX() { return jobId; }
		public void m(string z) { snsTopic = z ?? ""; }
		public string Mw() { return snsTopic; }
		public void J(string z) { treeHash = z ?? ""; }
		public string ME() { return treeHash; }
		public void Tb(int z) { statusCode = z; }
		public int MA() { return statusCode; }
		public void a(string z) { statusMessage = z ?? ""; }
		public string Mi() { return statusMessage; }
		public void x(string z) { vaultArn = z ?? ""; }
		public string MR() { return vaultArn; }
		public void Tn(long z) { inventorySize = z; }
		public long Md() { return inventorySize; }
		public object Clone() { return MemberwiseClone(); }
	}
}
