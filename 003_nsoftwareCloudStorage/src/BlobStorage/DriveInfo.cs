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

		public string GetId() {
			return id;
		}

		public string GetName() {
			return name;
		}

		public string GetDescription() {
			return description;
		}

		public int GetDriveType() {
			return driveType;
		}

		public string GetOwnerId() {
			return ownerId;
		}

		public string GetOwnerName() {
			return ownerName;
		}

		public void SetId(string z) {
			id = z;
		}

		public void SetName(string z) {
			name = z;
		}

		public void SetDescription(string z) {
			description = z;
		}

		public void SetDriveType(int z) {
			driveType = z;
		}

		public void SetOwnerId(string z) {
			ownerId = z;
		}

		public void SetOwnerName(string z) {
			ownerName = z;
		}

		public void SetQuotaState(int z) {
			quotaState = z;
		}

		public void SetQuotaDeleted(long z) {
			quotaDeleted = z;
		}

		public void SetQuotaRemaining(long z) {
			quotaRemaining = z;
		}

		public void SetQuotaTotal(long z) {
			quotaTotal = z;
		}

		public void SetQuotaUsed(long z) {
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
