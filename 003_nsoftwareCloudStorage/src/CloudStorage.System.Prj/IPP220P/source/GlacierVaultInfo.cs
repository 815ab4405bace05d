namespace BlobStorage {
	// A Glacier vault as the engine lists it (ListVaults, GetVaultInfo).
	internal sealed class GlacierVaultInfo : System.ICloneable {
		private string creationDate = "";
		private string lastInventoryDate = "";
		private string vaultArn = "";
		private string vaultName = "";
		private int archiveCount = 0;
		private long size = 0L;
		public void r(string z) { creationDate = z ?? ""; }
		public string f() { return creationDate; }
		public void P(string z) { lastInventoryDate = z ?? ""; }
		public string m() { return lastInventoryDate; }
		public void a(string z) { vaultArn = z ?? ""; }
		public string H() { return vaultArn; }
		public void T(string z) { vaultName = z ?? ""; }
		public string S() { return vaultName; }
		public void y(int z) { archiveCount = z; }
		public int Q() { return archiveCount; }
		public void k(long z) { size = z; }
		public long W() { return size; }
		public object Clone() { return MemberwiseClone(); }
	}
}
