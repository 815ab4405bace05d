using System;
namespace BlobStorage {
	// A drive as OneDriveClient reads it from Microsoft Graph.
	internal class DriveInfo {
		private string id = "";
		private string name = "";
		private string description = "";
		private int driveType;
		private string ownerId = "";
		private string ownerName = "";
		private int quotaState;
		private long quotaDeleted;
		private long quotaRemaining;
		private long quotaTotal;
		private long quotaUsed;

		public string k() {
			return id;
		}

		public string r() {
			return name;
		}

		public string a() {
			return description;
		}

		public int I() {
			return driveType;
		}

		public string J() {
			return ownerId;
		}

		public string Q() {
			return ownerName;
		}

		public void U(string z) {
			id = z;
		}

		public void G(string z) {
			name = z;
		}

		public void n(string z) {
			description = z;
		}

		public void k(int z) {
			driveType = z;
		}

		public void f(string z) {
			ownerId = z;
		}

		public void Q(string z) {
			ownerName = z;
		}

		public void H(int z) {
			quotaState = z;
		}

		public void B(long z) {
			quotaDeleted = z;
		}

		public void c(long z) {
			quotaRemaining = z;
		}

		public void a(long z) {
			quotaTotal = z;
		}

		public void Z(long z) {
			quotaUsed = z;
		}

		public int GetQuotaState() {
			return quotaState;
		}

		public long GetQuotaDeleted() {
			return quotaDeleted;
		}

		public long GetQuotaRemaining() {
			return quotaRemaining;
		}

		public long GetQuotaTotal() {
			return quotaTotal;
		}

		public long GetQuotaUsed() {
			return quotaUsed;
		}

		public object Clone() {
			return MemberwiseClone();
		}
	}
}
