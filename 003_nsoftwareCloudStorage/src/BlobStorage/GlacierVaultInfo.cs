namespace BlobStorage {
	// A Glacier vault as the engine lists it (ListVaults, GetVaultInfo).
	internal sealed class GlacierVaultInfo : System.ICloneable {
		private string creationDate = "";
		private string lastInventoryDate = "";
		private string vaultArn = "";
		private string vaultName = "";
		private int archiveCount = 0;
		private long size = 0L;
		public void SetCreationDate(string value) { creationDate = value ?? ""; }
		public string GetCreationDate() { return creationDate; }
		public void SetLastInventoryDate(string value) { lastInventoryDate = value ?? ""; }
		public string GetLastInventoryDate() { return lastInventoryDate; }
		public void SetVaultArn(string value) { vaultArn = value ?? ""; }
		public string GetVaultArn() { return vaultArn; }
		public void SetVaultName(string value) { vaultName = value ?? ""; }
		public string GetVaultName() { return vaultName; }
		public void SetArchiveCount(int value) { archiveCount = value; }
		public int GetArchiveCount() { return archiveCount; }
		public void SetSize(long value) { size = value; }
		public long GetSize() { return size; }
		public object Clone() { return MemberwiseClone(); }
	}
}
