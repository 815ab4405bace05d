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
		public void SetJobType(int value) { jobType = value; }
		public int GetJobType() { return jobType; }
		public void SetArchiveId(string value) { archiveId = value ?? ""; }
		public string GetArchiveId() { return archiveId; }
		public void SetArchiveSize(long value) { archiveSize = value; }
		public long GetArchiveSize() { return archiveSize; }
		public void SetArchiveTreeHash(string value) { archiveTreeHash = value ?? ""; }
		public string GetArchiveTreeHash() { return archiveTreeHash; }
		public void SetCompleted(bool value) { completed = value; }
		public bool IsCompleted() { return completed; }
		public void SetCompletionDate(string value) { completionDate = value ?? ""; }
		public string GetCompletionDate() { return completionDate; }
		public void SetCreationDate(string value) { creationDate = value ?? ""; }
		public string GetCreationDate() { return creationDate; }
		public void SetDescription(string value) { description = value ?? ""; }
		public string GetDescription() { return description; }
		public void SetJobId(string value) { jobId = value ?? ""; }
		public string GetJobId() { return jobId; }
		public void SetSnsTopic(string value) { snsTopic = value ?? ""; }
		public string GetSnsTopic() { return snsTopic; }
		public void SetTreeHash(string value) { treeHash = value ?? ""; }
		public string GetTreeHash() { return treeHash; }
		public void SetStatusCode(int value) { statusCode = value; }
		public int GetStatusCode() { return statusCode; }
		public void SetStatusMessage(string value) { statusMessage = value ?? ""; }
		public string GetStatusMessage() { return statusMessage; }
		public void SetVaultArn(string value) { vaultArn = value ?? ""; }
		public string GetVaultArn() { return vaultArn; }
		public void SetInventorySize(long value) { inventorySize = value; }
		public long GetInventorySize() { return inventorySize; }
		public object Clone() { return MemberwiseClone(); }
	}
}
